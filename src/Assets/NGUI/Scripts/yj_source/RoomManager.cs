/*
 * Drives a SmartFoxServer game-room lobby screen: it shows who sits in which slot, lets the local
 * player pick a ship and up to three items, toggle ready and chat, and lets the room owner change
 * level, wind and teams. Awake takes the shared connection, registers room, user, buddy and chat
 * listeners, and sets owner by comparing the room's "owner" variable with this user's id.
 * FixedUpdate dispatches queued SmartFox events, so every handler runs from there. Room-variable,
 * user-variable, enter, exit and count events all rebuild the slot display through SetupRoomList,
 * which then refreshes the level labels through SetupRoomData. A "go" extension response removes
 * the listeners and loads the scene for the room's "gametype".
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Exceptions;
using Sfs2X.Logging;
using Sfs2X.Requests;
using System.Collections.Generic;

/// <summary>
/// This class implements the game room logic: player slots, ship and item selection, level choice and ready state.
/// It also listens for SFS2X events related to the room
/// </summary>

public class RoomManager : MonoBehaviour
{
	/// <summary>
	/// Name of the user picked for the action panel; ChatNow and ARFriend look that user up by this
	/// name.
	/// </summary>
	[HideInInspector]
	public string currentUserClicked = string.Empty;
	
	/// <summary>
	/// Key of the public-message params whose value is the message tag; OnPublicMessage shows only
	/// messages tagged "chat".
	/// </summary>
	private const string STR_Message		= "message";
	private const string STR_SFSDEBUG		= "[SFS DEBUG] ";
	public PrivateChatManager privChat;
	public TweenPosition userActionPnl;
	public MessageGUI message;
	public UITextList chatList;
	public UIInput chatInput;
	public UILabel gameRoomName;
	
	public TweenPosition itemsSelection;
	public UIPanel itemsSelectionPanel;
	public TweenPosition shipsSelection;
	public UIPanel shipsSelectionPanel;
	
	public UISprite shipHolder;
	public UISprite gunSprite;
	public UITexture gunHolder;
	public UISprite rocketsHolder;
	public UITexture drillHolder;
	public UILabel  shipNameLbl;
	
	public UIPanel p11;
	public UIPanel p12;
	public UIPanel p13;
	public UIPanel p21;
	public UIPanel p22;
	public UIPanel p23;
	
	public Material emptyPart;
	
	public UIAtlas buzz0;
	public UIAtlas buzz1;
	public UIAtlas ink0;
	public UIAtlas ink1;
	public UIAtlas leap0;
	public UIAtlas oink0;
	public UIAtlas oink1;
	public UIAtlas pegLeg0;
	public UIAtlas sea0;
	public UIAtlas sea1;
	public UIAtlas mole0;
	
	public Material boy;
	public Material girl;
	public Material bodyBase;
	
	public UISprite _11layer0;
	public UISprite _11layer1;
	public Renderer _11head;
	public Renderer _11glass;
	public Renderer _11flag;
	public Renderer _11body;
	public Renderer _11hat;
	
	public UISprite _12layer0;
	public UISprite _12layer1;
	public Renderer _12head;
	public Renderer _12glass;
	public Renderer _12flag;
	public Renderer _12body;
	public Renderer _12hat;
	
	public UISprite _13layer0;
	public UISprite _13layer1;
	public Renderer _13head;
	public Renderer _13glass;
	public Renderer _13flag;
	public Renderer _13body;
	public Renderer _13hat;
	
	public UISprite _21layer0;
	public UISprite _21layer1;
	public Renderer _21head;
	public Renderer _21glass;
	public Renderer _21flag;
	public Renderer _21body;
	public Renderer _21hat;
	
	public UISprite _22layer0;
	public UISprite _22layer1;
	public Renderer _22head;
	public Renderer _22glass;
	public Renderer _22flag;
	public Renderer _22body;
	public Renderer _22hat;
	
	public UISprite _23layer0;
	public UISprite _23layer1;
	public Renderer _23head;
	public Renderer _23glass;
	public Renderer _23flag;
	public Renderer _23body;
	public Renderer _23hat;
	
	public UISprite roomImage;
	public UILabel roomLevelName;
	public UILabel roomGameType;
	public UILabel roomUsersQta;
	public UISprite itemSel1;
	public UISprite itemSel2;
	public UISprite itemSel3;
	
	public UISprite itemTOSel1;
	public UISprite itemTOSel2;
	public UISprite itemTOSel3;
	/// <summary>
	/// Replaced with room.UserList on each SetupRoomList call.
	/// </summary>
	List<User> RoomList = new List<User>();
	// keep refrences to all roomlist elements being instantiated
	List<GameObject> roomsShown = new List<GameObject>();
	
	private int itemSelectorIdx = 1;
	
	/// <summary>
	/// The three item indexes the carousel offers, each kept in 1..6 because index 0 of
	/// StaticData.itemNames marks an empty slot; Start sets them to 1, 2, 3 and the arrows shift
	/// all three together, so they stay distinct.
	/// </summary>
	private int[] itemToSelectIdx = new int[3];
	
	public GameObject avatarManagerHost;
	private AvatarManager avatarManager;
	
	private SmartFox smartFox;
	private bool shuttingDown;
	
	/// <summary>
	/// True when the room's "owner" variable holds this user's id; only the owner may change level,
	/// set wind or switch teams.
	/// </summary>
	bool owner;
	/// <summary>
	/// Local copy of the "ready" user variable.
	/// </summary>
	bool ready;
	/// <summary>
	/// Set while a level change is in flight (SetLevel, AwaitRoomChange) and cleared by the next
	/// room-variable update; OnReady does nothing while it is set.
	/// </summary>
	bool readyLock;
	
	private float timer;
	
	private Room room;
	
	/// <summary>
	/// Cycled over 0..6 by the ship arrows and published as the "ship" user variable.
	/// </summary>
	Ships selectedShip;
	
	/// <summary>
	/// Mirrors the room's "gametype" variable, 0..6.
	/// </summary>
	int gameLevel;
	
	/// <summary>
	/// Set in Awake to the most recently awakened instance.
	/// </summary>
	public static RoomManager Instance;
	
	void OnApplicationQuit()
	{
		// Always disconnect, even if the connection was closed already
		// because in certain situations we might arrive here with an open connection
		smartFox.RemoveAllEventListeners();
		smartFox.Disconnect();
	}
	
	//On destroy
	void OnDestroy()
	{
		// Remove SFS2X listeners
		// This should be called when switching scenes, so callbacks from a different scene are not dispatched anymore
		if (smartFox != null)
			smartFox.RemoveAllEventListeners();
	}
	
	/// <summary>
	/// smartFox stays null when Awake sent the player back to login, so no events are pumped then.
	/// </summary>
	void FixedUpdate()
	{
		if (smartFox == null) return;
		smartFox.ProcessEvents();
	}
	
	#region UI Events
	
	/// <summary>
	/// Wraps past the last of the seven ships: 6 + 1 = 7 gives 0.
	/// </summary>
	public void OnShipRight(){
		int newShip = ((int)selectedShip) + 1;
		if(newShip>6)
			newShip = 0;
		selectedShip = (Ships)(newShip);
		setShip();
	}
	
	/// <summary>
	/// Wraps below the first ship: 0 - 1 gives 6.
	/// </summary>
	public void OnShipLeft(){
		int newShip = ((int)selectedShip) - 1;
		if(newShip<0)
			newShip = 6;
		selectedShip = (Ships)(newShip);
		setShip();
	}
	
	/// <summary>
	/// Publishes the choice before updating the UI, sending the full current user-variable list.
	/// Each case swaps the ship atlas and shows the one matching attachment: gun for Pegleg,
	/// rockets for Leap, drill for Mole, none for the rest. A value outside the seven cases is
	/// still sent, but the UI stays unchanged.
	/// </summary>
	void setShip(){
		//pegLeg,buzz,ink,leap,mole,oink,sea
		smartFox.MySelf.SetVariable(new SFSUserVariable("ship", (int)selectedShip));
		smartFox.Send (new Sfs2X.Requests.SetUserVariablesRequest(smartFox.MySelf.GetVariables()));
		
		switch(selectedShip){
		case Ships.Pegleg:
			shipHolder.atlas = pegLeg0;
			rocketsHolder.enabled = false;
			drillHolder.enabled = false;
			gunSprite.enabled = true;
			gunHolder.enabled = true;
			shipNameLbl.text = "PegLeg";
			break;
		case Ships.Buzz:
			shipHolder.atlas = buzz0;
			rocketsHolder.enabled = false;
			drillHolder.enabled = false;
			gunSprite.enabled = false;
			gunHolder.enabled = false;
			shipNameLbl.text = "Buzz";
			break;
		case Ships.Ink:
			shipHolder.atlas = ink0;
			rocketsHolder.enabled = false;
			drillHolder.enabled = false;
			gunSprite.enabled = false;
			gunHolder.enabled = false;
			shipNameLbl.text = "Ink";
			break;
		case Ships.Leap:
			shipHolder.atlas = leap0;
			rocketsHolder.enabled = true;
			drillHolder.enabled = false;
			gunSprite.enabled = false;
			gunHolder.enabled = false;
			shipNameLbl.text = "Leap";
			break;
		case Ships.Mole:
			shipHolder.atlas = mole0;
			rocketsHolder.enabled = false;
			drillHolder.enabled = true;
			gunSprite.enabled = false;
			gunHolder.enabled = false;
			shipNameLbl.text = "Mole";
			break;
		case Ships.Oink:
			shipHolder.atlas = oink0;
			rocketsHolder.enabled = false;
			drillHolder.enabled = false;
			gunSprite.enabled = false;
			gunHolder.enabled = false;
			shipNameLbl.text = "Oink";
			break;
		case Ships.Seabiscuit:
			shipHolder.atlas = sea0;
			rocketsHolder.enabled = false;
			drillHolder.enabled = false;
			gunSprite.enabled = false;
			gunHolder.enabled = false;
			shipNameLbl.text = "Seabuscuit";
			break;
		}
	}
	
	/// <summary>
	/// Copies the three chosen item indexes into StaticData.specials as enum values, then asks the
	/// room extension for "ready". The scene only changes when a "go" extension response arrives.
	/// </summary>
	public void OnReady()
	{
		if (readyLock)
			return;
		
		StaticData.specials[0] = (StaticData.Specials)StaticData.itemSelectedIdx[0];
		StaticData.specials[1] = (StaticData.Specials)StaticData.itemSelectedIdx[1];
		StaticData.specials[2] = (StaticData.Specials)StaticData.itemSelectedIdx[2];
		
		smartFox.Send (new ExtensionRequest("ready", new SFSObject(), this.room));
	}
	
	/// <summary>
	/// GoShips and GoItems are mirror images: one panel is enabled and tweened forward while the
	/// other is disabled and tweened back.
	/// </summary>
	public void GoShips(){
		itemsSelectionPanel.enabled = false;
		itemsSelection.Play(false);
		shipsSelectionPanel.enabled = true;
		shipsSelection.Play(true);
	}
	
	public void GoItems(){
		itemsSelectionPanel.enabled = true;
		itemsSelection.Play(true);
		shipsSelectionPanel.enabled = false;
		shipsSelection.Play(false);
	}
	
	/// <summary>
	/// Sends the text under key "l" with tag "chat", the pair OnPublicMessage reads back. If
	/// nothing remains after stripping, nothing is sent and the input keeps its text.
	/// </summary>
	public void OnSubmit()
	{
		// Formats the text replacing special characters and flagging swear words
		string message = NGUITools.StripSymbols(chatInput.text);
		
		if (!string.IsNullOrEmpty(message)) {
			ISFSObject parameters = new SFSObject();
			parameters.PutUtfString("l", message);
			smartFox.Send (new PublicMessageRequest("chat", parameters));
			chatInput.text = string.Empty;
			chatInput.selected = false;
		}
	}
	
	/// <summary>
	/// Messages with any other tag are ignored.
	/// </summary>
	public void OnPublicMessage(BaseEvent evt)
	{
		string message = (string)evt.Params[STR_Message];
		User sender = (User)evt.Params["sender"];
		ISFSObject data = (SFSObject)evt.Params["data"];
		
		if (message == "chat")
			chatList.Add(sender.Name + ">" + data.GetUtfString("l"));
	}
	
	#endregion
	
	#region SFS2X Callbacks
	
	/// <summary>
	/// If the shared connection is not initialized, loads login and returns before smartFox is set,
	/// so FixedUpdate and Start return early. room and gameLevel must be set, and avatarManager
	/// assigned, before SetupRoomList runs, because it reads the room and skips every user while
	/// avatarManager is null.
	/// </summary>
	void Awake()
	{
		Instance = this;
		// obtain reference to smartfox object (integrity check)
		if (SmartFoxConnection.IsInitialized){
			smartFox = SmartFoxConnection.Connection;
		}else{
			Resources.UnloadUnusedAssets();
			TransitionManager.Instance.LoadScene("login", true);
			return;
		}
		
		// register callbacks for needed events
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		smartFox.AddEventListener(SFSEvent.USER_COUNT_CHANGE, OnUserCountChange);
		smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
		smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
		smartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_ADD, OnBuddyAdded);
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_REMOVE, OnBuddyRemoved);
		
		smartFox.AddLogListener(LogLevel.DEBUG, OnDebugMessage);
		// Ownership comes from the room's "owner" variable; StaticData.IsMyTurn mirrors it.
		if (smartFox.LastJoinedRoom.GetVariable("owner").GetIntValue()==smartFox.MySelf.Id){
			StaticData.IsMyTurn = true;
			owner = true;
		}else{
			StaticData.IsMyTurn = false;
			owner = false;
		}
		
		room = smartFox.LastJoinedRoom;
		
		gameLevel = room.GetVariable("gametype").GetIntValue();
		
		//Create avatars
		avatarManager = avatarManagerHost.GetComponent<AvatarManager>();
		// setup roomlist
		SetupRoomList();
	}
	
	/// <summary>
	/// OnBuddyAdded and OnBuddyRemoved report the outcome of the requests ARFriend sends.
	/// </summary>
	public void OnBuddyAdded(BaseEvent evt)
	{
		Buddy b = (Buddy)evt.Params["buddy"];
		message.Message(b.Name + " added as friend");
	}
	public void OnBuddyRemoved(BaseEvent evt)
	{
		Buddy b = (Buddy)evt.Params["buddy"];
		message.Message(b.Name + " removed as friend");
	}
	
	/// <summary>
	/// Opens the action panel; ChatNow, ARFriend and UACancel each close it again.
	/// </summary>
	public void UserAction(){
		userActionPnl.Play(true);
	}
	public void ChatNow(){
		userActionPnl.Play(false);
		// No private chat opens when the name is unknown or is the local user.
		User usr = smartFox.UserManager.GetUserByName(currentUserClicked);
		if ((usr != null) && (usr != smartFox.MySelf)){
			privChat.StartPrivateChat(usr.Id);
		}
	}
	
	/// <summary>
	/// Toggles friendship: sends an add request when the clicked name is not yet a buddy, otherwise
	/// a remove request.
	/// </summary>
	public void ARFriend()
	{
		userActionPnl.Play(false);
		if (!this.smartFox.BuddyManager.ContainsBuddy(currentUserClicked))
		{
			this.smartFox.Send(new AddBuddyRequest(currentUserClicked));
		}
		else
		{
			this.smartFox.Send(new RemoveBuddyRequest(currentUserClicked));
		}
	}
	
	/// <summary>
	/// Owner only; wraps from 6 to 0, since (6 + 1) % 7 = 0.
	/// </summary>
	public void NextLevel(){
		if (owner){
			gameLevel = ++gameLevel % 7;
			SetLevel();
		}
	}
	
	/// <summary>
	/// Owner only; wraps from 0 to 6.
	/// </summary>
	public void PreviousLevel(){
		
		if (owner){
			if (gameLevel == 0)
				gameLevel = 6;
			else
				gameLevel--;
			SetLevel();
		}
	}
	
	/// <summary>
	/// Every client picks up the owner's new level here; clearing readyLock lets OnReady work
	/// again.
	/// </summary>
	void OnRoomVariablesUpdate(BaseEvent evt){
		readyLock = false;
		gameLevel = room.GetVariable("gametype").GetIntValue();
		SetupRoomList ();
	}
	
	/// <summary>
	/// Notifies remote users first, then forces this client's ready flag to false and locks it,
	/// then writes "gametype". The lock holds until that room-variable update comes back through
	/// OnRoomVariablesUpdate.
	/// </summary>
	void SetLevel(){
		if (owner && room != null && smartFox != null) {
			
			//Notify remote users
			if (NetworkManager.Instance!=null)
				NetworkManager.Instance.SendLevelChange(gameLevel);
			
			//Sets Ready flag to false
			ready = false;
			readyLock = true;
			smartFox.MySelf.SetVariable(new SFSUserVariable("ready", false));
			smartFox.Send(new Sfs2X.Requests.SetUserVariablesRequest(smartFox.MySelf.GetVariables()));
			//Request for room alteration
			room.SetVariable (new SFSRoomVariable ("gametype", gameLevel));
			smartFox.Send (new Sfs2X.Requests.SetRoomVariablesRequest (room.GetVariables ()));
		}
	}
	
	/// <summary>
	/// Same ready reset and lock as SetLevel without touching the room; the lock lasts until the
	/// next room-variable update.
	/// </summary>
	public void AwaitRoomChange(){
		//Sets Ready flag to false
		ready = false;
		readyLock = true;
		smartFox.MySelf.SetVariable(new SFSUserVariable("ready", false));
		smartFox.Send(new Sfs2X.Requests.SetUserVariablesRequest(smartFox.MySelf.GetVariables()));
	}
	
	/// <summary>
	/// Works in two passes. The first resets the first MaxUsers slot objects, found by scene path:
	/// hides the "x" sprite, moves the avatar to the UIHidden layer, sets the name to "Waiting" and
	/// makes the level icon transparent. The second fills a slot for each user that has an "sp"
	/// variable.
	/// </summary>
	void SetupRoomList()
	{
		Debug.Log( "Room list: " );
		for (int i = 0; i < roomsShown.Count; i++)
		{
			GameObject.Destroy(roomsShown[i]);
		}
		roomsShown.Clear();
		
		RoomList = room.UserList;
		
		int localPlayer = 0;
		// Side 1 and side 2 slots alternate, so MaxUsers = 2 resets Avatar11 and Avatar21, and 4
		// adds Avatar12 and Avatar22.
		string[] avatarContent = new string[6]{"Avatar11","Avatar21","Avatar12","Avatar22","Avatar13","Avatar23"};
		int usrAvatarQ1 = 0;
		int usrAvatarQ2 = 0;
		//I have to clean all the objects (buzz,mole,pegleg,...)
		for (int i = 0; i < room.MaxUsers; i++){
			//Sprite x
			var gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/" + avatarContent[i] + "/Sprite (x)");
			if (gameObject!=null)
				gameObject.active = false;
			//Default player
			gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/" + avatarContent[i] + "/player/GUIPlayer");
			if (gameObject!=null)
				SetLayerRecursively(gameObject, LayerMask.NameToLayer("UIHidden"));
			//The name
			gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/" + avatarContent[i] + "/PlayerName");//Text
			if (gameObject!=null){
				UILabel lbl = gameObject.GetComponentInChildren<UILabel>();
				if (lbl!=null)
					lbl.text = "Waiting";
			}
			gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/" + avatarContent[i] + "/Icon/PlayerLevel");//Text
			if (gameObject!=null){
				UISprite sprite = gameObject.GetComponentInChildren<UISprite>();
				if (sprite!=null){
					sprite.alpha = 0.0f;
				}
			}
		}
		foreach (User u in room.UserList){
			if (u!=null && avatarManager!=null){
				// Users without an "sp" (spawn point) variable get no slot.
				int spawnPoint = u.GetVariable("sp") == null ? -1 : u.GetVariable("sp").GetIntValue();
				if (spawnPoint==-1)
					continue;
				
				// Spawn points above 2 go to side 2, the rest to side 1; the position within a
				// side counts up in UserList order. Example: users with sp 0, 3, 1 fill "11", "21"
				// and "12".
				string panN = spawnPoint>2 ? "2"+(usrAvatarQ2+1).ToString() : "1"+(usrAvatarQ1+1).ToString();
				if (spawnPoint>2)
					usrAvatarQ2++;
				else
					usrAvatarQ1++;
				//The player
				var gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/Avatar"+panN+"/player/GUIPlayer");
				if (gameObject!=null){
					//class used to load the textures and meshes from resources
					avatarManager.ModifyAvatar(gameObject, u.GetVariable("body").GetIntValue(),  u.GetVariable("head").GetIntValue(), u.GetVariable("flag").GetIntValue(), u.GetVariable("glass").GetIntValue(), u.GetVariable("hat").GetIntValue(), u.GetVariable("weapon").GetIntValue(), u.GetVariable("ship").GetIntValue());
					// Side 2 avatars are mirrored by negating the x scale; the positive-scale
					// check stops a repeated rebuild from flipping them back.
					if (spawnPoint>2)
						if (gameObject.transform.localScale.x>0)
							gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x*-1.0f,gameObject.transform.localScale.y,gameObject.transform.localScale.z);
					
					// Moving the avatar back to UILayer undoes the UIHidden reset from the first
					// pass.
					SetLayerRecursively(gameObject, LayerMask.NameToLayer("UILayer"));
				}
				//The name
				gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/Avatar"+panN+"/PlayerName");//Text
				if (gameObject!=null){
					UILabel lbl = gameObject.GetComponentInChildren<UILabel>();
					if (lbl!=null)
						lbl.text = u.Name;
				}
				gameObject = GameObject.Find("/UI Root (2D)/Camera/Anchor/Avatar"+panN+"/Icon/PlayerLevel");//Text
				if (gameObject!=null){
					UISprite sprite = gameObject.GetComponentInChildren<UISprite>();
					if (sprite!=null){
						// XP is turned into a level, and the level into the icon sprite name.
						int level = PlayerLevelManager.GetPlayerLevelByXP(u.GetVariable("xp").GetIntValue());
						sprite.spriteName = PlayerLevelManager.GetPlayerLevelIcon(level);
						sprite.alpha = 1.0f;
					}
				}
			}
		}
		
		if (localPlayer == room.MaxUsers){
			Resources.UnloadUnusedAssets();
			UnregisterSFSSceneCallbacks();
			// load up the room scene
			TransitionManager.Instance.LoadScene("game", true);
		}
		// Runs on every rebuild, so a "gametype" change shows up in the labels too.
		SetupRoomData();
	}
	
	/// <summary>
	/// Leaves the room and removes the listeners before loading the lobby, so no room events reach
	/// this scene during the transition.
	/// </summary>
	public void QuitRoom()
	{
		Resources.UnloadUnusedAssets();
		smartFox.Send(new Sfs2X.Requests.LeaveRoomRequest(smartFox.LastJoinedRoom));
		// unregister callbacks
		UnregisterSFSSceneCallbacks();
		// load lobby scene
		TransitionManager.Instance.LoadScene("lobby", true);
	}
	
	public void UACancel(){
		userActionPnl.Play(false);
	}
	
	/// <summary>
	/// Clears all three item slots to index 0 and sets the carousel to items 1, 2 and 3. It then
	/// rewrites "ready" as false in the variable list, fills lifeStat from lifeMax, publishes the
	/// ship and sends "init" to the room extension. Only the owner sets the wind.
	/// </summary>
	void Start()
	{
		if (smartFox == null) return;
		EtceteraAndroid.hideProgressDialog();
		StaticData.itemSelectedIdx[0] = 0;
		StaticData.itemSelectedIdx[1] = 0;
		StaticData.itemSelectedIdx[2] = 0;
		
		itemToSelectIdx[0] = 0;
		itemToSelectIdx[1] = 0;
		itemToSelectIdx[2] = 0;
		
		itemSel1.spriteName = StaticData.itemNames[0];
		itemSel2.spriteName = StaticData.itemNames[0];
		itemSel3.spriteName = StaticData.itemNames[0];
		
		itemTOSel1.spriteName = StaticData.itemNames[1];
		itemTOSel2.spriteName = StaticData.itemNames[2];
		itemTOSel3.spriteName = StaticData.itemNames[3];
		
		itemToSelectIdx[0] = 1;
		itemToSelectIdx[1] = 2;
		itemToSelectIdx[2] = 3;
		
		//Ready false
		List<UserVariable> userVariables = smartFox.MySelf.GetVariables();
		// Replaces any existing "ready" variable in the list rather than adding a second one with
		// the same name.
		bool found = false;
		int removeAt = 0;
		foreach (UserVariable item in userVariables)
		{
			if (item.Name=="ready"){
				found = true;
				removeAt = userVariables.IndexOf(item);
				break;
			}
		}
		if (found)
			userVariables.RemoveAt(removeAt);
		userVariables.Add(new SFSUserVariable("ready", false, (int)VariableType.BOOL));
		// This user must already have a "lifeMax" variable.
		smartFox.MySelf.SetVariable(new SFSUserVariable("lifeStat", smartFox.MySelf.GetVariable("lifeMax").GetIntValue()));
		smartFox.Send(new Sfs2X.Requests.SetUserVariablesRequest(userVariables));
		//Setup ship
		setShip();
		
		//Init game state
		smartFox.Send (new ExtensionRequest("init", new SFSObject(), smartFox.LastJoinedRoom));
		//Set room variables for wind
		if (owner){
			// Each component is random in -1..1 and Normalize makes the direction unit length,
			// e.g. (0.3, -0.4) becomes (0.6, -0.8). windFactor separately holds a strength in
			// 0..1. All three are stored as doubles.
			Vector2 wind = new Vector2(UnityEngine.Random.Range(-1.0f,1.0f),UnityEngine.Random.Range(-1.0f,1.0f));
			Debug.Log("WindX/Y: " + wind.x + "/" + wind.y);
			wind.Normalize();
			if (room!=null && smartFox!=null){
				Debug.Log("Storing wind");
				room.SetVariable (new SFSRoomVariable ("windX", (double)wind.x));
				room.SetVariable (new SFSRoomVariable ("windY", (double)wind.y));
				room.SetVariable (new SFSRoomVariable ("windFactor", (double)UnityEngine.Random.Range(0.0f,1.0f)));
				smartFox.Send (new Sfs2X.Requests.SetRoomVariablesRequest (room.GetVariables ()));
			}
		}
	}
	
	/// <summary>
	/// Fills the level picture and name from "gametype", the mode from "group" (only "FFA" counts
	/// as free for all) and the team size from "qta". A qta outside 1..3 leaves the previous label
	/// text.
	/// </summary>
	private void SetupRoomData(){
		StaticData.GameLevel level = (StaticData.GameLevel)room.GetVariable("gametype").GetIntValue();
		
		switch (level){
		case StaticData.GameLevel.Dragons:
			roomImage.spriteName = "dragons_lair";
			roomLevelName.text = "Dragons Liar";
			break;
		case StaticData.GameLevel.Ferris:
			roomImage.spriteName = "feriss_wheel";
			roomLevelName.text = "Ferris Wheel";
			break;
		case StaticData.GameLevel.Medieval:
			roomImage.spriteName = "medevil";
			roomLevelName.text = "Medieval";
			break;
		case StaticData.GameLevel.Metropolis:
			roomImage.spriteName = "metropolis";
			roomLevelName.text = "Metropolis";
			break;
		case StaticData.GameLevel.Robin:
			roomImage.spriteName = "robin_hood";
			roomLevelName.text = "Robin Hood";
			break;
		case StaticData.GameLevel.Shuttle:
			roomImage.spriteName = "space_shuttle";
			roomLevelName.text = "Space Shuttle";
			break;
		case StaticData.GameLevel.Zen:
			roomImage.spriteName = "zen_garden";
			roomLevelName.text = "Zen Garden";
			break;
		}
		
		if (room.GetVariable("group").GetStringValue()=="FFA"){
			roomGameType.text = "Free For All";
		}
		else{
			roomGameType.text = "Team Deathmatch";
		}
		int qta = room.GetVariable("qta").GetIntValue();
		switch (qta){
		case 1:
			roomUsersQta.text = "1 Vs 1";
			break;
		case 2:
			roomUsersQta.text = "2 Vs 2";
			break;
		case 3:
			roomUsersQta.text = "3 Vs 3";
			break;
		}
		
		gameRoomName.text = room.Name;
	}
	
	/// <summary>
	/// Toggles the first carousel item. If any slot already holds it, that slot is cleared;
	/// otherwise it goes into the first empty slot, and when all three are full it replaces slot 0.
	/// Example: [1,2,3] with item 4 shown gives [4,2,3]; [2,0,0] with item 2 shown gives [0,0,0].
	/// PackSelectedItems then closes gaps.
	/// </summary>
	public void OnClickSel1(){
		if (StaticData.itemSelectedIdx[0]==itemToSelectIdx[0]){
			StaticData.itemSelectedIdx[0] = 0;
			itemSel1.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[1]==itemToSelectIdx[0]){
			StaticData.itemSelectedIdx[1] = 0;
			itemSel2.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[2]==itemToSelectIdx[0]){
			StaticData.itemSelectedIdx[2] = 0;
			itemSel3.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[0]==0){
			StaticData.itemSelectedIdx[0] = itemToSelectIdx[0];
			itemSel1.spriteName = StaticData.itemNames[itemToSelectIdx[0]];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[1]==0){
			StaticData.itemSelectedIdx[1] = itemToSelectIdx[0];
			itemSel2.spriteName = StaticData.itemNames[itemToSelectIdx[0]];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[2]==0){
			StaticData.itemSelectedIdx[2] = itemToSelectIdx[0];
			itemSel3.spriteName = StaticData.itemNames[itemToSelectIdx[0]];
			PackSelectedItems();
			return;
		}
		StaticData.itemSelectedIdx[0] = itemToSelectIdx[0];
		itemSel1.spriteName = StaticData.itemNames[itemToSelectIdx[0]];
		PackSelectedItems();
	}
	
	/// <summary>
	/// Same rules as OnClickSel1 for the second carousel item.
	/// </summary>
	public void OnClickSel2(){
		if (StaticData.itemSelectedIdx[0]==itemToSelectIdx[1]){
			StaticData.itemSelectedIdx[0] = 0;
			itemSel1.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[1]==itemToSelectIdx[1]){
			StaticData.itemSelectedIdx[1] = 0;
			itemSel2.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[2]==itemToSelectIdx[1]){
			StaticData.itemSelectedIdx[2] = 0;
			itemSel3.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[0]==0){
			StaticData.itemSelectedIdx[0] = itemToSelectIdx[1];
			itemSel1.spriteName = StaticData.itemNames[itemToSelectIdx[1]];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[1]==0){
			StaticData.itemSelectedIdx[1] = itemToSelectIdx[1];
			itemSel2.spriteName = StaticData.itemNames[itemToSelectIdx[1]];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[2]==0){
			StaticData.itemSelectedIdx[2] = itemToSelectIdx[1];
			itemSel3.spriteName = StaticData.itemNames[itemToSelectIdx[1]];
			PackSelectedItems();
			return;
		}
		StaticData.itemSelectedIdx[0] = itemToSelectIdx[1];
		itemSel1.spriteName = StaticData.itemNames[itemToSelectIdx[1]];
		PackSelectedItems();
	}
	
	/// <summary>
	/// Same rules as OnClickSel1 for the third carousel item.
	/// </summary>
	public void OnClickSel3(){
		if (StaticData.itemSelectedIdx[0]==itemToSelectIdx[2]){
			StaticData.itemSelectedIdx[0] = 0;
			itemSel1.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[1]==itemToSelectIdx[2]){
			StaticData.itemSelectedIdx[1] = 0;
			itemSel2.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[2]==itemToSelectIdx[2]){
			StaticData.itemSelectedIdx[2] = 0;
			itemSel3.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[0]==0){
			StaticData.itemSelectedIdx[0] = itemToSelectIdx[2];
			itemSel1.spriteName = StaticData.itemNames[itemToSelectIdx[2]];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[1]==0){
			StaticData.itemSelectedIdx[1] = itemToSelectIdx[2];
			itemSel2.spriteName = StaticData.itemNames[itemToSelectIdx[2]];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[2]==0){
			StaticData.itemSelectedIdx[2] = itemToSelectIdx[2];
			itemSel3.spriteName = StaticData.itemNames[itemToSelectIdx[2]];
			PackSelectedItems();
			return;
		}
		StaticData.itemSelectedIdx[0] = itemToSelectIdx[2];
		itemSel1.spriteName = StaticData.itemNames[itemToSelectIdx[2]];
		PackSelectedItems();
	}
	
	/// <summary>
	/// Shifts chosen items left so the filled slots are contiguous from slot 0, recursing until no
	/// gap is left. Example: [0,4,5] becomes [4,0,5], then [4,5,0]; [0,0,5] becomes [0,5,0], then
	/// [5,0,0].
	/// </summary>
	private void PackSelectedItems(){
		
		if (StaticData.itemSelectedIdx[1]==0 && StaticData.itemSelectedIdx[2]!=0){
			StaticData.itemSelectedIdx[1] = StaticData.itemSelectedIdx[2];
			StaticData.itemSelectedIdx[2] = 0;
			itemSel2.spriteName = StaticData.itemNames[StaticData.itemSelectedIdx[1]];
			itemSel3.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
			return;
		}
		if (StaticData.itemSelectedIdx[0]==0 && StaticData.itemSelectedIdx[1]!=0){
			StaticData.itemSelectedIdx[0] = StaticData.itemSelectedIdx[1];
			StaticData.itemSelectedIdx[1] = 0;
			itemSel1.spriteName = StaticData.itemNames[StaticData.itemSelectedIdx[0]];
			itemSel2.spriteName = StaticData.itemNames[0];
			PackSelectedItems();
		}
	}
	
	/// <summary>
	/// Steps every carousel index back, wrapping 1 to 6.
	/// </summary>
	public void OnClickSelLeft(){
		itemToSelectIdx[0] = itemToSelectIdx[0] == 1 ? 6 : itemToSelectIdx[0] -1;
		itemToSelectIdx[1] = itemToSelectIdx[1] == 1 ? 6 : itemToSelectIdx[1] -1;
		itemToSelectIdx[2] = itemToSelectIdx[2] == 1 ? 6 : itemToSelectIdx[2] -1;
		SetSelectorsImgs();
	}
	/// <summary>
	/// Steps every carousel index forward: (i % 6) + 1 turns 6 into 1 and 3 into 4.
	/// </summary>
	public void OnClickSelRight(){
		itemToSelectIdx[0] = (itemToSelectIdx[0] % 6) + 1;
		itemToSelectIdx[1] = (itemToSelectIdx[1] % 6) + 1;
		itemToSelectIdx[2] = (itemToSelectIdx[2] % 6) + 1;
		SetSelectorsImgs();
	}
	
	private void SetSelectorsImgs(){
		itemTOSel1.spriteName = StaticData.itemNames[itemToSelectIdx[0]];
		itemTOSel2.spriteName = StaticData.itemNames[itemToSelectIdx[1]];
		itemTOSel3.spriteName = StaticData.itemNames[itemToSelectIdx[2]];
	}
	
	/// <summary>
	/// The local flag flips first, but when a "ready" variable exists its negation wins, so the
	/// toggle follows the server-side value. The old variable is swapped for the new one in the
	/// list before sending.
	/// </summary>
	public void ReadyCheck()
	{
		ready = !ready;
				
		List<UserVariable> userVariables = smartFox.MySelf.GetVariables();
		bool found = false;
		int removeAt = 0;
		foreach (UserVariable item in userVariables)
		{
			if (item.Name=="ready"){
				found = true;
				ready = !item.GetBoolValue();
				removeAt = userVariables.IndexOf(item);
				break;
			}
		}
		if (found)
			userVariables.RemoveAt(removeAt);
		userVariables.Add(new SFSUserVariable("ready", ready, (int)VariableType.BOOL));
		smartFox.Send(new Sfs2X.Requests.SetUserVariablesRequest(userVariables));
	}
	
	/// <summary>
	/// Owner only; the team change itself is left to the room extension's "switch" command.
	/// </summary>
	public void SwitchTeam()
	{
		if (owner && smartFox!=null)
			smartFox.Send ( new ExtensionRequest( "switch" , new SFSObject(), smartFox.LastJoinedRoom ) );
	}
	#endregion
	
	#region SFS2X Events
	/// <summary>
	/// OnUserVarsUpdate, OnUserCountChange and OnUserEnterRoom only rebuild the slot display.
	/// </summary>
	public void OnUserVarsUpdate(BaseEvent evt)
	{
		SetupRoomList();
	}
	
	public void OnUserCountChange(BaseEvent evt)
	{
		Room changeRoom = (Room)evt.Params["room"];
		SetupRoomList();
	}
	
	public void OnUserEnterRoom(BaseEvent evt)
	{
		SetupRoomList();
	}
	
	/// <summary>
	/// When the leaver owned the room, the first other user in the room's list becomes owner: this
	/// client takes ownership only if that user is itself, and writes the new id to the room's
	/// "owner" variable. The local room here hides the field of the same name.
	/// </summary>
	public void OnUserExitRoom(BaseEvent evt)
	{
		User user = (User)evt.Params["user"];
		Room room = (Room)evt.Params["room"];
		
		if (room.GetVariable("owner").GetIntValue()==user.Id){
			foreach (User item in room.UserList){
				if (item.Id!=user.Id && smartFox!=null){
					if (smartFox.MySelf==item){
						StaticData.IsMyTurn = true;
						owner = true;
					}else{
						StaticData.IsMyTurn = false;
						owner = false;
					}
					
					room.SetVariable (new SFSRoomVariable("owner", item.Id));
					smartFox.Send (new Sfs2X.Requests.SetRoomVariablesRequest (room.GetVariables ()));
					break;
				}
			}
		}
		
		SetupRoomList();
		
	}
	
	/// <summary>
	/// Removes the listeners before loading login so no further events reach this scene.
	/// </summary>
	public void OnConnectionLost(BaseEvent evt)
	{
		Resources.UnloadUnusedAssets();
		// unregister callbacks
		UnregisterSFSSceneCallbacks();
		// load login scene
		TransitionManager.Instance.LoadScene("login", true);
		
	}
	
	public void OnDebugMessage(BaseEvent evt)
	{
		string message = (string)evt.Params["message"];
		Debug.Log(STR_SFSDEBUG + message);
	}
	
	//Handling extension response from server
	public void OnExtensionResponse(BaseEvent evt)
	{
		
		// Get the commands and params sent from server
		string cmd = (string)evt.Params["cmd"];
		
		// Read as the event's params but not used by the "go" case.
		SFSObject res = (SFSObject)evt.Params["params"];
		
		switch (cmd)
		{
		// The level is read before the listeners are removed. A "gametype" matching no case still
		// removes the listeners but loads no scene.
		case "go" :
			StaticData.GameLevel level = (StaticData.GameLevel)room.GetVariable("gametype").GetIntValue();
			UnregisterSFSSceneCallbacks();
			Resources.UnloadUnusedAssets();
			switch (level){
			case StaticData.GameLevel.Dragons:
				TransitionManager.Instance.LoadScene("dragons", true);
				break;
			case StaticData.GameLevel.Ferris:
				TransitionManager.Instance.LoadScene("ferris", true);
				break;
			case StaticData.GameLevel.Medieval:
				TransitionManager.Instance.LoadScene("medieval", true);
				break;
			case StaticData.GameLevel.Metropolis:
				TransitionManager.Instance.LoadScene("metropolis", true);
				break;
			case StaticData.GameLevel.Robin:
				TransitionManager.Instance.LoadScene("robin", true);
				break;
			case StaticData.GameLevel.Shuttle:
				TransitionManager.Instance.LoadScene("shuttle", true);
				break;
			case StaticData.GameLevel.Zen:
				TransitionManager.Instance.LoadScene("zen", true);
				break;
			}
			break;
		// Any other command is only logged.
		default:
			Debug.Log(cmd);
			//Handle command not found
			break;
		}
	}
	#endregion
	
	void UnregisterSFSSceneCallbacks()
	{
		// make sure to unregister all delegates bound to SFS2X events
		// when switching scenes, or else you might end up receiving events
		// while or after the scene changes
		
		smartFox.RemoveAllEventListeners();
		smartFox.RemoveLogListener(LogLevel.DEBUG, OnDebugMessage);
	}
	
	/// <summary>
	/// Sets the layer recursively.
	/// http://answers.unity3d.com/questions/8394/how-to-iterate-through-all-child-objects.html
	/// </summary>
	/// <param name="gameObject">Game object.</param>
	/// <param name="layer">Layer.</param>
	public static void SetLayerRecursively(GameObject gameObject, int layer)
	{
		// Sets the layer on the object and then, depth first, on every child below it; a null
		// object is ignored.
		if (null == gameObject) {
			return;
		}
		
		gameObject.layer = layer;
		
		foreach (Transform child in gameObject.transform) {
			SetLayerRecursively(child.gameObject, layer);
		}
	}
}
