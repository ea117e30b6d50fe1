/*
 * Runs the lobby scene of a SmartFox multiplayer game. Awake takes the shared connection, or sends
 * the player back to the startup scene if there is none. It then subscribes to room, chat and
 * buddy events and joins the lobby room. Start copies the player's user variables into
 * StaticData.me, shows their stats and avatar, and fills a two-slot room browser and a user list.
 * Server events keep roomListComplete and the user list current, while UI callbacks create rooms,
 * join the room in either slot, chat, and add or remove friends. FixedUpdate pumps queued SmartFox
 * events through ProcessEvents, and every scene change first removes all listeners from the shared
 * connection.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System.Collections.Generic;
using UnityEngine;

public class Lobby : MonoBehaviour {
	/// <summary>
	/// Key in a public-message event's params that holds the message text; OnPublicMessage compares
	/// that text with "chat".
	/// </summary>
	private const string STR_Message = "message";
	private const string STR_SFSDEBUG = "[SFS DEBUG] ";
	private const string STR_Slash = "/";

	/// <summary>
	/// Assigned in Awake, giving a static handle to the most recently awakened lobby.
	/// </summary>
	public static Lobby Instance;



    /// <summary>
    /// Snapshot of the client's room list, replaced on every SetupRoomList call;
    /// CheckIfWeHaveThisRoom reads it by index, so it has to be refreshed before that check runs.
    /// </summary>
    private List<Sfs2X.Entities.Room> RoomList = new List<Sfs2X.Entities.Room>();	// cache for the rooms
	
	/// <summary>
	/// Rooms accepted for display, in the order they were found; roomIdx, leftRoom and rightRoom
	/// all index into this list.
	/// </summary>
	private List<RoomDescriptor> roomListComplete = new List<RoomDescriptor>();	// complete list with descriptors

	/// <summary>
	/// Each child is one listed user, named after that user, so GameObject.Find(user.Name) can
	/// locate it again on enter and exit events.
	/// </summary>
	public UIGrid usersList;
	
    //Prefab for the listed users
	public GameObject listedUserPrefab;
	
	public UIImageStateButton allUsers;
	public UIImageStateButton allFriends;


	public GameObject guiPlayer;
	public AvatarManager avatarManager;
	
	public TweenPosition userActionPnl;
	
	/// <summary>
	/// ChatNow and ARFriend act on the user with this name.
	/// </summary>
	[HideInInspector]
	public string currentUserClicked = string.Empty;
	
	
	// User variables
	
	public UILabel attackStats;
	public UILabel defenceStats;
	public UILabel lifeStats;
	public UILabel bungeStats;
	public UILabel coinsStats;
	public UILabel xpStats;

	
	// Creation of game
	
	public UISprite chosenMap;
	public UIInput newMapName;
	
	// Create room button checks
	public UICheckbox mapNameSet;
	public UICheckbox gameTypeSet;
	public UICheckbox playersSet;

	// 3 buttons for players setting
	public UIImageStateButton _1v1;
	public UIImageStateButton _2v2;
	public UIImageStateButton _3v3;	
	// 2 buttons for game type
	public UIImageStateButton ffa;
	public UIImageStateButton td;

	public MessageGUI message;
	
	// Current user pull-down
	public UILabel myXP;
	public UILabel myGold;
	public UILabel myName;
	public UISprite myLevelIcon;
	
	// game list stuff
	// would want to create a class to create this if there were
	// more that 2 items per line
	
	// left game item
	public UISprite leftHolderSprite;
	public UILabel leftMapName;
	public UILabel leftMapType;
	public UILabel leftCurrentUsers;
	// right game item
	public UISprite rightHolderSprite;
	public UILabel rightMapName;
	public UILabel rightMapType;
	public UILabel rightCurrentUsers;
	
    public PrivateChatManager privChat;
	
	// left index into game list
	private int leftRoom = -1;
	// right index into game list
	private int rightRoom = -1;
	/// <summary>
	/// Slider position: the left slot shows roomListComplete[roomIdx] and the right slot shows
	/// roomIdx+1. It starts at 0, and LeftRoom never moves it below 0.
	/// </summary>
	private int roomIdx;
	
	// chat stuff
	public UITextList chatList;
	public UIInput chatInput;
	
	private SmartFox smartFox;
	
	/// <summary>
	/// Set by CreateRoom so that OnRoomAdded can recognise the room this client created and join
	/// it.
	/// </summary>
	private bool isCreating;
	
	public TweenPosition createRoomTween;
	
	public NGUIFading fading;
	
	/// <summary>
	/// Seconds since FixedUpdate last sent a keep-alive.
	/// </summary>
	private float timer = 0; //To keep the connection
	
	/// <summary>
	/// Map chosen in the create-room pane; CRLeft and CRRight cycle it over the values 0 to 6, and
	/// CreateRoom sends it as the "gametype" room variable.
	/// </summary>
	private StaticData.GameLevel crType;
    /// <summary>
    /// Seconds since Update last sent a keep-alive, on a 15-second period that is independent of
    /// timer.
    /// </summary>
    private float kaTime;
	
	/// <summary>
	/// The empty catch swallows any exception, including the one raised when smartFox was never
	/// assigned because Awake returned early.
	/// </summary>
	void OnApplicationQuit(){
		try
		{
			smartFox.RemoveAllEventListeners();
			smartFox.Disconnect();
		}
		catch
		{
			
		}
	}
	
	/// <summary>
	/// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep, so timer accumulates
	/// simulated seconds. ProcessEvents dispatches the events the SmartFox client has queued, so
	/// every handler in this class runs during this call on the main thread.
	/// </summary>
	void FixedUpdate(){
		if(smartFox == null) return;
		timer += Time.deltaTime;
        //Keeping the connection...
		if (timer >= 30f && smartFox.IsConnected)
		{
			timer = 0f;
			smartFox.Send(new ExtensionRequest("ka", new SFSObject()));
		}
		smartFox.ProcessEvents();		
		
		
		// not sure where the best place is to put this, but
		// we want to monitor the text field for whethe there are enough characters etc.
		
		if (newMapName.text.Length > 3) {
			mapNameSet.isChecked = true;
		}
		else {
			mapNameSet.isChecked = false;
		}
	}

	void Awake(){
		Instance = this;
        #region Check Connection
		// Without an initialised shared connection the lobby cannot work, so it loads the startup
		// scene and returns before adding any listener. smartFox then stays null, which Start and
		// FixedUpdate check for.
		if(SmartFoxConnection.IsInitialized)
		{
			smartFox = SmartFoxConnection.Connection;
		}
		else
		{
			Application.LoadLevel("startup");
			return;
		}
		#endregion
		#region Events Subscription
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, 		OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE,	 	OnExtensionResponse);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN, 				OnJoinRoom);
		smartFox.AddEventListener(SFSEvent.ROOM_ADD, 				OnRoomAdded);
		smartFox.AddEventListener(SFSEvent.ROOM_REMOVE, 			OnRoomDeleted);
		smartFox.AddEventListener(SFSEvent.ROOM_CAPACITY_CHANGE, 	OnRoomCapacityChange);
		smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, 			OnPublicMessage);
		smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, 		OnUserEnterRoom);
		smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, 			OnUserExitRoom);
		
		// All three buddy-list events lead to the same redraw of the visible user list.
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_LIST_INIT, OnBuddyListUpdate);
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, OnBuddyListUpdate);
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_VARIABLES_UPDATE, OnBuddyListUpdate);
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_ADD, OnBuddyAdded);
		smartFox.AddEventListener(SFSBuddyEvent.BUDDY_REMOVE, OnBuddyRemoved);
		
		// Smartfox debugging.
		smartFox.AddLogListener(Sfs2X.Logging.LogLevel.DEBUG, OnDebugMessage);
		#endregion
		
		// Joining room 0 places the client in the lobby room. If the client is already in a room,
		// for example on returning from a game, that room's id is passed as the room to leave.
		// OnJoinRoom ignores joins of room 0, so this join does not change the scene.
		Room lastRoom = smartFox.LastJoinedRoom;
		if(lastRoom == null)
		{
			smartFox.Send(new Sfs2X.Requests.JoinRoomRequest(0));
		}
		else
		{
			smartFox.Send(new Sfs2X.Requests.JoinRoomRequest(0, null, lastRoom.Id));
		}
		
		// The reply arrives as BUDDY_LIST_INIT and is handled by OnBuddyListUpdate.
		smartFox.Send(new InitBuddyListRequest());
	}

    #region Init

	/// <summary>
	/// Slides the user-action panel out by playing its tween in reverse.
	/// </summary>
	public void UACancel () {
		userActionPnl.Play(false);
	}
	
	void Start () {
		// Awake has already redirected to the startup scene in this case.
		if(smartFox == null) return;
		
		// Play music of lobby:
		StaticData.IsMyTurn = false;
		AudioController.PlayMusic("Lobby");
		
		EtceteraAndroid.hideProgressDialog();
		
		// it you exit while waiting for an opponent (i.e. the screen is shown)
		// then the UI messed up, so I'll reset it all here...
		leftCurrentUsers.text = string.Empty;
		leftHolderSprite.spriteName = string.Empty;
		leftMapName.text = string.Empty;
		leftMapType.text = string.Empty;
		rightCurrentUsers.text = string.Empty;
		rightHolderSprite.spriteName = string.Empty;
		rightMapName.text = string.Empty;
		rightMapType.text = string.Empty;
		
		
		chosenMap.spriteName = "zen_garden";
		
		// SetupUser has to run before DisplayUser, because DisplayUser reads StaticData.me.
		SetupUser();
		// display my avatar etc.
		DisplayUser();
		
		// set up room list
		// there will be 2 per "line" so set up left and right
		SetLeftPanel(100000);
		// An index of 100000 lies past the end of the room list, so this call and the one above
		// take the clearing branch and show empty_scene until SetupRoomList fills the slots.
		SetRightPanel(100000);
		SetupRoomList();

		
        // The filter button that is pressed decides which list is built first.
        if (allUsers.state == ButtonState.Pressed)
        {
            FillAllUsers();
        }
        else
        {
            FillFriends();
        }
		
	}

	/// <summary>
	/// Clicking one filter toggles the other so that only one stays pressed; the list is then
	/// rebuilt. JustFriends mirrors this.
	/// </summary>
	public void AllUsers(){
        allFriends.Toogle();
        FillAllUsers();
    }
    public void JustFriends()
    {
        allUsers.Toogle();
        FillFriends();
    }
    private void FillFriends()
    {
      	// Destroy is deferred to the end of the frame, so childCount does not shrink during the
      	// loop and every old entry is visited. The new entries are parented to the same grid
      	// afterwards.
      	for (int i = 0; i < usersList.gameObject.transform.childCount; i++)
        {
			Destroy(usersList.gameObject.transform.GetChild(i).gameObject);
		}
		// Buddies are listed whether or not they are in any room: online buddies in green, offline
		// buddies in grey.
		List<Buddy> users = smartFox.BuddyManager.BuddyList;
		for (int i = 0; i < users.Count; ++i)
		{
			// The player's own entry is never listed.
			if (users[i].Id == smartFox.MySelf.Id) continue;
			GameObject user = (GameObject) Instantiate(listedUserPrefab);
			user.name = users[i].Name;
			UILabel label  = user.GetComponentInChildren<UILabel>();
			label.text =users[i].Name;
			if (users[i].IsOnline)
            {
				label.color = Color.green;
			}
            else
            {
				label.color = Color.grey;
			}

            // Sets the privChat in the instance of the user
            user.GetComponentInChildren<StartPrivateChat>().privateChat = privChat;

			user.transform.parent = usersList.gameObject.transform;
			user.transform.localScale = Vector3.one;
		}
		usersList.Reposition();
    }

    private void FillAllUsers()
    {
		for (int i = 0; i < usersList.gameObject.transform.childCount; i++)
        {
			Destroy(usersList.gameObject.transform.GetChild(i).gameObject);
		}
		// Lists everyone in the room named "Bionauts", which is also the group id CreateRoom uses.
		// Buddies are shown in green and everyone else in black. That room has to be in the
		// client's room list.
		List<User> users = smartFox.RoomManager.GetRoomByName("Bionauts").UserList;
		for (int i = 0; i < users.Count; ++i)
		{
			if (users[i].Id == smartFox.MySelf.Id) continue;
			GameObject user = (GameObject) Instantiate(listedUserPrefab);
			user.name = users[i].Name;
			UILabel label  = user.GetComponentInChildren<UILabel>();
			label.text = users[i].Name;
			if (smartFox.BuddyManager.ContainsBuddy(users[i].Name))
			{
				label.color = Color.green;
			}
            else
            {
				label.color = Color.black;
			}

            // Sets the privChat in the instance of the user
            user.GetComponentInChildren<StartPrivateChat>().privateChat = privChat;

			user.transform.parent = usersList.gameObject.transform;
			user.transform.localScale = Vector3.one;
		}
		usersList.Reposition();
    }

    /// <summary>
    /// Handles all three buddy-list events. The friends list is redrawn only when allFriends is
    /// pressed; in every other state the all-users list is redrawn.
    /// </summary>
    public void OnBuddyListUpdate(BaseEvent evt)
	{
		if (allFriends.state == ButtonState.Pressed){
			FillFriends();
		}
        else{
			FillAllUsers();
		}
	}
	
	public void OnBuddyAdded(BaseEvent evt)
	{
		// The event's "buddy" parameter holds the affected buddy, whose name goes into the
		// on-screen notice.
		Buddy buddy = (Sfs2X.Entities.Buddy)evt.Params["buddy"];
		message.Message(buddy.Name + " added as friend");
		
		if (allFriends.state == ButtonState.Pressed){
			FillFriends();
		}
        else{
			FillAllUsers();
		}
	}
	
	public void OnBuddyRemoved(BaseEvent evt)
	{
		Buddy buddy = (Sfs2X.Entities.Buddy)evt.Params["buddy"];
		message.Message(buddy.Name+" removed as friend");
		
		if (allFriends.state == ButtonState.Pressed){
			FillFriends();
		}
        else{
			FillAllUsers();
		}
	}
	
	#endregion
	
	#region User Action

	/// <summary>
	/// Slides the action panel in; ChatNow and ARFriend slide it out again.
	/// </summary>
	public void UserAction () {
		userActionPnl.Play(true);
	}

    /// <summary>
    /// Start a private chat...
    /// </summary>
	public void ChatNow () {
		
		userActionPnl.Play(false);
        // The name is resolved through the client's user manager, and the check against MySelf
        // prevents a private chat with oneself.
        User user = smartFox.UserManager.GetUserByName(this.currentUserClicked);
		if (user != null && user != smartFox.MySelf)
        {
			privChat.StartPrivateChat(user.Id);
		}
	}
	
	/// <summary>
	/// Acts as a toggle: sends an add when the name is not yet a buddy and a remove otherwise. The
	/// server's answer arrives as BUDDY_ADD or BUDDY_REMOVE.
	/// </summary>
	public void ARFriend () {
		userActionPnl.Play(false);
		if(!smartFox.BuddyManager.ContainsBuddy(this.currentUserClicked))
		{
			smartFox.Send(new AddBuddyRequest(this.currentUserClicked));
		}
        else{
			smartFox.Send(new RemoveBuddyRequest(this.currentUserClicked));
		}
	}
	#endregion
	
	void Update () {
        // Keep Alive:
        kaTime += Time.deltaTime;
        
        // A second keep-alive, measured in frame time every 15 seconds, with no room and false as
        // the last argument. It runs alongside the 30-second keep-alive in FixedUpdate.
        if (kaTime >= 15f)
        {
            kaTime = 0f;
            smartFox.Send(new ExtensionRequest("ka", new SFSObject(), null, false));
        }

	}
	
	/// <summary>
	/// Sends the relevant user variables to the extension's "UpdateVars" command before quitting.
	/// Shop and OnJoinRoom send the same request before they leave the scene.
	/// </summary>
	public void LeaveNow () {
		
		// Store the game stats..
		
		smartFox.Send(new ExtensionRequest("UpdateVars",
                            StaticData.WrapRelevantVariables(smartFox.MySelf.GetVariables())));

		Application.Quit();
	}
	
	public void OnSubmit()
    {
		
		// need to remove []{} as these are used for pressetting widthetc.
		string newstr = NGUITools.StripSymbols(chatInput.text);
		// NGUITools.StripSymbols removes NGUI markup, and text that is empty after stripping is
		// not sent. The message text "chat" and the key "l" are the pair that OnPublicMessage
		// checks for.
		if (!string.IsNullOrEmpty(newstr))
		{
            ISFSObject sfsObject = new SFSObject();
			sfsObject.PutUtfString("l", newstr);
			smartFox.Send(new PublicMessageRequest("chat", sfsObject));
			chatInput.text = string.Empty;
			chatInput.selected = false;
		}
	}
	
	/// <summary>
    /// When the user logs in to the lobby, we grab all their
    /// smartfox vars (item ids, money, xp etc.) at that point.
    /// 
    /// These variables are copied from the user's SmartFox Client User Variables to the local static
    /// "me" variable - the SmartFox vars can't be accessed from other scenes so a cache is needed.
	/// </summary>
	private void SetupUser () {
		// Each equipment slot, money and xp are read as int user variables of the player; the name
		// comes from the user object itself.
		StaticData.me.body = smartFox.MySelf.GetVariable("body").GetIntValue();
		StaticData.me.flag = smartFox.MySelf.GetVariable("flag").GetIntValue();
		StaticData.me.glass = smartFox.MySelf.GetVariable("glass").GetIntValue();
		StaticData.me.hat = smartFox.MySelf.GetVariable("hat").GetIntValue();	
		StaticData.me.head = smartFox.MySelf.GetVariable("head").GetIntValue();
		StaticData.me.money = smartFox.MySelf.GetVariable("money").GetIntValue();		
		StaticData.me.name = smartFox.MySelf.Name;
		StaticData.me.ship = smartFox.MySelf.GetVariable("ship").GetIntValue();		
		StaticData.me.weapon = smartFox.MySelf.GetVariable("weapon").GetIntValue();
		StaticData.me.xp = smartFox.MySelf.GetVariable("xp").GetIntValue();
		
		// The level is derived from XP once here; DisplayUser later uses it to choose the level
		// icon.
		StaticData.me.level = PlayerLevelManager.GetPlayerLevelByXP(StaticData.me.xp);	
	}
	
	/// <summary>
	/// Updates the stats.
	/// </summary>
	private void UpdateStats () {
		
		// reset to zero every time
		StaticData.me.attackStat = 0;
		// Zeroed first so that repeated calls don't accumulate.
		StaticData.me.defenseStat = 0;
		StaticData.me.lifeStat = 0;
		StaticData.me.bungeStat = 0;
		StaticData.me.coinsStat = 0;
		StaticData.me.xpStat = 0;
		
		// Bonuses are summed over the body, hat, glass and flag slots only; an id missing from
		// StaticData.allItems adds nothing. For example, body attack 5 plus hat attack 3 gives
		// attackStat 8.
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

	private void DisplayUser () {
		
		myGold.text = StaticData.me.money.ToString();
		myXP.text = StaticData.me.xp.ToString();
		
		myName.text = StaticData.me.name;

		// UpdateStats has to run before the stat labels and the user variables below are filled.
		UpdateStats();
		
		// get the level icon needed
		myLevelIcon.spriteName = PlayerLevelManager.GetPlayerLevelIcon(StaticData.me.level);

		// put in the player avatar bits
		if (guiPlayer != null && avatarManager != null) {
			avatarManager.ModifyAvatar(guiPlayer,StaticData.me.body, StaticData.me.head, StaticData.me.flag, StaticData.me.glass, StaticData.me.hat, 0, StaticData.me.ship);
		}
		
		//attack, defence, life, bungee, xp,coins
		attackStats.text = StaticData.me.attackStat.ToString();
		defenceStats.text = StaticData.me.defenseStat.ToString();
		lifeStats.text = StaticData.me.lifeStat.ToString();
		bungeStats.text = StaticData.me.bungeStat.ToString();
		coinsStats.text = StaticData.me.coinsStat.ToString();
		xpStats.text = StaticData.me.xpStat.ToString();
		
		// The life bonus is a percentage of BaseLife. With BaseLife 100 and lifeStat 25: 100 * (1
		// + 0.25) = 125, and the int cast drops any fraction. lifeMax copies the value just set,
		// so both start equal.
		smartFox.MySelf.SetVariable(new SFSUserVariable("lifeStat",(int)(StaticData.GameScoring.BaseLife * (1 + (float)StaticData.me.lifeStat/100))));
       	smartFox.MySelf.SetVariable(new SFSUserVariable("lifeMax", smartFox.MySelf.GetVariable("lifeStat").GetIntValue()));
		smartFox.MySelf.SetVariable(new SFSUserVariable("attackStat", StaticData.me.attackStat));
		smartFox.MySelf.SetVariable(new SFSUserVariable("defenseStat", StaticData.me.defenseStat));
		smartFox.MySelf.SetVariable(new SFSUserVariable("bungeStat", StaticData.me.bungeStat));		
        
       	// SetVariable changes only the local user object; this request sends every user variable
       	// to the server.
       	smartFox.Send(new SetUserVariablesRequest(smartFox.MySelf.GetVariables()));

	}
	
	#region Create Room
	
	// create room - slides up the panel for creating a room		
	public void StartCreateRoom () {
		
		// Plays the panel tween forward; OffHost plays it in reverse.
		createRoomTween.Play(true);
		
	}

	// cancel create room - slides down the panel for creating a room		
	public void OffHost () {
		
		createRoomTween.Play(false);
		
	}
	
	// create the room if all the data has been set
	public void CreateRoom () {
		
		// select map
		// set game type ffa/team
		// set players 1v1
		
		
		RoomSettings roomSettings = new RoomSettings(newMapName.text);
		// The room is named after the typed map name, and OnRoomAdded identifies the created room
		// by comparing this same text. The text therefore has to stay unchanged until the room
		// arrives.
		roomSettings.MaxSpectators = 0;
		roomSettings.MaxVariables = 20;
		// "owner" holds the creator's user id; "gametype" holds crType as an int, which
		// SetupRoomList reads back as the map.
		roomSettings.Variables.Add(new SFSRoomVariable("owner", smartFox.MySelf.Id));	// need to know which id was created
		roomSettings.Variables.Add(new SFSRoomVariable("gametype", (int)crType));	// the chosen map
		
		// Room settings
		roomSettings.GroupId = "Bionauts"; // Lobby must listen to this
		// group = FFA or TD	
		// qta = number of players	
		
		if (ffa.state == ButtonState.Pressed) {
			roomSettings.Variables.Add(new SFSRoomVariable("group", "FFA"));	// set the game type		
		} else {
			roomSettings.Variables.Add(new SFSRoomVariable("group", "TD"));	// set the game type		
		}

		
		// qta is the number of players per side, and MaxUsers is twice that: 1v1 gives 2, 2v2
		// gives 4, 3v3 gives 6. SetupRoomList maps MaxUsers back to these types. If no button is
		// pressed, neither value is set, but HostNow blocks that case through playersSet.
		if (_1v1.state == ButtonState.Pressed) {
			roomSettings.Variables.Add(new SFSRoomVariable("qta", 1));	// set the number of players	
			roomSettings.MaxUsers = 2;

		} else if (_2v2.state == ButtonState.Pressed) {
			roomSettings.Variables.Add(new SFSRoomVariable("qta", 2));	// set the group size
			roomSettings.MaxUsers = 4;
		} else if (_3v3.state == ButtonState.Pressed) {
			roomSettings.Variables.Add(new SFSRoomVariable("qta", 3));	// set the group size	
			roomSettings.MaxUsers = 6;
		}
		
		// These events are enabled so that clients receive user-count, enter, exit and
		// variable-update events for this room.
		roomSettings.Events = new RoomEvents();
		roomSettings.Permissions = new RoomPermissions();
		roomSettings.Permissions.AllowResizing = true;
		roomSettings.Permissions.AllowPublicMessages = true;
		roomSettings.Events.AllowUserCountChange = true;
		roomSettings.Events.AllowUserEnter = true;
		roomSettings.Events.AllowUserExit = true;
		roomSettings.Events.AllowUserVariablesUpdate = true;
		// Attaches the server-side extension to the room by extension id and class name.
		roomSettings.Extension = new RoomExtension("GameExt", "com.bionauts.game.BionautsGame");
		roomSettings.IsGame = true;
		
		smartFox.Send(new CreateRoomRequest(roomSettings));
		// Setting the flag right after Send is sufficient, because the ROOM_ADD event is
		// dispatched only later, from ProcessEvents in FixedUpdate.
		isCreating = true;
		Resources.UnloadUnusedAssets();
	}
	
	// iterate forwards through the left arrow (of the game screenshot) and set the sprite to the map
	// for the game type
	public void CRLeft () {
		// cycle through the various backgrounds for the room creation pane
		
		int ct = (int)crType;
		// Wraps over seven values: from 6, ct becomes 7 and resets to 0.
		ct += 1;
		if (ct > 6) ct = 0;
		crType = (StaticData.GameLevel)ct;
		
		SetCrMapSprite();
	}
	
	// iterate backwards through the right arrow (of the game screenshot) and set the sprite to the map
	// for the game type
	public void CRRight () {
		
		int ct = (int)crType;
		ct -= 1;
		// From 0, ct becomes -1 and wraps to 6.
		if (ct < 0) ct = 6;
		crType = (StaticData.GameLevel)ct;
		
		SetCrMapSprite();		
		
	}
	
	// set the sprite
	private void SetCrMapSprite () {
		// Any value not listed leaves the current sprite unchanged.
		switch (crType) {
		case StaticData.GameLevel.Dragons:
			chosenMap.spriteName = "dragons_lair";
			break;
		case StaticData.GameLevel.Ferris:
			chosenMap.spriteName = "feriss_wheel";
			break;
		case StaticData.GameLevel.Medieval:
			chosenMap.spriteName = "medevil";
			break;
		case StaticData.GameLevel.Metropolis:
			chosenMap.spriteName = "metropolis";
			break;
		case StaticData.GameLevel.Robin:
			chosenMap.spriteName = "robin_hood";
			break;
		case StaticData.GameLevel.Shuttle:
			chosenMap.spriteName = "space_shuttle";
			break;
		case StaticData.GameLevel.Zen:
			chosenMap.spriteName = "zen_garden";
			break;
		}
	}

	#endregion
	
	#region Room Lists

	// Smartfox can return a list of rooms that include
	// all the rooms, even private ones etc.
	private bool CheckIfWeHaveThisRoom (int i)
    {
		// if a room is hidden we do not want to display it
		// if a room is password protected, we do not want to display it
		// if the room is not a game, then we don't want to display it
		// if the room is full, we do not want to display it
		if (RoomList[i].IsHidden || RoomList[i].IsPasswordProtected || !RoomList[i].IsGame || (RoomList[i].UserCount == RoomList[i].MaxUsers)) {
			// A return of true means "skip": it is returned both for rooms unfit to show and,
			// below, for rooms already listed. A room counts as full exactly when UserCount equals
			// MaxUsers.
			return true;
		}
		
		// Duplicates are detected by room id with a linear scan of the accepted list.
		for (int j=0; j<roomListComplete.Count; j++) {
		
			if (roomListComplete[j].room.Id == RoomList[i].Id) {
				return true;	// we already have this room so no longer interested..
			}
		}
		
		return false;	// don't already have the room, and the room is ok
	}

	// Set up the room details
	private void SetupRoomList ()
    {
		
		// The room list is fetched again on every call; rooms already in roomListComplete are
		// skipped, so repeated calls only append new ones.
		RoomList = smartFox.RoomManager.GetRoomList();
		int originalLength = roomListComplete.Count;
		bool added = false;
		
		for (int i = 0; i < RoomList.Count; ++i)
		{
			try {
				if (!CheckIfWeHaveThisRoom(i)) {
					added = true;
					List<RoomVariable> roomVars = RoomList[i].GetVariables();
					RoomDescriptor room = new RoomDescriptor();
					room.maxPlayers = RoomList[i].MaxUsers;
					room.currentPlayers = RoomList[i].UserCount;
					// The room is expected to carry the "gametype" and "group" variables that
					// CreateRoom sets; an exception anywhere in this block sends control to the
					// catch.
					int gt = RoomList[i].GetVariable("gametype").GetIntValue();
					room.gameLevel = (StaticData.GameLevel)gt;
						
					if (RoomList[i].MaxUsers == 2) {
						room.playersQtaType = GamePlayersType._1v1;
					} else if (RoomList[i].MaxUsers == 4) {
						room.playersQtaType = GamePlayersType._2v2;
					} else if (RoomList[i].MaxUsers == 6) {
						room.playersQtaType = GamePlayersType._3v3;
					}
					
					// FFA or TD
					if (RoomList[i].GetVariable("group").GetStringValue() == "FFA") {
						room.gameType = StaticData.GameType.FreeToAll;
					} else {
						room.gameType = StaticData.GameType.Team;
					}
					
					room.room = RoomList[i];
					room.mapName = room.room.Name;
		
					roomListComplete.Add(room);
				}
			}
			catch
			{
				// On any exception the whole scan restarts with a fresh room list, and this call
				// returns. Rooms added before the failure are kept, and the duplicate check skips
				// them on the rescan.
				SetupRoomList();
				return;
			}
		}
		// Both slots are redrawn from the current slider position so that newly added rooms
		// appear.
		if (roomIdx >= 0) {
			SetLeftPanel(roomIdx);
			SetRightPanel(roomIdx+1);
		} else if (added){
			SetLeftPanel(0);
			SetRightPanel(1);
		}
	}
	
	#endregion

	#region Host Game

	public void HostNow () {
		// All three readiness flags are set by the button callbacks below and by FixedUpdate's
		// map-name check.
		if (gameTypeSet.isChecked && playersSet.isChecked && mapNameSet.isChecked) {
			CreateRoom();
		} else {
			message.Message("Select all the parameters!");
		}
	}
	
	/// <summary>
	/// Called after the ffa button changes state. gameTypeSet mirrors its new state, and a pressed
	/// td is toggled off so that at most one game type stays pressed. TD mirrors this.
	/// </summary>
	public void FFA()
    {
        if (ffa.state == ButtonState.Pressed)
        {
			gameTypeSet.isChecked = true;
		} else {
			gameTypeSet.isChecked = false;
		}
		if (td.state == ButtonState.Pressed) {
			td.Toogle();
		}
	}
	
	public void TD () {
		
        if (td.state == ButtonState.Pressed)
        {
			gameTypeSet.isChecked = true;
		} else {
			gameTypeSet.isChecked = false;
		}
		if (ffa.state == ButtonState.Pressed) {
			ffa.Toogle();
		}
	}

	/// <summary>
	/// Same pattern for the player count: playersSet mirrors this button, and the other two are
	/// toggled off if they are pressed.
	/// </summary>
	public void Set1v1 () {
		if (_1v1.state == ButtonState.Pressed) {
			playersSet.isChecked = true;
		} else {
			playersSet.isChecked = false;
		}
		
		if (_2v2.state == ButtonState.Pressed) {
			_2v2.Toogle();
		}
		if (_3v3.state == ButtonState.Pressed) {
			_3v3.Toogle();
		}
	}
	
	public void Set2v2 () {
		if (_2v2.state == ButtonState.Pressed) {
			playersSet.isChecked = true;
		} else {
			playersSet.isChecked = false;
		}
		
		if (_1v1.state == ButtonState.Pressed) {
			_1v1.Toogle();
		}
		if (_3v3.state == ButtonState.Pressed) {
			_3v3.Toogle();
		}
	}
	
	public void Set3v3 () {
		if (_3v3.state == ButtonState.Pressed) {
			playersSet.isChecked = true;
		} else {
			playersSet.isChecked = false;
		}
		
		if (_2v2.state == ButtonState.Pressed) {
			_2v2.Toogle();
		}
		if (_1v1.state == ButtonState.Pressed) {
			_1v1.Toogle();
		}
	}
    #endregion

	#region Room Logic

	public void JoinLeft () {
		

		
		// -1 stands for "in no room"; otherwise that room's id is passed as the room to leave.
		int lastJoinedRoom = smartFox.LastJoinedRoom == null ? -1 : smartFox.LastJoinedRoom.Id;
	    // need to remember where we were before
		if (leftRoom >= 0) {
			if(lastJoinedRoom == -1)
			{
				// leftRoom indexes roomListComplete. The join result reaches OnJoinRoom, which
				// loads the game scene for any room other than 0.
				smartFox.Send(new JoinRoomRequest(roomListComplete[leftRoom].room.Id));
			}
			else
			{
				smartFox.Send(new JoinRoomRequest(roomListComplete[leftRoom].room.Id, null, smartFox.LastJoinedRoom.Id));
			}
		}
	}

	/// <summary>
	/// Mirror of JoinLeft for the right slot, using rightRoom.
	/// </summary>
	public void JoinRight () {
		
		int lastJoinedRoom = smartFox.LastJoinedRoom == null ? -1 : smartFox.LastJoinedRoom.Id;
		
		// need to remember where we were before
		if (rightRoom >= 0) {
			if(lastJoinedRoom == -1)
			{
				smartFox.Send(new JoinRoomRequest(roomListComplete[rightRoom].room.Id));
			}
			else
			{
				smartFox.Send(new JoinRoomRequest(roomListComplete[rightRoom].room.Id, null, smartFox.LastJoinedRoom.Id));
			}
		}
		
	}
	#region Slider

    public void LeftRoom ()  {
	    // Moves the slider back by one. The count checks decide which slots are redrawn: with one
	    // room, only the left slot is redrawn.
	    if (roomIdx - 1 >= 0) {
		    roomIdx--;
            if (roomListComplete.Count > 0)
            {
			    SetLeftPanel(roomIdx);
		    }
            if (roomListComplete.Count > 1)
            {
			    SetRightPanel(roomIdx+1);
            }
	    }
    }

	public void RightRoom () {
		// Moves forward while a next room exists; the right slot may then fall past the end and be
		// cleared. For example, with 3 rooms and roomIdx 1, roomIdx becomes 2, the left slot shows
		// index 2, and index 3 clears the right slot.
		if (roomIdx + 1 < roomListComplete.Count) {
			roomIdx++;
			SetLeftPanel(roomIdx);
			SetRightPanel(roomIdx+1);	
		}
	}
	
    private void SetLeftPanel (int idx)
    {
		// An index past the end clears the slot and sets leftRoom to -1, so JoinLeft does nothing.
		if (idx >= roomListComplete.Count) {
			// clear all left panel info
			leftCurrentUsers.text = string.Empty;
			leftMapName.text = string.Empty;
			leftMapType.text = string.Empty;
			leftHolderSprite.spriteName = "empty_scene";
			leftRoom = -1;
			return;
		}
		
		Debug.Log("Left panel");
		leftRoom = idx;
		
		// Shown as current/max players, for example "3/6".
		leftCurrentUsers.text = roomListComplete[idx].currentPlayers.ToString() + "/" + roomListComplete[idx].maxPlayers.ToString();
		leftMapName.text = roomListComplete[idx].mapName;
		// Every game type other than FreeToAll is labelled Team Deathmatch.
		if (roomListComplete[idx].gameType == StaticData.GameType.FreeToAll) {
			leftMapType.text = "Free For All";
		} else {
			leftMapType.text = "Team Deathmatch";

		}
		
		// Uses the same level-to-sprite mapping as SetCrMapSprite.
		switch (roomListComplete[idx].gameLevel) {
		case StaticData.GameLevel.Dragons:
			leftHolderSprite.spriteName = "dragons_lair";
			break;
		case StaticData.GameLevel.Ferris:
			leftHolderSprite.spriteName = "feriss_wheel";
			break;
		case StaticData.GameLevel.Medieval:
			leftHolderSprite.spriteName = "medevil";
			break;
		case StaticData.GameLevel.Metropolis:
			leftHolderSprite.spriteName = "metropolis";
			break;
		case StaticData.GameLevel.Robin:
			leftHolderSprite.spriteName = "robin_hood";
			break;
		case StaticData.GameLevel.Shuttle:
			leftHolderSprite.spriteName = "space_shuttle";
			break;
		case StaticData.GameLevel.Zen:
			leftHolderSprite.spriteName = "zen_garden";
			break;
		}
		
		
	}

	/// <summary>
	/// Mirror of SetLeftPanel for the right slot; an index past the end sets rightRoom to -1.
	/// </summary>
	private void SetRightPanel (int idx ) {
		if (idx >= roomListComplete.Count) {
			// clear all right panel info
			rightCurrentUsers.text = string.Empty;
			rightMapName.text = string.Empty;
			rightMapType.text = string.Empty;
			rightHolderSprite.spriteName = "empty_scene";
			rightRoom = -1;
			return;
		}
		Debug.Log("Right panel");
		rightRoom = idx;
		
		rightCurrentUsers.text = roomListComplete[idx].currentPlayers.ToString() + "/" + roomListComplete[idx].maxPlayers.ToString();
		rightMapName.text = roomListComplete[idx].mapName;
		if (roomListComplete[idx].gameType == StaticData.GameType.FreeToAll) {
			rightMapType.text = "Free For All";
		} else {
			rightMapType.text = "Team Deathmatch";
		}
		
		switch (roomListComplete[idx].gameLevel) {
		case StaticData.GameLevel.Dragons:
			rightHolderSprite.spriteName = "dragons_lair";
			break;
		case StaticData.GameLevel.Ferris:
			rightHolderSprite.spriteName = "feriss_wheel";
			break;
		case StaticData.GameLevel.Medieval:
			rightHolderSprite.spriteName = "medevil";
			break;
		case StaticData.GameLevel.Metropolis:
			rightHolderSprite.spriteName = "metropolis";
			break;
		case StaticData.GameLevel.Robin:
			rightHolderSprite.spriteName = "robin_hood";
			break;
		case StaticData.GameLevel.Shuttle:
			rightHolderSprite.spriteName = "space_shuttle";
			break;
		case StaticData.GameLevel.Zen:
			rightHolderSprite.spriteName = "zen_garden";
			break;
		}

		
	}
    #endregion
    #endregion

    #region Others

	public void OnRoomCapacityChange(BaseEvent evt)
	{
	}	
	
	public void OnPublicMessage(BaseEvent evt)
	{
		string message = (string)evt.Params[STR_Message];
        Sfs2X.Entities.User sender = (Sfs2X.Entities.User)evt.Params["sender"];
        SFSObject data = (SFSObject)evt.Params["data"];
		// Only messages whose text is "chat" are shown, as the sender's name, '>' and the "l"
		// string from the data object.
		if (message == "chat")
		{
			chatList.Add(sender.Name + ">"+data.GetUtfString("l"));
		}
	}
	#endregion

	#region Room Additions
    public void OnRoomAdded(BaseEvent evt)
	{
       Sfs2X.Entities.Room room = (Sfs2X.Entities.Room)evt.Params["room"];
		// A room counts as this client's own when a creation is pending and the room's name equals
		// the typed map name. The client then joins it, leaving its current room if it has one,
		// and marks IsMyTurn. Any other game room only triggers a refresh of the list.
		if (isCreating && room != null && room.Name == newMapName.text) 
        {
			StaticData.IsMyTurn = true;
			
			int lastJoinedRoom = smartFox.LastJoinedRoom == null ? -1 : smartFox.LastJoinedRoom.Id;
			if(lastJoinedRoom != -1)
			{
				smartFox.Send(new JoinRoomRequest(room.Name, string.Empty, lastJoinedRoom));
			}
			else
			{
				smartFox.Send(new JoinRoomRequest(room.Name));
			}
		} else if (room != null && room.IsGame) {
			SetupRoomList();
		}
	}
	
    public void OnRoomDeleted(BaseEvent evt)
    {
        Room room = (Room)evt.Params["room"];
		// Entries are matched by room id. The slots are redrawn only when the removed index was on
		// screen: at roomIdx both slots shift, and at roomIdx+1 only the right slot does.
		for (int i = 0; i < roomListComplete.Count; ++i)
		{
			if (roomListComplete[i].room.Id == room.Id)
			{
				roomListComplete.RemoveAt(i);
				if (roomIdx == i) {
					SetLeftPanel(i);
					SetRightPanel(i+1);
				} else if (roomIdx+1 == i) {
					SetRightPanel(i);
				}
			}
		}
		
		// The list is refreshed afterwards so that rooms not yet listed are picked up.
		SetupRoomList();
	}
	#endregion
	#region User Log In and out

    public void OnUserEnterRoom(BaseEvent evt)
	{
        Room room = (Room)evt.Params["room"];
        User user = (User)evt.Params["user"];
        // Events about the player themself are ignored.
        if (user.Id == smartFox.MySelf.Id)
        {
            return;
        }
		// The search covers the whole scene by name, so an existing object with the user's name
		// prevents a second entry.
		GameObject userOb = GameObject.Find(user.Name);
		if (userOb == null) {
			userOb = (GameObject) Instantiate(listedUserPrefab);
			userOb.name = user.Name;
			userOb.GetComponentInChildren<UILabel>().text = user.Name;
            userOb.GetComponentInChildren<StartPrivateChat>().privateChat = privChat;
			userOb.transform.parent = usersList.gameObject.transform;
			userOb.transform.localScale = Vector3.one;
			usersList.Reposition();
			Resources.UnloadUnusedAssets();
		}
	}
    public void OnUserExitRoom(BaseEvent evt)
	{
        Room room = (Room)evt.Params["room"];
        User user = (User)evt.Params["user"];
		// The entry is found by the user's name and destroyed; the grid is then repositioned to
		// close the gap.
		GameObject userOb = GameObject.Find(user.Name);
		if (userOb != null)
		{
			Destroy(userOb);
			usersList.Reposition();
			Resources.UnloadUnusedAssets();
		}
	}

    public void OnJoinRoom(BaseEvent evt)
    {
		
		Resources.UnloadUnusedAssets();
		
		smartFox.Send(new ExtensionRequest("UpdateVars",
                            StaticData.WrapRelevantVariables(smartFox.MySelf.GetVariables())));

        Room room = (Room)evt.Params["room"];
		// Room 0 is the lobby room joined in Awake. Any other room means a game was joined, so the
		// listeners are removed and the gameroom scene is loaded.
		if (room != null && room.Id != 0)
		{
			UnregisterSFSSceneCallbacks();
			fading.FadeOut();
			TransitionManager.Instance.LoadScene("gameroom", true);
		}
	}

    /// <summary>
    /// After the connection is lost, the listeners are removed and the player is sent to the login
    /// scene.
    /// </summary>
    public void OnConnectionLost(BaseEvent evt)
    {
		Resources.UnloadUnusedAssets();
		UnregisterSFSSceneCallbacks();
		fading.FadeOut();
		TransitionManager.Instance.LoadScene("login", true);
	}

    /// <summary>
    /// Saves the user variables through "UpdateVars" before leaving for the shop scene, following
    /// the same order as OnJoinRoom.
    /// </summary>
    public void Shop()
    {
		Resources.UnloadUnusedAssets();
		
		smartFox.Send(new ExtensionRequest("UpdateVars",
                            StaticData.WrapRelevantVariables(smartFox.MySelf.GetVariables())));

		UnregisterSFSSceneCallbacks();
		fading.FadeOut();
		TransitionManager.Instance.LoadScene("shop", true);
	}
    #endregion
    #region Debug
    /// <summary>
    /// Registered as the DEBUG log listener in Awake; it does nothing with the message.
    /// </summary>
    public void OnDebugMessage(BaseEvent evt)
	{

	}
	#endregion
	#region Extension Response
    public void OnExtensionResponse(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        SFSObject paramValue = (SFSObject)evt.Params["params"];
        // Every command falls through to default, so extension responses are received but not
        // acted on.
        switch (cmd)
        {
            default:
                break;
        }
    }
	#endregion

    /// <summary>
    /// Called before every scene change, so the connection stops calling this Lobby afterwards. The
    /// log listener is removed separately because it was added through AddLogListener rather than
    /// as an event listener.
    /// </summary>
    private void UnregisterSFSSceneCallbacks () {
        smartFox.RemoveAllEventListeners();		
		smartFox.RemoveLogListener(Sfs2X.Logging.LogLevel.DEBUG, OnDebugMessage);
	}
}
