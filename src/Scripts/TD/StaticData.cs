/*
 * Holds game-wide settings and shared client state as static members: store product IDs, level
 * names, the local player's profile, sync flags, item catalogs, chosen special items and the
 * scoring table. The item dictionaries add lookup by position over a cached array.
 * WrapRelevantVariables copies profile-related user variables into an SFSObject, and Projectile
 * reads GameScoring to price hits and kills.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using System.Collections.Generic;
using UnityEngine;
using System;
using com.galtetro.login;

public static class StaticData
{
	#region IN-APP PURCHASES
    /// <summary>
    /// These are const, so any branch on them is fixed at build time.
    /// </summary>
    public const bool isAmazon = false;
    public const bool isOUYA = true;
		
    /// <summary>
    /// Product identifiers for the coin packs and the doublekill purchase.
    /// </summary>
    public const string StoreKit50k = "50k";
    public const string StoreKit100k = "100k";
    public const string StoreKit200k = "200k";
    public const string StoreKit500k = "500k";

    public const string StoreKitDKA = "doublekill";

    public const int ITEM_COUNT = 6;

    public const string iTunesURL = "https://apps.example/app/id000000000";
	#endregion

    #region Levels scene scripts & textures
    public static Levels levels = new Levels();
    /// <summary>
    /// Display names of the levels, kept apart from the lower-case identifiers further down.
    /// </summary>
    public const string STR_DragonsLiar = "Dragons Liar";
    public const string STR_FerrisWheel = "Ferris Wheel";
    public const string STR_Medieval = "Medieval";
    public const string STR_Metropolis_Name = "Metropolis";
    public const string STR_RobinHood = "Robin Hood";
    public const string STR_SpaceShuttle = "Space Shuttle";
    public const string STR_ZenGarden = "Zen Garden";
    public const string STR_EmptyScene = "empty_scene";

    /// <summary>
    /// One entry per display name above, listed in reverse order.
    /// </summary>
    public enum GameLevel
    {
        Zen,
        Shuttle,
        Robin,
        Metropolis,
        Medieval,
        Ferris,
        Dragons
    }

    public enum GameType
    {
        FreeToAll,
        Team
    }
	#endregion
    
    #region User's variables
    /// <summary>
    /// Variable names that WrapRelevantVariables recognises. They are private, so other classes
    /// must use the literal strings.
    /// </summary>
    private const string STR_Glass = "glass";
    private const string STR_Head = "head";
    private const string STR_Body = "body";
    private const string STR_Flag = "flag";
    private const string STR_Weapon = "weapon";
    private const string STR_Ship = "ship";
    private const string STR_Hat = "hat";
    private const string STR_Level = "level";
    private const string STR_Xp = "xp";
    private const string STR_Money = "money";
	
    /// <summary>
    /// User class
    /// </summary>
    public class PlayerDescriptor
    {
        public string name { get; set; }

        public int money { get; set; }
        public int xp { get; set; }
        public int level { get; set; }

        public int hat { get; set; }
        public int ship { get; set; }
        public int weapon { get; set; }
        public int flag { get; set; }
        public int body { get; set; }
        public int head { get; set; }
        public int glass { get; set; }
        public int attackStat { get; set; }
        public int defenseStat { get; set; }
        public int lifeStat { get; set; }
        public int bungeStat { get; set; }
        public int coinsStat { get; set; }
        public int xpStat { get; set; }
    }
    /// <summary>
    /// The local player's profile; every field starts at its default.
    /// </summary>
    public static PlayerDescriptor me = new PlayerDescriptor();
    #endregion

    #region Progress bar
    /// <summary>
    /// Loading flags, all false at start.
    /// </summary>
    public static bool synced = false;
    public static bool myItemsSynced = false;
    public static bool allItemsSynced = false;
    public static bool levelsSynced = false;
    public static bool staticsSynced = false;
    #endregion

    #region Items
    static Dictionary<string, int> ex;
    public static bool isFacebookSSO = false;
    public static UserBaseData user;
    public static string FBemail = string.Empty;

    /// <summary>
    /// Sfs connection checker
    /// </summary>
    public static bool sfOk = false;
    public static bool isBillingOK = false;

    /// <summary>
    /// Item class
    /// </summary>
    public class item
    {
        public int id { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public int cost { get; set; }
        public int type { get; set; }
        public int attack { get; set; }
        public int defense { get; set; }
        public int life { get; set; }
        public int bunge { get; set; }
        public int coins { get; set; }
        public int xp { get; set; }
        public Material material { get; set; }
    }
    /// <summary>
    /// Dictionary of items by id that also allows lookup by position through an array of its
    /// values. The array is rebuilt whenever Count differs from the count at the last build.
    /// Positions follow the dictionary's enumeration order, not the ids.
    /// </summary>
    public class items : Dictionary<int, item>
    {
        private item[] list;
        private int lastList;
        public item GetItem(int idx)
        {
            if (list == null || lastList != this.Count)
            {
                lastList = this.Count;
                list = new item[this.Values.Count];
                this.Values.CopyTo(list, 0);
            }
            // An idx outside 0 to Count - 1 throws IndexOutOfRangeException.
            return list[idx];
        }
        /// <summary>
        /// Searches the cached array in order and returns the id of the first item with this image
        /// name, or 0 when none matches.
        /// </summary>
        public int GetItemIdByImageName(string name)
        {
            if (list == null || lastList != this.Count)
            {
                lastList = this.Count;
                list = new item[this.Values.Count];
                this.Values.CopyTo(list, 0);
            }
            for (var i = 0; i < list.Length; i++)
            {
                if (list[i].image == name)
                {
                    return list[i].id;
                }
            }
            return 0;
        }
    }
    /// <summary>
    /// This is the variable class that will contain all the items.
    /// </summary>
    public static items allItems = new items();

    /// <summary>
    /// Owned items. GetItem returns the key at a given position, using the same cached-array scheme
    /// as items.
    /// </summary>
    public class myItems : Dictionary<int, int>
    {
        private int[] list;
        private int lastList;
        public int GetItem(int idx)
        {
            if (list == null || lastList != this.Count)
            {
                lastList = this.Count;
                list = new int[this.Keys.Count];
                this.Keys.CopyTo(list, 0);
            }
            return list[idx];
        }
    }
    public static myItems _myItems = new myItems();
    #endregion

    #region User vars to Sfs Vars
    /// <summary>
    /// Copies only the ten profile variables named above, read as ints, into a new SFSObject. Any
    /// other variable is skipped, and an empty list gives an empty object.
    /// </summary>
    public static ISFSObject WrapRelevantVariables(List<UserVariable> vars)
    {
        ISFSObject v = new SFSObject();
        for (int i = 0; i < vars.Count; i++)
        {
            switch (vars[i].Name)
            {
                case STR_Glass:
                    v.PutInt(STR_Glass, vars[i].GetIntValue());
                    break;
                case STR_Head:
                    v.PutInt(STR_Head, vars[i].GetIntValue());
                    break;
                case STR_Body:
                    v.PutInt(STR_Body, vars[i].GetIntValue());
                    break;
                case STR_Flag:
                    v.PutInt(STR_Flag, vars[i].GetIntValue());
                    break;
                case STR_Weapon:
                    v.PutInt(STR_Weapon, vars[i].GetIntValue());
                    break;
                case STR_Ship:
                    v.PutInt(STR_Ship, vars[i].GetIntValue());
                    break;
                case STR_Hat:
                    v.PutInt(STR_Hat, vars[i].GetIntValue());
                    break;
                case STR_Level:
                    v.PutInt(STR_Level, vars[i].GetIntValue());
                    break;
                case STR_Xp:
                    v.PutInt(STR_Xp, vars[i].GetIntValue());
                    break;
                case STR_Money:
                    v.PutInt(STR_Money, vars[i].GetIntValue());
                    break;

            }
        }
        return v;
    }
    #endregion

    #region Special items
    /// <summary>
    /// Three selection slots, all None until set.
    /// </summary>
    public static Specials[] specials = new Specials[3];
    public enum Specials
    {
        None,
        Bottle,
        MoreDamage,
        DoubleShot,
        ShotOneTwo,
        Bunge,
        Explode
    }
    /// <summary>
    /// Lines up index for index with Specials, seven entries each. For example, Specials.Bunge (5)
    /// maps to "item_bunge".
    /// </summary>
    public static string[] itemNames = new string[] { "item_empty", "item_bottle", "item_moredmg", "item_double", "item_onetwo", "item_bunge", "item_explode" };
    /// <summary>
    /// Three slots matching specials, all 0 by default.
    /// </summary>
    public static int[] itemSelectedIdx = new int[3];
    #endregion

    #region Patch Notes 03-6-2014
    /// <summary>
    /// Display labels for game modes and match sizes, plus lower-case level identifiers.
    /// </summary>
    public const string STR_FreeForAll = "Free For All";
    public const string STR_TeamDeathmatch = "Team Deathmatch";
	
    public const string STR_Dragons_lair = "dragons_lair";
    public const string STR_Feriss_wheel = "feriss_wheel";
    public const string STR_Medevil = "medevil";
    public const string STR_Metropolis = "metropolis";
    public const string STR_Robin_hood = "robin_hood";
    public const string STR_Space_shuttle = "space_shuttle";
    public const string STR_Zen_garden = "zen_garden";
    public const string STR_1Vs1 = "1 Vs 1";
    public const string STR_2Vs2 = "2 Vs 2";
    public const string STR_3Vs3 = "3 Vs 3";
    public static bool DoubleKill = false;
    /// <summary>
    /// As a static struct, every field stays 0 until the struct is assigned. Projectile adds
    /// GoodShot or PerfectShot to money on each hit, and Kill and XpKill on a kill.
    /// </summary>
    public static StaticGameValues GameScoring;
    public struct StaticGameValues
    {
        public int BaseDamage;
        public int BaseLife;
        public int XpWinVs3;
        public int XpWinVs2;
        public int XpWinVs1;
        public int XpTripleKill;
        public int XpDoubleKill;
        public int XpKill;
        public int WinVs3;
        public int WinVs2;
        public int WinVs1;
        public int TripleKill;
        public int DoubleKill;
        public int Kill;
        public int HighAngleBonus;
        public int UltraHighAngleBonus;
        public int GoodShot;
        public int PerfectShot;
    }
    #endregion

    public static bool IsMyTurn { get; set; }
}
