/*
 * Holds the game's view of an Xbox Live connection and forwards requests to platform code, which
 * installs the static underscore-prefixed delegates; most wrappers do nothing, or return null,
 * while their delegate is unset. Results come back later through the public underscore-prefixed
 * callbacks, which store data in private lists and then raise the static OnReceive events or the
 * sign-in delegates. Status moves to SigningIn on SignIn, to SignedIn or Offline in _OnSignedIn,
 * to Error on a sign-in error, and back to Offline when OnSignoutSuccess runs OnSignedOut. Under a
 * trial license, scores are not submitted and achievement unlocks are queued rather than sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// C# side of XBox Live bridge to metro
public class RRGXBoxLiveBridge : AutoCreatedSingleton<RRGXBoxLiveBridge>
{
    public static LocalizedString m_noSignInLeaderboardText = new LocalizedString("Sign into Xbox in order to see Leaderboards.");
    public static LocalizedString m_noSignInAchievementText = new LocalizedString("Sign into Xbox in order to see Achievements.");
    public static LocalizedString m_noInternetText = new LocalizedString("You are offline right now.");

    /// <summary>
    /// Offline also covers a local profile that signed in without a live connection; see
    /// _OnSignedIn.
    /// </summary>
    public enum eSigninState
    {
        Offline,
        SigningIn,
        SignedIn,
        Error
    }

    /// <summary>
    /// It starts at Offline, the enum's zero value, and only this class's sign-in methods and
    /// callbacks change it.
    /// </summary>
    public eSigninState Status { get; private set; }

    /// <summary>
    /// Other components subscribe to these hooks. Awake adds OnSignedOut to OnSignoutSuccess and
    /// RRGXBoxLiveProfilePic adds to it, so assigning it with = would drop those handlers.
    /// </summary>
    public static JALVANEXMetroBridge.MetroFunc2StringArg OnSigninSuccess = null;
    public static JALVANEXMetroBridge.MetroFuncStringArg OnSigninFail = null;
    public static JALVANEXMetroBridge.MetroFuncNoArg OnSignoutSuccess = null;
    public static JALVANEXMetroBridge.MetroFuncStringArg OnSignoutFail = null;
    public static JALVANEXMetroBridge.MetroFunc2ObjArgReturnObj MergeFileDictionaries = null;

    public delegate string WriteFileDictionaryDel(string fn, object inDictObj, Action<int> onComplete);
    public delegate void ReadFileDictionaryDel(string fn, bool bGlobal, Action<object> onComplete);

    // These are the methods to be installed by the XB1 implementation (see metro framework MetroBridge.cs)
    public static JALVANEXMetroBridge.MetroFuncNoArg _LiveSignin = null;
    public static JALVANEXMetroBridge.MetroFuncNoArg _LiveSignout = null;
    public static JALVANEXMetroBridge.MetroFuncNoArg _GetFriends = null;
    public static JALVANEXMetroBridge.MetroFuncUIntArg _UnlockAchievement = null;
    public static MetroFuncSubmitScore _SubmitScore = null;
    public static MetroFuncGetLeaderboard _GetLeaderboard = null;
    public static WriteFileDictionaryDel _WriteFileDictionary = null;
    public static ReadFileDictionaryDel _ReadFileDictionary = null;
    public static JALVANEXMetroBridge.MetroFuncNoArg _LaunchGamesApp = null;
    public static JALVANEXMetroBridge.MetroFuncNoArg _GetOffers = null;
    public static JALVANEXMetroBridge.MetroFuncStringArg _BuyOffer = null;

    /// <summary>
    /// With no reader installed nothing happens and onComplete is never called.
    /// </summary>
    public void CloudReadFileDictionary(string fn, bool bGlobal, System.Action<object> onComplete)
    {
        if (_ReadFileDictionary != null)
        {
            _ReadFileDictionary(fn, bGlobal, onComplete);
        }
    }

    /// <summary>
    /// With no writer installed this returns null without calling onComplete.
    /// </summary>
    public string CloudWriteFileDictionary(string fn, object inDictObj, System.Action<int> onComplete)
    {
        if (_WriteFileDictionary != null)
        {
            return _WriteFileDictionary(fn, inDictObj, onComplete);
        }

        return null;
    }

    /// <summary>
    /// _OnSignedIn sets this even when the sign-in ends up Offline; sign-out sets it to empty.
    /// </summary>
    public string GamerTag { get; private set; }
    /// <summary>
    /// Set only on a live sign-in; sign-out leaves the previous value in place.
    /// </summary>
    public string HashedXUID { get; private set; }

    public bool IsSignedIn
    {
        get { return this.Status == eSigninState.SignedIn; }
    }

    /// <summary>
    /// Set by _ReceiveProfile and cleared in _OnSignOutSuccess before the sign-out handlers run.
    /// </summary>
    public UserProfile Profile { get; private set; }
    /// <summary>
    /// Each of these getters returns a new array copied from its list, so callers can't change the
    /// stored list, though the element objects are shared. Null means the data hasn't arrived, or,
    /// for every list but leaderboards, was cleared on sign-out.
    /// </summary>
    public Achievement[] Achievements
    {
        get
        {
            if (this.m_achievements != null)
            {
                return this.m_achievements.ToArray();
            }
            return null;
        }
    }
    public UserProfile[] Friends
    {
        get
        {
            if (this.m_friends != null)
            {
                return this.m_friends.ToArray();
            }
            return null;
        }
    }
    public LeaderboardInfo[] Leaderboards
    {
        get
        {
            if (this.m_leaderboards != null)
            {
                return this.m_leaderboards.ToArray();
            }
            return null;
        }
    }
    public Offer[] Offers
    {
        get
        {
            if (this.m_offers != null)
            {
                return this.m_offers.ToArray();
            }
            return null;
        }
    }
    
    /// <summary>
    /// These fire with no arguments after the matching data has been stored, so handlers read it
    /// back through the properties; OnBuyOfferComplete passes the error string along.
    /// </summary>
    public static event System.Action OnReceiveProfile = null;
    public static event System.Action OnReceiveFriends = null;
    public static event System.Action OnReceiveAchievements = null;
    public static event System.Action OnReceiveLeaderboards = null;
    public static event System.Action OnReceiveOffers = null;
    public static event System.Action<String> OnBuyOfferComplete = null;

    /// <summary>
    /// base.Awake runs first so this object is registered as the singleton; the OnSignedOut hook
    /// then resets state whenever _OnSignOutSuccess fires.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        OnSignoutSuccess += OnSignedOut;
    }

    public void SignIn()
    {
        // Skips the call while signed in or already signing in, so a second request doesn't start
        // another sign-in; Offline and Error both allow a retry.
        if (_LiveSignin != null && this.Status != eSigninState.SignedIn && this.Status != eSigninState.SigningIn)
        {
            // Set before calling out, so a callback that arrives during _LiveSignin overwrites it
            // with the final state instead of being overwritten by it.
            this.Status = eSigninState.SigningIn;

            _LiveSignin();
        }
    }

    /// <summary>
    /// Status is not changed here; state resets only when the platform reports success through
    /// _OnSignOutSuccess.
    /// </summary>
    public void SignOut()
    {
        if (_LiveSignout != null)
        {
            _LiveSignout();
        }
    }

    public void UnlockAchievement(uint achievementID)
    {
        // Calls made while not signed in are ignored.
        if (this.IsSignedIn)
        {
            // In trial with achievements loaded, an unearned achievement with a matching id is
            // queued, and earned or unknown ids are dropped; calling twice queues it twice. If
            // m_achievements is still null, the else branch sends the unlock even in trial.
            if (AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.LicenseState == JALVANEXMetroBridge.eLicenseState.Trial && this.m_achievements != null)
            {
                foreach (Achievement a in this.m_achievements)
                {
                    if (a.id == achievementID)
                    {
                        if (!a.bEarned)
                        {
                            this.m_pendingTrialAchievements.Add(a);
                        }
                        break;
                    }
                }
            }
            else
            {
                if (_UnlockAchievement != null)
                {
                    _UnlockAchievement(achievementID);
                }
            }
        }
    }

    /// <summary>
    /// Invalid is -1, so Add starts at 0 and the later values follow in order.
    /// </summary>
    public enum LeaderboardAggregation
    {
        Invalid = -1,
        Add,        // add to the leaderboard score
        Replace,    // replace the leaderboard score
        Min,        // update leaderboard score if new score if lower.
        Max,        // update leaderboard score if new score is greater.
    }

    public void GetLeaderboard(UInt32 lbid, UInt32 skipItems, UInt32 numItems, GotLeaderboardsDelegate del)
    {
        // Arguments pass through unchanged; del is never called when _GetLeaderboard is unset.
        if (_GetLeaderboard != null)
        {
            _GetLeaderboard(lbid, skipItems, numItems, del);
        }
    }

    public delegate void GotLeaderboardsDelegate(LeaderBoardRow[] rows, LeaderBoardRow playerRow);
    public delegate void MetroFuncGetLeaderboard(UInt32 leaderboardID, UInt32 skipItems, UInt32 numItems, GotLeaderboardsDelegate del);
    public delegate void MetroFuncSubmitScore(UInt32 leaderboardID, LeaderboardAggregation agg, Int64 score, JALVANEXMetroBridge.MetroFuncNoArg OnComplete);

    public void SubmitScore(UInt32 lbid, LeaderboardAggregation agg, Int64 score, JALVANEXMetroBridge.MetroFuncNoArg OnComplete)
    {
        // In trial the score is dropped but OnComplete still runs at once, so callers waiting on
        // it can continue. Outside trial, OnComplete is left to the platform and never runs if
        // _SubmitScore is unset.
        if (AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.LicenseState == JALVANEXMetroBridge.eLicenseState.Trial)
        {
            // No-op
            if(OnComplete != null)
            {
                OnComplete();
            }

            return;
        }
        
        if (_SubmitScore != null)
        {
            _SubmitScore(lbid, agg, score, OnComplete);
        }
    }


    public void _OnSignedIn(string gamerTag, string hashedXUID)
    {
        // GamerTag is kept even when the sign-in turns out to be offline.
        this.GamerTag = gamerTag;

        //
        // if we have a HashedXUID that means we a live connection and signed in properly
        // without HashedXUID means we have a local profile but no live connection that is considered Offline
        //

        if (hashedXUID == null)
        {
            this.Status = eSigninState.Offline;
            return;
        }

        this.HashedXUID = hashedXUID;
        this.Status = eSigninState.SignedIn;

        // Offers are requested only after a live sign-in; they arrive later through
        // _ReceiveOffers.
        GetOffers();
    }

    /// <summary>
    /// Runs through the OnSignoutSuccess delegate. Leaderboards and HashedXUID are left as they
    /// were, and Profile was already cleared by _OnSignOutSuccess.
    /// </summary>
    private void OnSignedOut()
    {
        this.Status = eSigninState.Offline;
        this.GamerTag = String.Empty;

        this.m_offers = null;
        this.m_friends = null;
        this.m_achievements = null;
    }

    public static void LaunchGamesApp()
    {
        if (_LaunchGamesApp != null)
        {
            _LaunchGamesApp();
        }
    }

    public static void GetOffers()
    {
        if (_GetOffers != null)
        {
            // Results arrive later through _ReceiveOffers, which replaces m_offers as a whole.
            _GetOffers();
        }
    }

    public void BuyOffer(string offerId)
    {
        // The result comes back as an error string through _OnBuyOfferComplete; nothing here
        // refreshes m_offers or numPurchased.
        if (_BuyOffer != null)
        {
            _BuyOffer(offerId);
        }
    }

    /// <summary>
    /// A linear search using ordinal string equality that returns the first match, or null when the
    /// id is unknown or no offers have been received.
    /// </summary>
    public Offer FindOffer(string offerId)
    {
        if (this.m_offers != null)
        {
            foreach (Offer o in this.m_offers)
            {
                if (o.offerId == offerId)
                {
                    return o;
                }
            }
        }

        return null;
    }

    public void GetFriends()
    {
        if (_GetFriends != null)
        {
            _GetFriends();
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // call backs into the c# wrapper

    public void _OnLiveSigninError(string err)
    {
        // Like Offline, Error lets SignIn try again.
        this.Status = eSigninState.Error;

        if (OnSigninFail != null)
        {
            OnSigninFail(err);
        }
    }

    public void _OnSignOutSuccess()
    {
        // Cleared before the handlers run, so they see no profile.
        this.Profile = null;

        if (OnSignoutSuccess != null)
        {
            OnSignoutSuccess();
        }
    }

    public void _ReceiveProfile(UserProfile p)
    {
        this.Profile = p;

        if (OnReceiveProfile != null)
        {
            OnReceiveProfile();
        }
    }

    public void _ReceiveAchievements(List<Achievement> achievements)
    {
        // The received list is kept by reference, not copied, so later changes to it by the sender
        // show through the properties.
        this.m_achievements = achievements;

        if (OnReceiveAchievements != null)
        {
            OnReceiveAchievements();
        }
    }

    public void _ReceiveFriends(List<UserProfile> friends)
    {
        this.m_friends = friends;

        if (OnReceiveFriends != null)
        {
            OnReceiveFriends();
        }
    }

    public void _ReceiveLeaderboards(List<LeaderboardInfo> lbs)
    {
        this.m_leaderboards = lbs;

        if (OnReceiveLeaderboards != null)
        {
            OnReceiveLeaderboards();
        }
    }

    public void _ReceiveOffers(List<Offer> offers)
    {
        this.m_offers = offers;

        if (OnReceiveOffers != null)
        {
            OnReceiveOffers();
        }
    }

    public void _OnBuyOfferComplete(string err)
    {
        // err is passed on unchanged; this class doesn't interpret it.
        if (OnBuyOfferComplete != null)
        {
            OnBuyOfferComplete(err);
        }
    }

    public enum MarketItemType
    {
        AvatarItem,
        Game,
        Consumable,
        NonConsumable,
    }

    public class UserProfile
    {
        public string GamerPictureUrl;  // URL to tiny picture
        public string SmallGamerPictureUrl; // URL to small picture
        public string Bio;
        public int Gamerscore;
        public string Gamertag;
        public string HashedXuid;
        public bool HasAvatar;
        public string Location;
        public string Motto;
        public string Name;
        public double Reputation;
        public string AvatarImageUrl;   // URL to the png for the full body avatar
        /// <summary>
        /// Plain data filled in by platform code; ToString only formats it as text.
        /// </summary>
        public override string ToString()
        {
            return Gamertag + " : " + Bio + "|" + Motto + "|" + Name;
        }
    }

    public class LeaderboardInfo
    {
        public UInt32 id;
        public string name;
        public string ratingColumnName;
    }

    public class LeaderBoardRow
    {
        public UInt32 rank;
        public string gamerTag;
        public string[] scoresData;
    }

    public class Achievement
    {
        public String name;
        public String description;
        public String lockedDesc;
        public String pictureUrl;
        public int gamerscore;
        public UInt32 id;
        public bool bEarned;    // this is earned for *local* user
        public bool bSecret;
        public override string ToString()
        {
            // Example: id 5, gamerscore 10, not earned, lockedDesc "Find it" gives "5,10 locked, :
            // Find it". A secret achievement always shows "????", even once earned.
            string text = this.id.ToString()
                + "," + this.gamerscore
                + (bEarned ? " earned" : " locked") + ", : ";

            if (this.bSecret)
            {
                text += "????";
            }
            else if (!this.bEarned && this.lockedDesc != null && this.lockedDesc.Length > 0)
            {
                text += this.lockedDesc;
            }
            else
            {
                text += this.description;
            }

            return text;
        }
    }

    public class Offer
    {
        public MarketItemType offerType;
        public string displayPrice;
        public string offerId;
        /// <summary>
        /// Any count above zero means the offer has been bought; JALVANEXXboxLiveOffer.IsPurchased
        /// relies on this.
        /// </summary>
        public uint numPurchased;   // #copies already purchased by player. # > 0 means we've already purchased

        public string offerName;
        public string sellText;
        public uint category;
    }

    /// <summary>
    /// These lists stay null until their first callback arrives.
    /// </summary>
    private List<Achievement> m_achievements;


    /// <summary>
    /// Public and not cleared on sign-out; only UnlockAchievement adds to it, under a trial
    /// license.
    /// </summary>
    public List<Achievement> m_pendingTrialAchievements = new List<Achievement>();

    private List<UserProfile> m_friends;
    private List<LeaderboardInfo> m_leaderboards;
    private List<Offer> m_offers;
}
