/*
 * Tests of the shop scene, driven through a simulated Game. Each test creates a Game in a using
 * block and opens the shop as a logged-in player. It then triggers UI actions with Game.Do or
 * Program.Click and advances time with game.Run. Afterwards it checks labels, sprites, avatar
 * textures and the server-side account. Any account seeding on game.Server happens before Open is
 * called.
 */
using Sfs2X.Core;
using Sfs2X.Entities;
using UnityEngine;
using Xunit;

public class ShopTests
{
	// Logs in from the start and opens the shop from the lobby.
	static Shop Open(Game game, string name)
	{
		game.LogIn(name);
		Game.Do("Lobby.Shop");
		// Half a second of simulated time passes before the level name is checked, and only then
		// is the Shop script looked up.
		game.Run(0.5f);
		Assert.Equal("shop", Application.loadedLevelName);
		return Game.Script<Shop>();
	}

	static string Panel(Shop shop, int i)
	{
		Shop.PanelStructure p = shop.panels[i];
		// Nine fields are joined with single spaces, so blank fields leave double or trailing
		// spaces: "canon 5 empty  empty " is icon1, value1, icon2 "empty", a blank value2, icon3
		// "empty" and a blank value3.
		return string.Join(" ", p.itemName.text, p.costLabel.text, p.itemIcon.spriteName, p.icon1.spriteName, p.value1.text, p.icon2.spriteName, p.value2.text, p.icon3.spriteName, p.value3.text);
	}

	// The art on that part of an avatar ("hat", "body", ...).
	static string Worn(GameObject avatar, string part)
	{
		// The part is found under the avatar's BodyGroup child.
		Texture art = avatar.transform.Find("BodyGroup/" + part).renderer.material.mainTexture;
		// A missing texture reads as "none", which J20 relies on after the hat is taken off.
		return art == null ? "none" : art.name;
	}

	static string Sprite(string item)
	{
		// Items are found by display name, such as "Top Hat", and an equipped item's sprite
		// carries the "_selected" suffix.
		return GameObject.Find(item).GetComponent<UserItemSelect>().mySprite.spriteName;
	}

	[Fact]
	public void J17_ThePanelsShowTheFilteredItemsWithCostIconAndStatsAndPage()
	{
		using (Game game = new Game())
		{
			Shop shop = Open(game, "Alice");
			Assert.Equal("Pirate Hat 500 pirate_hat_icon canon 5 empty  empty ", Panel(shop, 0));
			Assert.Equal("Top Hat 900 top_hat_icon coin 5 shield 5 empty ", Panel(shop, 1));
			// The third panel is blank because the hat filter yields only two items.
			Assert.Equal("  empty_icon empty  empty  empty ", Panel(shop, 2));
			// With two items, moving right swaps their order, and moving left restores it.
			Game.Do("Shop.CRRight");
			Assert.Equal("Top Hat 900 top_hat_icon coin 5 shield 5 empty ", Panel(shop, 0));
			Assert.Equal("Pirate Hat 500 pirate_hat_icon canon 5 empty  empty ", Panel(shop, 1));
			Game.Do("Shop.CRLeft");
			Assert.StartsWith("Pirate Hat ", Panel(shop, 0));

			Game.Do("Shop.FilterArmor");
			// Choosing another filter returns the previous filter button to Normal.
			Assert.Equal(ButtonState.Normal, shop.FilterHat.state);
			Assert.Equal("Iron Armor 1500 iron_armor_icon shield 20 heart 10 empty ", Panel(shop, 0));
			Assert.Equal("Golden Armor 5000 golden_armor_icon canon 10 shield 30 heart 20", Panel(shop, 1));
			Assert.StartsWith("  empty_icon", Panel(shop, 2));
			Game.Do("Shop.FilterGlass");
			Assert.Equal("Goggles 700 goggles_icon shovel 20 xp 10 empty ", Panel(shop, 1));
			Game.Do("Shop.FilterFlag");
			Assert.Equal("Jolly Roger 400 jolly_roger_icon canon 10 xp 5 empty ", Panel(shop, 0));
			Assert.Equal(ButtonState.Normal, shop.FilterGlass.state);
		}
	}

	[Fact]
	public void J18_TryingOnDressesTheTryOnAvatarAndStatsUntilBackToShop()
	{
		using (Game game = new Game())
		{
			Shop shop = Open(game, "Alice");
			Game.Do("Shop.Pnl3");
			// The blank third panel gives no item to try on.
			Assert.Equal(string.Empty, shop.itemToTryName.text);
			Game.Do("Shop.Pnl2");
			Assert.Equal("Top Hat", shop.itemToTryName.text);
			Assert.Equal("top_hat", Worn(shop.guiPlayerTryItOn, "hat"));
			// The order is attack, defence, coins, so the Top Hat shows 0, 10, 5, against 5, 5, 0
			// for the worn Pirate Hat after going back.
			Assert.Equal(new[] { "0", "10", "5" }, new[] { shop.attackStats1.text, shop.defenceStats1.text, shop.coinsStats1.text });
			Game.Do("Shop.BackToShop");
			Assert.Equal("pirate_hat", Worn(shop.guiPlayerTryItOn, "hat"));
			Assert.Equal(new[] { "5", "5", "0" }, new[] { shop.attackStats1.text, shop.defenceStats1.text, shop.coinsStats1.text });

			Game.Do("Shop.FilterArmor");
			Game.Do("Shop.Pnl2");
			Assert.Equal("golden_armor", Worn(shop.guiPlayerTryItOn, "body"));
			Assert.Equal("20", shop.lifeStats1.text);
			Game.Do("Shop.BackToShop");
			Assert.Equal("basic_armor", Worn(shop.guiPlayerTryItOn, "body"));
			Assert.Equal("0", shop.lifeStats.text);
		}
	}

	[Fact]
	public void J19_BuyingTakesTheGoldOnceAffordableAndNotOwnedThenListsTheItem()
	{
		using (Game game = new Game())
		{
			// Money is 1700: the Golden Armor is too expensive, while the Iron Armor leaves 1700 -
			// 1500 = 200.
			game.Server.Accounts["Alice"].money = 1700;
			Shop shop = Open(game, "Alice");
			Game.Do("Shop.Pnl1");
			Game.Do("Shop.BuyThis");
			Assert.Equal("You own it already!", shop.message.label.text);
			Game.Do("Shop.FilterArmor");
			Game.Do("Shop.Pnl2");
			Game.Do("Shop.BuyThis");
			Assert.Equal("Not enough gold!", shop.message.label.text);
			Game.Do("Shop.Pnl1");
			Game.Do("Shop.BuyThis");
			// the next purchase comes while the owned items are still being listed
			game.Run(0.15f);
			Assert.Equal("200", shop.myGold.text);
			// Buying does not equip, so the body still shows the basic armor.
			Assert.Equal("basic_armor", Worn(shop.guiPlayer, "body"));
			Assert.NotNull(GameObject.Find("Iron Armor"));
			Game.Do("Shop.FilterFlag");
			Game.Do("Shop.Pnl2");
			Game.Do("Shop.BuyThis");
			game.Run(0.5f);
			Assert.Equal("0", shop.myGoldB.text);
			Assert.Equal("flag", Sprite("White Flag"));
			Assert.Equal(0, game.Server.Accounts["Alice"].money);
			// Only the purchases Iron Armor and White Flag add to the owned keys, and the
			// remaining 200 gold is spent on the flag.
			Assert.Equal(new[] { 1, 3, 4, 9 }, game.Server.Accounts["Alice"].items.Keys);
		}
	}

	[Fact]
	public void J20_ClickingAnOwnedItemEquipsOrTakesItOff()
	{
		using (Game game = new Game())
		{
			// Key 2 is the Top Hat, given to Alice before login.
			game.Server.Accounts["Alice"].items[2] = 1;
			// Bob observes Alice's user variables from a separate connection.
			Opponent bob = game.Join("Bob");
			Shop shop = Open(game, "Alice");
			Assert.Equal(new[] { "hat_selected", "hat", "shield_selected" }, new[] { Sprite("Pirate Hat"), Sprite("Top Hat"), Sprite("Basic Armor") });
			Program.Click(GameObject.Find("Top Hat"));
			game.Run(0.2f);
			Assert.Equal(new[] { "hat", "hat_selected" }, new[] { Sprite("Pirate Hat"), Sprite("Top Hat") });
			Assert.Equal("top_hat", Worn(shop.guiPlayer, "hat"));
			Assert.Equal("10", shop.defenceStats.text);
			// The hat variable carries the item key of the equipped hat.
			Assert.Equal(2, bob.Sfs.UserManager.GetUserByName("Alice").GetVariable("hat").GetIntValue());

			Program.Click(GameObject.Find("Basic Armor"));
			// Both clicks happen before a single Run, and clicking an equipped item takes it off.
			Program.Click(GameObject.Find("Top Hat"));
			game.Run(0.2f);
			Assert.Equal(new[] { "hat", "shield" }, new[] { Sprite("Top Hat"), Sprite("Basic Armor") });
			Assert.Equal("none", Worn(shop.guiPlayer, "hat"));
			Assert.Equal("0", shop.defenceStats.text);
			// With the armor removed, the body variable drops to 0.
			Assert.Equal(0, bob.Sfs.UserManager.GetUserByName("Alice").GetVariable("body").GetIntValue());
		}
	}

	[Fact]
	public void J21_TheStoreRefusesGoldPurchasesUnlessItPays()
	{
		using (Game game = new Game())
		{
			Shop shop = Open(game, "Alice");
			Assert.Equal(new[] { "bionauts50k", "bionauts100k", "bionauts200k", "bionauts500k" }, shop.productsOk.ConvertAll(p => p.identifier));
			Game.Do("Shop.Buy50000");
			Assert.Equal("Error: the store refused the purchase of bionauts50k", shop.message.label.text);
			Game.Do("Shop.Buy500000");
			game.Run(0.2f);
			Assert.StartsWith("Error: ", shop.message.label.text);
			// Refused purchases leave the starting 2000 gold unchanged on both the label and the
			// server.
			Assert.Equal("2000", shop.myGold.text);
			Assert.Equal(2000, game.Server.Accounts["Alice"].money);

			OuyaSDK.SetPayingForTest(true);
			Game.Do("Shop.Buy50000");
			game.Run(0.2f);
			// After paying is enabled, 2000 + 50000 = 52000.
			Assert.Equal("52000", shop.myGold.text);
			Game.Do("Shop.Buy100000");
			Game.Do("Shop.Buy200000");
			Game.Do("Shop.Buy500000");
			game.Run(0.2f);
			// 52000 + 100000 + 200000 + 500000 = 852000.
			Assert.Equal(852000, game.Server.Accounts["Alice"].money);
		}
	}

	[Fact]
	public void J22_LeavingTheShopReturnsToTheLobbyWithWhatWasDone()
	{
		using (Game game = new Game())
		{
			Open(game, "Alice");
			// The Pirate Hat starts equipped, so this click takes it off, and the lobby then shows
			// attack 0.
			Program.Click(GameObject.Find("Pirate Hat"));
			Game.Do("Shop.LeaveNow");
			game.Run(0.5f);
			Assert.Equal("lobby", Application.loadedLevelName);
			Assert.Equal("0", Game.Script<Lobby>().attackStats.text);
			OuyaSDK.SetPayingForTest(true);
			OuyaSDK.requestPurchase(new OuyaSDK.Purchasable("bionauts50k"));
			game.Run(0.2f);
			// A purchase requested after leaving the shop leaves the lobby gold at 2000.
			Assert.Equal("2000", Game.Script<Lobby>().myGold.text);
		}
	}

	[Fact]
	public void ALostConnectionInTheShopGoesBackToLogin()
	{
		using (Game game = new Game())
		{
			Open(game, "Alice");
			game.Server.Drop("Alice");
			game.Run(0.5f);
			// Dropping the connection returns the client to the login level within half a second.
			Assert.Equal("login", Application.loadedLevelName);
		}
	}
}
