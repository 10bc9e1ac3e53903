/*
 * Links the game's local save to one server-side player row, found by Facebook id or by hashed
 * Xbox Live id, and keeps the two identities from splitting across different rows. Sign-in events
 * from the Facebook and Xbox bridges each query the Azure player table: a matching row becomes
 * CurrentPlayer, a row owned by another identity triggers a notice and a sign-out, and a missing
 * row is inserted only after that service's friend list arrives. Setting CurrentPlayer loads or
 * creates the local save keyed by the row id, and AttemptRestore then raises local level progress
 * to the server's. Friend ids are stored on the row as quoted SQL IN lists, and GetUCFriends reads
 * back the matching players.
 */
using UnityEngine;
using System.Linq.Expressions;
using Bitrave.Azure;
using System.Collections.Generic;
using System;

public class UCOnlinePlayer : AutoCreatedSingleton<UCOnlinePlayer>
{
    /// <summary>
    /// Row shape for the server player table used by Where, Insert and Update. Id is nullable: a
    /// player built in this class starts without one, and Sync and GetUCFriends skip any player
    /// whose Id has no value.
    /// </summary>
    public class Player {
        public long? Id { get; set; }
        public string fbid { get; set; }
        public string xblid { get; set; }
        public string picurl { get; set; }
        public string playerName { get; set; }
        /// <summary>
        /// Holds the string from Build_SQLIN_string for the friend ids, or empty when the list was
        /// empty; NewFriendsHelper compares it as one whole string to decide whether to save.
        /// </summary>
        public string fbfriends { get; set; }
        public string xblfriends { get; set; }

        /// <summary>
        /// nextLevel is the level AttemptRestore unlocks up to and lastLevel the last finished one;
        /// AttemptRestore raises nextLevel to lastLevel when it lags, and OnTakeoverLocal raises
        /// both from the local save.
        /// </summary>
        public int nextLevel { get; set; }
        public int lastLevel { get; set; }
        public int lastLevelScore { get; set; }

        /// <summary>
        /// Starts every id and friend string as empty rather than null, so the IsNullOrEmpty and !=
        /// checks below treat an unset id as empty; playerName stays null until a Fill method sets
        /// it.
        /// </summary>
        public Player() {
            fbid = string.Empty;
            xblid = string.Empty;
            picurl = string.Empty;
            fbfriends = string.Empty;
            xblfriends = string.Empty;
        }
    }

    public AzureMobileServices AzureInstance { get; private set; }

    /// <summary>
    /// Pulls one string out of an item for Build_SQLIN_string, such as a friend id out of a
    /// Facebook dictionary or a hashed XUID out of an Xbox profile.
    /// </summary>
    public delegate string ExtractStringFunc(object container);

    /// <summary>
    /// Set just before this class signs out of Xbox Live over an id mismatch, so the next
    /// OnXBLogOutSuccess keeps the current player and Facebook session; that handler clears it
    /// again.
    /// </summary>
    private bool m_bXBLForcedOutByMismatch;

    /// <summary>
    /// Popup title and messages for the id-mismatch branches below; each branch picks its pair
    /// directly.
    /// </summary>
    private LocalizedString m_mismatchFail = new LocalizedString("Notice");
    private LocalizedString m_mismatchFB = new LocalizedString("Your Facebook account is already linked to a different Throne Together user.  Signing you out of Xbox Live.");
    private LocalizedString m_mismatchXBL = new LocalizedString("Your Live account is already linked to a different Throne Together user. Signing you of of Facebook.");
    private LocalizedString m_mismatchFBsecondary = new LocalizedString("Your Facebook account is already linked to a different Throne Together user. Signing you of of Facebook.");
    private LocalizedString m_mismatchXBLSecondary = new LocalizedString("Your Live account is already linked to a different Throne Together user.  Signing you out of Xbox Live.");
    private static LocalizedString ms_FBMismatchTitle = new LocalizedString("Facebook login failed.");

    /// <summary>
    /// Builds the local save id from the server row id: Id 42 gives "UC42", and no Id gives an
    /// empty string.
    /// </summary>
    private string ToPlayerID(long? Id) {
        if( Id.HasValue==false ) return string.Empty;
        return "UC"+Id.ToString();
    }

    private Player _currPlayer;
    public Player CurrentPlayer {
        get { return _currPlayer; }
        // Setting the property does more than store: null switches the local save back to the
        // local player, and a row set while Xbox Live is signed out loads the save named by
        // ToPlayerID. While Xbox Live is signed in only the field changes, and OnAzureXBLResult
        // hands the sign-in to JALVANEXPlayer.OnXBLogIn itself.
        private set {
            _currPlayer = value;
            if (value == null) {
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetLocalPlayer();
            }else if (!AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) {
                string saveId = ToPlayerID(_currPlayer.Id);
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.LoadPlayer(saveId,
                    OnLoadComplete: () => {
                        AttemptRestore();
                        UCRequests.Instance.RefreshFromServer();
                    },
                    OnLoadFail: () => {
                        // An empty PID means no local player exists yet, so a fresh save is made
                        // under the row's id and then restored from the server.
                        if (AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID == string.Empty) {
                            //attempt initialization
                            AutoCreatedSingleton<JALVANEXPlayer>.Instance.CreateNewPlayer(saveId, bSaveImmediately: true);
                            AttemptRestore();
                            UCRequests.Instance.RefreshFromServer();
                        } else {
                            // no save, but this file has a PID assigned (w/o saving?), this should be a brand new player,
                            // or one we cleared locally for takeover.  So, just take it over. TakeOverPlayer() will save, of course.
                            AutoCreatedSingleton<JALVANEXPlayer>.Instance.TakeOverPlayer(saveId, bSaveImmediately: true);
                        }
                    });
            }
        }
    }
    /// <summary>
    /// UC friends from the last successful GetUCFriends, keyed by server Id; set to null whenever
    /// CurrentPlayer is cleared on sign-out.
    /// </summary>
    public Dictionary<long, Player> m_friends;

    /// <summary>
    /// Raised after m_friends is rebuilt; null means no listener.
    /// </summary>
    public static Action s_OnGotUCFriends;

    /// <summary>
    /// Subscribes to the sign-in and player events first, then picks the Azure endpoint. The last
    /// two checks replay a sign-in that happened before this Awake ran, since its event fired
    /// before the handlers were attached.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        JALVANEXFacebook.m_onChangedLoginEvent += FBSignInChanged;

        RRGXBoxLiveBridge.OnSigninSuccess += OnXBLogInSuccess;
        RRGXBoxLiveBridge.OnReceiveFriends += RRGXBoxLiveBridge_OnReceiveFriends;
        RRGXBoxLiveBridge.OnSignoutSuccess += OnXBLogOutSuccess;

        JALVANEXPlayer.OnPlayerChanged += OnPlayerChanged;
        JALVANEXPlayer.OnPlayerTakenOver += OnTakeoverLocal;

        // QA builds talk to the staging service, all others to production.
        if (JALVANEXMiscTools.IsQABuild()) {   // dev build
            AzureInstance = new AzureMobileServices("https://game-staging.example/", "YOUR_STAGING_APP_KEY");
        } else {
            AzureInstance = new AzureMobileServices("https://game-live.example/", "YOUR_PRODUCTION_APP_KEY");
        }

        // Server errors reported through OnError are only logged.
        AzureInstance.OnError = (AzureResponse<object> resp) => {
            Debug.LogError("UCOnlinePlayer received err: " + resp.Error.Message);
        };

        //perma-create the SingletonResource here so Levels ManGalleryControl can use it without
        // triggering an asset load warning.  It'll check Exists(), but that won't exist unless requested.
        // So, request.
        UCRequests.CreateInstance();

        if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) {
            Debug.LogWarning("XboxLive is signed in before UCOnlinePlayer?", "FB");
            OnXBLogInSuccess(AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.GamerTag, AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.HashedXUID);
        }
        if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn()) {
            Debug.LogWarning("FB is signed in before UCOnlinePlayer?", "FB");
            FBSignInChanged();
        }
    }

    void OnPlayerChanged() {
        OnPlayerChanged(takingOverLocal: false);
    }

    /// <summary>
    /// Called with takingOverLocal true only from OnTakeoverLocal. ToPlayerID gives server-linked
    /// saves a "UC" prefix; when such a save is active without a Facebook session, the social
    /// control's Facebook sign-in is called. Restore runs here only while Xbox Live is signed in;
    /// the CurrentPlayer setter and OnTakeoverLocal cover the signed-out case.
    /// </summary>
    void OnPlayerChanged(bool takingOverLocal) {
        if (JALVANEXPlayer.Instance.PID.StartsWith("UC") && !JALVANEXFacebook.Instance.IsLoggedIn()) {
            JALVANEX_SocialControl.Instance.m_context.FBSignIn();
        }
        //PlayerChanged after all attempts, and player is logged in.  Restore now, probably coming from the SSO case.
        if (CurrentPlayer != null && AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) {
            AttemptRestore(takingOverLocal);
            UCRequests.Instance.RefreshFromServer();
        }
    }

    /// <summary>
    /// Builds a quoted, comma-separated list for a SQL IN clause, doubling single quotes: "a" and
    /// "b'c" give ('a','b''c'). No items give "()". With no func, non-string items become null, and
    /// a null value yields ''.
    /// </summary>
    public static string Build_SQLIN_string(System.Collections.IEnumerable items, ExtractStringFunc func) {
        string ret = "(";
        bool firstRun = true;
        foreach (object o in items) {
            if (!firstRun) {
                ret += ",";
            } else {
                firstRun = false;
            }
            string value = func == null ? o as string : func(o);
            ret += "'" + (value == null ? null : value.Replace("'", "''")) + "'";
        }
        ret += ")";
        return ret;
    }

    /// <summary>
    /// Pushes the whole row; a player with no Id is never sent.
    /// </summary>
    public void Sync() {
        if (CurrentPlayer != null && CurrentPlayer.Id.HasValue) {
            AzureInstance.Update(CurrentPlayer);
        }
    }

    /// <summary>
    /// Queries the player table with the current row's Id plus a friendsOf parameter carrying that
    /// Id. On success m_friends becomes a new dictionary of the returned rows keyed by Id, so with
    /// the same Id twice the later row wins; on failure the old m_friends stays.
    /// </summary>
    public void GetUCFriends() {
        if (CurrentPlayer != null && CurrentPlayer.Id.HasValue) {
            var customQueries = new Dictionary<string, string> { { "friendsOf", CurrentPlayer.Id.ToString() } };
            AzureInstance.Where<Player>(x => x.Id == CurrentPlayer.Id, (AzureResponse<List<Player>> response) => {
                if (response.Status == AzureResponseStatus.OK) {
                    m_friends = new Dictionary<long, Player>();
                    var arr = response.ResponseData.ToArray();
                    foreach (var p in arr) {
                        m_friends[p.Id.Value] = p;
                    }
                    if (s_OnGotUCFriends != null) {
                        s_OnGotUCFriends();
                    }
                } else {
                    Debug.LogError("Failed to get friends: " + response.Error.Message);
                }
            }, customQueries);
        }
    }

    /// <summary>
    /// Three outcomes: signed in with a known user, either rejects a different stored fbid or looks
    /// the fbid up on the server; signed out with no Xbox Live, drops the player and leaves to the
    /// title; anything else, including signed in with no user yet, only logs the warning at the
    /// end.
    /// </summary>
    private void FBSignInChanged() {
        if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn()) {
            if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser != null) {
                if (CurrentPlayer != null &&
                        !string.IsNullOrEmpty(CurrentPlayer.fbid) &&
                        CurrentPlayer.fbid != JALVANEXFacebook.Instance.CurrentUser.m_id) {
                    // The current row already carries another Facebook id, so the new Facebook
                    // session is ended and the row is left unchanged.
                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup(m_mismatchFail, m_mismatchXBL);
                    AutoCreatedSingleton<JALVANEXFacebook>.Instance.Logout();
                    return;
                } else {
                    Dictionary<string, string> customQueries = null;  // may put sorting/pagination here if you want it
                    // The lookup result goes to OnAzureFBResult.
                    AzureInstance.Where<Player>(x => x.fbid == AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_id, OnAzureFBResult, customQueries);
                    return;
                }
            }
        } else {
            if (!AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) {
                // Player signed out of FB, and has no XBL id.  Can't play UC anymore.
                CurrentPlayer = null;
                m_friends = null;
                if (MonoSingleton<MenuControlUI>.Exists()) {
                    MonoSingleton<MenuControlUI>.Instance.ExitToTitleButtonPressed();
                }
                return;
            }
        }
        Debug.LogWarning("FB Sign in changed, not signed in... ignoring it for now.");
    }

    /// <summary>
    /// Copies the Facebook name and picture onto p and reports whether either changed. While Xbox
    /// Live is signed in it changes nothing and returns false, so the gamertag and picture set by
    /// FillXBLInfo stay on the row.
    /// </summary>
    private bool FillFBUserInfo(Player p) {
        bool shouldUpdate = false;
        // if XBox is signed in, FB picture/gamertags take priority.
        if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) { return false; }
        if (p.playerName != AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_name) {
            p.playerName = AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_name;
            shouldUpdate = true;
        }
        if (p.picurl != AutoCreatedSingleton<JALVANEXFacebook>.Instance.PictureURL) {
            p.picurl = AutoCreatedSingleton<JALVANEXFacebook>.Instance.PictureURL;
            shouldUpdate = true;
        }
        return shouldUpdate;
    }

    /// <summary>
    /// Handles the fbid lookup. With no row, a current row without an fbid takes this one and is
    /// saved, a row with another fbid but no xblid is dropped, and one with an xblid forces a
    /// Facebook logout; with no current row nothing is inserted yet. With rows found, the best one
    /// must match any current row.
    /// </summary>
    private void OnAzureFBResult(AzureResponse<List<Player>> response) {
        if (response.Status == AzureResponseStatus.OK) {
            var players = response.ResponseData;
            if (players == null || players.Count == 0) {
                //Create      ***
                var userID = AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_id;
                if (CurrentPlayer != null && CurrentPlayer.Id.HasValue) {
                    if (CurrentPlayer.fbid != userID && !string.IsNullOrEmpty(CurrentPlayer.fbid)) {
                        Debug.LogWarning("FB CONFLICT!  TODO");
                        if (string.IsNullOrEmpty(CurrentPlayer.xblid)) {
                            //This is trumping our spoiled level progress, what to do???
                            CurrentPlayer = null;
                            m_friends = null;
                        } else {
                            Debug.LogError("Mismatched FBID w/ xbl enabled identity.  abort!!");
                            AutoCreatedSingleton<JALVANEXFacebook>.Instance.Logout();
                            AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup(ms_FBMismatchTitle, m_mismatchXBL);
                            return;
                        }
                    } else {
                        CurrentPlayer.fbid = userID;
                        FillFBUserInfo(CurrentPlayer);
                        AzureInstance.Update(CurrentPlayer);
                    }
                } else {
                    // need to create a new UC friend
                    // moving this until after a FB pull has been performed.
                }
            } else {
                Player player = players[0];
                if(players.Count > 1) {
                    JALVANEXAnalytics.LogEvent("Err.DupeResultsFB");
                    Debug.LogError(" WTF: >1 player w/ this fbid??? ");
                    // Duplicates keep the row with the highest lastLevel, e.g. 3, 7, 5 picks 7; on
                    // a tie the earlier row stays.
                    foreach(var found in players) {
                        if (found.lastLevel > player.lastLevel) {
                            player = found;
                        }
                    }
                }
                //FB from empty, taking UC identity
                if( CurrentPlayer != null && player.Id!=CurrentPlayer.Id) {
                    // A different row already owns this fbid, so the current row is kept and
                    // Facebook is logged out.
                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup(m_mismatchFail, m_mismatchFBsecondary);
                    AutoCreatedSingleton<JALVANEXFacebook>.Instance.Logout();
                    return;
                }
                // do this second, since FBSignIn will overwrite the current player if its in FB
                //   (but modifies it locally here)
                CurrentPlayer = player;
            }
            // Invoke finds the method by its name string, so renaming GetFBFriends stops this call
            // without a compile error. Every OK path that doesn't return reaches here.
            Invoke("GetFBFriends", 0);
        } else {
            Debug.LogError("OnAzureFBResult: err - " + response.Error.Message);
        }
    }

    private void GetFBFriends() {
        AutoCreatedSingleton<JALVANEXFacebook>.Instance.GetFriends(OnFBFriends);
    }

    enum FriendType { XBL, FB }

    /// <summary>
    /// Ignores late results once Facebook is logged out. With a list, a missing row is inserted
    /// carrying the friend ids and UC friends are then fetched, while an existing row goes to
    /// NewFriendsHelper. With no list, only a bare row is inserted and no friends are fetched.
    /// </summary>
    private void OnFBFriends(bool bSuccess, List<object> friends) {
        if(!AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn() ) {
            // this can creep in on occasions... ignoring the retrieved data when we are already back in XBL mode now...
            return;
        }
        if (friends != null) {
            string friendsSQL = string.Empty;
            if (friends.Count > 0) {
                friendsSQL = Build_SQLIN_string(friends, o => (o as Dictionary<string, object>).SafeGetString("id"));
            }
            if (CurrentPlayer == null) {
                var newPlayer = new Player { fbid = AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_id };
                FillFBUserInfo(newPlayer);
                newPlayer.fbfriends = friendsSQL;
                // The friendsType parameter tells the server which friend column the request
                // carries.
                var customQueries = new Dictionary<string, string> { { "friendsType", FriendType.FB.ToString() } };
                AzureInstance.Insert(newPlayer, err => {
                    if (err == null) {
                        // CurrentPlayer is set only after the insert reports no error, so a failed
                        // insert leaves the player unset.
                        CurrentPlayer = newPlayer;
                        GetUCFriends();
                    }
                }, customQueries);
            } else {
                NewFriendsHelper(friendsSQL, FriendType.FB);
            }
        } else {
            if (CurrentPlayer == null) {
                var newPlayer = new Player { fbid = AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_id };
                FillFBUserInfo(newPlayer);
                AzureInstance.Insert(newPlayer, err => {
                    if (err == null) {
                        CurrentPlayer = newPlayer;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Xbox Live counterpart of FBSignInChanged. A current row with a different xblid causes a
    /// sign-out, flagged so the logout handler keeps the row. Offline, the sign-in goes straight to
    /// the local player with no server check.
    /// </summary>
    private void OnXBLogInSuccess(string gamerTag, string hashedXUID) {
        if( CurrentPlayer != null &&
            !string.IsNullOrEmpty(CurrentPlayer.xblid) &&
            CurrentPlayer.xblid != hashedXUID) {
            AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup(m_mismatchFail, m_mismatchFB);
            m_bXBLForcedOutByMismatch = true;
            AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.SignOut();
        } else if (!JALVANEXMiscTools.IsOnline()) {
            // we can't do anything, no azure connection.  So just set up the player and go
            JALVANEXPlayer.Instance.OnXBLogIn(gamerTag, hashedXUID);
        } else {
            Dictionary<string, string> customQueries = null;
            AzureInstance.Where<Player>(x => x.xblid == hashedXUID, response => OnAzureXBLResult(response,gamerTag,hashedXUID),
                customQueries);
        }
    }

    /// <summary>
    /// A normal sign-out also logs out of Facebook and returns to the title. The flag resets after
    /// every sign-out, so it covers only one.
    /// </summary>
    private void OnXBLogOutSuccess() {
        if (!m_bXBLForcedOutByMismatch) {
            if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn()) {
                AutoCreatedSingleton<JALVANEXFacebook>.Instance.Logout();
            }
            CurrentPlayer = null;
            m_friends = null;
            if (MonoSingleton<MenuControlUI>.Exists()) {
                MonoSingleton<MenuControlUI>.Instance.ExitToTitleButtonPressed();
            }
        }
        m_bXBLForcedOutByMismatch = false;
    }

    /// <summary>
    /// Copies the Xbox picture and gamertag onto p and reports whether either changed. It first
    /// logs out of Facebook when p holds an fbid other than the signed-in one, even when the
    /// profile is missing and it returns false.
    /// </summary>
    private bool FillXBLInfo(Player p) {
        if (!string.IsNullOrEmpty(p.fbid) && AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn() && p.fbid != AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_id) {
            Debug.LogWarning("Oh snap.  non-matching FBID.  log out!");
            AutoCreatedSingleton<JALVANEXFacebook>.Instance.Logout();
        }

        if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile == null) {
            Debug.LogWarning("No xbl profile available yet");
            return false;
        }
        bool bResult = false;
        if (p.picurl != AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.GamerPictureUrl) {
            p.picurl = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.GamerPictureUrl;
            bResult = true;
        }
        if (p.playerName != AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.Gamertag) {
            p.playerName = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.Gamertag;
            bResult = true;
        }
        return bResult;
    }
    /// <summary>
    /// Mirrors OnAzureFBResult for the hashed XUID. Every path but the mismatch sign-out calls
    /// OnXBLogIn, a failed query included, so the local player still signs in. After an OK result
    /// the Xbox friend list is requested; it arrives through RRGXBoxLiveBridge_OnReceiveFriends.
    /// </summary>
    private void OnAzureXBLResult(AzureResponse<List<Player>> response, string gamerTag, string hashedXUID) {
        if (response.Status == AzureResponseStatus.OK) {
            var players = response.ResponseData;
            if (players == null || players.Count == 0) {
                //Create
                if (CurrentPlayer != null && CurrentPlayer.Id.HasValue) {
                    // A current row with a different XUID is dropped along with the Facebook
                    // session; one with no XUID takes this one and is saved.
                    if (CurrentPlayer.xblid != hashedXUID && !string.IsNullOrEmpty(CurrentPlayer.xblid)) {
                        if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn()) {
                            AutoCreatedSingleton<JALVANEXFacebook>.Instance.Logout();
                        }
                        Debug.LogError("XBL CONFLICT!  This shouldn't even be possible any more");
                        CurrentPlayer = null;
                        m_friends = null;
                    } else {
                        CurrentPlayer.xblid = hashedXUID;
                        FillXBLInfo(CurrentPlayer);
                        AzureInstance.Update(CurrentPlayer);
                    }
                } else {
                    //xbl preferred.  ignore FB CurrentPlayer when XBL is available?
                    // need to create a new UC friend
                    // moving this until after a FB pull has been performed.
                }
                // Reached whether or not a row exists yet; for a new player the row is inserted
                // later by RRGXBoxLiveBridge_OnReceiveFriends.
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.OnXBLogIn(gamerTag, hashedXUID);
            } else {
                Player player = players[0];
                // Same duplicate rule as the Facebook path: the highest lastLevel wins.
                if (players.Count > 1) {
                    JALVANEXAnalytics.LogEvent("Err.DupeResultsXB");
                    Debug.LogError(" WTF: >1 player w/ this XUID??? ");
                    foreach (var found in players) {
                        if (found.lastLevel > player.lastLevel) {
                            player = found;
                        }
                    }
                }
                if (CurrentPlayer != null && player.Id != CurrentPlayer.Id) {
                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup(m_mismatchFail, m_mismatchXBLSecondary);
                    // The flag goes up before SignOut so OnXBLogOutSuccess keeps the current row.
                    m_bXBLForcedOutByMismatch = true;
                    AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.SignOut();
                    return;
                }
                CurrentPlayer = player;
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.OnXBLogIn(gamerTag, hashedXUID);
            }
            AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.GetFriends();
        } else {
            Debug.LogError("OnAzureXBLResult: err - " + response.Error.Message);
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.OnXBLogIn(gamerTag, hashedXUID);
        }
    }

    /// <summary>
    /// Xbox Live counterpart of OnFBFriends; drops results once signed out, and friend XUIDs become
    /// the xblfriends list. Unlike the Facebook path, a null list with an existing row still
    /// refreshes gamertag and picture, saving only when FillXBLInfo reports a change.
    /// </summary>
    private void RRGXBoxLiveBridge_OnReceiveFriends() {
        if(!AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) {
            //Lost the friend race... logged back into FB on our way out of XBL Live...
            return;
        }
        if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Friends != null) {
            string friendsSQL = string.Empty;
            var friends = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Friends;
            if (friends.Length > 0) {
                friendsSQL = Build_SQLIN_string(friends, o => (o as RRGXBoxLiveBridge.UserProfile).HashedXuid);
            }
            if (CurrentPlayer == null) {
                // A new row needs the profile for its xblid; without one nothing is inserted.
                if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile != null) {
                    var newPlayer = new Player { xblid = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.HashedXuid };
                    FillXBLInfo(newPlayer);
                    newPlayer.xblfriends = friendsSQL;
                    var customQueries = new Dictionary<string, string> { { "friendsType", FriendType.XBL.ToString() } };
                    AzureInstance.Insert(newPlayer, err => {
                        if (err == null) {
                            CurrentPlayer = newPlayer;
                            GetUCFriends();
                        }
                    }, customQueries);
                } else {
                    Debug.LogError("WTF!  got friends, signed in, but no profile??");
                }
            } else {
                NewFriendsHelper(friendsSQL, FriendType.XBL);
            }
        } else {
            // we still need to create a friend and get his friends (probably none).  otherwise no one can friend this user.
            if (CurrentPlayer == null) {
                // A null friend list still creates the row, so that others can find this player as
                // a friend, once the Xbox profile is there to make it from.
                if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile == null) {
                    Debug.LogError("WTF!  got friends, signed in, but no profile??");
                    return;
                }
                var newPlayer = new Player { xblid = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.HashedXuid };
                FillXBLInfo(newPlayer);
                AzureInstance.Insert(newPlayer, err => {
                    if (err == null) {
                        CurrentPlayer = newPlayer;
                    }
                });
            } else if( FillXBLInfo(CurrentPlayer) ) {
                AzureInstance.Update(CurrentPlayer, err => {
                });
            }
        }
    }

    /// <summary>
    /// Saves only when the friend list or the Xbox name or picture changed, but the UC friends are
    /// refreshed every time. FillXBLInfo runs first, so the names are updated either way.
    /// </summary>
    private void NewFriendsHelper(string names, FriendType friendType) {
        // Called only with CurrentPlayer set. A changed row is saved with friendsType so the
        // server knows which friend column to read, and UC friends are fetched only after the save
        // succeeds; a failed save skips the fetch.
        bool shouldUpdatePlayer = false;
        switch (friendType) {
            case FriendType.FB:
            if(CurrentPlayer.fbfriends != names) {
                    shouldUpdatePlayer = true;
                    CurrentPlayer.fbfriends = names;
                }
                break;
            case FriendType.XBL:
                if (CurrentPlayer.xblfriends != names) {
                    shouldUpdatePlayer = true;
                    CurrentPlayer.xblfriends = names;
                }
                break;
        }
        // either way, update the player's current names just in case.
        shouldUpdatePlayer = FillXBLInfo(CurrentPlayer) || shouldUpdatePlayer;
        if (shouldUpdatePlayer) {
            var customQueries = new Dictionary<string, string> { { "friendsType", friendType.ToString() } };
            AzureInstance.Update(CurrentPlayer, err => {
                if (err == null) {
                    GetUCFriends();
                }
            }, customQueries);
        } else {
            GetUCFriends();
        }
    }

    /// <summary>
    /// Pulls server progress into the local save without lowering it. A lagging nextLevel is first
    /// raised to lastLevel, e.g. nextLevel 4 and lastLevel 6 give 6. With savedMaxLevel 5 and
    /// nextLevel 8, level 8 becomes the unlocked maximum; with nextLevel 3 progress is left alone.
    /// Local scores are restored in both cases.
    /// </summary>
    private void AttemptRestore(bool takingOverPlayer = false) {
        if (CurrentPlayer != null) {
            int savedMaxLevel = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["maxUnlockedLevel"].AsInt();

            // something's funky.  player completed a level and doesn't have a nextLevel?  whichever is greater, use it instead: allow UC coins to persist?
            if (CurrentPlayer.nextLevel < CurrentPlayer.lastLevel) {
                CurrentPlayer.nextLevel = CurrentPlayer.lastLevel;
            }

            if (CurrentPlayer.nextLevel >= savedMaxLevel) {
                Debug.Log("UCOnlinePlayer Restoring progress", "online");
                // The live level context takes the value when it exists; otherwise it is written
                // into the saved player data.
                if (SingletonResource<LevelsManager>.Exists() && SingletonResource<LevelsManager>.Instance.GetContext() != null) {
                    SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel = CurrentPlayer.nextLevel;

                } else {
                    AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["maxUnlockedLevel"].SetValue(CurrentPlayer.nextLevel);
                }
                // Any finished level marks the first tutorial as done.
                if (CurrentPlayer.lastLevel >= 1) {
                    AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["firstTutorial"].SetValue(1);
                }

                // takes care of restoring bits and pieces, like booster unlocks.
                SingletonResource<LevelsManager>.Instance.ReassertBoostUnlocks();

                if (MonoSingleton<MapControlUI>.Exists()) {
                    MonoSingleton<MapControlUI>.Instance.SetPlayerMarkerInitialPos();
                }
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
            }
            UCLevelLeaderboard.RestoreLocalScores(takingOverPlayer);
        }
    }

    /// <summary>
    /// Runs when a local save is taken over by the signed-in player. Local progress is merged into
    /// the row first, so the restore that follows never lowers it.
    /// </summary>
    private void OnTakeoverLocal() {
        // A gamer without a cloud profile yet (a first sign-in) has no progress to merge into.
        if (CurrentPlayer == null) {
            OnPlayerChanged(takingOverLocal: true);
            return;
        }
        // just restores the player state to whatever was last logged.  XPLevel gets recalculated higher up.
        LevelsManagerContext levelsManagerContext = SingletonResource<LevelsManager>.Instance.GetContext();

        // merge the progress: did the player unlock a level locally after UC last sync?
        var localMax = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["maxUnlockedLevel"].AsInt();
        // With a gate at localMax, lastLevel is raised to localMax; without one, to localMax - 1.
        // E.g. localMax 10 and lastLevel 6 give 10 with a gate and 9 without, and lastLevelScore
        // is then read from that level.
        var isGateInTheWay = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GetGate(localMax) != null;      // is there a gate in the way?
        bool dirty = false;
        if (isGateInTheWay && CurrentPlayer.lastLevel < localMax) {
            CurrentPlayer.lastLevel = localMax;
            dirty = true;
        } else if (!isGateInTheWay && CurrentPlayer.lastLevel < localMax - 1) {
            CurrentPlayer.lastLevel = localMax - 1;
            dirty = true;
        }
        // The score lookup is skipped when localMax is 0.
        if (dirty && localMax > 0) {
            CurrentPlayer.lastLevelScore = levelsManagerContext.LevelCollection.GetItem(CurrentPlayer.lastLevel).P_Score;
        }
        if (CurrentPlayer.nextLevel < localMax) {
            CurrentPlayer.nextLevel = localMax;
            dirty = true;
        }

        // Saved to the server only when a value was raised.
        if( dirty ) {
            Sync();
        }
        
        // OnPlayerChanged restores only while Xbox Live is signed in, and the branch below only
        // while it isn't, so the restore runs once.
        OnPlayerChanged(takingOverLocal: true);
        if (!AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn) {
            AttemptRestore(takingOverPlayer: true);
            UCRequests.Instance.RefreshFromServer();
        }
    }
}
