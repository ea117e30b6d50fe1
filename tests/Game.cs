// The game started as the example host starts it, for the tests: the server stand-in with the
// sample data, the example's scenes, the login scene; other players as further connections.
using System;
using System.Collections.Generic;
using SmartFoxServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Game : IDisposable
{
	public readonly Server Server;
	public readonly List<Opponent> Others = new List<Opponent>();

	public Game()
	{
		// Engine and StaticData are static and outlive a test, so each Game resets them; for the
		// same reason tests never run in parallel.
		Engine.Reset();
		StaticData.IsMyTurn = false;
		StaticData.DoubleKill = false;
		StaticData.isBillingOK = false;
		StaticData.specials = new StaticData.Specials[3];
		StaticData.itemSelectedIdx = new int[3];
		OuyaSDK.SetPayingForTest(false);
		IABAndroid.SetBillingForTest(false);
		SmartFoxConnection.Connection = null;
		Server = SampleData.NewServer();
		// Start throws when a server already listens at the same address, so every Game must be
		// disposed before the next one is made.
		Server.Start();
		Scenes.Register();
		Engine.LoadScene("login");
		Engine.Frame();
	}

	public void Dispose()
	{
		Engine.Reset();
		Server.Stop();
	}

	// The live scene script of that type.
	public static T Script<T>() where T : MonoBehaviour
	{
		return (T)Scenes.FindScript(typeof(T).Name);
	}

	// What a line of the example's input does: "Script.Method", "Script.field text", "Script.button".
	public static void Do(string command)
	{
		Program.Do(command);
	}

	// Lets the game run, the other players' games too.
	public void Run(float seconds)
	{
		// Each frame advances Time.fixedDeltaTime, and the other players are pumped once per frame
		// so their replies keep pace with the game.
		for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
		{
			Engine.Frame();
			foreach (Opponent other in Others)
				other.Pump();
		}
	}

	public Opponent Join(string name)
	{
		Opponent other = new Opponent(name);
		Others.Add(other);
		return other;
	}

	// Logs in from the login scene and waits for the lobby.
	public void LogIn(string name)
	{
		Do("Login.nameInput " + name);
		Do("Login.OnLogin");
		Run(0.5f);
		Assert.Equal("lobby", Application.loadedLevelName);
	}

	public void LogInFails(string name)
	{
		Do("Login.nameInput " + name);
		Do("Login.OnLogin");
		Run(0.5f);
		Assert.Equal("login", Application.loadedLevelName);
	}

	// Logs in and hosts a game from the lobby; waits for the game room.
	public void Host(string name, string room, string gameType, string players)
	{
		LogIn(name);
		Do("Lobby.newMapName " + room);
		Do("Lobby." + gameType);
		Do("Lobby." + players);
		Run(0.1f);
		Do("Lobby.HostNow");
		Run(0.5f);
		Assert.Equal("gameroom", Application.loadedLevelName);
	}

	// Alice hosts a 1v1 FFA room "Arena" that Bob joins.
	public Opponent HostWithBob()
	{
		Host("Alice", "Arena", "ffa", "_1v1");
		Opponent bob = Join("Bob");
		bob.Join("Arena");
		return bob;
	}

	// Alice hosts a 1v1 FFA room that Bob joins; both get ready and the level scene loads.
	public Opponent StartMatch()
	{
		Opponent bob = HostWithBob();
		Run(0.2f);
		Do("RoomManager.OnReady");
		bob.Ready();
		Run(0.5f);
		Assert.Equal("zen", Application.loadedLevelName);
		return bob;
	}
}
