/*
 * Tracks one gate placed after a level: its reached or unlocked state, a row of friend-portrait
 * slots, and three timed quests. The constructor builds the slots and quests and hooks change
 * handlers. MergeData reconciles a live and a local saved node, then resyncs quest locks.
 * OnPortraitUpdate derives FriendsAcquired from the leading run of filled slots, and AcquireFriend
 * writes into the slot at that index. Quests are worked strictly in order. A single timestamp in
 * P_TimeTilQuest decides whether the next one is open, and completing a quest pushes it forward by
 * SecondsPerQuest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EZData;
using UnityEngine;

public class GateContext : Context
{
    /// <summary>
    /// COLLAPSED shares value 0 with NOT_REACHED, so a collapsed gate reads back as NOT_REACHED and
    /// takes the same early return in SyncNextQuestLockState.
    /// </summary>
    public enum eActiveState
    {
        NOT_REACHED=0,
        REACHED,
        UNLOCKED,
        COLLAPSED = NOT_REACHED
    }

    private readonly JALVANEX_PlayerProperty<int> _privateP_ActiveStateProperty = new JALVANEX_PlayerProperty<int>();

    public JALVANEX_PlayerProperty<int> P_ActiveStateProperty
    {
        get { return _privateP_ActiveStateProperty; }
    }

    /// <summary>
    /// This casts the stored int. MergeData keeps the larger of the live and local values, so a
    /// merge never moves the state back down.
    /// </summary>
    public eActiveState P_ActiveState_InCode
    {
        get { return (eActiveState)P_ActiveStateProperty.GetValue(); }
        set { P_ActiveStateProperty.SetValue((int)value); }
    }

    private readonly Property<JALVANEXStoreItem> _privateStoreItemProperty = new Property<JALVANEXStoreItem>();
    private readonly Property<int> _privateLevelNumProperty = new Property<int>();
    private readonly Property<int> _privateFriendsRequiredProperty = new Property<int>();
    private readonly Property<int> _privateFriendsAcquiredProperty = new Property<int>();

    public Property<JALVANEXStoreItem> StoreItemProperty
    {
        get { return _privateStoreItemProperty; }
    }

    public JALVANEXStoreItem StoreItem
    {
        get { return StoreItemProperty.GetValue(); }
        set { StoreItemProperty.SetValue(value); }
    }

    public Property<int> LevelNumProperty
    {
        get { return _privateLevelNumProperty; }
    }

    public int LevelNum
    {
        get { return LevelNumProperty.GetValue(); }
        set { LevelNumProperty.SetValue(value); }
    }

    public Property<int> FriendsRequiredProperty
    {
        get { return _privateFriendsRequiredProperty; }
    }

    public int FriendsRequired
    {
        get { return FriendsRequiredProperty.GetValue(); }
        set { FriendsRequiredProperty.SetValue(value); }
    }

    public Property<int> FriendsAcquiredProperty
    {
        get { return _privateFriendsAcquiredProperty; }
    }

    /// <summary>
    /// This is the index of the first unfilled slot and the slot AcquireFriend fills next. Only
    /// OnPortraitUpdate writes it.
    /// </summary>
    public int FriendsAcquired
    {
        get { return FriendsAcquiredProperty.GetValue(); }
        private set { FriendsAcquiredProperty.SetValue(value); }
    }

    private readonly Collection<FriendPortraitContext> _privateFriendPortraitCollection = new Collection<FriendPortraitContext>(false);

    /// <summary>
    /// levels and scores may hold fewer than three entries. Missing ones fall back to replay level
    /// 2 and score target 20000.
    /// </summary>
    public GateContext(int afterLevel, int[] levels, int[] scores)
    {
        //data registration
        P_ActiveStateProperty.SetDataKey("gateState_" + afterLevel);
        LevelNum = afterLevel;

        //portraits
        for (int i = 0; i < SocialGateManagerContext.FriendsRequired; ++i)
        {
            var portrait = new FriendPortraitContext(afterLevel, i);
            FriendPortraitCollection.Add(portrait);

            // A change to a slot's filled flag refreshes FriendsAcquired. The call after the loop
            // sets it once from the current values, whether or not any change was raised.
            portrait.P_AcquiredProperty.OnChange += OnPortraitUpdate;
        }
        OnPortraitUpdate(); 

        //quests
        for (int i = 0; i < 3; ++i)
        {
            var quest = new QuestContext(afterLevel, i);
            quest.ReplayLevel = (levels.Length > i) ? levels[i] : 2;
            quest.ScoreTarget = (scores.Length > i) ? scores[i] : 20000;
            QuestCollection.Add(quest);
        }

        //time until next quest
        P_TimeTilQuestProperty.OnChange += UpdateQuestTime;
        P_TimeTilQuestProperty.SetDataKey("timeGateUnlock_" + afterLevel);
    }

    /// <summary>
    /// Gate state and each quest state take the larger number, and the quest timestamp takes the
    /// later time. Local portrait pictures are added after the live ones without repeats. The final
    /// sync fixes quest locks against the merged timestamp.
    /// </summary>
    public void MergeData(EvvolorNode liveNode, EvvolorNode localNode)
    {
        LevelsManager.TakeBiggestEvvolorNodeInt(P_ActiveStateProperty, liveNode, localNode);

        //friend PORTRAITS
        {
            //pre register portrait image urls
            HashSet<string> preRegistered = new HashSet<string>();
            for (int i = 0; i < FriendPortraitCollection.Count; ++i)
            {
                var portrait = FriendPortraitCollection.GetItem(i);
                preRegistered.Add(portrait.P_ImageURLProperty.GetPlayerNodeFrom(liveNode).AsString());
            }

            for (int i = 0; i < FriendPortraitCollection.Count; ++i)
            {
                var portrait = FriendPortraitCollection.GetItem(i);
                // Local URLs are checked in slot order. Because of the && order below, the set is
                // only touched while a slot is free.
                string imageUrl = portrait.P_ImageURLProperty.GetPlayerNodeFrom(localNode).AsString();

                // Stops once the slots are full so AcquireFriend stays within the portrait slots.
                if ((FriendsAcquired < FriendPortraitCollection.Count) && preRegistered.Add(imageUrl))
                {
                    AcquireFriend(imageUrl);
                }
            }
        }

        //quests
        for (int i = 0; i < QuestCollection.Count; ++i)
        {
            var quest = QuestCollection.GetItem(i);
            LevelsManager.TakeBiggestEvvolorNodeInt(quest.P_StateProperty, liveNode, localNode);
        }

        //time
        LevelsManager.TakeLatestEvvolorNodeDateTime(P_TimeTilQuestProperty, liveNode, localNode);

        SyncNextQuestLockState();
    }

    #region Portraits

    /// <summary>
    /// For example, flags [true, false, true] give 1, all true give Count, and no slots give 0. A
    /// filled slot after a gap is not counted, so the gap is filled next.
    /// </summary>
    public void OnPortraitUpdate()
    {
        for (int i = 0; i < FriendPortraitCollection.Count; ++i)
        {
            var portrait = FriendPortraitCollection.GetItem(i);
            if (!portrait.P_Acquired)
            {
                FriendsAcquired = i;
                return;
            }
        }

        FriendsAcquired = FriendPortraitCollection.Count;
    }

    /// <summary>
    /// GetItem gets the index unchecked, so callers keep FriendsAcquired below the slot count.
    /// FriendsAcquired itself advances only through the filled flag's change handler.
    /// </summary>
    public void AcquireFriend(string picurl)
    {
        var portrait = FriendPortraitCollection.GetItem(FriendsAcquired);

        portrait.P_ImageURL = picurl;
        portrait.P_Acquired = true;
    }

    #endregion

    #region gate rewards

    /// <summary>
    /// Sets the maximum unlocked level to the level after the gate, e.g. a gate after level 20
    /// opens level 21. It then marks the player dirty, and moves the marker with a level popup
    /// flagged for after the move.
    /// </summary>
    public void UnlockGate()
    {
        P_ActiveState_InCode = eActiveState.UNLOCKED;

        var levelManCtxt = SingletonResource<LevelsManager>.Instance.GetContext();
        levelManCtxt.P_MaxUnlockedLevel = LevelNum + 1;
        // The map's areas open as the map shows it.
        if (MonoSingleton<ViewModel>.Instance.Context.m_onResetInfo != null)
            MonoSingleton<ViewModel>.Instance.Context.m_onResetInfo();

        AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();

        MonoSingleton<PopupManager>.Instance.DismissGatePanel();

        MapControlUI.sOpenLevelPopupAfterMove = true;
        MonoSingleton<MapControlUI>.Instance.MoveMarker();

    }

    public void UnlockGateFriends()
    {
        MonoSingleton<PopupManager>.Instance.DismissFriendsPanel();
    }

    public void UnlockGateQuests()
    {
        MonoSingleton<PopupManager>.Instance.DismissQuestsPanel();
    }
    #endregion

    #region Quests

    private readonly Collection<QuestContext> _privateQuestCollection = new Collection<QuestContext>(false);

    public Collection<FriendPortraitContext> FriendPortraitCollection
    {
        get { return _privateFriendPortraitCollection; }
    }

    /// <summary>
    /// Syncs quest locks first. If the wait is over, it clears the countdown text; otherwise it
    /// restarts the manager's ticker with the remaining seconds, e.g. a timestamp 90 s ahead gives
    /// 90. The ticker is reset only while the gate is REACHED.
    /// </summary>
    public void UpdateQuestTime()
    {
        SyncNextQuestLockState();

        var time = P_TimeTilQuest;
        if (time <= DateTime.UtcNow)
        {
            NextQuestTimeProperty.SetValue(string.Empty);

            if (P_ActiveState_InCode == eActiveState.REACHED)
            {
                AutoCreatedSingleton<SocialGateManager>.Instance.ResetQuestTicker(0.0f, this);
            }
        }
        else
        {
            TimeSpan timeToWait = time - DateTime.UtcNow;

            if (P_ActiveState_InCode == eActiveState.REACHED)
            {
                AutoCreatedSingleton<SocialGateManager>.Instance.ResetQuestTicker((float)timeToWait.TotalSeconds, this);
            }
        }
    }

    public Collection<QuestContext> QuestCollection
    {
        get { return _privateQuestCollection; }
    }

    private readonly Property<bool> _privateCompletedProperty = new Property<bool>();

    public Property<bool> CompletedProperty
    {
        get { return _privateCompletedProperty; }
    }

    public bool Completed
    {
        get { return CompletedProperty.GetValue(); }
        set { CompletedProperty.SetValue(value); }
    }

    private readonly Property<string> _privateNextQuestTimeProperty = new Property<string>();

    public Property<string> NextQuestTimeProperty
    {
        get { return _privateNextQuestTimeProperty; }
    }

    private readonly JALVANEX_PlayerProperty<string> _privateP_TimeTilQuestProperty = new JALVANEX_PlayerProperty<string>();

    public JALVANEX_PlayerProperty<string> P_TimeTilQuestProperty
    {
        get { return _privateP_TimeTilQuestProperty; }
    }

    public DateTime P_TimeTilQuest
    {
        get
        {
            DateTime date;
            // Text that fails to parse falls back to the current time, which makes the wait count
            // as over in every later comparison.
            if (!DateTime.TryParse(P_TimeTilQuestProperty.GetValue(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                date = DateTime.UtcNow;
            return date;
        }
        // The value is written with the invariant culture, so the getter's invariant parse reads
        // it back under any device locale.
        set { P_TimeTilQuestProperty.SetValue(System.Convert.ToString(value, CultureInfo.InvariantCulture)); }
    }

    //reset timer
    public void ResetTimeUnlocked()
    {
        P_TimeTilQuest = DateTime.UtcNow.AddSeconds(SocialGateManagerContext.SecondsPerQuest);
    }

    /// <summary>
    /// Walks the quests in order. A LOCKED quest ends the walk with nothing done; the first
    /// UNLOCKED one becomes COMPLETED and restarts the wait; other states are skipped. For example,
    /// [COMPLETED, UNLOCKED, LOCKED] completes the second quest.
    /// </summary>
    public void CompleteNextQuest()
    {
        for (int i = 0; i < QuestCollection.Count; ++i)
        {
            var quest = QuestCollection.GetItem(i);

            switch (quest.P_State_InCode)
            {
                case QuestContext.eState.LOCKED:
                    return;

                case QuestContext.eState.UNLOCKED:
                    {
                        quest.P_State_InCode = QuestContext.eState.COMPLETED;

                        ResetTimeUnlocked();
    
                        AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
                        return;
                    }

                default:
                    break;
            }   
        }
    }

    /// <summary>
    /// Uses the same walk as CompleteNextQuest. It returns true only when an UNLOCKED quest was
    /// started.
    /// </summary>
    public bool StartNextQuest()
    {
        for (int i = 0; i < QuestCollection.Count; ++i)
        {
            var quest = QuestCollection.GetItem(i);

            switch (quest.P_State_InCode)
            {
                case QuestContext.eState.LOCKED:
                    return false;

                case QuestContext.eState.UNLOCKED:
                    {
                        quest.StartQuest();
                        return true;
                    }

                default:
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Makes the first quest that is LOCKED or UNLOCKED match the timestamp: it opens once the time
    /// has passed and relocks while the time is still ahead. Returns that quest's new state, LOCKED
    /// for an unreached gate, or COMPLETED (setting Completed) when no quest is LOCKED or UNLOCKED.
    /// For example, a timestamp one hour ahead with [COMPLETED, UNLOCKED, LOCKED] relocks the
    /// second quest and returns LOCKED.
    /// </summary>
    public QuestContext.eState SyncNextQuestLockState()
    {
        Completed = false;
        
        if (P_ActiveState_InCode == eActiveState.NOT_REACHED)
            return QuestContext.eState.LOCKED;

        for (int i = 0; i < QuestCollection.Count; ++i)
        {
            var quest = QuestCollection.GetItem(i);

            switch (quest.P_State_InCode)
            {
                case QuestContext.eState.LOCKED:
                    {
                        if(P_TimeTilQuest <= DateTime.UtcNow)
                        {
                            quest.P_State_InCode = QuestContext.eState.UNLOCKED;
                            AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
                        }

                        return quest.P_State_InCode;
                    }

                case QuestContext.eState.UNLOCKED:
                    {
                        if (P_TimeTilQuest > DateTime.UtcNow)
                        {
                            quest.P_State_InCode = QuestContext.eState.LOCKED;
                            AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
                        }

                        return quest.P_State_InCode;
                    }

                default:
                    break;
            }
        }

        Completed = true;
        return QuestContext.eState.COMPLETED;
    }

    #endregion
}
