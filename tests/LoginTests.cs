/*
 * Tests of the login scene and of the start-up that depends on it: what a successful login loads,
 * how empty names and failures are shown, and the return to login from any scene opened first.
 * Each test starts from a fresh Game on the login scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LoginTests
{
	[Fact]
	public void J1_LoggingInLoadsTheScoringItemsAndLevelsThenOpensTheLobby()
	{
		using (Game game = new Game())
		{
			game.LogIn("Alice");
			Assert.True(StaticData.synced);
			Assert.Equal(100, StaticData.GameScoring.BaseLife);
			Assert.Equal(9, StaticData.allItems.Count);
			Assert.Equal(13, StaticData.levels.Count);
			Assert.True(StaticData._myItems.ContainsKey(1));
			Assert.Equal("Alice", Game.Script<Lobby>().myName.text);
			Assert.Equal("2000", Game.Script<Lobby>().myGold.text);
		}
	}

	[Fact]
	public void AnEmptyNameIsNotSent()
	{
		using (Game game = new Game())
		{
			// A name made of spaces and colour tags counts as empty.
			Game.Do("Login.nameInput  [ff0000][-] ");
			Game.Do("Login.OnLogin");
			game.Run(0.5f);
			Assert.Equal("login", Application.loadedLevelName);
			Assert.Equal("Type your name!", Game.Script<Login>().message.label.text);
		}
	}

	[Fact]
	public void NoServerOrARefusedLoginIsShown()
	{
		using (Game game = new Game())
		{
			// No server listens on this port, so connecting fails.
			Game.Script<Login>().serverPort = 9934;
			game.LogInFails("Alice");
			Assert.Equal("Connection failed!", Game.Script<Login>().message.label.text);

			Game.Script<Login>().serverPort = SampleData.Port;
			// Alice is already connected as another player, so the server refuses this login, and
			// the game discards its connection.
			game.Join("Alice");
			game.LogInFails("Alice");
			Assert.StartsWith("Login failed: ", Game.Script<Login>().message.label.text);
			Assert.False(SmartFoxConnection.IsInitialized);
		}
	}

	[Fact]
	public void AScreenOpenedBeforeLoggingInGoesBackToLoginWithoutAnError()
	{
		// Each scene gets its own fresh Game, so no state from a previous scene carries over.
		foreach (string scene in new string[] { "lobby", "gameroom", "shop", "zen" })
		{
			using (Game game = new Game())
			{
				Engine.LoadScene(scene);
				game.Run(0.2f);
				Assert.NotNull(Game.Script<Login>());
				// Opening a scene before login must not log any line starting with "Error".
				Assert.Empty(Engine.Log.Where(line => line.StartsWith("Error")));
			}
		}
	}
}
