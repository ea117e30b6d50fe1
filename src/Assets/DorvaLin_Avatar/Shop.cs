/*
 * Runs the shop scene. It reads the player's equipment, gold and XP from SmartFox user variables
 * into StaticData.me and shows the item catalogue in four panels, filtered by item type. The
 * player can try an item on and buy it with gold, and owned items appear in a grid where a click
 * equips or unequips them. Server replies are dispatched by command name in OnExtensionResponse,
 * which rebuilds StaticData.allItems, StaticData.levels or StaticData._myItems and refreshes the
 * panels and grid. Coin packs go through OuyaSDK, whose purchase listener adds gold and reports
 * the new total with UpdateMoney. Awake needs an open connection, and panels stay untouched until
 * Start clears noGo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;
using Sfs2X.Core;
using Sfs2X.Logging;
using UnityEngine;

public class Shop : MonoBehaviour {

    /// <summary>
    /// These strings are used as user variable names, extension command names, SFSObject field keys
    /// and sprite names; renaming one changes what the client sends or which sprite is shown.
    /// </summary>
    private const string STR_Hat = "hat";

    private const string STR__selected = "_selected";

    private const string STR_Shield = "shield";

    private const string STR_Glases = "glases";

    private const string STR_Flag = "flag";

    private const string STR_Message = "message";

    private const string STR_SFSDEBUG = "[SFS DEBUG] ";

    private const string STR_Slash = "/";

    private const string STR_Heart = "heart";

    private const string STR_Xp = "xp";

    private const string STR_Coin = "coin";

    private const string STR_Shovel = "shovel";

    private const string STR_empty = "empty";

    private const string STR__icon = "_icon";

    private const string STR_Canon = "canon";

    private const string STR_Money = "money";

    private const string STR_Lobby = "lobby";

    private const string STR_ItemAdded = "ItemAdded";

    private const string STR_NotEnoughGold = "Not enough gold!";

    private const string STR_Body = "body";

    private const string STR_Glass = "glass";

    private const string STR_Head = "head";

    private const string STR_Ship = "ship";

    private const string STR_Weapon = "weapon";

    private const string STR_Id = "id";

    private const string STR_Login = "login";

    private const string STR_Cmd = "cmd";

    private const string STR_Params = "params";

    private const string STR_GetItems = "getItems";

    private const string STR_Data = "data";

    private const string STR_MyItems = "myItems";

    private const string STR_Levels = "levels";

    private const string STR_Desc = "desc";

    private const string STR_Min = "min";

    private const string STR_Max = "max";

    private const string STR_AllItems = "allItems";

    private const string STR_Attack = "attack";

    private const string STR_Bunge = "bunge";

    private const string STR_Coins = "coins";

    private const string STR_Cost = "cost";

    private const string STR_Defense = "defense";

    private const string STR_Image = "image";

    private const string STR_Life = "life";

    private const string STR_Type = "type";

    private const string STR_Startup = "startup";

    /// <summary>
    /// Command name of the keep-alive request that FixedUpdate sends with an empty payload.
    /// </summary>
    private const string STR_Ka = "ka";

    /// <summary>
    /// The four category toggles read by Filters. Each Set*Filter method releases the other three,
    /// so only the clicked category can stay pressed.
    /// </summary>
    public UIImageStateButton FilterHat;

    public UIImageStateButton FilterGlass;

    public UIImageStateButton FilterArmor;

    public UIImageStateButton FilterFlag;

    public UIGrid itemsGrid;

    public GameObject userItemPrefab;

    /// <summary>
    /// One entry per visible shop slot. The code indexes entries 0 to 3 together with itemIdx, so
    /// four panels are expected.
    /// </summary>
    public Shop.PanelStructure[] panels;

    public GameObject guiPlayer;

    public GameObject guiPlayerTryItOn;

    public AvatarManager avatarManager;

    public UILabel attackStats;

    public UILabel defenceStats;

    public UILabel lifeStats;

    public UILabel bungeStats;

    public UILabel coinsStats;

    public UILabel xpStats;

    public Renderer glass1;

    public Renderer flag1;

    public Renderer body1;

    public Renderer hat1;

    public UILabel itemToTryName;

    public UILabel attackStats1;

    public UILabel defenceStats1;

    public UILabel lifeStats1;

    public UILabel bungeStats1;

    public UILabel coinsStats1;

    public UILabel xpStats1;

    public MessageGUI message;

    public UILabel myXP;

    public UILabel myGold;

    public UILabel myGoldB;

    public UILabel myName;

    public UISprite myLevelIcon;

    public TweenPosition buyCoins;

    public TweenPosition buyItemPnl;

    public NGUIFading fading;

    /// <summary>
    /// Item ids that pass the current filter, in catalogue order. Filters sets it before any panel
    /// is filled, and SetPanel, BuyThis, SetupUser(true) and the carousel methods index it through
    /// itemIdx.
    /// </summary>
    private int[] activeItems;

    private SmartFox smartFox;

    private bool isCreating;

    private float timer;

    private StaticData.GameLevel crType;

    private int roomIdx;

    /// <summary>
    /// Seconds added up in FixedUpdate since the last keep-alive request.
    /// </summary>
    private float kaTime;

    /// <summary>
    /// Panel (0 to 3) picked by Pnl1 to Pnl4. It selects which itemIdx entry BuyThis and the try-on
    /// view use.
    /// </summary>
    private int selectedPnl;

    private List<Room> RoomList = new List<Room>();

    private List<RoomDescriptor> roomListComplete = new List<RoomDescriptor>();

    /// <summary>
    /// For each panel, the position in activeItems it shows, or -1 when the panel is blank. A -1
    /// makes Pnl1 to Pnl4 and CRLeft/CRRight skip that panel.
    /// </summary>
    private int[] itemIdx = new int[4];

    private int[] currentItems;

    /// <summary>
    /// Equipment slots saved when try-on starts, so BackToShop can put them back.
    /// </summary>
    private Shop.PrevStatus prevStatus = default(Shop.PrevStatus);

    /// <summary>
    /// The listener instances are kept in fields so OnDisable can unregister the same objects that
    /// Awake registered.
    /// </summary>
    private Shop.PurchaseListener pl;

    private Shop.ProductsListener prL;

    /// <summary>
    /// Busy flag for SetUserItems. A second run waits frame by frame until the current rebuild of
    /// the grid finishes.
    /// </summary>
    private bool nonOk;

    /// <summary>
    /// Blocks SetPanel until Start has run, so panels are not filled before activeItems exists.
    /// </summary>
    private bool noGo = true;

    // a product represents an in-app purchase item.
    [HideInInspector]
    public List<OuyaSDK.Purchasable> itemsOk = new List<OuyaSDK.Purchasable>();

    /// <summary>
    /// Replaced by ProductsListener with the product list returned for the request made in Start.
    /// </summary>
    [HideInInspector]
    public List<OuyaSDK.Product> productsOk = new List<OuyaSDK.Product>();

    // store the current instance so that it is accessible through the static property.
    public static Shop Instance {
        // Set in Awake only when a SmartFox connection exists. Both OuyaSDK listener classes reach
        // the scene through it.
        get;
        set;
    }

    /// <summary>
    /// Drops every SmartFox handler before disconnecting, so no handler of this scene runs during
    /// shutdown.
    /// </summary>
    private void OnApplicationQuit() {
        this.smartFox.RemoveAllEventListeners();
        this.smartFox.Disconnect();
    }

    /// <summary>
    /// When Awake found no connection, smartFox is null and nothing is done here.
    /// </summary>
    private void FixedUpdate() {
        if (this.smartFox == null) return;
        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so kaTime counts scene time.
        // After 15 seconds a keep-alive goes out and the counter restarts at zero.
        this.kaTime += Time.deltaTime;

        if (this.kaTime >= 15f)
        {
            this.kaTime = 0f;
            this.smartFox.Send(new ExtensionRequest(Shop.STR_Ka, new SFSObject(), null, false));
        }

        // Dispatches queued SmartFox events, which calls the listeners added in Awake (connection
        // lost, extension responses, user variable updates, log) on this thread.
        this.smartFox.ProcessEvents();
    }

    private void Awake() {

        // The OuyaSDK listeners are registered before the connection check, so they stay
        // registered even when the scene is about to leave for startup.
        pl = new PurchaseListener();
        prL = new ProductsListener();

        OuyaSDK.registerGetProductsListener(prL);
        OuyaSDK.registerPurchaseListener(pl);

        // The shared connection must already be set up. Otherwise the startup scene loads and
        // smartFox stays null, which FixedUpdate and Start check for.
        if (SmartFoxConnection.IsInitialized)
        {
            this.smartFox = SmartFoxConnection.Connection;
        }
        else
        {
            Application.LoadLevel(Shop.STR_Startup);
            return;
        }

        // Replies and variable changes from the server reach this scene only through these
        // handlers; UnregisterSFSSceneCallbacks removes them again.
        this.smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, new EventListenerDelegate(this.OnConnectionLost));
        this.smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, new EventListenerDelegate(this.OnExtensionResponse));
        this.smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, new EventListenerDelegate(this.OnUserVarsUpdate));
        this.smartFox.AddLogListener(LogLevel.DEBUG, new EventListenerDelegate(this.OnDebugMessage));

        Shop.Instance = this;

    }

    private void OnDisable() {
        OuyaSDK.unregisterPurchaseListener(pl);
        OuyaSDK.unregisterGetProductsListener(prL);
    }

    /// <summary>
    /// Stores the billing support flag in StaticData for other scenes to read.
    /// </summary>
    private void billingSupportedEvent(bool isSupported) {
        StaticData.isBillingOK = isSupported;
    }

    /// <summary>
    /// Maps a product id to a gold amount. An id that matches none of the four adds nothing, but
    /// UpdateMoney still sends the unchanged total. For example, "100k" raises 20000 gold to 120000
    /// before the send.
    /// </summary>
    private void purchaseSucceededEvent(string productId, string developerPayload) {

        if (productId == "50k")
            StaticData.me.money += 50000;

        else if (productId == "100k")
            StaticData.me.money += 100000;

        else if (productId == "200k")
            StaticData.me.money += 200000;

        else if (productId == "500k")
            StaticData.me.money += 500000;

        UpdateMoney();
    }

    /// <summary>
    /// Both cancel and failure only inform the player: a message plus the error sound, with no
    /// change to gold.
    /// </summary>
    private void purchaseCancelledEvent(string productId, string developerPayload) {
        this.message.Message("Purchase cancelled");
        AudioController.Play("error");
    }

    private void purchaseFailedEvent(string productId, string developerPayload) {
        this.message.Message("Purchase failed");
        AudioController.Play("error");
    }

    private void Start() {	
        if (this.smartFox == null) return;
        // The purchasable list is rebuilt from OuyaGameObject's ids each time the scene starts.
        // The reply to requestProductList arrives in ProductsListener.
        EtceteraAndroid.hideProgressDialog();

        itemsOk.Clear();
        foreach (string item in OuyaGameObject.Singleton.Purchasables) {
            itemsOk.Add(new OuyaSDK.Purchasable(item));
        }

        OuyaSDK.requestProductList(itemsOk);

        AudioController.PlayMusicPlaylist();

        // Asks the server for item data; the replies come back through OnExtensionResponse.
        this.smartFox.Send(new ExtensionRequest(Shop.STR_GetItems, new SFSObject(), null, false));

        // Loads StaticData.me from the user variables before anything is drawn, since DisplayUser
        // and UpdateStats read only StaticData.me.
        this.SetupUser(false);
        this.DisplayUser(false);
        // noGo must be cleared before Filters, or every SetPanel call it makes would return at
        // once and the panels would stay stale.
        this.noGo = false;
        this.Filters();
        for (int i = 0; i < 4; i++) {
            this.SetPanel(i, i);
        }
        // Builds the owned-item grid as a coroutine, because it waits between destroying old
        // entries and laying out new ones.
        StartCoroutine(this.SetUserItems());
    }

    /// <summary>
    /// Called by the hat toggle. The other three categories are released and the panels rebuilt
    /// from the new button states.
    /// </summary>
    public void SetHatFilter() {
        this.FilterArmor.SetNotPressed();
        this.FilterGlass.SetNotPressed();
        this.FilterFlag.SetNotPressed();
        this.Filters();
    }

    public void SetArmorFilter() {
        this.FilterHat.SetNotPressed();
        this.FilterGlass.SetNotPressed();
        this.FilterFlag.SetNotPressed();
        this.Filters();
    }

    public void SetGlassesFilter() {
        this.FilterHat.SetNotPressed();
        this.FilterArmor.SetNotPressed();
        this.FilterFlag.SetNotPressed();
        this.Filters();
    }

    public void SetFlagFilter() {
        this.FilterHat.SetNotPressed();
        this.FilterArmor.SetNotPressed();
        this.FilterGlass.SetNotPressed();
        this.Filters();
    }

    /// <summary>
    /// Builds activeItems from the pressed categories. Type 1 is hats, 2 armour, 3 glasses, 4
    /// flags, and armour appears only when its cost is above zero. For example, with hats pressed
    /// and allItems holding id 5 (type 1), 7 (type 2) and 9 (type 1), activeItems becomes [5, 9].
    /// Panels 0 and 1 then show 5 and 9, and panels 2 and 3 are blanked.
    /// </summary>
    public void Filters() {
        List<int> itemToDisplay = new List<int>();
        this.activeItems = null;
        for (int i = 0; i < StaticData.allItems.Count; i++) {
            StaticData.item item = StaticData.allItems.GetItem(i);
            if (item.type == 1 && this.FilterHat.state == ButtonState.Pressed)
                itemToDisplay.Add(item.id);
            else if (item.type == 2 && item.cost > 0 && this.FilterArmor.state == ButtonState.Pressed)
                itemToDisplay.Add(item.id);
            else if (item.type == 3 && this.FilterGlass.state == ButtonState.Pressed)
                itemToDisplay.Add(item.id);
            else if (item.type == 4 && this.FilterFlag.state == ButtonState.Pressed)
                itemToDisplay.Add(item.id);
        }

        // Every panel restarts at the first filtered item, so the carousel position resets
        // whenever the filter changes.
        this.activeItems = itemToDisplay.ToArray();
        for (int j = 0; j < 4; j++) {
            this.SetPanel(j, j);
        }
    }

    /// <summary>
    /// StartCoroutine runs this up to the first yield, so nonOk is already true when a later call
    /// arrives; that call waits here until the flag is cleared.
    /// </summary>
    public IEnumerator SetUserItems() {
        while (this.nonOk) {
            yield return null;
        }

        this.nonOk = true;
        // Object.Destroy removes the children only at the end of the frame, and the 0.1 s wait
        // below lets them go before the new entries are added.
        for (int i = 0; i < this.itemsGrid.transform.childCount; i++) {
            UnityEngine.Object.Destroy(this.itemsGrid.transform.GetChild(i).gameObject);
        }
        yield return new WaitForSeconds(0.1f);
        // One grid entry per owned item. _myItems.GetItem(i) supplies the item id, which is looked
        // up in allItems for the name, type and id.
        for (int i = 0; i < StaticData._myItems.Count; i++) {
            GameObject newItem = UnityEngine.Object.Instantiate(this.userItemPrefab) as GameObject;
            newItem.transform.parent = this.itemsGrid.transform;
            newItem.transform.localScale = Vector3.one;
            newItem.transform.localPosition = new Vector3(0f, 0f, -8f);
            newItem.GetComponent<UIDragObject>().target = this.itemsGrid.transform;
            newItem.GetComponent<UIButtonMessage>().target = newItem;
            StaticData.item itemdata = StaticData.allItems[StaticData._myItems.GetItem(i)];
            newItem.GetComponent<UserItemSelect>().itemId = itemdata.id;
            UISprite sprite = newItem.GetComponentInChildren<UISprite>();
            newItem.GetComponentInChildren<UILabel>().text = itemdata.name;
            // The entry is named after the item so ItemClicked can find it again with FindChild.
            // Two owned items with the same name would make that lookup ambiguous.
            newItem.name = itemdata.name;
            // The equipped item of each slot gets the "_selected" sprite; types outside 1 to 4
            // keep the prefab's sprite.
            switch (itemdata.type) {
                case 1:
                    if (StaticData.me.hat != itemdata.id) {
                        sprite.spriteName = Shop.STR_Hat;
                    } else {
                        sprite.spriteName = "hat_selected";
                    }
                    break;
                case 2:
                    if (StaticData.me.body != itemdata.id) {
                        sprite.spriteName = Shop.STR_Shield;
                    } else {
                        sprite.spriteName = "shield_selected";
                    }
                    break;
                case 3:
                    if (StaticData.me.glass != itemdata.id) {
                        sprite.spriteName = Shop.STR_Glases;
                    } else {
                        sprite.spriteName = "glases_selected";
                    }
                    break;
                case 4:
                    if (StaticData.me.flag != itemdata.id) {
                        sprite.spriteName = Shop.STR_Flag;
                    } else {
                        sprite.spriteName = "flag_selected";
                    }
                    break;
            }
        }
        yield return new WaitForSeconds(0.1f);
        // After a second 0.1 s wait, UIGrid lays out the new children on its next update.
        this.itemsGrid.repositionNow = true;
        this.nonOk = false;
    }

    /// <summary>
    /// Toggles equipment for one slot. Clicking the equipped item sets the slot to 0, which the
    /// code treats as empty; clicking another item equips it and resets the sprite of the one it
    /// replaces. The slot variable is set on MySelf first and then all variables are sent, so
    /// SetupUser reads the new value back at once.
    /// </summary>
    public void ItemClicked(int id, UISprite sprite) {
        switch (StaticData.allItems[id].type) {
            case 1:
                if (StaticData.me.hat == id) {
                    // Zero is sent as the slot value to unequip, and it also stops the
                    // previous-item lookups elsewhere.
                    id = 0;
                    sprite.spriteName = Shop.STR_Hat;
                } else {
                    sprite.spriteName = "hat_selected";
                    // Only a non-zero previous id has a grid entry whose sprite needs resetting.
                    if (StaticData.me.hat != 0) {
                        this.itemsGrid.transform.FindChild(StaticData.allItems[StaticData.me.hat].name).gameObject.GetComponent<UserItemSelect>().mySprite.spriteName = Shop.STR_Hat;
                    }
                }
                this.smartFox.MySelf.SetVariable(new SFSUserVariable(Shop.STR_Hat, id));
                break;
            case 2:
                if (StaticData.me.body == id) {
                    id = 0;
                    sprite.spriteName = Shop.STR_Shield;
                } else {
                    sprite.spriteName = "shield_selected";
                    if (StaticData.me.body != 0) {
                        this.itemsGrid.transform.FindChild(StaticData.allItems[StaticData.me.body].name).gameObject.GetComponent<UserItemSelect>().mySprite.spriteName = Shop.STR_Shield;
                    }
                }
                this.smartFox.MySelf.SetVariable(new SFSUserVariable(Shop.STR_Body, id));
                break;
            case 3:
                if (StaticData.me.glass == id) {
                    id = 0;
                    sprite.spriteName = Shop.STR_Glases;
                } else {
                    sprite.spriteName = "glases_selected";
                    if (StaticData.me.glass != 0) {
                        this.itemsGrid.transform.FindChild(StaticData.allItems[StaticData.me.glass].name).gameObject.GetComponent<UserItemSelect>().mySprite.spriteName = Shop.STR_Glases;
                    }
                }
                this.smartFox.MySelf.SetVariable(new SFSUserVariable(Shop.STR_Glass, id));
                break;
            case 4:
                if (StaticData.me.flag == id) {
                    id = 0;
                    sprite.spriteName = Shop.STR_Flag;
                } else {
                    sprite.spriteName = "flag_selected";
                    if (StaticData.me.flag != 0) {
                        this.itemsGrid.transform.FindChild(StaticData.allItems[StaticData.me.flag].name).gameObject.GetComponent<UserItemSelect>().mySprite.spriteName = Shop.STR_Flag;
                    }
                }
                this.smartFox.MySelf.SetVariable(new SFSUserVariable(Shop.STR_Flag, id));
                break;
        }
        // Sends the full variable set, not only the changed slot.
        this.smartFox.Send(new SetUserVariablesRequest(this.smartFox.MySelf.GetVariables()));
        this.SetupUser(false);
        this.DisplayUser(false);
    }

    /// <summary>
    /// Fills panel panelIndex with activeItems[shopItemIndex], or blanks it and stores -1 when the
    /// index is past the end. Up to three stats fill slots 1 to 3 in a fixed order: attack, bunge,
    /// coins, defense, life, xp. Each stat skips if it is zero and otherwise takes the next free
    /// slot. For example, attack 5, defense 3, xp 2 gives canon 5, shield 3, xp 2; a fourth
    /// non-zero stat has no slot and is not shown.
    /// </summary>
    private void SetPanel(int shopItemIndex, int panelIndex) {
        if(this.noGo) {
            return;
        }
        StaticData.item item = null;
        int panelValuesLoaded = 0;

        // The blank branch resets all nine fields, so nothing from the previously shown item is
        // left behind.
        if(shopItemIndex >= this.activeItems.Length) {
            this.itemIdx[panelIndex] = -1;
            this.panels[panelIndex].costLabel.text = string.Empty;
            this.panels[panelIndex].itemName.text = string.Empty;
            this.panels[panelIndex].icon1.spriteName = "empty";
            this.panels[panelIndex].icon2.spriteName = "empty";
            this.panels[panelIndex].icon3.spriteName = "empty";
            this.panels[panelIndex].itemIcon.spriteName = "empty_icon";
            this.panels[panelIndex].value1.text = string.Empty;
            this.panels[panelIndex].value2.text = string.Empty;
            this.panels[panelIndex].value3.text = string.Empty;
            return;
        }

        // Passing activeItems.Length always takes the blank branch above, so this recursion runs
        // once and ends.
        this.SetPanel(this.activeItems.Length, panelIndex); // clear the last item's stats first
        item = StaticData.allItems[this.activeItems[shopItemIndex]];
        this.itemIdx[panelIndex] = shopItemIndex;
        this.panels[panelIndex].costLabel.text = item.cost.ToString();
        this.panels[panelIndex].itemIcon.spriteName = item.image + "_icon";
        this.panels[panelIndex].itemName.text = item.name;
        // Attack is checked first and can only land in slot 1.
        if(item.attack != 0) {
            panelValuesLoaded++;
            this.panels[panelIndex].icon1.spriteName = Shop.STR_Canon;
            this.panels[panelIndex].value1.text = item.attack.ToString();
        }
        if(item.bunge != 0) {
            // Bunge is checked second, so at most one slot is taken by then and only cases 0 and 1
            // can occur.
            switch(panelValuesLoaded) {
                case 0:
                    this.panels[panelIndex].icon1.spriteName = Shop.STR_Shovel;
                    this.panels[panelIndex].value1.text = item.bunge.ToString();
                    break;
                case 1:
                    this.panels[panelIndex].icon2.spriteName = Shop.STR_Shovel;
                    this.panels[panelIndex].value2.text = item.bunge.ToString();
                    break;
            }
            panelValuesLoaded++;
        }
        if(item.coins != 0) {
            switch(panelValuesLoaded) {
                case 0:
                    this.panels[panelIndex].icon1.spriteName = Shop.STR_Coin;
                    this.panels[panelIndex].value1.text = item.coins.ToString();
                    break;
                case 1:
                    this.panels[panelIndex].icon2.spriteName = Shop.STR_Coin;
                    this.panels[panelIndex].value2.text = item.coins.ToString();
                    break;
                case 2:
                    this.panels[panelIndex].icon3.spriteName = Shop.STR_Coin;
                    this.panels[panelIndex].value3.text = item.coins.ToString();
                    break;
            }
            panelValuesLoaded++;
        }
        if(item.defense != 0) {
            switch(panelValuesLoaded) {
                case 0:
                    this.panels[panelIndex].icon1.spriteName = Shop.STR_Shield;
                    this.panels[panelIndex].value1.text = item.defense.ToString();
                    break;
                case 1:
                    this.panels[panelIndex].icon2.spriteName = Shop.STR_Shield;
                    this.panels[panelIndex].value2.text = item.defense.ToString();
                    break;
                case 2:
                    this.panels[panelIndex].icon3.spriteName = Shop.STR_Shield;
                    this.panels[panelIndex].value3.text = item.defense.ToString();
                    break;
            }
            panelValuesLoaded++;
        }
        if(item.life != 0) {
            switch(panelValuesLoaded) {
                case 0:
                    this.panels[panelIndex].icon1.spriteName = Shop.STR_Heart;
                    this.panels[panelIndex].value1.text = item.life.ToString();
                    break;
                case 1:
                    this.panels[panelIndex].icon2.spriteName = Shop.STR_Heart;
                    this.panels[panelIndex].value2.text = item.life.ToString();
                    break;
                case 2:
                    this.panels[panelIndex].icon3.spriteName = Shop.STR_Heart;
                    this.panels[panelIndex].value3.text = item.life.ToString();
                    break;
            }
            panelValuesLoaded++;
        }
        // Xp is the last stat, so a zero value can end the method here.
        if (item.xp == 0) {
            return;
        }
        switch (panelValuesLoaded) {
            case 0:
                this.panels[panelIndex].icon1.spriteName = Shop.STR_Xp;
                this.panels[panelIndex].value1.text = item.xp.ToString();
                break;
            case 1:
                this.panels[panelIndex].icon2.spriteName = Shop.STR_Xp;
                this.panels[panelIndex].value2.text = item.xp.ToString();
                break;
            case 2:
                this.panels[panelIndex].icon3.spriteName = Shop.STR_Xp;
                this.panels[panelIndex].value3.text = item.xp.ToString();
                break;
        }
    }

    /// <summary>
    /// Sends the whole gold total from StaticData.me under "value", not a difference. Callers must
    /// change StaticData.me.money first.
    /// </summary>
    public void UpdateMoney() {
        ISFSObject data = new SFSObject();
        data.PutInt("value", StaticData.me.money);
        this.smartFox.Send(new ExtensionRequest(Shop.STR_Money, data));
    }

    /// <summary>
    /// The result arrives in PurchaseListener, which matches these identifiers to gold amounts.
    /// </summary>
    public void Buy500000() {
        OuyaSDK.requestPurchase(new OuyaSDK.Purchasable("bionauts500k"));
    }

    public void Buy50000() {
        OuyaSDK.requestPurchase(new OuyaSDK.Purchasable("bionauts50k"));
    }

    public void Buy100000() {
        OuyaSDK.requestPurchase(new OuyaSDK.Purchasable("bionauts100k"));
    }

    public void Buy200000()
    {
        OuyaSDK.requestPurchase(new OuyaSDK.Purchasable("bionauts200k"));
    }

    /// <summary>
    /// Handlers are removed before the scene changes, so server events do not reach this scene
    /// after it has started to leave.
    /// </summary>
    public void LeaveNow()
    {
        Resources.UnloadUnusedAssets();
        this.UnregisterSFSSceneCallbacks();
        this.fading.FadeOut();
        TransitionManager.Instance.LoadScene(Shop.STR_Lobby, true);
    }

    /// <summary>
    /// A blank panel (itemIdx -1) cannot be opened. Otherwise the panel is remembered, the buy
    /// panel tweens in and the item is put on for preview.
    /// </summary>
    public void Pnl1() {
        if (this.itemIdx[0] < 0)
            return;

        this.selectedPnl = 0;
        this.buyItemPnl.Play(true);
        this.SetupUser(true);
    }

    public void Pnl2() {
        if (this.itemIdx[1] < 0)
            return;

        this.selectedPnl = 1;
        this.buyItemPnl.Play(true);
        this.SetupUser(true);
    }

    public void Pnl3() {
        if (this.itemIdx[2] < 0)
            return;

        this.selectedPnl = 2;
        this.buyItemPnl.Play(true);
        this.SetupUser(true);
    }

    public void Pnl4() {
        if (this.itemIdx[3] < 0)
            return;

        this.selectedPnl = 3;
        this.buyItemPnl.Play(true);
        this.SetupUser(true);
    }

    /// <summary>
    /// Try-on changes only StaticData.me, never the user variables. After restoring the saved
    /// slots, SetupUser(false) reloads everything from those variables and DisplayUser redraws the
    /// avatar and stats without the previewed item.
    /// </summary>
    public void BackToShop()
    {
        StaticData.me.flag = this.prevStatus.flag;
        StaticData.me.glass = this.prevStatus.glasses;
        StaticData.me.body = this.prevStatus.armor;
        StaticData.me.hat = this.prevStatus.hat;
        this.SetupUser(false);
        this.DisplayUser(false);
        this.buyItemPnl.Play(false);
    }

    /// <summary>
    /// Reaches the item through the panel picked in Pnl1 to Pnl4. Owned items are refused.
    /// Otherwise the cost must not exceed the gold; for example, 500 gold buys an item costing 500
    /// and leaves 0.
    /// </summary>
    public void BuyThis()
    {
        StaticData.item item = StaticData.allItems[this.activeItems[this.itemIdx[this.selectedPnl]]];
        if (StaticData._myItems.ContainsKey(item.id))
        {
            this.message.Message("You own it already!");
            AudioController.Play("error");
            return;
        }
        if (StaticData.me.money >= item.cost)
        {
            // Gold is taken locally and the new total sent, then ItemAdded is sent. Its reply
            // makes OnExtensionResponse ask for the item lists again, which rebuilds the grid.
            StaticData.me.money -= item.cost;
            this.UpdateMoney();
            ISFSObject data = new SFSObject();
            data.PutInt(Shop.STR_Id, item.id);
            this.smartFox.Send(new ExtensionRequest(Shop.STR_ItemAdded, data, null, false));
            this.buyItemPnl.Play(false);
            return;
        }
        this.message.Message(Shop.STR_NotEnoughGold);
        AudioController.Play("error");
    }

    /// <summary>
    /// Copies the body, head, hat, glass, flag, weapon, ship, money and xp variables into
    /// StaticData.me, then derives the level from xp. With tryItOn, the four clothing slots are
    /// saved in prevStatus first, and the chosen item replaces its slot and paints the matching
    /// preview renderer.
    /// </summary>
    private void SetupUser(bool tryItOn)
    {
        StaticData.me.body = this.smartFox.MySelf.GetVariable(Shop.STR_Body).GetIntValue();
        StaticData.me.head = this.smartFox.MySelf.GetVariable(Shop.STR_Head).GetIntValue();
        StaticData.me.hat = this.smartFox.MySelf.GetVariable(Shop.STR_Hat).GetIntValue();
        StaticData.me.glass = this.smartFox.MySelf.GetVariable(Shop.STR_Glass).GetIntValue();
        StaticData.me.flag = this.smartFox.MySelf.GetVariable(Shop.STR_Flag).GetIntValue();

        StaticData.me.weapon = this.smartFox.MySelf.GetVariable(Shop.STR_Weapon).GetIntValue();
        StaticData.me.ship = this.smartFox.MySelf.GetVariable(Shop.STR_Ship).GetIntValue();

        StaticData.me.money = this.smartFox.MySelf.GetVariable(Shop.STR_Money).GetIntValue();

        StaticData.me.name = this.smartFox.MySelf.Name;
        StaticData.me.xp = this.smartFox.MySelf.GetVariable(Shop.STR_Xp).GetIntValue();
        
        StaticData.me.level = PlayerLevelManager.GetPlayerLevelByXP(StaticData.me.xp);
        if (tryItOn) {
            this.prevStatus.armor = StaticData.me.body;
            this.prevStatus.flag = StaticData.me.flag;
            this.prevStatus.glasses = StaticData.me.glass;
            this.prevStatus.hat = StaticData.me.hat;
            StaticData.item item = StaticData.allItems[this.activeItems[this.itemIdx[this.selectedPnl]]];
            // The material is loaded by the item's image name on first use and cached on the item.
            // It stays cached until an allItems reply replaces the catalogue entries.
            if (item.material == null) {
				item.material = Resources.Load(item.image) as Material;
            }
            this.itemToTryName.text = item.name;
            switch (item.type) {
                case 1:
                    this.hat1.material.CopyPropertiesFromMaterial(item.material);
                    StaticData.me.hat = item.id;
                    break;
                case 2:
                    this.body1.material.CopyPropertiesFromMaterial(item.material);
                    StaticData.me.body = item.id;
                    break;
                case 3:
                    this.glass1.material.CopyPropertiesFromMaterial(item.material);
                    StaticData.me.glass = item.id;
                    break;
                case 4:
                    this.flag1.material.CopyPropertiesFromMaterial(item.material);
                    StaticData.me.flag = item.id;
                    break;
            }
            // Redraws the avatars and stats with the previewed item, so the stat labels show what
            // the player would have when wearing it.
            this.DisplayUser(false);
            Resources.UnloadUnusedAssets();
            
        }
    }

    /// <summary>
    /// Copies the summed stats into the labels of the try-on panel.
    /// </summary>
    private void DisplayStatsPnlTryOn()
    {
        this.attackStats1.text = StaticData.me.attackStat.ToString();
        this.defenceStats1.text = StaticData.me.defenseStat.ToString();
        this.lifeStats1.text = StaticData.me.lifeStat.ToString();
        this.bungeStats1.text = StaticData.me.bungeStat.ToString();
        this.coinsStats1.text = StaticData.me.coinsStat.ToString();
        this.xpStats1.text = StaticData.me.xpStat.ToString();
    }

    /// <summary>
    /// Resets the six totals, then adds the stats of the body, hat, glass and flag items. Ids not
    /// in allItems, such as an empty slot 0, add nothing, and head, weapon and ship are not
    /// counted. For example, a body with attack 2 and defense 5 plus a hat with attack 1 gives
    /// attack 3 and defense 5.
    /// </summary>
    private void UpdateStats()
    {
        StaticData.me.attackStat = 0;
        StaticData.me.defenseStat = 0;
        StaticData.me.lifeStat = 0;
        StaticData.me.bungeStat = 0;
        StaticData.me.coinsStat = 0;
        StaticData.me.xpStat = 0;
        if (StaticData.allItems.ContainsKey(StaticData.me.body))
        {
            StaticData.me.attackStat += StaticData.allItems[StaticData.me.body].attack;
            StaticData.me.defenseStat += StaticData.allItems[StaticData.me.body].defense;
            StaticData.me.lifeStat += StaticData.allItems[StaticData.me.body].life;
            StaticData.me.bungeStat += StaticData.allItems[StaticData.me.body].bunge;
            StaticData.me.coinsStat += StaticData.allItems[StaticData.me.body].coins;
            StaticData.me.xpStat += StaticData.allItems[StaticData.me.body].xp;
        }
        if (StaticData.allItems.ContainsKey(StaticData.me.hat))
        {
            StaticData.me.attackStat += StaticData.allItems[StaticData.me.hat].attack;
            StaticData.me.defenseStat += StaticData.allItems[StaticData.me.hat].defense;
            StaticData.me.lifeStat += StaticData.allItems[StaticData.me.hat].life;
            StaticData.me.bungeStat += StaticData.allItems[StaticData.me.hat].bunge;
            StaticData.me.coinsStat += StaticData.allItems[StaticData.me.hat].coins;
            StaticData.me.xpStat += StaticData.allItems[StaticData.me.hat].xp;
        }
        if (StaticData.allItems.ContainsKey(StaticData.me.glass))
        {
            StaticData.me.attackStat += StaticData.allItems[StaticData.me.glass].attack;
            StaticData.me.defenseStat += StaticData.allItems[StaticData.me.glass].defense;
            StaticData.me.lifeStat += StaticData.allItems[StaticData.me.glass].life;
            StaticData.me.bungeStat += StaticData.allItems[StaticData.me.glass].bunge;
            StaticData.me.coinsStat += StaticData.allItems[StaticData.me.glass].coins;
            StaticData.me.xpStat += StaticData.allItems[StaticData.me.glass].xp;
        }
        if (StaticData.allItems.ContainsKey(StaticData.me.flag))
        {
            StaticData.me.attackStat += StaticData.allItems[StaticData.me.flag].attack;
            StaticData.me.defenseStat += StaticData.allItems[StaticData.me.flag].defense;
            StaticData.me.lifeStat += StaticData.allItems[StaticData.me.flag].life;
            StaticData.me.bungeStat += StaticData.allItems[StaticData.me.flag].bunge;
            StaticData.me.coinsStat += StaticData.allItems[StaticData.me.flag].coins;
            StaticData.me.xpStat += StaticData.allItems[StaticData.me.flag].xp;
        }
    }

    /// <summary>
    /// Gold labels are always refreshed; justGold stops after them. The full path also recomputes
    /// stats, sets the level icon and rebuilds both avatars when their objects are assigned.
    /// </summary>
    private void DisplayUser(bool justGold) {
        this.myGold.text = StaticData.me.money.ToString();
        this.myGoldB.text = StaticData.me.money.ToString();
        if (justGold)
        {
            return;
        }
        this.myXP.text = StaticData.me.xp.ToString();
        this.myName.text = StaticData.me.name;
        this.UpdateStats();
        this.myLevelIcon.spriteName = PlayerLevelManager.GetPlayerLevelIcon(StaticData.me.level);
        if (this.guiPlayer != null && this.avatarManager != null)
        {
            this.avatarManager.ModifyAvatar(this.guiPlayer, StaticData.me.body, StaticData.me.head, StaticData.me.flag, StaticData.me.glass, StaticData.me.hat, StaticData.me.weapon, StaticData.me.ship);
            if (this.guiPlayerTryItOn != null)
            {
                this.avatarManager.ModifyAvatar(this.guiPlayerTryItOn, StaticData.me.body, StaticData.me.head, StaticData.me.flag, StaticData.me.glass, StaticData.me.hat, StaticData.me.weapon, StaticData.me.ship);
                Resources.UnloadUnusedAssets();
            }
        }

        this.attackStats.text = StaticData.me.attackStat.ToString();
        this.defenceStats.text = StaticData.me.defenseStat.ToString();
        this.lifeStats.text = StaticData.me.lifeStat.ToString();
        this.bungeStats.text = StaticData.me.bungeStat.ToString();
        this.coinsStats.text = StaticData.me.coinsStat.ToString();
        this.xpStats.text = StaticData.me.xpStat.ToString();
        this.DisplayStatsPnlTryOn();
        Resources.UnloadUnusedAssets();
    }

    public void StartBuyCoins()
    {
        this.buyCoins.Play(true);
    }

    public void OffCoins()
    {
        this.buyCoins.Play(false);
    }

    /// <summary>
    /// Moves the carousel back. Panel 0 steps back one, wrapping to the last item; each later panel
    /// shows the item after the one just set on its left, wrapping to 0. For example, with 6 items,
    /// [0,1,2,3] becomes [5,0,1,2]. Blank panels are skipped and stay blank.
    /// </summary>
    public void CRLeft()
    {
        for (int i = 0; i < 4; i++)
        {
            int index = 0;
            if (this.itemIdx[i] < 0)
            {
                continue;
            }
            if (i == 0)
            {
                index = this.itemIdx[i] - 1;
                if (index < 0)
                {
                    index = this.activeItems.Length - 1;
                }
            }
            else
            {
                // itemIdx[i - 1] was already updated by SetPanel earlier in this loop, so each
                // panel follows its left neighbour's new position.
                index = this.itemIdx[i - 1] + 1;
                if (index >= this.activeItems.Length)
                {
                    index = 0;
                }
            }
            this.SetPanel(index, i);
        }
    }

    /// <summary>
    /// Moves the carousel forward with the same neighbour rule as CRLeft. For example, with 6
    /// items, [2,3,4,5] becomes [3,4,5,0]; with 3 items, [0,1,2,-1] becomes [1,2,0,-1].
    /// </summary>
    public void CRRight()
    {
        for (int i = 0; i < 4; i++)
        {
            int index = 0;
            if (this.itemIdx[i] < 0)
            {
                continue;
            }
            if (i == 0)
            {
                index = this.itemIdx[i] + 1;
                if (index >= this.activeItems.Length)
                {
                    index = 0;
                }
            }
            else
            {
                index = this.itemIdx[i - 1] + 1;
                if (index >= this.activeItems.Length)
                {
                    index = 0;
                }
            }
            this.SetPanel(index, i);
        }
    }

    /// <summary>
    /// A dropped connection sends the player to the login scene after removing this scene's
    /// handlers.
    /// </summary>
    public void OnConnectionLost(BaseEvent evt) {
        Resources.UnloadUnusedAssets();
        this.UnregisterSFSSceneCallbacks();
        this.fading.FadeOut();
        TransitionManager.Instance.LoadScene(Shop.STR_Login, true);
    }

    /// <summary>
    /// Registered in Awake for DEBUG-level log events and removed by UnregisterSFSSceneCallbacks.
    /// </summary>
    public void OnDebugMessage(BaseEvent evt) {
        string message = (string)evt.Params[Shop.STR_Message];
    }

    /// <summary>
    /// Any change to user variables reloads StaticData.me and redraws, so labels and avatar follow
    /// what the server holds.
    /// </summary>
    public void OnUserVarsUpdate(BaseEvent evt)
    {
        this.SetupUser(false);
        this.DisplayUser(false);
    }

    /// <summary>
    /// Handles four commands, all other commands are ignored. ItemAdded asks for the item lists
    /// again; allItems rebuilds the catalogue; levels rebuilds the level table; myItems rebuilds
    /// the owned items.
    /// </summary>
    public void OnExtensionResponse(BaseEvent evt) {
        string cmd = (string)evt.Params[Shop.STR_Cmd];
        SFSObject sfsobject = (SFSObject)evt.Params[Shop.STR_Params];
        if (cmd != null) {
            if (!(cmd == Shop.STR_MyItems)) {
                if (cmd != Shop.STR_Levels) {
                    if (cmd != Shop.STR_AllItems) {
                        if (cmd != Shop.STR_ItemAdded) {
                            return;
                        }
                        // After a purchase, the owned list is requested again instead of edited
                        // locally; its reply rebuilds the grid through the myItems branch.
                        this.smartFox.Send(new ExtensionRequest(Shop.STR_GetItems, new SFSObject(), null, false));
                    } else {
                        // The catalogue is cleared and refilled from the reply. The item name
                        // comes from the "desc" field, and material is reset so try-on loads it
                        // again.
                        ISFSArray data = sfsobject.GetSFSArray(Shop.STR_Data);
                        StaticData.allItems.Clear();
                        for (int i = 0; i < data.Count; i++) {
                            ISFSObject dataObj = data.GetSFSObject(i);
                            StaticData.item item = new StaticData.item();
                            item.attack = dataObj.GetInt(Shop.STR_Attack);
                            item.bunge = dataObj.GetInt(Shop.STR_Bunge);
                            item.coins = dataObj.GetInt(Shop.STR_Coins);
                            item.cost = dataObj.GetInt(Shop.STR_Cost);
                            item.defense = dataObj.GetInt(Shop.STR_Defense);
                            item.id = dataObj.GetInt(Shop.STR_Id);
                            item.image = dataObj.GetUtfString(Shop.STR_Image);
                            item.life = dataObj.GetInt(Shop.STR_Life);
                            item.name = dataObj.GetUtfString(Shop.STR_Desc);
                            item.type = dataObj.GetInt(Shop.STR_Type);
                            item.xp = dataObj.GetInt(Shop.STR_Xp);
                            item.material = null;
                            StaticData.allItems.Add(item.id, item);
                        }
                    }
                } else {
                    // Levels are refilled by id, then the user is reloaded so the level icon is
                    // derived from the new table.
                    ISFSArray data = sfsobject.GetSFSArray(Shop.STR_Data);
                    StaticData.levels.Clear();
                    for (int i = 0; i < data.Count; i++) {
                        ISFSObject dataObj = data.GetSFSObject(i);
                        LevelDescriptor newR = new LevelDescriptor();
                        newR.id = dataObj.GetInt(Shop.STR_Id);
                        newR.desc = dataObj.GetUtfString(Shop.STR_Desc);
                        newR.min = dataObj.GetInt(Shop.STR_Min);
                        newR.max = dataObj.GetInt(Shop.STR_Max);
                        StaticData.levels.Add(newR.id, newR);
                    }
                    this.SetupUser(false);
                    this.DisplayUser(false);
                }
            } else {
                // Owned items are stored as id to the "qta" value. Filters then refreshes the
                // panels and the grid is rebuilt.
                ISFSArray data = sfsobject.GetSFSArray(Shop.STR_Data);
                StaticData._myItems.Clear();
                for (int i = 0; i < data.Count; i++) {
                    ISFSObject dataObj = data.GetSFSObject(i);
                    StaticData._myItems.Add(dataObj.GetInt(Shop.STR_Id), dataObj.GetInt("qta"));
                }
				
                this.Filters();
                StartCoroutine(this.SetUserItems());
            }
        }
    }

    /// <summary>
    /// Called before every scene change so this scene's SmartFox handlers do not fire after it is
    /// gone.
    /// </summary>
    private void UnregisterSFSSceneCallbacks() {
        this.smartFox.RemoveAllEventListeners();
        this.smartFox.RemoveLogListener(LogLevel.DEBUG, new EventListenerDelegate(this.OnDebugMessage));
    }

    // this holds all infos in a panel.
    [Serializable]
    public class PanelStructure
    {
        /// <summary>
        /// Shows the item's image name with "_icon", or "empty_icon" when the panel is blank.
        /// </summary>
        public UISprite itemIcon;

        public UILabel itemName;

        /// <summary>
        /// icon1 to icon3 pair with value1 to value3 by number. SetPanel fills these pairs in order
        /// for up to three non-zero stats.
        /// </summary>
        public UISprite icon1;

        public UISprite icon2;

        public UISprite icon3;

        public UILabel value1;

        public UILabel value2;

        public UILabel value3;

        public UILabel costLabel;
    }

    /// <summary>
    /// Registered in Awake and unregistered in OnDisable. It reaches the scene through
    /// Shop.Instance, which exists only after Awake found a connection.
    /// </summary>
    private class PurchaseListener : OuyaSDK.IPurchaseListener {
        public void OuyaPurchaseOnSuccess(OuyaSDK.Product product) {
            // Only these four exact identifiers add gold. The total is sent with UpdateMoney in
            // any case.
            if (product.identifier == "bionauts50k")
                StaticData.me.money += 50000;
            else if (product.identifier == "bionauts100k")
                StaticData.me.money += 100000;
            else if (product.identifier == "bionauts200k")
                StaticData.me.money += 200000;
            else if (product.identifier == "bionauts500k")
                StaticData.me.money += 500000;
            Shop.Instance.UpdateMoney();
        }

        public void OuyaPurchaseOnFailure(int errorCode, string errorMessage) {
            Shop.Instance.message.Message("Error: " + errorMessage);
        }
    }

    private class ProductsListener : OuyaSDK.IGetProductsListener {
        /// <summary>
        /// Replaces the shop's product list with the reply and logs the count and each identifier.
        /// </summary>
        public void OuyaGetProductsOnSuccess(List<OuyaSDK.Product> products) {

            Shop.Instance.productsOk = products;

            Debug.Log("**** Ricevuti i prodotti: " + products.Count);
            foreach (OuyaSDK.Product item in products) {
                Debug.Log("   * Ricevuto ID: " + item.identifier);
            }
        }

        public void OuyaGetProductsOnFailure(int errorCode, string errorMessage) {
            Shop.Instance.message.Message("Error: " + errorMessage);
        }
    }

    // backup struct fr user default stats in case of user aborting purchase.
    public struct PrevStatus {

        /// <summary>
        /// Holds the body slot id, matching StaticData.me.body; glasses holds the glass slot.
        /// </summary>
        public int armor;

        public int hat;

        public int flag;

        public int glasses;
    }
}
