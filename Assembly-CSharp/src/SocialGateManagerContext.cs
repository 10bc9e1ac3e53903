/*
 * Holds every gate's context and the gate tuning values: seconds between quests (default 86400)
 * and friends needed per gate (default 3). Both are static, so every instance and every gate reads
 * the same values. Friend help, quest completion and the quest OK button are forwarded to the gate
 * whose level equals the current maximum unlocked level. ApplyABTestData can replace both values
 * and passes the friend count on to existing gates.
 */
using EZData;
using UnityEngine;


public class SocialGateManagerContext : Context
{
    private readonly Collection<GateContext> _privateGateCollection = new Collection<GateContext>(false);

    
    public Collection<GateContext> GateCollection
    {
        get { return _privateGateCollection; }
    }

    static int s_secondsPerQuest = 24 * 60 * 60;
    static int s_friendsRequired = 3;

    private readonly Property<bool> _privateIsDoingQuestProperty = new Property<bool>();
    private readonly Property<int> _privateFriendsRequiredProperty = new Property<int>();


    public Property<bool> IsDoingQuestProperty
    {
        get { return _privateIsDoingQuestProperty; }
    }

    public bool IsDoingQuest
    {
        get { return IsDoingQuestProperty.GetValue(); }
        set { IsDoingQuestProperty.SetValue(value); }
    }

    public SocialGateManagerContext()
    {
        // The value is set before the handler is attached. The gate collection is empty at this
        // point anyway.
        FriendsRequiredProperty.SetValue(s_friendsRequired);
        FriendsRequiredProperty.OnChange += UpdateFriendsRequired;
        AutoCreatedSingleton<RRGABTestManager>.Instance.RegisterForABData(ApplyABTestData);
    }

    public Property<int> FriendsRequiredProperty
    {
        get { return _privateFriendsRequiredProperty; }
    }

    /// <summary>
    /// Copies the static count into each gate's FriendsRequired property. Each gate's slot count
    /// was fixed when that gate was built.
    /// </summary>
    private void UpdateFriendsRequired()
    {
        for (int i = 0; i < GateCollection.Count; ++i)
        {
            var gate = GateCollection.GetItem(i);
            gate.FriendsRequired = FriendsRequired;
        }
    }

    #region Game Logic Forwarding

    /// <summary>
    /// Returns null when no gate sits at the current maximum unlocked level, so each caller checks
    /// for null.
    /// </summary>
    public GateContext GetCurrentGate()
    {
        int maxUnlocked = SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel;
        return GetGate(maxUnlocked);
    }

    public GateContext GetGate(int level)
    {
        for (int i = 0; i < GateCollection.Count; ++i)
        {
            var gate = GateCollection.GetItem(i);
            if (gate.LevelNum == level)
            {
                return gate;
            }
        }
        return null;
    }

    public void ReceiveFriendHelp(string fbid)
    {
        string url = AutoCreatedSingleton<JALVANEXFacebook>.Instance.GetPictureURL(fbid);

        var curr = GetCurrentGate();

        // Help past the gate's own portrait slots is ignored so AcquireFriend never indexes beyond
        // them; a friend count raised later does not add slots to a gate already built.
        if (curr != null && curr.FriendsAcquired < curr.FriendPortraitCollection.Count)
            curr.AcquireFriend(url);
    }

    public void CompleteQuest()
    {
        var curr = GetCurrentGate();
        if (curr != null)
            curr.CompleteNextQuest();
    }

    public void GateHelpPressed()
    { 
        Singleton<UCRequests>.Instance.SendRequestFor(UCRequests.eRequestType.AskForUnblock);
    }

    public void PlayQuestOKPressed()
    {
        var curr = GetCurrentGate();
        if (curr != null)
        {
            // Syncing first makes the state match the timestamp now. LOCKED closes the panel,
            // UNLOCKED starts the quest, and COMPLETED dismisses the quests panel through the
            // gate.
            var state = curr.SyncNextQuestLockState();

            switch (state)
            {
                case QuestContext.eState.LOCKED:
                    {
                        MonoSingleton<PopupManager>.Instance.DismissQuestsPanel();
                        break;
                    }
                case QuestContext.eState.UNLOCKED:
                    {
                        curr.StartNextQuest();
                        break;
                    }
                case QuestContext.eState.COMPLETED:
                    {
                        curr.UnlockGateQuests(); 
                        break;
                    }
            }
        }
    }

    public static int SecondsPerQuest
    {
        get { return s_secondsPerQuest; }
    }
    public static int FriendsRequired {
        get { return s_friendsRequired; }
    }

    #endregion

    #region AB Testing

    public void ApplyABTestData()
    {
        var abTestData = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData("GatesData");
        if (abTestData == null)
            return;

        int val;

        if (abTestData.ContainsKey("secPer"))
        {
            // A missing key, or a value that doesn't parse as an int, keeps the current value. For
            // example, "3600" sets one hour per quest.
            if (int.TryParse(abTestData["secPer"].ToString(), out val))
                s_secondsPerQuest = val;
        }

        if (abTestData.ContainsKey("frndsReq"))
        {
            if (int.TryParse(abTestData["frndsReq"].ToString(), out val))
            {
                s_friendsRequired = val;
                // UpdateFriendsRequired watches this property, so a change reaches existing gates.
                // Gates built afterwards get that many slots.
                FriendsRequiredProperty.SetValue(s_friendsRequired);
            }
        }
    }

    #endregion
}
