/*
 * Holds one level's bindable data: the saved best score and star count, the three star thresholds,
 * unlock state, boosts, a friend's score and a leaderboard list. The constructor keys the saved
 * values by level number, picks the initial goal panel state and fills the boost collection.
 * LevelsManagerContext then sets the thresholds and unlock state. CalcStars turns a score into 0
 * to 3 stars against the thresholds.
 */
using UnityEngine;
using EZData;

public class LevelContext : Context {
    public enum InitialGoalPanelState
    {
        NORMAL,
        SUPPRESSED,
        HOLD
    }

    /// <summary>
    /// Raw state chosen in the constructor; the GoalPanelState getter can report NORMAL instead.
    /// </summary>
    InitialGoalPanelState m_goalPanelState;

    private readonly JALVANEX_PlayerProperty<int> _privateP_ScoreProperty = new JALVANEX_PlayerProperty<int>();
    private readonly JALVANEX_PlayerProperty<int> _privateP_NumStarsProperty = new JALVANEX_PlayerProperty<int>();
    private readonly Property<int> _privateStar1Property = new Property<int>();
    private readonly Property<int> _privateStar2Property = new Property<int>();
    private readonly Property<int> _privateStar3Property = new Property<int>();
    private readonly Property<bool> _privateIsUnlockedProperty = new Property<bool>();
    private readonly Property<int> _privateLevelNumProperty = new Property<int>();
    private readonly Collection<BoostContext> _privateBoostCollection = new Collection<BoostContext>(false);
    public readonly VariableContext<HighScoreContext> FriendScoreEzVariableContext = new VariableContext<HighScoreContext>(null);
    private readonly Collection<HighScoreContext> _privateHighScores = new Collection<HighScoreContext>(false);
    public LevelContext(int levelNum) {
        // Each level saves under its own key, e.g. level 4 uses lvlScore_4 and lvlNumStars_4, so
        // levels never share a saved score.
        P_ScoreProperty.SetDataKey("lvlScore_" + levelNum, null);
        P_NumStarsProperty.SetDataKey("lvlNumStars_" + levelNum, null);

        LevelNum = levelNum;
        // Levels 0 and 1 start with the goal panel suppressed; every other level starts NORMAL.
        switch (levelNum) {
            case 0:
            case 1:
                GoalPanelState = InitialGoalPanelState.SUPPRESSED;
                break;
            default:
                GoalPanelState = InitialGoalPanelState.NORMAL;
                break;
        }

        // Every level gets the same four boosts in this order.
        BoostRegistry boostRegistry = SingletonResource<BoostRegistry>.Instance;
        boostRegistry.GetBoost(BoostContext.eBoostType.BLOCK_SUPPORT).AddToCollection(BoostCollection);
        boostRegistry.GetBoost(BoostContext.eBoostType.BLOCK_GHOST).AddToCollection(BoostCollection);
        boostRegistry.GetBoost(BoostContext.eBoostType.BLOCK_RANDOM).AddToCollection(BoostCollection);
        boostRegistry.GetBoost(BoostContext.eBoostType.BLOCK_EXTENDER).AddToCollection(BoostCollection);
    }

    public InitialGoalPanelState GoalPanelState {
        get {
            // Once the player has unlocked a later level, this level reports NORMAL whatever the
            // constructor chose; e.g. with max unlocked 3, level 1 reports NORMAL while level 3
            // still reports its stored state.
            if (SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel > LevelNum)
                return InitialGoalPanelState.NORMAL;

            return m_goalPanelState;
        }
        private set {
            m_goalPanelState = value;
        }
    }

    /// <summary>
    /// Fills HighScores with the top 5 of this level's leaderboard, then unsubscribes itself from
    /// m_UpdatesDone so it handles only one update per subscription.
    /// </summary>
    public void LBUpdateDone() {
        LevelsManagerContext.ProcessNewHighScores(HighScores, LevelsManager.GetLeaderboardNameFor(LevelNum), 5);
        Singleton<JALVANEXLeaderboards>.Instance.m_UpdatesDone -= LBUpdateDone;
    }

    public int CalcStars(int score) {
        int stars = 0;
        // Thresholds are tested from highest down, so the best band reached wins: with Star1 100,
        // Star2 200 and Star3 300, a score of 250 gives 2 and a score of 50 gives 0.
        if (score >= Star3) {
            stars = 3;
        } else if (score >= Star2) {
            stars = 2;
        } else if (score >= Star1) {
            stars = 1;
        }
        return stars;
    }
	
	public JALVANEX_PlayerProperty<int> P_ScoreProperty {
	    get { return _privateP_ScoreProperty; }
	}
	
	public int P_Score {
	    get { return P_ScoreProperty.GetValue(); }
	    set { P_ScoreProperty.SetValue(value); }
	}

    public JALVANEX_PlayerProperty<int> P_NumStarsProperty {
        get { return _privateP_NumStarsProperty; }
    }

    public int P_NumStars {
        get { return P_NumStarsProperty.GetValue(); }
        set { P_NumStarsProperty.SetValue(value); }
    }

    public Property<int> Star1Property {
	    get { return _privateStar1Property; }
	}
	
	public int Star1 {
	    get { return Star1Property.GetValue(); }
	    set { Star1Property.SetValue(value); }
	}
	
	public Property<int> Star2Property {
	    get { return _privateStar2Property; }
	}
	
	public int Star2 {
	    get { return Star2Property.GetValue(); }
	    set { Star2Property.SetValue(value); }
	}
	
	public Property<int> Star3Property {
	    get { return _privateStar3Property; }
	}
	
	public int Star3 {
	    get { return Star3Property.GetValue(); }
	    set { Star3Property.SetValue(value); }
	}
	
	public Property<bool> IsUnlockedProperty {
	    get { return _privateIsUnlockedProperty; }
	}
	
	public bool IsUnlocked {
	    get { return IsUnlockedProperty.GetValue(); }
	    set { IsUnlockedProperty.SetValue(value); }
	}
	
	public Property<int> LevelNumProperty {
	    get { return _privateLevelNumProperty; }
	}
	
	public int LevelNum {
	    // The bound property stores the level number plus one, so level 0 shows as 1; both
	    // accessors shift by one to keep LevelNum zero-based.
	    get { return LevelNumProperty.GetValue() - 1; }
	    set { LevelNumProperty.SetValue(value + 1); }
	}
	
	public Collection<BoostContext> BoostCollection {
	    get { return _privateBoostCollection; }
	}
	
	public HighScoreContext FriendScore {
	    get { return FriendScoreEzVariableContext.Value; }
	    set { FriendScoreEzVariableContext.Value = value; }
	}

    public Collection<HighScoreContext> HighScores {
        get { return _privateHighScores; }
    }
}
