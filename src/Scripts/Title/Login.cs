/*
 * Connects to the SmartFox server when the player submits a name, logs in, then asks for the
 * scoring values and item data and fills StaticData from the replies. The client is held in a
 * field and polled every FixedUpdate, and each of the three failure paths drops it so a later tap
 * starts over. Once all four data sets are flagged as synced, the listeners are removed and the
 * lobby scene loads.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

/// <summary>
/// The start: connects to the server, logs in with the typed name, loads the scoring values,
/// the items and the levels, then opens the lobby.
/// </summary>
public class Login : MonoBehaviour
{
	// The server, on this machine
	public string serverName = "127.0.0.1";
	public int serverPort = 9933;
	public string zone = "Bionauts";

	public UIInput nameInput;
	public MessageGUI message;
	public NGUIFading fading;

	private SmartFox smartFox;
	private string userName;

	void Start()
	{
		EtceteraAndroid.hideProgressDialog();
	}

	/// <summary>
	/// Polls the client so queued server events reach the handlers registered in OnLogin; nothing
	/// is polled until OnLogin has created the client.
	/// </summary>
	void FixedUpdate()
	{
		if (smartFox != null)
			smartFox.ProcessEvents();
	}

	public void OnLogin()
	{
		// Symbols are stripped and spaces trimmed before the empty check, so a name made only of
		// spaces is refused.
		userName = NGUITools.StripSymbols(nameInput.text).Trim();
		if (string.IsNullOrEmpty(userName))
		{
			message.Message("Type your name!");
			return;
		}
		// A client already exists while a connection or login is under way, so a second tap opens
		// no second connection.
		if (smartFox != null)
			return;

		smartFox = new SmartFox();
		smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.LOGIN, OnLoginDone);
		smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		smartFox.Connect(serverName, serverPort);
	}

	public void OnConnection(BaseEvent evt)
	{
		// On success the login goes out with an empty password; on failure the client is dropped
		// so the next OnLogin builds a new one.
		if ((bool)evt.Params["success"])
		{
			StaticData.sfOk = true;
			smartFox.Send(new LoginRequest(userName, string.Empty, zone));
		}
		else
		{
			StaticData.sfOk = false;
			smartFox = null;
			message.Message("Connection failed!");
		}
	}

	public void OnConnectionLost(BaseEvent evt)
	{
		StaticData.sfOk = false;
		smartFox = null;
		message.Message("Connection lost!");
	}

	public void OnLoginError(BaseEvent evt)
	{
		message.Message("Login failed: " + (string)evt.Params["errorMessage"]);
		// Listeners are removed before disconnecting so no handler here runs again for this
		// client, and the field is cleared so the next OnLogin starts fresh.
		smartFox.RemoveAllEventListeners();
		smartFox.Disconnect();
		smartFox = null;
	}

	public void OnLoginDone(BaseEvent evt)
	{
		// Publishes the client for later scenes and clears all five sync flags, so the completion
		// check below counts only replies that follow this login.
		SmartFoxConnection.Connection = smartFox;
		StaticData.synced = false;
		StaticData.staticsSynced = false;
		StaticData.allItemsSynced = false;
		StaticData.levelsSynced = false;
		StaticData.myItemsSynced = false;
		// Only two requests go out, yet the check at the end waits for four replies (statics,
		// allItems, levels, myItems) and takes them in any order.
		smartFox.Send(new ExtensionRequest("getStatics", new SFSObject()));
		smartFox.Send(new ExtensionRequest("getItems", new SFSObject()));
	}

	public void OnExtensionResponse(BaseEvent evt)
	{
		string cmd = (string)evt.Params["cmd"];
		SFSObject res = (SFSObject)evt.Params["params"];

		// An unknown command matches no case but still reaches the completion check.
		switch (cmd)
		{
		case "statics":
			StaticData.GameScoring.BaseDamage = res.GetInt("BaseDamage");
			StaticData.GameScoring.BaseLife = res.GetInt("BaseLife");
			StaticData.GameScoring.XpWinVs3 = res.GetInt("XpWinVs3");
			StaticData.GameScoring.XpWinVs2 = res.GetInt("XpWinVs2");
			StaticData.GameScoring.XpWinVs1 = res.GetInt("XpWinVs1");
			StaticData.GameScoring.XpTripleKill = res.GetInt("XpTripleKill");
			StaticData.GameScoring.XpDoubleKill = res.GetInt("XpDoubleKill");
			StaticData.GameScoring.XpKill = res.GetInt("XpKill");
			StaticData.GameScoring.WinVs3 = res.GetInt("WinVs3");
			StaticData.GameScoring.WinVs2 = res.GetInt("WinVs2");
			StaticData.GameScoring.WinVs1 = res.GetInt("WinVs1");
			StaticData.GameScoring.TripleKill = res.GetInt("TripleKill");
			StaticData.GameScoring.DoubleKill = res.GetInt("DoubleKill");
			StaticData.GameScoring.Kill = res.GetInt("Kill");
			StaticData.GameScoring.HighAngleBonus = res.GetInt("HighAngleBonus");
			StaticData.GameScoring.UltraHighAngleBonus = res.GetInt("UltraHighAngleBonus");
			StaticData.GameScoring.GoodShot = res.GetInt("GoodShot");
			StaticData.GameScoring.PerfectShot = res.GetInt("PerfectShot");
			StaticData.staticsSynced = true;
			break;
		case "allItems":
			ISFSArray items = res.GetSFSArray("data");
			// Clearing first makes a repeated reply replace the earlier contents instead of adding
			// to them.
			StaticData.allItems.Clear();
			for (int i = 0; i < items.Count; i++)
			{
				ISFSObject obj = items.GetSFSObject(i);
				StaticData.item item = new StaticData.item();
				item.id = obj.GetInt("id");
				// The item's name is read from the "desc" key.
				item.name = obj.GetUtfString("desc");
				item.image = obj.GetUtfString("image");
				item.cost = obj.GetInt("cost");
				item.type = obj.GetInt("type");
				item.attack = obj.GetInt("attack");
				item.defense = obj.GetInt("defense");
				item.life = obj.GetInt("life");
				item.bunge = obj.GetInt("bunge");
				item.coins = obj.GetInt("coins");
				item.xp = obj.GetInt("xp");
				StaticData.allItems.Add(item.id, item);
			}
			StaticData.allItemsSynced = true;
			break;
		case "levels":
			ISFSArray levels = res.GetSFSArray("data");
			StaticData.levels.Clear();
			for (int i = 0; i < levels.Count; i++)
			{
				ISFSObject obj = levels.GetSFSObject(i);
				LevelDescriptor level = new LevelDescriptor();
				level.id = obj.GetInt("id");
				level.desc = obj.GetUtfString("desc");
				level.min = obj.GetInt("min");
				level.max = obj.GetInt("max");
				StaticData.levels.Add(level.id, level);
			}
			StaticData.levelsSynced = true;
			break;
		case "myItems":
			ISFSArray myItems = res.GetSFSArray("data");
			StaticData._myItems.Clear();
			for (int i = 0; i < myItems.Count; i++)
			{
				ISFSObject obj = myItems.GetSFSObject(i);
				// Keyed by item id, holding the "qta" value from the reply.
				StaticData._myItems.Add(obj.GetInt("id"), obj.GetInt("qta"));
			}
			StaticData.myItemsSynced = true;
			break;
		}

		// Example: if levels arrives last, the first three replies only set their flags and this
		// block runs on the fourth.
		if (StaticData.staticsSynced && StaticData.allItemsSynced && StaticData.levelsSynced && StaticData.myItemsSynced)
		{
			StaticData.synced = true;
			// Listeners go before the scene change because the client outlives this object through
			// SmartFoxConnection; the progress dialog shown by LoadScene is hidden by the next
			// scene's Start, as Login.Start does here.
			smartFox.RemoveAllEventListeners();
			fading.FadeOut();
			TransitionManager.Instance.LoadScene("lobby", true);
		}
	}
}
