/*
 * Owns the list of LevelContexts and the data shared across them: the saved highest unlocked
 * level, total stars, friends' latest scores and the overall leaderboard. Init must run once with
 * the level data before the other members are used, since it builds LevelCollection and hooks the
 * star-change, friend and player-change events. Changing P_MaxUnlockedLevel locks and unlocks
 * levels through its OnChange handler. Star changes only mark the total dirty until
 * UpdateTotalStars sums them, and A/B test data can later override each level's star thresholds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EZData;

public class LevelsManagerContext : Context {
    private readonly JALVANEX_PlayerProperty<int> _privateP_MaxUnlockedLevelProperty = new JALVANEX_PlayerProperty<int>();
    private readonly Property<bool> _privateShowNewLevelUnlockedMovementProperty = new Property<bool>();
    private readonly Property<int> _privateTotalStarsProperty = new Property<int>();
    private readonly Property<int> _privateNumLevelsProperty = new Property<int>();
    private readonly Collection<LevelContext> _privateLevelCollection = new Collection<LevelContext>(false);
    private readonly Collection<HighScoreContext> _privateHighTotalScores = new Collection<HighScoreContext>(false);
    public LevelsManagerContext() {
        // The unlocked level persists under one key, and every change to it runs the unlock
        // handler below.
        P_MaxUnlockedLevelProperty.SetDataKey("maxUnlockedLevel", null);
        P_MaxUnlockedLevelProperty.OnChange += new NotifyPropertyChanged(P_MaxUnlockedLevelProperty_OnChange);

        AutoCreatedSingleton<RRGABTestManager>.Instance.RegisterForABData(OnNewABTestData);
    }

    public void Init(List<EvvolorNode> levelData) {
        int numLevels = levelData.Count;
        NumLevels = numLevels;
        ShowNewLevelUnlockedMovement = false;
        for (int i = 0; i < numLevels; ++i) {
            // A level is unlocked when its index is at most the saved maximum, e.g. maximum 2
            // unlocks levels 0, 1 and 2.
            var lc = new LevelContext(i) {
                IsUnlocked = P_MaxUnlockedLevel >= i,
                Star1 = levelData[i]["star1"].AsInt(),
                Star2 = levelData[i]["star2"].AsInt(),
                Star3 = levelData[i]["star3"].AsInt(),
            };
            // A change to a level's star count only sets the dirty flag; the total is recomputed
            // when UpdateTotalStars is called.
            lc.P_NumStarsProperty.OnChange += TotalStarsSetDirty;
            LevelCollection.Add(lc);
        }

        UCOnlinePlayer.s_OnGotUCFriends += ReceiveUCFriends;
        JALVANEXPlayer.OnPlayerChanged += ClearUCFriends;
        // Friends found before the levels were built (a sign-in on the title) show at once.
        if (AutoCreatedSingleton<UCOnlinePlayer>.Exists() && AutoCreatedSingleton<UCOnlinePlayer>.Instance.m_friends != null)
            ReceiveUCFriends();

        // Sums the stars already saved for every level, which also clears the dirty flag and can
        // award star-count achievements.
        UpdateTotalStars();
    }

    private void OnNewABTestData() {
        for (int i = 0; i < LevelCollection.Count; ++i) {
            // Test data is looked up per level as Level.0, Level.1 and so on; levels with no data
            // are left alone.
            Dictionary<string, string> abTestData = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData("Level." + i);
            if (abTestData != null) {
                LevelContext level = LevelCollection.GetItem(i);

                int star1 = level.Star1;
                // Each threshold starts from its current value and is written back only when the
                // test data produced a different one.
                RRGABTestManager.TryGetIntValue(abTestData, "star1", ref star1);
                if (star1 != level.Star1) {
                    level.Star1 = star1;
                }

                int star2 = level.Star2;
                RRGABTestManager.TryGetIntValue(abTestData, "star2", ref star2);
                if (star2 != level.Star2) {
                    level.Star2 = star2;
                }

                int star3 = level.Star3;
                RRGABTestManager.TryGetIntValue(abTestData, "star3", ref star3);
                if (star3 != level.Star3) {
                    level.Star3 = star3;
                }
            }
        }
    }

    /// <summary>
    /// Runs on every player change and before each refill, so no level keeps a friend from an
    /// earlier player.
    /// </summary>
    private void ClearUCFriends() {
        for (int i = 0; i < LevelCollection.Count; ++i) {
            LevelContext level = LevelCollection.GetItem(i);
            level.FriendScore = null;
        }
    }

    private void ReceiveUCFriends() {
        ClearUCFriends();
        foreach (var item in AutoCreatedSingleton<UCOnlinePlayer>.Instance.m_friends) {
            int levelNum = item.Value.lastLevel;
            // Only friends whose last level lies between 1 and the last level index count, so
            // level 0 never gets a friend score, and the current player's own entry is skipped.
            if (levelNum > 0 && levelNum < LevelCollection.Count) {
                if (item.Key != AutoCreatedSingleton<UCOnlinePlayer>.Instance.CurrentPlayer.Id) {
                    LevelContext level = LevelCollection.GetItem(levelNum);
                    // Among several friends on one level the highest last score wins, e.g. scores
                    // 400 then 650 leave 650, and a later 500 does not replace it.
                    if (level.FriendScore == null || level.FriendScore.Score < item.Value.lastLevelScore) {
                        level.FriendScore = new HighScoreContext {
                            Name = item.Value.playerName,
                            ImageURL = item.Value.picurl,
                            Score = item.Value.lastLevelScore,
                        };
                    }
                }
            }
        }
    }

	public JALVANEX_PlayerProperty<int> P_MaxUnlockedLevelProperty {
	    get { return _privateP_MaxUnlockedLevelProperty; }
	}
	
	public int P_MaxUnlockedLevel {
	    get { return P_MaxUnlockedLevelProperty.GetValue(); }
	    set { P_MaxUnlockedLevelProperty.SetValue(value); }
	}

	void P_MaxUnlockedLevelProperty_OnChange() {
	    int value = P_MaxUnlockedLevelProperty.GetValue();
        JALVANEXAnalytics.LogUserInfo("level", value.ToString());
        // Unlocks levels 0 through value and locks the rest, e.g. ten levels with value 3 unlock 0
        // to 3 and lock 4 to 9.
        for(int i=0; i<NumLevels && i<=value; ++i) {
            LevelCollection.GetItem(i).IsUnlocked = true;
        }
        for(int i=value+1; i<NumLevels; ++i) {
            LevelCollection.GetItem(i).IsUnlocked = false;
        }
        if (AutoCreatedSingleton<UCOnlinePlayer>.Exists()) {
            UCOnlinePlayer.Player me = AutoCreatedSingleton<UCOnlinePlayer>.Instance.CurrentPlayer;
            // The online player's next level only moves forward, and a sync is sent only when it
            // does.
            if (me != null && value > me.nextLevel) {
                me.nextLevel = value;
                AutoCreatedSingleton<UCOnlinePlayer>.Instance.Sync();
			  }
		  }
	}
	
	public int CurrentLevel {
	    get { return LevelCollection.SelectedIndex; }
	}
	
	public Property<bool> ShowNewLevelUnlockedMovementProperty {
	    get { return _privateShowNewLevelUnlockedMovementProperty; }
	}
	
	public bool ShowNewLevelUnlockedMovement {
	    get { return ShowNewLevelUnlockedMovementProperty.GetValue(); }
	    set { ShowNewLevelUnlockedMovementProperty.SetValue(value); }
	}
	
	public Property<int> TotalStarsProperty {
	    get { return _privateTotalStarsProperty; }
	}
	
	public int TotalStars {
	    get { return TotalStarsProperty.GetValue(); }
	    protected set { 
            TotalStarsProperty.SetValue(value);
            // Each achievement gets one Add once its threshold of 10, 100 or 195 total stars is
            // reached and it is not yet unlocked; since this runs on every set, a total of 120
            // adds to the first two if they are still locked.
            if(value >= 10) {
                if (!UC_GameInfo.achievement_BuddingBuilder.IsUnlocked())
                    UC_GameInfo.achievement_BuddingBuilder.Add(1);
            }
            if (value >= 100) {
                if (!UC_GameInfo.achievement_AccreditedArchitect.IsUnlocked())
                    UC_GameInfo.achievement_AccreditedArchitect.Add(1);
            }
            if (value >= 195) {
                if (!UC_GameInfo.achievement_CertifiedContractor.IsUnlocked())
                    UC_GameInfo.achievement_CertifiedContractor.Add(1);
            }
        }
	}

    public void TotalStarsSetDirty() {
        TotalStarsDirty = true;
    }
	
	public bool TotalStarsDirty { get; protected set; }
	/// <summary>
	/// Rebuilds the total from scratch from each level's saved star count, so it stays correct
	/// however many star changes marked it dirty.
	/// </summary>
	public void UpdateTotalStars() {
        int totalStars = 0;
        for(int i=0; i<LevelCollection.Count; ++i) {
            totalStars += LevelCollection.GetItem(i).P_NumStars;
        }
        TotalStars = totalStars;
        TotalStarsDirty = false;
	}
	
	public Property<int> NumLevelsProperty {
	    get { return _privateNumLevelsProperty; }
	}
	
	public int NumLevels {
	    get { return NumLevelsProperty.GetValue(); }
	    protected set { NumLevelsProperty.SetValue(value); }
	}
	
	public Collection<LevelContext> LevelCollection {
	    get { return _privateLevelCollection; }
	}

    public Collection<HighScoreContext> HighTotalScores {
        get { return _privateHighTotalScores; }
    }

    public void GetHighTotalScores() {
        // Clears and recombines the overall leaderboard, then waits for m_UpdatesDone; the results
        // arrive in HighTotalLBDone.
        Singleton<JALVANEXLeaderboards>.Instance.Clear(UC_GameInfo.kLB_Overall);
        Singleton<JALVANEXLeaderboards>.Instance.CombineLeaderboards(UC_GameInfo.kLB_Overall, true);
        Singleton<JALVANEXLeaderboards>.Instance.m_UpdatesDone += HighTotalLBDone;
    }

    internal static void ProcessNewHighScores(Collection<HighScoreContext> collection, string lb, int howmany) {
        List<JALVANEXLeaderboards.PlayerRec> records = Singleton<JALVANEXLeaderboards>.Instance.GetTop(lb, howmany);
        // The collection is emptied first, so a null record list leaves it empty rather than
        // stale.
        collection.Clear();
        if (records != null) {
            for (int i = 0; i < records.Count; ++i) {
                JALVANEXLeaderboards.PlayerRec pr = records[i];
                int friend_id;
                // An id that does not parse leaves friend_id at 0, and the friend lookup uses it
                // as a long; a missing friend gives an empty image URL.
                int.TryParse(pr.id, out friend_id);
                UCOnlinePlayer.Player player = AutoCreatedSingleton<UCOnlinePlayer>.Instance.m_friends != null ? AutoCreatedSingleton<UCOnlinePlayer>.Instance.m_friends.SafeGet((long)friend_id) : null;
                collection.Add(new HighScoreContext {
                    Name = pr.displayName,
                    Score = pr.score,
                    Rank = i + 1,
                    IsMe = pr.IsMe,
                    ImageURL = player != null ? player.picurl : string.Empty,
                });
            }
        }
    }

    void HighTotalLBDone() {
        // Takes the top 50 overall and unsubscribes, so this handler runs only once per
        // GetHighTotalScores call.
        ProcessNewHighScores(HighTotalScores, UC_GameInfo.kLB_Overall, 50);
        Singleton<JALVANEXLeaderboards>.Instance.m_UpdatesDone -= HighTotalLBDone;
    }
}
