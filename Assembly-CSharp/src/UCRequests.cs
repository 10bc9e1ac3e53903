/*
 * Tracks requests between the player and Facebook friends. Incoming Facebook app requests become
 * Requests records. These are inserted into Azure and kept in m_activeRequests. RefreshFromServer
 * replaces that list from the server, and CacheLocal mirrors it into PlayerExtra so
 * RestoreFromCache can rebuild it when the player changes. Each broadcast through
 * OnUpdatedRequestsDelegate is turned by Context into bindable rows. AcceptSelected passes the
 * selected rows to HandleRequests. That method applies gifts at once and queues one Facebook
 * dialog per ask type on m_taskQueue. OnDialogResult advances that queue. Records whose server
 * delete fails are blacklisted and purged on the next refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Bitrave.Azure;
using EZData;
using JALVANEXCommon;

//////////////////////////////////////////////////////////////////////////
//UCRequests
// Manages all requests between users mediated by Facebook
//
// When an action is taken that would involve a friend request for the player, 
// a record is sent to Azure DB.  Similarly, if a request was sent to the player,
// that request is brought down from the cloud and initiated locally.  Facebook 
// requests need to be created on an external device to enable them to be 
// displayed to receiving players in their facebook feed and notify center.  
// We can't send requests directly to players.
//
// After a request is completed, a delegate can be caught for updating UI and 
// other useful notification.  For example, when a friend grants your player 
// an extra life, you'll receive the request next time you refresh your friends.
// You will then send a request back to them to help the update their UI.
//
//  NOTE: If UCRequests.RECEIVINGTYPES changes, will need to update MenuFriendsPanel and BoostShop to accomodate
///
public class UCRequests : Singleton<UCRequests>
{
    ////////////////////////////////////////////////////////////
    //Public members

    //First request type that is sent to the local player
    public const int RECEIVINGTYPES = 3;

    //Enum the request types
    public enum eRequestType
    {
        /// <summary>
        /// Values double as indices into responseDelegates, m_UIText and m_dialogTitle, so order
        /// and count must match those arrays; values below RECEIVINGTYPES (3) are asks the player
        /// answers with a dialog, values from 3 up are gifts applied directly.
        /// </summary>
        Default = 0,
        //Requests from local player
        AskForLife = 1,
        AskForUnblock = 2,


        //Requests sent to local player
        //Anything 3 and over *can* be added to this
        //list to be handled when updated from the backend.
        ReceiveLife=3,
        ReceiveUnblock=4,
        ReceiveBoostExtend=5,
        ReceiveBoostRandom=6,
        ReceiveBoostSupport=7,
        ReceiveBoostReinforce=8,
        ReceiveBoostSlowMo=9,

        /// <summary>
        /// NumTypes equals the length of the three per-type arrays (10) and is the upper bound of
        /// every range check; records at or above it get no row in Context.UpdateActive and are
        /// deleted there.
        /// </summary>
        NumTypes=10
    }

    /// <summary>
    /// Shown by AcceptSelected when the device is offline, before any request is handled.
    /// </summary>
    public static LocalizedString m_noInternetTitleText = new LocalizedString("Failed to connect!");
    public static LocalizedString m_noInternetText = new LocalizedString("Couldn't connect to the internet.  Please check your connection or try again later.");

    //////////////////////////////////////////////////////////////////////////
    //public interface
    //Get use visible text per type
    public string GetTextFor(eRequestType t, string who)
    {
        // NumTypes is screened because it would index one past the ten text entries; other
        // out-of-range values are not checked. Example: ReceiveLife with who "your friend" formats
        // entry 3 into "your friend sent you a free life!".
        if (t == eRequestType.NumTypes)
            return string.Empty;
        return JALVANEXMiscTools.StringFormat(m_UIText[(int)t], who);
    }
    public string GetTitleFor(eRequestType t)
    {
        if (t == eRequestType.NumTypes)
            return string.Empty;
        // Entries 0 and 5 to 9 of m_dialogTitle hold null; only the two ask types and the two
        // matching replies have titles.
        return m_dialogTitle[(int)t];
    }

    //Set up some types that we'll serialize
    public class Requests
    {
        /// <summary>
        /// Id has no value until the server assigns one; HandleRequests skips records without it,
        /// and restored cache entries never have it. player is the owner's Id that
        /// RefreshFromServer filters on, and reqtype holds an eRequestType value.
        /// </summary>
        public long? Id { get; set; } 
        public long player { get; set; }
        public string fbid { get; set; }
        public string fbname {get; set;}
        public string fbreqid { get; set;}
        public int reqtype { get; set; }
    }
    private delegate void DialogTaskComplete();
    /// <summary>
    /// Called either with one record for a single incoming gift, or with a null record and a
    /// comma-separated fbid list for a batched ask dialog; returning true means the action was
    /// started.
    /// </summary>
    private delegate bool HandleRequestDelegate(Requests r, string fbids=null);
    /// <summary>
    /// Listeners receive m_activeRequests itself, so later removals from that list are visible to
    /// them.
    /// </summary>
    public static System.Action<List<Requests>> OnUpdatedRequestsDelegate;
    public static System.Action OnFinishedServerRefresh;
    public static System.Action OnNoMoreMessagesEvent;


    public UCRequests()
    {
        // Indexed by reqtype, so entry i must handle type i; entry 0 (Default) reuses OnAskForLife
        // so the ten entries line up with NumTypes.
        responseDelegates = new HandleRequestDelegate[]
            {
                OnAskForLife,
                OnAskForLife,
                OnAskForUnblock,
                OnReceiveLife,
                OnReceiveUnblock,
                OnReceiveBoostExtend,
                OnReceiveBoostRandom,
                OnReceiveBoostSupport,
                OnReceiveBoostReinforce,
                OnReceiveBoostSlowMo
            };

        // Assigned here so a failed task always shows the failure popup; HandleRequests later adds
        // OnTasksComplete to this same delegate and OnTasksComplete removes only itself.
        m_taskQueue.m_onTasksErrorDelegate = delegate {
            MonoSingleton<PopupManager>.Instance.ShowGenericMessagePanel(Singleton<UCRequests>.Instance.m_failedTitleText, Singleton<UCRequests>.Instance.m_failedText);
        };

        // Rebuilds m_activeRequests from the new player's cached list whenever the player changes.
        JALVANEXPlayer.OnPlayerChanged += RestoreFromCache;
    }

    /// <summary>
    /// Bindable view of the active requests: one RequestContext row per known record plus an
    /// all-selected flag that the rows, SelectAll and AcceptSelected keep in step.
    /// </summary>
    public class Context : EZData.Context
    {
        private readonly EZData.Collection<RequestContext> _privateActiveRequests = new EZData.Collection<RequestContext>(false);
        private readonly EZData.Property<bool> _privateAllSelectedProperty = new EZData.Property<bool>();

        public Context()
        { 
            // Each instance rebuilds its rows on every broadcast of the request list.
            UCRequests.OnUpdatedRequestsDelegate += this.UpdateActive;
        }

        /// <summary>
        /// Rows are rebuilt from scratch, so every row starts unselected after each broadcast.
        /// Known types get a row; a record at or above NumTypes gets none and, when it has an Id
        /// and an online player exists, is deleted from Azure.
        /// </summary>
        private void UpdateActive(List<Requests> newReq)
        {
            ActiveRequests.Clear();
            for (int i = 0; i < newReq.Count; ++i)
            {
                if (newReq[i].reqtype < (int)UCRequests.eRequestType.NumTypes)
                {
                    RequestContext ctx = new RequestContext();
                    ctx.SetProperties(newReq[i]);
                    ActiveRequests.Add(ctx);
                }
				else if (AutoCreatedSingleton<UCOnlinePlayer>.Exists())
                {
                    if (newReq[i].Id.HasValue)
                    {
						AutoCreatedSingleton<UCOnlinePlayer>.Instance.AzureInstance.Delete<UCRequests.Requests>(newReq[i], null);
                    }
                }
                    
            }

            // The badge counts every record passed in, including unknown types that got no row;
            // e.g. three records with one unknown give a badge of 3 but two rows.
            if (newReq.Count > 0)
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.UpdateBadgeNumber(newReq.Count);
            }
            else
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ClearBadge();
            }

            // Fires when no rows remain, which also happens when records exist but all had unknown
            // types.
            if (ActiveRequests.Count <= 0)
            {
                if (UCRequests.OnNoMoreMessagesEvent != null)
                {
                    UCRequests.OnNoMoreMessagesEvent();
                }
            }
        }

        //Interface
        public void CheckAllSelected()
        {
            // AllSelected is set only when every row agrees: all selected makes it true, all
            // unselected false; a mix leaves the flag as it was.
            if (ActiveRequests == null)
                return;
            if (ActiveRequests.Count == 0)
                return;
            
            bool firstSelected = ActiveRequests.GetItem(0).IsSelected;
            for (int i = 0; i < ActiveRequests.Count; ++i)
            {
                if (ActiveRequests.GetItem(i).IsSelected != firstSelected)
                    return;
            }
            AllSelected = firstSelected;
        }

        //what is last state of the selected property?
        public void SelectAll()
        {
            // Every row is set to the opposite of the current flag, then the flag flips;
            // SetSelectedNoCheck avoids running CheckAllSelected once per row.
            if (ActiveRequests == null)
                return;

            for (int i = 0; i < ActiveRequests.Count; ++i)
            {
                ActiveRequests.GetItem(i).SetSelectedNoCheck(!AllSelected);
            }
            AllSelected = !AllSelected;
        }

        /// <summary>
        /// Handles the selected rows and re-syncs the rows and the flag afterwards.
        /// </summary>
        public void AcceptSelected()
        {
            if (ActiveRequests == null)
                return;

            // Nothing is handled or removed when offline; the player only sees the popup.
            if(!JALVANEXMiscTools.IsOnline())
            {
				MonoSingleton<PopupManager>.Instance.ShowGenericMessagePanel(UCRequests.m_noInternetTitleText, UCRequests.m_noInternetText);
                return;
            }

            List<Requests> reqs = new List<Requests>();
            for (int i=0; i < ActiveRequests.Count; ++i)
            {
                RequestContext ctx = ActiveRequests.GetItem(i);
                if (ctx.IsSelected)
                {
                    // The row's underlying record is collected, so HandleRequests can remove it
                    // from m_activeRequests by reference.
                    reqs.Add(ActiveRequests.GetItem(i).m_request);
                }
            }
            if (reqs.Count > 0)
            {
                // Gifts are removed from m_activeRequests synchronously here, so the rebuild that
                // follows drops them; asks leave the list only after their dialog succeeds.
                Singleton<UCRequests>.Instance.HandleRequests(reqs);

                //Kind of a weird fix for now
                //the issue is that some data needs to be refreshed every 
                //time requests are handled
                UpdateActive(Singleton<UCRequests>.Instance.m_activeRequests);
            }
            // Cleared in both branches; when requests were handled the rebuilt rows also start
            // unselected, so the flag matches them.
            AllSelected = false;
        }

        public EZData.Collection<RequestContext> ActiveRequests { get { return _privateActiveRequests; } }
        public EZData.Property<bool> AllSelectedProperty { get { return _privateAllSelectedProperty; } }
        //So that you don't have to cast/unbox them every time it's accessed.
        public bool AllSelected {get {return AllSelectedProperty.GetValue();} set { AllSelectedProperty.SetValue(value);}}
   }

    //Context for updating UI
    public class RequestContext : EZData.Context
    {
        private readonly EZData.Property<string> _privateMessageProperty = new EZData.Property<string>();
        private readonly EZData.Property<string> _privateImgURLProperty = new EZData.Property<string>();
        private readonly EZData.Property<bool> _privateIsIncomingProperty = new EZData.Property<bool>();
        private readonly EZData.Property<bool> _privateIsSelectedProperty = new EZData.Property<bool>();

        public RequestContext()
        {
        }

        //Convert a request to a context that we can poke at
        public void SetProperties(Requests r)
        {
            // Message text uses the sender's name; the row keeps a reference to the record for
            // accepting or deleting it later.
            MessageProperty.SetValue(UCRequests.Instance.GetTextFor((UCRequests.eRequestType)r.reqtype, r.fbname));
            if (!string.IsNullOrEmpty(r.fbid))
            {
                // Restored cache entries carry no fbid, so rows rebuilt from the cache show no
                // picture until a server refresh.
                ImgURLProperty.SetValue(AutoCreatedSingleton<JALVANEXFacebook>.Instance.GetPictureURL(r.fbid));

            }
            // Types 3 and above are gifts to this player; e.g. ReceiveLife (3) is incoming,
            // AskForLife (1) is not.
            IsIncomingProperty.SetValue((r.reqtype >= UCRequests.RECEIVINGTYPES));
            m_request = r;
        }

        internal Requests m_request = null;

        //Observable Properties
        public EZData.Property<string> MessageProperty   { get { return _privateMessageProperty; } }
        public EZData.Property<string> ImgURLProperty    { get { return _privateImgURLProperty; } }
        public EZData.Property<bool> IsIncomingProperty { get { return _privateIsIncomingProperty; } }
        public bool IsIncoming { get { return IsIncomingProperty.GetValue(); } set { IsIncomingProperty.SetValue(value); } }
        public EZData.Property<bool> IsSelectedProperty { get { return _privateIsSelectedProperty; } }
        /// <summary>
        /// The setter re-checks the all-selected flag on the singleton's m_context after each
        /// change, keeping the header checkbox in step with individual rows.
        /// </summary>
        public bool IsSelected 
        { 
            get 
            { 
                return IsSelectedProperty.GetValue(); 
            } 
            set
            { 
                IsSelectedProperty.SetValue(value); 
                Singleton<UCRequests>.Instance.m_context.CheckAllSelected(); 
            }
        }
        /// <summary>
        /// Used for bulk changes where the caller sets the flag itself afterwards.
        /// </summary>
        public void SetSelectedNoCheck(bool val)
        {
            IsSelectedProperty.SetValue(val);
        }
    }
    ////////////////////////////////////////////////////////////
    //Private members
    private HandleRequestDelegate[] responseDelegates;

    /// <summary>
    /// Used as the sender name in SendRequestFor when no Facebook user is loaded.
    /// </summary>
    private LocalizedString m_genericFriend = new LocalizedString("your friend");
    /// <summary>
    /// One entry per eRequestType in value order; {0} receives the other player's name.
    /// </summary>
    private LocalizedString[] m_UIText = new LocalizedString[]
        {
            new LocalizedString("{0} sent you a test notification"),//Default
            new LocalizedString("Help {0} by sending a free life!"),//AskForLife
            new LocalizedString("{0} needs help getting unstuck!"),//AskForUnblock
            new LocalizedString("{0} sent you a free life!"),//ReceiveLife
            new LocalizedString("{0} helped to get you unstuck!"),//ReceiveUnblock
            new LocalizedString("{0} sent you Extender Blocks!"),//ReceiveBoostExtender
            new LocalizedString("{0} sent you Random Blocks!"),//ReceiveBoostRandom
            new LocalizedString("{0} sent you Support Blocks!"),//ReceiveBoostSupport
            new LocalizedString("{0} sent you Cement Reinforcements!"),//ReceiveBoostReinforce
            new LocalizedString("{0} sent you Slow Time Boosts!")//ReceiveBoostSlowMo
        };
                                    
    /// <summary>
    /// Null where a type never opens a dialog; indexed by eRequestType like m_UIText.
    /// </summary>
    private LocalizedString[] m_dialogTitle = new LocalizedString[]
        {
            null,
            new LocalizedString("Ask friend for a free life"),//AskForLife
            new LocalizedString("Ask friends to help get you unstuck"),//AskForUnblock
            new LocalizedString("Send your friend a free life"),//ReceiveLife
            new LocalizedString("Help you friend get unstuck"),//ReceiveUnblock
            null, null, null, null, null
        };
    /// <summary>
    /// Shown by the task queue's error delegate set in the constructor.
    /// </summary>
    internal LocalizedString m_failedTitleText = new LocalizedString("Incomplete");
    internal LocalizedString m_failedText = new LocalizedString("Failed to help your friends.");
    /// <summary>
    /// Runs one queued dialog task per ask type at a time; OnDialogResult moves it to the next
    /// task.
    /// </summary>
    private JALVANEXTaskQueue m_taskQueue = new JALVANEXTaskQueue();
    /// <summary>
    /// Master list shared by all paths here; RefreshFromServer replaces it wholesale while the
    /// other paths add or remove entries.
    /// </summary>
    private List<Requests> m_activeRequests = new List<Requests>();
    public Context m_context = new Context();

    /// <summary>
    /// Set by the running task before its dialog opens, run by OnDialogResult on success and
    /// cleared there either way.
    /// </summary>
    private DialogTaskComplete m_onDlgTaskComplete = null;

    ////////////////////////////////////////////////////////////
    //Private Methods

    private void CacheLocal()
    {
        // An empty list is written as an empty cache, so requests handled or gone from the server
        // do not come back from PlayerExtra.
        if (m_activeRequests.Count > 0)
        {
            // Only name, type and fbreqid are stored; Id, fbid and player are dropped, so restored
            // records cannot be handled by HandleRequests until a server refresh supplies Ids.
            List<EvvolorNode> cachedRequests = new List<EvvolorNode>();
            foreach (UCRequests.Requests r in m_activeRequests)
            {
                EvvolorNode n = new EvvolorNode();
                n.SetValue(new Dictionary<string, EvvolorNode>());
                
                n["name"].SetValue(r.fbname);
                n["type"].SetValue(r.reqtype);
                n["fbreqid"].SetValue(r.fbreqid);
                cachedRequests.Add(n);
            }

            AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["cachedRequests"].SetValue(cachedRequests);
			// Marks the player data as changed so the new cache gets saved.
			AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
        }
        else
        {
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["cachedRequests"].SetValue(new List<EvvolorNode>());
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
        }
    }
    private void RestoreFromCache()
    {
        // Cleared first so a missing cache leaves an empty list instead of the previous player's
        // requests.
        m_activeRequests.Clear();
        List<EvvolorNode> restoreReq = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["cachedRequests"].AsList();
        if (restoreReq != null)
        {
            foreach (EvvolorNode reqNode in restoreReq)
            {
                Requests newReq = new Requests();
                newReq.fbname =  reqNode["name"].AsString();
                newReq.reqtype = reqNode["type"].AsInt();
                newReq.fbreqid = reqNode["fbreqid"].AsString();
                m_activeRequests.Add(newReq);
            }
        }

        // Broadcast even when nothing was restored, so the UI empties for the new player.
        if (UCRequests.OnUpdatedRequestsDelegate != null)
        {
            UCRequests.OnUpdatedRequestsDelegate(m_activeRequests);
        }
    }
    public void RefreshFromServer()
    {
        // The query casts CurrentPlayer.Id to long, so it needs a player with an assigned Id.
        UCOnlinePlayer instance = AutoCreatedSingleton<UCOnlinePlayer>.Instance;

        instance.AzureInstance.Where<Requests>(x => x.player == (long)instance.CurrentPlayer.Id, 
            delegate(AzureResponse<List<Requests>> response)
            {
                if (response.Status == AzureResponseStatus.OK)
                {
                   // The server list replaces local entries, including ones added by
                   // ConsumeFBRequests or restored from the cache.
                   m_activeRequests = response.ResponseData;
                   // Blacklisted records are purged before caching and broadcasting so they never
                   // reach the cache or the rows.
                   HandleBlackList();
                   CacheLocal();
                   if (UCRequests.OnUpdatedRequestsDelegate != null)
                   {
                       UCRequests.OnUpdatedRequestsDelegate(m_activeRequests);
                   }
                }
                else
                {
                    Debug.LogError("Failed to get friends: " + response.Error.Message);
                }
                // Fires after both success and failure, so listeners can end a loading state
                // either way.
                if (UCRequests.OnFinishedServerRefresh != null)
                {
                    UCRequests.OnFinishedServerRefresh();
                } 
                return;
            } 
            );
    }
    public void ConsumeFBRequests()
    {
		// Offline, the Facebook requests stay on the user object for a later call.
		if (!JALVANEXMiscTools.IsOnline())
            return;

        JALVANEXFacebook FBInstance = AutoCreatedSingleton<JALVANEXFacebook>.Instance;
        UCOnlinePlayer instance = AutoCreatedSingleton<UCOnlinePlayer>.Instance;
        // Needs a server-side player Id and a loaded Facebook request list; otherwise nothing is
        // consumed and nothing is broadcast.
        if (instance.CurrentPlayer!=null &&
            instance.CurrentPlayer.Id.HasValue &&
            FBInstance.CurrentUser != null &&
            FBInstance.CurrentUser.m_requests != null)
        {
            // Key is fbid plus type, e.g. two ReceiveLife requests from one friend both give
            // "fbid/3" and the second is skipped; it lives only for this call.
            HashSet<string> alreadyTakenRequests = new HashSet<string>();
            foreach (JALVANEXFacebook.AppRequest r in FBInstance.CurrentUser.m_requests)
            {
                Requests newReq = new Requests();
                newReq.player = instance.CurrentPlayer.Id.Value;
                newReq.fbid = r.fromFBID;
                newReq.fbname = r.fromName;
                newReq.fbreqid = r.id;

                string sRequestType = r.data;
                // The Facebook request is deleted before parsing, so unparsable and duplicate
                // requests are removed from Facebook as well.
                r.Delete(); //cleanup facebook

                try
                {
                    // Parses the request data as an eRequestType name, ignoring case;
                    // SendRequestFor and the ask handlers put the enum name into that data.
                    newReq.reqtype = (int)System.Enum.Parse(typeof(UCRequests.eRequestType), sRequestType, true);

                    string key = newReq.fbid + "/" + newReq.reqtype;
                    if (alreadyTakenRequests.Contains(key))
                    {
                        //Strange, we've already seen that Friend/ReqType pair.
                        continue;
                    }
                    alreadyTakenRequests.Add(key);


                }
                catch
                {
                    // An unparsable type is logged and neither inserted nor listed.
                    Debug.LogError("Unrecognized fb request type: " + r.data);
                    continue;
                }

                instance.AzureInstance.Insert<Requests>(newReq);
                // New requests go to the front so the newest show first.
                m_activeRequests.Insert(0, newReq);
            }
            // Cleared so a later call does not process the same requests again.
            FBInstance.CurrentUser.m_requests.Clear();

            if (UCRequests.OnUpdatedRequestsDelegate != null)
            {
                UCRequests.OnUpdatedRequestsDelegate(m_activeRequests);
            }
            CacheLocal();
        }

    }

    /// <summary>
    /// A cancelled or failed dialog discards the pending completion, so its records stay active,
    /// and the queue moves on with false.
    /// </summary>
    private void OnDialogResult(bool bSuccess, string s)
    {
        if(!bSuccess)
        {
            m_onDlgTaskComplete = null;
            m_taskQueue.ExecuteNext(false);
            return;
        }
        
        // Success is judged by the dialog response containing "request=".
        bool success = s.Contains("request=");

        if (success)
        {
            if (m_onDlgTaskComplete != null)
            {
                m_onDlgTaskComplete();
            }
            else
            {
                Debug.LogError("SOMETHIGN WRONG - m_onDlgTaskComplete is null");
            }
        }
        // Cleared before ExecuteNext because the next task sets its own completion when it starts.
        m_onDlgTaskComplete = null; ;
        m_taskQueue.ExecuteNext(success);
    }
    /// <summary>
    /// Runs after the queue finishes or errors; it unsubscribes all three handlers that
    /// HandleRequests added, so a later batch does not get doubled callbacks.
    /// </summary>
    private void OnTasksComplete()
    {
        if (UCRequests.OnUpdatedRequestsDelegate != null)
        {
            UCRequests.OnUpdatedRequestsDelegate(m_activeRequests);
        }
        CacheLocal();
        JALVANEXFacebook.m_onDialogResult -= OnDialogResult;

        m_taskQueue.m_onTasksCompleteDelegate -= OnTasksComplete;
        m_taskQueue.m_onTasksErrorDelegate -= OnTasksComplete;
    }
    /// <summary>
    /// Walks the bound rows, not m_activeRequests, so only records that currently have a row are
    /// matched.
    /// </summary>
    public void DeleteFBRequests(eRequestType type)
    {
        int nType = (int)type;

        EZData.Collection<RequestContext> r = m_context.ActiveRequests;
        for (int i=0; i< r.Count; ++i)
        {
            RequestContext q = r.GetItem(i);

            // Deleted on the backend and from m_activeRequests, so the list cached and broadcast
            // below no longer holds it.
            if (q.m_request.reqtype == nType){
				// Deleted without a callback, so a failed delete here is not blacklisted.
				AutoCreatedSingleton<UCOnlinePlayer>.Instance.AzureInstance.Delete<Requests>(q.m_request);
                m_activeRequests.Remove(q.m_request);
            }
        }
        CacheLocal();
        if (UCRequests.OnUpdatedRequestsDelegate != null)
        {
            UCRequests.OnUpdatedRequestsDelegate(m_activeRequests);
        }
    }
    /// <summary>
    /// Appends the Id to a comma-separated list in PlayerExtra, e.g. "12" becomes "12,15"; records
    /// without an Id are ignored.
    /// </summary>
    private void BlackListRequest(Requests r)
    {
        if (r != null)
        {
            if (r.Id.HasValue)
            {
                string bl = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["reqBL"].AsString();
                if (!string.IsNullOrEmpty(bl))
                    bl += ",";
                bl += r.Id;
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["reqBL"].SetValue(bl);
            }
        }
    }
    /// <summary>
    /// Purges server records whose Id appears in the blacklist, both from Azure and from
    /// m_activeRequests.
    /// </summary>
    private void HandleBlackList()
    {
       //Clear out bad requests and set blacklist to create a new 
       //blacklist with ids that are still pending. 
       string sBlackList = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["reqBL"].AsString();
       // An empty blacklist splits into one empty entry, which no Id string matches.
       List<string> idBlackList = new List<string>(sBlackList.Split(','));
        // Iterates over a copy because m_activeRequests is changed inside the loop.
        List<Requests> toTest = new List<Requests>(m_activeRequests);
       bool anyRemaining = false;
       foreach (Requests test in toTest)
       {
           if (test != null && test.Id.HasValue)
           {
               if (idBlackList.Contains(test.Id.ToString()))
               {
                   // The list is kept whole while any listed Id still came back; e.g. "12,15" with
                   // only 15 returned deletes 15 and keeps "12,15"; it is emptied only when no Id
                   // matched.
                   anyRemaining = true;
                   AutoCreatedSingleton<UCOnlinePlayer>.Instance.AzureInstance.Delete<Requests>(test);
                   m_activeRequests.Remove(test);
               }
           }
       }

       if (!anyRemaining)
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["reqBL"].SetValue(string.Empty);
    }

    /// <summary>
    /// Runs in two passes: incoming gifts are applied immediately, then asks are grouped by type
    /// into queued Facebook dialogs.
    /// </summary>
    private void HandleRequests(List<Requests> reqs, eRequestType startingType = eRequestType.Default)
    {
        // Gift pass: only records with an Id and type 3 to 9 qualify; restored cache entries
        // without an Id are skipped.
        for (int i = 0; i < reqs.Count; ++i)
        {
            Requests r = reqs[i];
            if (r.Id.HasValue && r.reqtype >= UCRequests.RECEIVINGTYPES && r.reqtype < (int)eRequestType.NumTypes)
            {
				
                // On success the record leaves the local list at once; a failed server delete puts
                // its Id on the blacklist so the next refresh removes it.
                if (responseDelegates[r.reqtype](r))
                {
                    m_activeRequests.Remove(r);

                    AutoCreatedSingleton<UCOnlinePlayer>.Instance.AzureInstance.Delete<Requests>(r, delegate(string err)
                    {
                        if (!string.IsNullOrEmpty(err))
                        {
                            BlackListRequest(r);
                        }
                    }
                    );
                }
            }
        }
        
        // Ask pass over types 0 to 2: each type with records becomes one task carrying the unique
        // sender ids.
        for (eRequestType iRequestType = eRequestType.Default; (int)iRequestType < UCRequests.RECEIVINGTYPES; ++iRequestType)
        {
            List<string> idSet = new List<string>();
            List<Requests> matchingReq = new List<Requests>();
            for (int i = 0; i < reqs.Count; ++i)
            {
                Requests r = reqs[i];
                if (r.Id.HasValue && r.reqtype == (int)iRequestType)
                {
                    //add user to our uniqued id array
                    if (!idSet.Contains(r.fbid))
                    {
                        idSet.Add(r.fbid);
                    }

                    //add to matching req
                    matchingReq.Add(r);
                }
            }
            // Example: AskForLife from A, then B, then A again gives fbidstring "A,B" and three
            // matching records, all deleted once the dialog succeeds.
            if (idSet.Count > 0)
            {
                //Closure
                //We're going to send a request, so we want all the ids listed in a csv for the field
                string fbidstring = string.Join(",", idSet.ToArray());
                Requests[] matchingInDel = matchingReq.ToArray();
                // Copied into locals because the for loop variable is shared by every iteration
                // and would be seen at its final value by the task. The task sets the completion
                // first, then opens the dialog with a null record and the id list; a false return
                // advances the queue at once.
                int reqType = (int)iRequestType;

                //Add a task to the queue that will try to call back to the UCRequest instance
                m_taskQueue.AddTask(delegate {

                    //set the on complete delegate
                    m_onDlgTaskComplete = delegate
                    {
                        //This is copied twice, sorry!
                        foreach (Requests matched in matchingInDel)
                        {
                            // Declared in the loop so each Delete callback blacklists its own
                            // request.
                            Requests r = matched;
                            // Removed only after the dialog succeeded, so cancelled asks stay
                            // listed.
                            m_activeRequests.Remove(r);

                            AutoCreatedSingleton<UCOnlinePlayer>.Instance.AzureInstance.Delete<Requests>(r, delegate(string err)
                            {
                                if (!string.IsNullOrEmpty(err))
                                {
                                    BlackListRequest(r);
                                }

                            });
                        }
                    };
                    //Try to send a request, if we fail go to the next anyway
                   if(responseDelegates[reqType](null, fbidstring))
                   {
                   }
                   else
                       m_taskQueue.ExecuteNext(false);
                });
                
                //Clean up this frames temp lists
                matchingReq.Clear();
            }
        }

        // Handlers are hooked only when tasks exist; with no tasks the results are broadcast and
        // cached right away.
        if (m_taskQueue.HasTasks)
        {
            JALVANEXFacebook.m_onDialogResult += OnDialogResult;
            m_taskQueue.m_onTasksCompleteDelegate += OnTasksComplete;
            m_taskQueue.m_onTasksErrorDelegate += OnTasksComplete;

            m_taskQueue.StartTasks();
        }
        else
        {
            if (UCRequests.OnUpdatedRequestsDelegate != null)
            {
                UCRequests.OnUpdatedRequestsDelegate(m_activeRequests);
            }
            CacheLocal();
        }
    }

    //Make sure to show the proper dialog if need be
    public void SendRequestFor(eRequestType t)
    {
        // Only the two ask types open a dialog; any other type does nothing.
        if (t == eRequestType.AskForLife || t == eRequestType.AskForUnblock)
        {
            // The player's own Facebook name becomes {0} in the text friends see.
            string who = m_genericFriend;
            if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser != null)
                who = AutoCreatedSingleton<JALVANEXFacebook>.Instance.CurrentUser.m_name;


            Dictionary<string, string> stats = new Dictionary<string, string>();
            stats["which"] = t.ToString();
            JALVANEXAnalytics.LogEventWithParameters("Social.RequestsSent", stats);
            JALVANEXAnalytics.UpdateUserStat("Social.NumReqsSent",1);

            // The enum name goes in as request data, which ConsumeFBRequests on the friend's side
            // parses back into the type.
            AutoCreatedSingleton<JALVANEXFacebook>.Instance.SendAppRequests(null, GetTitleFor(t), GetTextFor(t,who), t.ToString());
        }
    }

    //Delegate Impls
    bool OnAskForLife(Requests r, string fbids=null)
    {
        // Answering a friend's ask sends them a ReceiveLife request with this player's name; with
        // no list given, the single record's fbid is used.
        Debug.Log("Sent life", "FB");
        if (string.IsNullOrEmpty(fbids))
            fbids = r.fbid;
        AutoCreatedSingleton<JALVANEXFacebook>.Instance.SendAppRequests(fbids, 
                                                                    GetTitleFor(eRequestType.ReceiveLife), 
                                                                    GetTextFor(eRequestType.ReceiveLife, AutoCreatedSingleton<UCOnlinePlayer>.Instance.CurrentPlayer.playerName),
                                                                    eRequestType.ReceiveLife.ToString());

        Dictionary<string, string> stats = new Dictionary<string, string>();
        stats["which"] = "AskForLife";
        // Friend count comes from the commas, e.g. "A,B" gives 2.
        stats["numFriendsLifeAsk"] = String.IsNullOrEmpty(fbids) ? "0" : fbids.Split(',').Length.ToString();
        JALVANEXAnalytics.LogEventWithParameters("Social.RequestsAccepted", stats);
        JALVANEXAnalytics.UpdateUserStat("Social.NumReqsAccepted",1);
        return true;
    }

    /// <summary>
    /// Mirror of OnAskForLife that answers with ReceiveUnblock.
    /// </summary>
    bool OnAskForUnblock(Requests r, string fbids=null)
    {
        Debug.Log("Sent unblock", "FB");
        if (string.IsNullOrEmpty(fbids))
            fbids = r.fbid;
        AutoCreatedSingleton<JALVANEXFacebook>.Instance.SendAppRequests(fbids, 
                                                                    GetTitleFor(eRequestType.ReceiveUnblock), 
                                                                    GetTextFor(eRequestType.ReceiveUnblock, AutoCreatedSingleton<UCOnlinePlayer>.Instance.CurrentPlayer.playerName),
                                                                    eRequestType.ReceiveUnblock.ToString());

        Dictionary<string, string> stats = new Dictionary<string, string>();
        stats["which"] = "AskForUnblock";
        stats["numFriendsUnblockResp"] = String.IsNullOrEmpty(fbids) ? "0" : fbids.Split(',').Length.ToString();
        JALVANEXAnalytics.LogEventWithParameters("Social.RequestsAccepted", stats);
        JALVANEXAnalytics.UpdateUserStat("Social.NumReqsAccepted",1);
        return true;
    }
    /// <summary>
    /// Logs the life count before the gain, then grants one life per call however many ids were
    /// given.
    /// </summary>
    bool OnReceiveLife(Requests r, string fbids = null)
    {
        Debug.Log("Accepted friends life gift", "FB");
       Dictionary<string, string> stats = new Dictionary<string, string>();
        stats["which"] = "ReceiveLife";
        stats["NumLivesOnRecv"] = AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.Lives.ToString();
        JALVANEXAnalytics.LogEventWithParameters("Social.RequestsAccepted", stats);
        JALVANEXAnalytics.UpdateUserStat("Social.NumReqsAccepted",1);

        int got = 0;
        if (string.IsNullOrEmpty(fbids))
        {
            ++got;
            AchievementLifeCheck(r.fbid);
        }
        else
        {
            string[] tokens = fbids.Split(',');
            got = tokens.Length;
            for (int i = 0; i < got; ++i)
            {
                AchievementLifeCheck(tokens[i]);
            }
        }

        AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.GainLife();
        return true;
    }

    /// <summary>
    /// Four PlayerData slots remember distinct givers: a new id fills the first empty slot, an id
    /// already stored stops. Once all four hold other ids, every call with an id outside them adds
    /// 1 to the achievement.
    /// </summary>
    void AchievementLifeCheck(string fbid)
    {
        if (!UC_GameInfo.achievement_AHelpingHand.IsUnlocked())
        {
            for (int i = 0; i < 4; ++i)
            {
                EvvolorNode RecvLifeId = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["receiveLife_" + i];
                if (RecvLifeId.Value == null)
                {
                    RecvLifeId.SetValue(fbid);
                    return;
                }
                else if (RecvLifeId.AsString() == fbid)
                {
                    //This player has already been counted for the proof of general helpfulness
                    return;
                }
            }

            UC_GameInfo.achievement_AHelpingHand.Add(1);
        }
    }
    /// <summary>
    /// Passes each giver's id to the social gate, one call per id in the list or the record's fbid
    /// alone.
    /// </summary>
    bool OnReceiveUnblock(Requests r, string fbids = null)
    {
        Debug.Log("Accepted friends unlock blockage", "FB");
        int got = 0;
        if (string.IsNullOrEmpty(fbids))
        {
            ++got;
            AutoCreatedSingleton<SocialGateManager>.Instance.m_context.ReceiveFriendHelp(r.fbid);
        }
        else
        {
            string[] tokens = fbids.Split(',');
            got = tokens.Length;
            for (int i = 0; i < got; ++i)
            {
                AutoCreatedSingleton<SocialGateManager>.Instance.m_context.ReceiveFriendHelp(tokens[i]);
            }
        }

        Dictionary<string, string> stats = new Dictionary<string, string>();
        stats["which"] = "ReceiveUnblock";
        stats["numFriendsUnblock"] = got.ToString();
        JALVANEXAnalytics.LogEventWithParameters("Social.RequestsAccepted", stats);
        JALVANEXAnalytics.UpdateUserStat("Social.NumReqsAccepted",1);
        return true;
    }

    /// <summary>
    /// The boost handlers ignore the record and the id list; each grants one boost type.
    /// </summary>
    bool OnReceiveBoostExtend(Requests r, string fbids = null)
    {
        GiveBoost(BoostContext.eBoostType.BLOCK_EXTENDER);
        return true;
    }

    bool OnReceiveBoostRandom(Requests r, string fbids = null)
    {
        GiveBoost(BoostContext.eBoostType.BLOCK_RANDOM);
        return true;
    }
    bool OnReceiveBoostSupport(Requests r, string fbids = null)
    {
        GiveBoost(BoostContext.eBoostType.BLOCK_SUPPORT);
        return true;
    }
    bool OnReceiveBoostReinforce(Requests r, string fbids = null)
    {
        GiveBoost(BoostContext.eBoostType.REINFORCE);
        return true;
    }

    bool OnReceiveBoostSlowMo(Requests r, string fbids = null)
    {
        GiveBoost(BoostContext.eBoostType.SLOW_MO);
        return true;
    }
    /// <summary>
    /// A boost missing from the registry grants nothing, but the handler still returns true and the
    /// record is deleted.
    /// </summary>
    void GiveBoost(BoostContext.eBoostType boost)
    {
        Boost b = SingletonResource<BoostRegistry>.Instance.GetBoost(boost);
        if (b != null)
        {
            Dictionary<string, string> stats = new Dictionary<string, string>();
            stats["boost"] = boost.ToString();
            stats["boostNumLeft"] = b.Charges.ToString();
            JALVANEXAnalytics.LogEventWithParameters("Social.RequestsAccepted", stats);
            // Each accepted boost gift adds three charges; the logged count is the value before
            // the gift.
            b.Charges += 3;
        }
    }
}
