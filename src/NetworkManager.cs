/*
 * Keeps a Unity scene in step with the game server's room. At startup it takes the shared
 * connection, then pumps that connection's event queue on every physics step. Incoming public
 * messages and extension responses are routed to handlers that change scene objects, found by
 * name. Outgoing actions such as shots, destroys, terrain impacts, health, explosions, aim angles,
 * transforms and turn passing are packed into key/value objects. They go out either as public room
 * messages, which other clients read in OnPublicMessage, or as extension requests to the server
 * extension. Shared state includes the cached room, the static StaticData profile and turn flag,
 * and the Instance singleton; player health lives in the "lifeStat" user variable and drives the
 * health bars and the game-over check.
 */
using System.Collections;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Exceptions;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using System.Collections.Generic;

public class NetworkManager : MonoBehaviour {

    /// <summary>
    /// User variable names for the local player's profile, read in OnUserVarsUpdate and changed in
    /// HandleWinner; STR_Login is the scene loaded after a lost connection.
    /// </summary>
    private const string
        STR_Body = "body",
        STR_Glass = "glass",
        STR_Head = "head",
        STR_Ship = "ship",
        STR_Weapon = "weapon",
        STR_Hat = "hat",
        STR__selected = "_selected",
        STR_Shield = "shield",
        STR_Glases = "glases",
        STR_Flag = "flag",
        STR_Money = "money",
        STR_Xp = "xp",
        STR_Login = "login";

    /// <summary>
    /// Room that sends target; most senders first overwrite it from LastJoinedRoom, but
    /// HealthUpdate, CheckForGameOver, HandleWinner, InstantWin and TellPoints use whatever value
    /// it holds.
    /// </summary>
    [HideInInspector]
    public Room room;
    /// <summary>
    /// Set only in Start, after a connection is found, so FixedUpdate processes no events when the
    /// scene started without one.
    /// </summary>
    private bool running;
    public NGUIFading fading;
    public MessageGUI message;
    public static readonly string ExtName = "Bionauts";
    public static readonly string ExtClass = "com.bionauts.game";
    static NetworkManager instance;
    public static NetworkManager Instance { get { return instance; } }
    [HideInInspector]
    public string activePlayerName;
    public SmartFox smartFox;

    // awake is called before start
    private void Awake() {
        // The last NetworkManager to run Awake becomes Instance; it is set here, ahead of Start,
        // so other objects' Start methods can already reach it.
        instance = this;
        smartFox = SmartFoxConnection.Connection;
        if(smartFox == null) return;
        room = smartFox.LastJoinedRoom;
    }

    private void OnApplicationQuit() {
    }

    void Start() {
        SmartFox currentConnection = SmartFoxConnection.Connection;

        smartFox = currentConnection;

        if(currentConnection == null) {
            // With no connection this loads the local start scene and returns, leaving running
            // false and no listeners subscribed.
            Application.LoadLevel("localStart");
            return;
        }

        running = true;
        SubscribeDelegates();
        TimeManager.Instance.Init();
        room = smartFox.LastJoinedRoom;



    }

    /// <summary>
    /// The client queues server events and delivers them only when ProcessEvents is called, so
    /// every handler below runs inside this call, on the main thread, once per physics step.
    /// </summary>
    private void FixedUpdate() {
        if(!running) return;

        smartFox.ProcessEvents();
    }

    private void SubscribeDelegates() {
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
        smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
        smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
    }

    /// <summary>
    /// Runs for any user's variable change, but it always copies the full profile of MySelf into
    /// StaticData.me, whoever changed.
    /// </summary>
    private void OnUserVarsUpdate(BaseEvent evt) {
        User user = (User)evt.Params["user"];
        ArrayList changedVars = evt.Params["changedVars"] as ArrayList;

        StaticData.me.body = smartFox.MySelf.GetVariable(STR_Body).GetIntValue();
        StaticData.me.flag = smartFox.MySelf.GetVariable(STR_Flag).GetIntValue();
        StaticData.me.glass = smartFox.MySelf.GetVariable(STR_Glass).GetIntValue();
        StaticData.me.hat = smartFox.MySelf.GetVariable(STR_Hat).GetIntValue();
        StaticData.me.head = smartFox.MySelf.GetVariable(STR_Head).GetIntValue();
        StaticData.me.money = smartFox.MySelf.GetVariable(STR_Money).GetIntValue();
        StaticData.me.name = smartFox.MySelf.Name;
        StaticData.me.ship = smartFox.MySelf.GetVariable(STR_Ship).GetIntValue();
        StaticData.me.weapon = smartFox.MySelf.GetVariable(STR_Weapon).GetIntValue();
        StaticData.me.xp = smartFox.MySelf.GetVariable(STR_Xp).GetIntValue();
    }

    /// <summary>
    /// Removes every listener on the shared connection object, not just the ones added in
    /// SubscribeDelegates.
    /// </summary>
    private void UnsubscribeDelegates() { smartFox.RemoveAllEventListeners(); }

    // [DESTROY] SEND
    public void SendDestroy(string name) {

        // Public messages come back to the sender too, and OnPublicMessage drops its own, so the
        // local client must apply each effect itself before or after sending.
        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        data.PutUtfString("objectName", name);

        smartFox.Send(new PublicMessageRequest("destroy", data, room));
    }

    /// <summary>
    /// Normal shots always send scale 1; other shot types send the projectile's z scale, which
    /// CreateProjectile multiplies into the dummy's scale. For example, a z scale of 2 gives a
    /// remote dummy twice its prefab size. Only position is sent, so remote copies spawn with
    /// identity rotation.
    /// </summary>
    public void SendShot(string name, Ships shipIndex, ShotTypeEnum shotType, Transform transform) {

        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        data.PutUtfString("projectileName", name);
        data.PutInt("shipType", (int)shipIndex);

        switch(shotType) {
            case ShotTypeEnum.Normal:
                data.PutFloat("projectileScale", 1);
                break;
            default:
                data.PutFloat("projectileScale", transform.localScale.z);
                break;
        }

        data.PutFloat("posX", transform.position.x);
        data.PutFloat("posY", transform.position.y);
        data.PutFloat("posZ", transform.position.z);

        smartFox.Send(new PublicMessageRequest("projectile", data, room));

    }

    /// <summary>
    /// Keys written here must match the ones TerrainImpact reads on the receiving side.
    /// </summary>
    public void SendTerrainImpact(int bungeIndex, Vector2 texCoord, Vector3 position, string objectName) {

        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();

        data.PutFloat("posX", position.x);
        data.PutFloat("posY", position.y);
        data.PutFloat("posZ", position.z);
        data.PutUtfString("objectName", objectName);
        data.PutInt("bungeIndex", bungeIndex);
        data.PutFloat("texU", texCoord.x);
        data.PutFloat("texV", texCoord.y);

        smartFox.Send(new PublicMessageRequest("tImpact", data, room));

    }

    public void ResetMyLifeToMax() {
        SetMyHealth(smartFox.MySelf.GetVariable("lifeMax").GetIntValue());
    }

    /// <summary>
    /// Adds half of BaseLife using integer division, then SetMyHealth caps the sum at lifeMax. For
    /// example, BaseLife 100 and lifeStat 30 give 80; lifeStat 70 with lifeMax 100 gives 100.
    /// </summary>
    public void IncreaseLifeByHalf() {
        SetMyHealth(smartFox.MySelf.GetVariable("lifeStat").GetIntValue() + StaticData.GameScoring.BaseLife / 2);
    }

    private void SetMyHealth(int newHealth) {

        // Only an upper bound is applied; zero or negative values pass through unchanged.
        newHealth = Mathf.Min(newHealth, smartFox.MySelf.GetVariable("lifeMax").GetIntValue());

        // The player object is looked up by the user's name. If it isn't in the scene yet, the
        // exception is swallowed and only the bar update is skipped; the server update below still
        // runs.
        try {
            GameObject player = GameObject.Find(smartFox.MySelf.Name);
            UISlider healthbar = player.transform.GetComponentInChildren<UISlider>();
            // The float casts keep the fraction, so 45 of 90 gives 0.5 instead of the 0 that
            // integer division would produce.
            healthbar.sliderValue = (float)newHealth / (float)smartFox.MySelf.GetVariable("lifeMax").GetIntValue();
        } catch {
            /* not created yet */
        }

        // update server
        smartFox.MySelf.SetVariable(new SFSUserVariable("lifeStat", newHealth));
        // The whole variable list is sent, not only lifeStat.
        smartFox.Send(new SetUserVariablesRequest(smartFox.MySelf.GetVariables()));
        // Other clients learn the new value through the healthUpdate message; this client ignores
        // its own message, which is why its bar is set above.
        SendHealth(smartFox.MySelf.Id, newHealth);
        Debug.Log("Set local health to: " + newHealth);
    }

    /// <summary>
    /// The target ID need not be the sender's own: the client whose ID matches writes the value
    /// into its own lifeStat when the message arrives (see HealthUpdate).
    /// </summary>
    public void SendHealth(int userID, int newHealth) {

        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        data.PutInt("userID", userID);
        data.PutInt("newHealth", newHealth);

        smartFox.Send(new PublicMessageRequest("healthUpdate", data, room));
    }

    public void SendExplosion(int bungeIndex, Vector3 position) {
        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        data.PutInt("bungeIndex", bungeIndex);

        data.PutFloat("posX", position.x);
        data.PutFloat("posY", position.y);
        data.PutFloat("posZ", position.z);

        smartFox.Send(new PublicMessageRequest("explosion", data, room));
    }

    /// <summary>
    /// The name is the player's game object name; receivers rotate that object's WeaponContainer
    /// child.
    /// </summary>
    public void SendAngle(string name, float angle) {
        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();

        data.PutUtfString("name", name);
        data.PutFloat("angle", angle);

        smartFox.Send(new PublicMessageRequest("angle", data, room));
    }

    /// <summary>
    /// Receivers do not read the level index; they only call RoomManager.AwaitRoomChange.
    /// </summary>
    public void SendLevelChange(int levelIndex) {

        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        data.PutInt("level", levelIndex);

        smartFox.Send(new PublicMessageRequest("levelChange", data, room));
    }

    public void SendTransform(NetworkTransform ntransform) {

        // Unlike the other senders, this one also refreshes smartFox from the shared connection
        // before sending.
        smartFox = SmartFoxConnection.Connection;
        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        ntransform.ToSFSObject(data); 

        smartFox.Send(new PublicMessageRequest("ptransform",data, room));
    }

    public void SendFirstTransform(NetworkTransform ntransform) {

        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();

        ntransform.ToSFSObject(data);

        // First and final transforms go to the server extension instead of to the other clients
        // directly; the false argument sends them over TCP rather than UDP.
        ExtensionRequest request = new ExtensionRequest("send1Transform", data, room, false);
        smartFox.Send(request);
    }

    public void SendFinalTransform(NetworkTransform ntransform) {

        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();

        ntransform.ToSFSObject(data);

        ExtensionRequest request = new ExtensionRequest("sendFinalTransform", data, room, false);
        smartFox.Send(request);
    }

    public void SendAnimationState(string message, int layer) {
        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();
        data.PutUtfString("msg", message);
        data.PutInt("layer", layer);

        ExtensionRequest request = new ExtensionRequest("sendAnim", data, room);
        smartFox.Send(request);
    }

    public void TimeSyncRequest() {

        // A local variable is used here, so the room field is left unchanged; the server's reply
        // arrives as the "time" command handled by HandleServerTime.
        Room room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();

        ExtensionRequest request = new ExtensionRequest("getTime", data, room);
        smartFox.Send(request);

    }

	#region handle events

	private void OnConnectionLost(BaseEvent evt) {
		// Listeners are removed before the scene change, so no further events reach this object
		// while it fades out and the login scene loads.
		UnsubscribeDelegates();
		fading.FadeOut();
		TransitionManager.Instance.LoadScene(STR_Login, true);
	}

    /// <summary>
    /// Dispatches on the message name and skips anything this client sent itself. Any exception,
    /// such as a missing key or a failed cast, is logged, and only that one message is dropped.
    /// </summary>
    private void OnPublicMessage(BaseEvent evt) {
        try {
            string msg = (string)evt.Params["message"];
            User sender = (User)evt.Params["sender"];

            if(sender.Id != smartFox.MySelf.Id) {

                if(msg == "ptransform") { //player moved

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    HandleTransform(data);
                

                } else if(msg == "h_r") {

                    ISFSObject data = (SFSObject)evt.Params["data"];



                } else if(msg == "projectile") { //projectile, create

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    CreateProjectile(data);

                } else if(msg == "destroy") { //projectile, dead

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    DestroyNetworkedObject(data);
                    
                } else if(msg == "tImpact") { //terrain impact

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    TerrainImpact(data);

                } else if(msg == "healthUpdate") {

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    // Runs as a coroutine because HealthUpdate may wait one second before passing
                    // the turn.
                    StartCoroutine(HealthUpdate(data));

                } else if(msg == "explosion") {

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    CreateExplosion(data);

                } else if(msg == "angle") {

                    ISFSObject data = (SFSObject)evt.Params["data"];

                    // update angle

                    UpdateAngle(data);

                } else if(msg == "levelChange") {

                    ISFSObject data = (SFSObject)evt.Params["data"];
                    UpdateLevel(data);

                }

            }

        } catch(System.Exception e) {
            Debug.LogError(e);
        }

    }

    public void LeaveRoom() {

        smartFox.Send(new LeaveRoomRequest(smartFox.LastJoinedRoom));
    }


    // extprojectile
    private void CreateProjectile(ISFSObject data) {

        // The ship type picks the dummy prefab. The object is given the sender's projectile name
        // so that a later destroy message can find it with GameObject.Find.
        GameObject projectile = Instantiate(GameManager.Instance.GetProjectileDummy((Ships)data.GetInt("shipType")), new Vector3(data.GetFloat("posX"), data.GetFloat("posY"), data.GetFloat("posZ")), Quaternion.identity) as GameObject;

        projectile.name = data.GetUtfString("projectileName");
        projectile.transform.localScale *= data.GetFloat("projectileScale");

        OrthoCameraController controller = Camera.mainCamera.gameObject.GetComponent<OrthoCameraController>();
        // The camera follows the new projectile for a while if the main camera has the controller.
        if(controller != null) { controller.SetTemporary(projectile.transform, 20); }

    }

    // extdestroy
    private void DestroyNetworkedObject(ISFSObject data) {
        // GameObject.Find returns only the first object with the name, so when names are
        // duplicated, only one of them is destroyed.
        Destroy(GameObject.Find(data.GetUtfString("objectName")));
    }

    // exttimpact
    private void TerrainImpact(ISFSObject data) {
        PixelLib.Instance.GoImpact(data.GetInt("bungeIndex"), new Vector2(data.GetFloat("texU"), data.GetFloat("texV")), new Vector3(data.GetFloat("posX"), data.GetFloat("posY"), data.GetFloat("posZ")), data.GetUtfString("objectName"));
    }

    // extdohealth
    public IEnumerator HealthUpdate(ISFSObject data) {

        // Every client runs this: the branch below applies only on the client whose user ID
        // matches, while the health bar update after it runs for anyone.
        int uId = data.GetInt("userID");
        int newHealth = data.GetInt("newHealth");

        if(smartFox.MySelf.Id == uId) {

            // update local
            smartFox.MySelf.SetVariable(new SFSUserVariable("lifeStat", newHealth));
            smartFox.Send(new SetUserVariablesRequest(smartFox.MySelf.GetVariables()));

            if(data.GetInt("newHealth") <= 0) {
                // At zero or below, the server is told this player died. If this player holds the
                // turn, the flag is cleared first, then after one second the turn is passed on.
                smartFox.Send(new ExtensionRequest("died", new SFSObject(), smartFox.LastJoinedRoom, false));

                if(StaticData.IsMyTurn) {
                    StaticData.IsMyTurn = false;
                    yield return new WaitForSeconds(1f);
                    PassTurnNow();
                }

            }
        }

        // Looked up in the cached room field. If the user isn't there, victim is null and the
        // access inside the try throws and is caught.
        User victim = room.GetUserById(uId);

        try {
            GameObject target = GameObject.Find(victim.Name);
            UISlider healthbar = target.transform.GetComponentInChildren<UISlider>();
            healthbar.sliderValue = (float)newHealth / (float)victim.GetVariable("lifeMax").GetIntValue();
        } catch {
            // probably wasnt created yet
        }
    }

    /// <summary>
    /// Returns false as soon as two sides still have living players. Otherwise it shows the outcome
    /// and returns true. In "FFA" rooms each user is a side; in any other group, users with sp
    /// below 3 form one alliance and those with sp above 2 the other.
    /// </summary>
    public bool CheckForGameOver() {

        bool gameOver = false;
        bool won = false;

        if(room.GetVariable("group").GetStringValue() == "FFA") {
            int aliveCount = 0;
            foreach(User user in room.UserList) {

                if(user.GetVariable("lifeStat").GetIntValue() > 0) {
                    aliveCount++;
                    // A second living user ends the check early. For example, with lifeStat values
                    // 0, 40 and 0, where the 40 is MySelf, the loop finishes and won is true; if
                    // everyone is at 0, the result is a loss.
                    if(aliveCount > 1) { return false; }
                    if(user == this.smartFox.MySelf) {
                        won = true;
                    }
                }
            }
            gameOver = true;
        } else {

            int aliveCountAlliance1 = 0;
            int aliveCountAlliance2 = 0;
            foreach(User user in room.UserList) {

                // Dead users fall into neither branch. For example, living users with sp 1 and sp
                // 4 make both counters positive, so the check returns false at once.
                if(user.GetVariable("lifeStat").GetIntValue() > 0 && user.GetVariable("sp").GetIntValue() < 3) {
                    aliveCountAlliance1++;
                } else if(user.GetVariable("lifeStat").GetIntValue() > 0 && user.GetVariable("sp").GetIntValue() > 2) {
                    aliveCountAlliance2++;
                }
                if(aliveCountAlliance1 > 0 && aliveCountAlliance2 > 0) { return false; }

            }
            gameOver = true;
            // Wins when the surviving alliance is MySelf's own; if nobody is alive, neither
            // condition holds and it counts as a loss.
            if((aliveCountAlliance1 > 0 && this.smartFox.MySelf.GetVariable("sp").GetIntValue() < 3) || (aliveCountAlliance2 > 0 && this.smartFox.MySelf.GetVariable("sp").GetIntValue() > 2)) { won = true; }

        }

        if(gameOver && won) {
            // HandleWinner does not read its argument, so null is passed for a win found locally.
            HandleWinner(null);
        } else if(gameOver) {
            message.Message("You lost!");
            StartCoroutine("BackToLobby");
        }

        return true;

    }

    // extexplode
    private void CreateExplosion(ISFSObject data) {
        // bungeIndex indexes PixelLib's impact levels; an index out of range throws, and
        // OnPublicMessage logs it.
        GameObject explosion = PixelLib.Instance.impactLevels[data.GetInt("bungeIndex")].ExplosionEffect;
        Instantiate(explosion, new Vector3(data.GetFloat("posX"), data.GetFloat("posY"), data.GetFloat("posZ")), Quaternion.identity);
    }

    private void UpdateAngle(ISFSObject data) {

        GameObject user = GameObject.Find(data.GetUtfString("name"));

        if(user != null) {

            float angle = data.GetFloat("angle");

            Transform tTransform = user.transform.Find("WeaponContainer");

            if(tTransform != null) {
                // Sets world rotation to (0, 0, angle), which replaces any x and y rotation on the
                // container.
                tTransform.eulerAngles = new Vector3(0, 0, angle);
            }
        }
    }

    private void UpdateLevel(ISFSObject data) {
        if(RoomManager.Instance) {
            RoomManager.Instance.AwaitRoomChange();
        }
    }

    /// <summary>
    /// Dispatches server extension replies by command name; exceptions are logged so that one bad
    /// reply does not stop later event processing.
    /// </summary>
    private void OnExtensionResponse(BaseEvent evt) {
        try {

            string cmd = (string)evt.Params["cmd"];
            ISFSObject dt = (SFSObject)evt.Params["params"];


            if(cmd == "spawnPlayer") {
                HandleInstantiatePlayer(dt);
            } else if(cmd == "transform") {
                HandleTransform(dt);
            } else if(cmd == "finalTransform") {
                HandleFinalTransform(dt);
            } else if(cmd == "notransform") {
                HandleNoTransform(dt);
            } else if(cmd == "score") {
                HandleScoreChange(dt);
            } else if(cmd == "spawnItem") {
                HandleItem(dt);
            } else if(cmd == "time") {
                HandleServerTime(dt);
            } else if(cmd == "diceReset") {

            } else if(cmd == "sturn") {
                HandleTurnChange(dt);
            } else if(cmd == "youWin") {
                HandleWinner(dt);
            }
        } catch(System.Exception e) {
            Debug.LogError(e);
        }
    }

    public void InstantWin() {
        smartFox.Send(new ExtensionRequest("instantWin", new SFSObject(), room, false));
    }

    private void HandleWinner(ISFSObject dt) {

        message.Message("You're the winner!");

        int moneyBonus = 0;
        int xpBonus = 0;

        // Bonuses depend on room capacity: 2, 4 and 6 map to the Vs1, Vs2 and Vs3 values, and any
        // other size adds nothing.
        switch(room.MaxUsers) {
            case 2:
                moneyBonus = StaticData.GameScoring.WinVs1;
                xpBonus = StaticData.GameScoring.XpWinVs1;
                break;
            case 4:
                moneyBonus = StaticData.GameScoring.WinVs2;
                xpBonus = StaticData.GameScoring.XpWinVs2;
                break;
            case 6:
                moneyBonus = StaticData.GameScoring.WinVs3;
                xpBonus = StaticData.GameScoring.XpWinVs3;
                break;
        }

        // Both totals are read from the current user variables and written back locally before the
        // single sync request below.
        smartFox.MySelf.SetVariable(new SFSUserVariable(STR_Money, smartFox.MySelf.GetVariable(STR_Money).GetIntValue() + moneyBonus));
        smartFox.MySelf.SetVariable(new SFSUserVariable(STR_Xp, smartFox.MySelf.GetVariable(STR_Xp).GetIntValue() + xpBonus));


        // Send update request to server
        smartFox.Send(new SetUserVariablesRequest(smartFox.MySelf.GetVariables()));

        StartCoroutine("BackToLobby");
    }

    public IEnumerator BackToLobby() {
        // After three seconds, this client's own health is forced to 0 through HealthUpdate, which
        // syncs lifeStat, sends "died" and may pass the turn. Its ship is then removed on the
        // other clients by name, and the scene changes.
        yield return new WaitForSeconds(3);

        ISFSObject data = new SFSObject();
        data.PutInt("userID", smartFox.MySelf.Id);
        data.PutInt("newHealth", 0);

        // The coroutine is started but not awaited, so the scene load below does not wait for its
        // one-second pause.
        StartCoroutine(HealthUpdate(data));

        SendDestroy(smartFox.MySelf.Name);
        fading.FadeOut();

        TransitionManager.Instance.LoadScene("gameroom", true);
    }

    public void UpdateServerVars() {

        smartFox.Send(new SetUserVariablesRequest(smartFox.MySelf.GetVariables()));

        // Along with the plain variable sync, a filtered set of the same variables is sent to the
        // extension command without a room.
        smartFox.Send(new ExtensionRequest("UpdateVars", StaticData.WrapRelevantVariables(smartFox.MySelf.GetVariables())));
    }

    // extsendturnchange
    private void HandleTurnChange(ISFSObject dt) {

        // "turn" carries the next player's name. The game-over check runs first, so a turn change
        // caused by a death can end the match instead of announcing a turn.
        room = smartFox.LastJoinedRoom;

        OrthoCameraController controller = Camera.mainCamera.gameObject.GetComponent<OrthoCameraController>();
        GameObject user = GameObject.Find(dt.GetUtfString("turn"));

        // check if the game should continue anyway (could be an automatic turn change because of death)
        if(!CheckForGameOver()) {

            // notify user
            if(smartFox.MySelf.Name == dt.GetUtfString("turn")) {
                message.Message("It's your turn!");
                StaticData.IsMyTurn = true;
                activePlayerName = smartFox.MySelf.Name;

                // Only the player whose turn it is sets the flag and resets the timer to 60; the
                // others only record the active player's name.
                GameManager.Instance.turnTimer = 60;
            } else {
                message.Message("It's " + dt.GetUtfString("turn") + "'s turn!");
                activePlayerName = dt.GetUtfString("turn");
            }

            if(user != null && controller != null) {
                controller.HardTarget = user.transform;
            }

        }

    }

    // extinitplayer
    private void HandleInstantiatePlayer(ISFSObject dt) {
        ISFSObject obj = dt.GetSFSObject("player");
        int id = obj.GetInt("id");
        int score = obj.GetInt("score");

        // Read the position of the network object
        NetworkTransform ntransform = NetworkTransform.FromSFSObject(obj);

        // Get the user object
        User user = smartFox.UserManager.GetUserById(id);
        string username = user.Name;

    }

    // exttransform
    private void HandleTransform(ISFSObject dt) {
        NetworkTransform ntransform = NetworkTransform.FromSFSObject(dt);
        string id = ntransform.Id;

        // Transforms with an unknown id are ignored. Known ones have position, rotation and scale
        // applied at once, with no smoothing.
        GameObject go = GameObject.Find(id);

        if(go != null) {
            go.transform.position = ntransform.Position;
            go.transform.rotation = ntransform.Rotation;
            go.transform.localScale = ntransform.LocalScale;
        }
    }

    // extfinaltransform
    private void HandleFinalTransform(ISFSObject dt) {

        int uExceptID = dt.GetInt("uid");
        NetworkTransform ntransform = NetworkTransform.FromSFSObject(dt);
        string id = ntransform.Id;
    }

    // extnotransform
    private void HandleNoTransform(ISFSObject dt) {

        int id = dt.GetInt("id");
        NetworkTransform ntransform = NetworkTransform.FromSFSObject(dt);

    }

    // exttime
    private void HandleServerTime(ISFSObject dt) {

        long timeMillSec = dt.GetLong("t");
        // The server time comes as a long in milliseconds and is passed to TimeManager as a
        // double.
        TimeManager.Instance.Synchronize(System.Convert.ToDouble(timeMillSec));

    }

    // extscore
    private void HandleScoreChange(ISFSObject dt) {

        int id = dt.GetInt("id");
        int score = dt.GetInt("score");

        User user = smartFox.UserManager.GetUserById(id);
        if(user != null) {
            string username = user.Name;
        }
    }


    // extspawnitem
    private void HandleItem(ISFSObject dt) {

        ISFSObject obj = dt.GetSFSObject("item");
        int id = obj.GetInt("id");
        string itemType = obj.GetUtfString("type");

        // Read the position of the network object
        NetworkTransform ntransform = NetworkTransform.FromSFSObject(obj);
    }

    private void OnUserLeaveRoom(BaseEvent evt) {
        User user = (User)evt.Params["user"];
        Room room = (Room)evt.Params["room"];

        // if neccesarry, hand out ownership
        if(room.GetVariable("owner").GetIntValue() == user.Id) {
            // find a new owner
            foreach(User nuser in room.UserList) {
                if(nuser.Id != user.Id && smartFox != null) {
                    room.SetVariable(new SFSRoomVariable("owner", nuser.Id));
                    smartFox.Send(new SetRoomVariablesRequest(room.GetVariables()));
                    break;
                }
            }
        }

        if(user.Id != smartFox.MySelf.Id) {

            // When another player leaves and fewer than two users remain, this client returns to
            // the lobby; otherwise only the leaver's object is removed.
            if(room.UserCount < 2) {
                StartCoroutine(BackToLobby());
            } else {
                GameObject userGameObject = GameObject.Find(user.Name);
                if(userGameObject != null) Destroy(userGameObject);
            }
        }

    }
    #endregion

    #region Send XT Request

    // ext-next
    public void PassTurnNow() {

        room = smartFox.LastJoinedRoom;

        // Asks the server to move to the next turn.
        ExtensionRequest request = new ExtensionRequest("next", new SFSObject(), room, false);
        smartFox.Send(request);
    }


    internal void SendDiceReset() {

        room = smartFox.LastJoinedRoom;

        ExtensionRequest request = new ExtensionRequest("diceReset", new SFSObject(), room, false);
        smartFox.Send(request);

    }

    internal void SendAddPoints(int p) {
        room = smartFox.LastJoinedRoom;

        ISFSObject data = new SFSObject();

        data.PutInt("value", p);

        // The point value is sent in the "value" key.
        ExtensionRequest request = new ExtensionRequest("add", data, room, false);
        smartFox.Send(request);
    }

    internal void TellPoints() {
        ISFSObject data = new SFSObject();
        // Sends an empty public message with the cached room field, without refreshing it first.
        smartFox.Send(new PublicMessageRequest("h_r", data, room));
    }
    #endregion


}
