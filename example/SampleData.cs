// The example's sample data for the server stand-in: a catalogue with items of each type,
// thirteen player levels, the scoring values and two accounts.
using Sfs2X.Entities.Data;
using SmartFoxServer;

public static class SampleData
{
	// Where the Login scene's settings point: this machine.
	public const string Host = "127.0.0.1";
	public const int Port = 9933;

	public static Server NewServer()
	{
		Server server = new Server(Host, Port);
		server.Items = Items();

		server.Levels = new SFSArray();
		// Each entry is the lowest xp of a level, in ascending order. A level's max is the next
		// entry minus one, and the last level's max is 99999. For example, level 3 covers 300 to
		// 599, so Alice's 350 xp falls in level 3.
		int[] mins = new int[] { 0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600, 4500, 5500, 6600, 7800 };
		for (int i = 0; i < mins.Length; i++)
		{
			SFSObject level = new SFSObject();
			level.PutInt("id", i + 1);
			level.PutUtfString("desc", "Level " + (i + 1));
			level.PutInt("min", mins[i]);
			level.PutInt("max", i + 1 < mins.Length ? mins[i + 1] - 1 : 99999);
			server.Levels.AddSFSObject(level);
		}

		server.Scoring = new SFSObject();
		string[] names = new string[] { "BaseDamage", "BaseLife", "XpWinVs3", "XpWinVs2", "XpWinVs1", "XpTripleKill", "XpDoubleKill", "XpKill", "WinVs3", "WinVs2", "WinVs1", "TripleKill", "DoubleKill", "Kill", "HighAngleBonus", "UltraHighAngleBonus", "GoodShot", "PerfectShot" };
		// Values pair with names by index. The loop counts names, so a shorter values array would
		// throw IndexOutOfRangeException, and extra values would be ignored.
		int[] values = new int[] { 10, 100, 40, 30, 20, 30, 20, 10, 400, 300, 200, 300, 200, 100, 20, 50, 10, 30 };
		for (int i = 0; i < names.Length; i++)
			server.Scoring.PutInt(names[i], values[i]);

		Account alice = new Account();
		alice.money = 2000;
		alice.xp = 350;
		alice.body = 3;
		alice.hat = 1;
		// The items dictionary is keyed by catalogue id, so Alice starts holding ids 1 (Pirate
		// Hat) and 3 (Basic Armor).
		alice.items[1] = 1;
		alice.items[3] = 1;
		server.Accounts["Alice"] = alice;
		// Bob gets no items, body or hat here, so he keeps whatever Account's defaults are.
		Account bob = new Account();
		bob.money = 800;
		bob.xp = 50;
		server.Accounts["Bob"] = bob;
		return server;
	}

	// The catalogue, whose images are also the items' art.
	public static SFSArray Items()
	{
		SFSArray items = new SFSArray();
		// id, desc, image, cost, type (1 hat, 2 armor, 3 glasses, 4 flag), attack, defense, life, bunge, coins, xp
		AddItem(items, 1, "Pirate Hat", "pirate_hat", 500, 1, 5, 0, 0, 0, 0, 0);
		AddItem(items, 2, "Top Hat", "top_hat", 900, 1, 0, 5, 0, 0, 5, 0);
		AddItem(items, 3, "Basic Armor", "basic_armor", 0, 2, 0, 5, 0, 0, 0, 0);
		AddItem(items, 4, "Iron Armor", "iron_armor", 1500, 2, 0, 20, 10, 0, 0, 0);
		AddItem(items, 5, "Golden Armor", "golden_armor", 5000, 2, 10, 30, 20, 0, 0, 0);
		AddItem(items, 6, "Sun Glasses", "sun_glasses", 300, 3, 5, 0, 0, 10, 0, 0);
		AddItem(items, 7, "Goggles", "goggles", 700, 3, 0, 0, 0, 20, 0, 10);
		AddItem(items, 8, "Jolly Roger", "jolly_roger", 400, 4, 10, 0, 0, 0, 0, 5);
		AddItem(items, 9, "White Flag", "white_flag", 200, 4, 0, 0, 5, 0, 5, 0);
		return items;
	}

	/// <summary>
	/// The arguments follow the column order listed in Items, and every stat goes in as an int
	/// under its own key.
	/// </summary>
	static void AddItem(SFSArray items, int id, string desc, string image, int cost, int type, int attack, int defense, int life, int bunge, int coins, int xp)
	{
		SFSObject item = new SFSObject();
		item.PutInt("id", id);
		item.PutUtfString("desc", desc);
		item.PutUtfString("image", image);
		item.PutInt("cost", cost);
		item.PutInt("type", type);
		item.PutInt("attack", attack);
		item.PutInt("defense", defense);
		item.PutInt("life", life);
		item.PutInt("bunge", bunge);
		item.PutInt("coins", coins);
		item.PutInt("xp", xp);
		items.AddSFSObject(item);
	}
}
