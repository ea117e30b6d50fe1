// The example host: does Unity's part for the game's scripts. It starts the server stand-in with
// the sample data, builds each scene when the scripts load it, runs frames, takes the player's
// clicks and typing from standard input (one a line) and prints what the screen shows.
//
//   Script.Method          calls that method of the scene script, as its button would
//   Script.field text      types the text into that UIInput field of the scene script
//   Script.field           clicks that button (or checkbox) field of the scene script
//   click Name             clicks the object of that name (a listed player, an owned item)
//   wait seconds           lets the game run
//   opponent Name | opponent join Room | opponent host Room | opponent ready | opponent leave
//                          a second player's game: logs in, joins or hosts (1v1 FFA) a game room, gets ready, leaves it
//   pad O down|up | pad LX|LY|RX|RY|LT|RT value
//                          the OUYA controller: the O button, a stick or a trigger
//   tap count              taps the touch screen (once: detonates an Explode shot; twice: camera on the player)
//   drop Name              the server drops that player's connection (a lost connection)
// A line that throws prints the exception's type and message, and the game goes on.
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		SmartFoxServer.Server server = SampleData.NewServer();
		server.Start();
		Scenes.Register();
		Engine.LoadScene("login");
		Engine.Run(0.5f);
		PrintScreen();
		Opponent opponent = null;
		string line;
		while ((line = Console.ReadLine()) != null && !Engine.HasQuit)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			Console.WriteLine("> " + line);
			string[] words = line.Split(new char[] { ' ' }, 3);
			try
			{
				if (words[0] == "wait")
					Engine.Run(float.Parse(words[1]));
				else if (words[0] == "opponent")
					opponent = Drive(opponent, words);
				else if (words[0] == "drop")
					server.Drop(words[1]);
				else if (words[0] == "pad" && words[1] == "O")
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_O, words[2] == "down" ? OuyaSDK.InputAction.KeyDown : OuyaSDK.InputAction.KeyUp);
				else if (words[0] == "pad")
					OuyaInputManager.SetAxis(words[1], float.Parse(words[2]));
				else if (words[0] == "tap")
					FingerGestures.Tap(Vector2.zero, int.Parse(words[1]));
				else if (words[0] == "click")
					Click(GameObject.Find(line.Substring(6)));
				else
					Do(line);
			}
			catch (Exception e)
			{
				// as Unity's console shows a script's exception; the game goes on
				Console.WriteLine(e.GetType().Name + ": " + e.Message);
			}
			for (int i = 0; i < 50; i++)
			{
				Engine.Frame();
				if (opponent != null)
					opponent.Pump();
			}
			PrintScreen();
		}
		server.Stop();
	}

	static Opponent Drive(Opponent opponent, string[] words)
	{
		if (words[1] == "join")
			opponent.Join(words[2]);
		else if (words[1] == "ready")
			opponent.Ready();
		else if (words[1] == "host")
			opponent.Host(words[2], "FFA", 1);
		else if (words[1] == "leave")
			opponent.Leave();
		else
			opponent = new Opponent(words[1]);
		return opponent;
	}

	// "Script.member [text]" on the live scene script of that type.
	public static void Do(string command)
	{
		int space = command.IndexOf(' ');
		string target = space < 0 ? command : command.Substring(0, space);
		string[] parts = target.Split('.');
		MonoBehaviour script = Scenes.FindScript(parts[0]);
		if (script == null)
		{
			Console.WriteLine("no " + parts[0] + " in this scene");
			return;
		}
		FieldInfo field = script.GetType().GetField(parts[1]);
		if (field == null)
			script.gameObject.SendMessage(parts[1]);
		else if (field.GetValue(script) is UIInput)
			((UIInput)field.GetValue(script)).text = space < 0 ? string.Empty : command.Substring(space + 1);
		else
			Click(((Component)field.GetValue(script)).gameObject);
	}

	public static void Click(GameObject go)
	{
		if (go == null)
			Console.WriteLine("nothing to click");
		else
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	// The scene's name, then every shown label with its text.
	public static void PrintScreen()
	{
		Console.WriteLine("[" + Application.loadedLevelName + "]");
		foreach (GameObject go in Engine.Objects)
		{
			UILabel label = go.GetComponent<UILabel>();
			if (label != null && label.enabled && go.activeInHierarchy && !string.IsNullOrEmpty(label.text))
				Console.WriteLine("  " + go.name + ": " + label.text.Replace("\n", "\n    "));
		}
	}
}
