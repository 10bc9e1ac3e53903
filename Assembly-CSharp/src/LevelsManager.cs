/*
 * Keeps the level table, per-level progress and unlock rewards for the game and acts on level
 * completion. Awake checks and parses the levels CSV into m_levelsData, hooks the save-merge
 * callback, and only then builds the LevelsManagerContext from that data, so the merge can read
 * the context's live properties. Level rows can later have their scene remapped by A/B test data.
 * Finishing a level runs ReportBeatCurrentLevel, which unlocks progress and then calls SetScoreFor
 * to update scores, stars, leaderboards, the review prompt and the tile notification.
 * MergeMissionData reconciles live and local saves by keeping the larger or later value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Assets.Scripts;

/// <summary>
/// Most members read or write m_context, so they must not be called before Awake has created it.
/// </summary>
public class LevelsManager : SingletonResource<LevelsManager> {
	public TextAsset m_levelsCSV;

	/// <summary>
	/// Parsed CSV rows indexed by absolute level number; each row's "scene" field names the Unity
	/// scene to load.
	/// </summary>
	private List<EvvolorNode> m_levelsData;
	private LevelsManagerContext m_context = null;

	public LevelsManagerContext GetContext() {
		return m_context;
	}

	/// <summary>
	/// Score of the selected level, or -1 when the current level is outside the level collection.
	/// </summary>
	public int CurrentScore {
		get { return GetScoreFor(m_context.CurrentLevel); }
	}


	/// <summary>
	/// Returns -1 rather than throwing when the current level is outside the collection.
	/// </summary>
	public int CurrentStars {
		get { 
			int level = m_context.CurrentLevel;
			if ( level >= 0 && level < m_context.LevelCollection.Count) {
				return m_context.LevelCollection.GetItem(level).P_NumStars;
			}
			return -1;
		}
	}

    // unlock info for blocks and gates in particular
    [Serializable]
    public class UnlockPair
    {
        /// <summary>
        /// Level that grants the unlock; negative values sort to the end of m_unlocks in Awake.
        /// </summary>
        public int level;
        public MonoBehaviour unlockable;
        public UnlockPair()
        {
            level = -1;
            unlockable = null;
        }

        /// <summary>
        /// Equality and hash use only level, so two pairs for the same level with different
        /// unlockables count as equal.
        /// </summary>
        override public bool Equals(object obj)
        {
            UnlockPair up = obj as UnlockPair;
            if (up == null)
                return base.Equals(obj);
            return this.level == up.level;
        }

        override public int GetHashCode()
        {
            return level;
        }
    }
    [HideInInspector]
    public List<UnlockPair> m_unlocks;

	/// <summary>
	/// Returns the first block unlock for the current level in sorted list order, or null if there
	/// is none.
	/// </summary>
	public BlockPiece BlockUnlockedThisLevel {
		get { 
			for ( int i = 0; i < m_unlocks.Count; ++i) {
				if ( m_unlocks[i].level == m_context.CurrentLevel && m_unlocks[i].unlockable is BlockPiece) {
					return m_unlocks[i].unlockable as BlockPiece;
				}
			}
			return null;
		}
	}

	public GoalMatchConstruct ConstructUnlockedThisLevel {
		get { 
			for ( int i = 0; i < m_unlocks.Count; ++i) {
				if ( m_unlocks[i].level == m_context.CurrentLevel && m_unlocks[i].unlockable is GoalMatchConstruct) {
					return m_unlocks[i].unlockable as GoalMatchConstruct;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Returns the registry's instance for the serialized boost reference, so the caller gets the
	/// live registry object.
	/// </summary>
	public Boost BoostUnlockedThisLevel {
		get { 
			for ( int i = 0; i < m_unlocks.Count; ++i) {
				if ( m_unlocks[i].level == m_context.CurrentLevel && m_unlocks[i].unlockable is Boost) {
					return BoostRegistry.Instance.GetBoost( m_unlocks[i].unlockable as Boost);
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Unlocks every boost whose level is strictly below the player's saved maxUnlockedLevel; with
	/// max 10, boosts at level 9 unlock but level 10 does not, and negative-level boosts always
	/// qualify.
	/// </summary>
	public void ReassertBoostUnlocks() {
		int maxUnlocked = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["maxUnlockedLevel"].AsInt();
		for ( int i = 0; i < m_unlocks.Count; ++i) {
			if ( m_unlocks[i].level < maxUnlocked && m_unlocks[i].unlockable is Boost) {
				Boost boost = BoostRegistry.Instance.GetBoost( m_unlocks[i].unlockable as Boost);
				if (boost != null) {
					boost.Unlock();
				}
			}
		}
	}

	private LocalizedString m_askReviewTitle = new LocalizedString("Please rate Throne Together!");
	private LocalizedString m_askReviewMessage = new LocalizedString("Looks like you're enjoying Throne Together!  Please rate the game and help us make more levels!");
	/// <summary>
	/// These defaults apply until SetScoreFor overwrites them from the "AskForReview" A/B test
	/// data.
	/// </summary>
	[NonSerialized]
	private int askReviewHours = 24;
	[NonSerialized]
	private int askReviewSkips = 3;
	[NonSerialized]
	private int askReviewLvlNum = 21;

	private LocalizedString m_tileText = new LocalizedString("You've completed Level {0}!  There's more castles to be built!");
	private LocalizedString m_tileTextShort = new LocalizedString("You've completed Level {0}!");

	private LocalizedString m_titleText = new LocalizedString("Throne Together");

	public LocalizedString m_blockUnlockDesc;
	public LocalizedString m_boostUnlockDesc;

	/// <summary>
	/// Makes sure the level collection has a selection: first the level whose scene matches the
	/// loaded scene, then any existing entry numbered -1, and finally a new locked -1 entry with -1
	/// star thresholds that is appended and selected.
	/// </summary>
	public void ConfirmLevelSelection() {
		if ( ! m_context.LevelCollection.HasSelection) {
			bool foundScene = false;
			for ( int i = 0; i < m_context.NumLevels; ++i) {
				if ( Application.loadedLevelName == GetSceneFor(i)) {
					m_context.LevelCollection.SelectItem(i);
					foundScene = true;
					break;
				}
			}
			if ( ! foundScene) {
				for ( int i = 0; i < m_context.LevelCollection.Count; ++i) {
					LevelContext lc = m_context.LevelCollection.GetItem(i);
					if ( lc.LevelNum == -1) {
						m_context.LevelCollection.SelectItem(i);
						foundScene = true;
						break;
					}
				}

				if ( ! foundScene) {
					LevelContext lc = new LevelContext(-1);
					lc.IsUnlocked = false;
					lc.Star1 = -1;
					lc.Star2 = -1;
					lc.Star3 = -1;

					m_context.LevelCollection.Add( lc);
					m_context.LevelCollection.SelectItem( m_context.LevelCollection.Count-1);
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty string for out-of-range levels; LoadLevel treats that as "no such level".
	/// </summary>
	public string GetSceneFor( int level) {
		List<EvvolorNode> levelInfos = m_levelsData;
		if ( level >= 0 && level < levelInfos.Count) {
			return levelInfos[level]["scene"].AsString();
		}
		return string.Empty;
	}

	public int GetScoreFor( int level) {
		if ( level >= 0 && level < m_context.LevelCollection.Count) {
			return m_context.LevelCollection.GetItem(level).P_Score;
		}
		return -1;
	}

	/// <summary>
	/// Fires once per submit: it unsubscribes itself, then wires the selected level's update
	/// handler and merges that level's leaderboard.
	/// </summary>
	private void SubmitsDone() {
		JALVANEXLeaderboards.Instance.m_SubmitsDone -= SubmitsDone;

		JALVANEXLeaderboards.Instance.m_UpdatesDone += m_context.LevelCollection.SelectedItem.LBUpdateDone;
		int currentLevel = m_context.LevelCollection.SelectedItem.LevelNum;
		JALVANEXLeaderboards.Instance.CombineLeaderboards( GetLeaderboardNameFor(currentLevel), true);
	}

	/// <summary>
	/// Records a finished level's result. The online player's progress advances only on a later
	/// level or a better score on the same level. The leaderboard submit and overall total happen
	/// only on a new best, but stars, analytics, the review prompt and the tile always run.
	/// </summary>
	public void SetScoreFor( int level, int score) {
		if ( level < 0 || level >= m_context.LevelCollection.Count) {
			Debug.LogError( "SetScoreFor - invalid level passed in " + level);
			return;
		}

		LevelContext lc = m_context.LevelCollection.GetItem( level);
		int oldScore = lc.P_Score;

        UCOnlinePlayer.Player player = UCOnlinePlayer.Instance.CurrentPlayer;
		if ( player != null) {
			if ( level > player.lastLevel || (level == player.lastLevel && score > player.lastLevelScore)) {
				player.lastLevel = level;
				player.lastLevelScore = score;
				UCOnlinePlayer.Instance.Sync();
			}
		}

		// The per-level submit subscribes SubmitsDone, and the overall score is re-summed from
		// every level's stored score, which already includes this new best.
		if ( score > oldScore) {
			lc.P_Score = score;

			JALVANEXLeaderboards.Instance.m_SubmitsDone += SubmitsDone;
			JALVANEXLeaderboards.Instance.SubmitHighScore( GetCurrentLeaderboardName(), score);

			{
				int overallScore = 0;
				int numLevels = m_context.NumLevels;
				for ( int i = 0, imax = numLevels; i < imax; ++i) {
					overallScore += GetScoreFor(i);
				}
				JALVANEXLeaderboards.Instance.SubmitHighScore( UC_GameInfo.kLB_Overall, overallScore);
			}
		}
		
		// Stars only ever rise; a weaker run keeps the earlier count.
		int starCount = lc.P_NumStars;
		int newStarCount = lc.CalcStars( score);
		if ( newStarCount > starCount) {
			lc.P_NumStars = newStarCount;
		}
		UC_Analytics.Instance.NotifyFinished( score, newStarCount);
		UCWallPosts.PostForLevelFinished();

		// A/B data may override the hours, skips and level thresholds before the review prompt
		// check.
		Dictionary<string, string> askData = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData("AskForReview");
		if (askData != null) {
			RRGABTestManager.TryGetIntValue(askData, "hours", ref askReviewHours);
			RRGABTestManager.TryGetIntValue(askData, "skips", ref askReviewSkips);
			RRGABTestManager.TryGetIntValue(askData, "level", ref askReviewLvlNum);
		}
		if (lc.LevelNum >= askReviewLvlNum) {
			AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowAskForReview(m_askReviewTitle, m_askReviewMessage, askReviewHours, askReviewSkips, null);
		}

			AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ClearTile();
			// Tile text uses P_MaxUnlockedLevel, which ReportBeatCurrentLevel has already raised
			// when this call comes from there.
			string xmlText = JALVANEXMiscTools.StringFormat(m_tileText, m_context.P_MaxUnlockedLevel);
			string xmlTextShort = JALVANEXMiscTools.StringFormat(m_tileTextShort, m_context.P_MaxUnlockedLevel);
			
		// Tile notification XML with three bindings; the title and level text are spliced in as
		// they are, without escaping.
		string xmlData = @"
            <tile>
              <visual version=""2"">
                <binding template=""TileSquare150x150Text02"" fallback=""TileSquareText02"" branding=""Logo"">
                  <text id=""1"">" + m_titleText + @"</text>
                  <text id=""2"">" + xmlTextShort + @"</text>
                </binding>
                <binding template=""TileWide310x150ImageAndText01"" fallback=""TileWideImageAndText01"" branding=""None"">
                    <image id=""1"" src=""ms-appx:///Assets/WideTile_noBars.png"" />
                    <text id=""1"">" + xmlText + @"</text>
                </binding>
                <binding template=""TileSquare310x310ImageAndText01"" branding=""None"">
                  <image id=""1"" src=""ms-appx:///Assets/SquareTile310_noBars.png"" />
                  <text id=""1"">" + xmlText + @"</text>
                </binding>
              </visual>
            </tile>
        ";

		JALVANEXMetroBridge.TileNotifyInfo info = new JALVANEXMetroBridge.TileNotifyInfo(xmlData, "progress");
		AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.AddTileNotification(info);
		UC_GameInfo.AddBaseTile();
	}

	// LoadLevel by absolute number
	public bool LoadLevel( int level) {
		// Out-of-range levels give an empty name, so nothing is reset or loaded and false is
		// returned.
		String levelName = GetSceneFor( level);
		if ( levelName.Length > 0) {
			// The level is selected first, so the per-level state reset before the scene loads
			// (the HUD's goal intro and score meter) is the new level's.
			if(ViewModel.Exists()) {
				ViewModel.Instance.Context.SelectLevel(level);
			}
			// Resets run before the scene load so the new scene starts from clean level state.
			AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
			if (InGameViewModel.Exists()) {
				InGameViewModel.Instance.Context.Reset();
			}
			Application.LoadLevel( levelName);
			return true;
		}
		return false;
	}

	// LoadNextLevel relative to current level
	public bool LoadNextMission() {
		// Past the last level, GetSceneFor returns empty, so this returns false without loading.
		return LoadLevel( m_context.CurrentLevel + 1);
	}

	/// <summary>
	/// When the next level is not yet unlocked, an active social gate is marked reached instead of
	/// raising P_MaxUnlockedLevel directly; either way the unlock animation flag is set. Beating
	/// the final level also sets the flag. Scoring comes after unlocking so SetScoreFor sees the
	/// new maximum.
	/// </summary>
	public void ReportBeatCurrentLevel( int score) {
		int lvlnum = m_context.CurrentLevel;
		if ( m_context.P_MaxUnlockedLevel < lvlnum + 1) {
			GateContext gate = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GetCurrentGate();
			if (gate != null) {
				gate.P_ActiveState_InCode = GateContext.eActiveState.REACHED;
				gate.SyncNextQuestLockState();
			}
			else {
				m_context.P_MaxUnlockedLevel = lvlnum + 1;
			}

			m_context.ShowNewLevelUnlockedMovement = true;
		}
		else if (lvlnum + 1 == m_context.NumLevels) {
			m_context.ShowNewLevelUnlockedMovement = true;
		}
		SetScoreFor( lvlnum, score);
		AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
	}

	/// <summary>
	/// Builds a leaderboard name from an absolute level number, e.g. 3 gives "LB_3".
	/// </summary>
	public static string GetLeaderboardNameFor( int levelNum) {
		return "LB_" + levelNum;
	}

	public string GetCurrentLeaderboardName() {
		return GetLeaderboardNameFor(m_context.CurrentLevel);
	}

	/// <summary>
	/// Creates one leaderboard object per level row, named to match GetLeaderboardNameFor.
	/// </summary>
	private void ConstructLeaderboards( int count) {
		for ( int i = 0; i < count; ++i) {
			new UCLevelLeaderboard( GetLeaderboardNameFor(i));
		}
	}

	private void OnNewCfg(JALVANEXConfig cfg) {
	}

	void OnDestroy() {
	}

	void Awake() {
		UC_GameInfo.StaticInitialize();

		// Load in Our Default Data
		string csvText = m_levelsCSV.text;
		// The CSV is parsed only if its hash check passes; otherwise m_levelsData stays null and
		// the context is initialised with null.
		if ( JALVANEXCrypt.ValidateFileHash( ref csvText, bSHA:true)) {
			m_levelsData = CSVParser.LoadCSV( csvText);
		}
		else {
			Debug.LogError("Levels Hash Doesn't Match - REALLY BAD");
		}

		AutoCreatedSingleton<JALVANEXPlayer>.Instance.m_mergeOnLoadFunc += MergeMissionData;

		// Create our context - need to pass in live data now so we can query ab testing for things
		// Needs to happen AFTER merge is hooked up b/c we want to get the live arrays to Init()
		m_context = new LevelsManagerContext();
		m_context.Init( m_levelsData);

		// now that everything is exposed, lets sort it
		m_unlocks.Sort( delegate(UnlockPair x, UnlockPair y){
			// If either level is negative, the order is reversed: x=-1, y=5 gives
			// 5.CompareTo(-1)=1, so -1 sorts after 5.
			if ( x.level < 0 || y.level < 0) {  // if one of us is an academy, put it to the end
				return y.level.CompareTo(x.level);
			}
			return x.level.CompareTo(y.level);
		});

		// Level order overrides arrive later through OnNewLevelsABData.
		AutoCreatedSingleton<RRGABTestManager>.Instance.RegisterForABData(OnNewLevelsABData);
	}








    #region AB Testing

	/// <summary>
	/// Keys of the form "lv&lt;N&gt;" replace the scene of level N, e.g. "lv12" sets
	/// levels[12]["scene"] to the value. Keys that do not parse or are out of range are ignored.
	/// </summary>
	private void OnNewLevelsABData() {
		Dictionary<string, string> levelsCfg = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData("LevelOrder");
		if (levelsCfg != null) {
			List<EvvolorNode> levels = m_levelsData;
			foreach (var kvp in levelsCfg) {
				if (kvp.Key.StartsWith("lv")) {
					string strLevelNum = kvp.Key.Substring(2);
					int levelNum = -1;
					if (int.TryParse(strLevelNum, out levelNum)) {
						if (levelNum >= 0 && levelNum < levels.Count) {
							levels[levelNum]["scene"].SetValue(kvp.Value);
						}
					}
				}
			}
		}
	}

	#endregion


	#region MERGING OF ONLINE AND OFFLINE DATA

	/// <summary>
	/// Copies the local value into the live node only when it is larger, so the live node ends up
	/// holding the maximum.
	/// </summary>
	void TakeBiggestEvvolorNodeInt ( string key, EvvolorNode liveNode, EvvolorNode localNode) {
		int liveVal = liveNode[key].AsInt();
		int localVal = localNode[key].AsInt();
		if ( localVal > liveVal) {
			liveNode[key].SetValue( localVal);
		}
	}
	/// <summary>
	/// Writes the larger value through prop rather than into liveNode.
	/// </summary>
	public static void TakeBiggestEvvolorNodeInt(EZData.JALVANEX_PlayerProperty<int> prop, EvvolorNode liveNode, EvvolorNode localNode) {
		int liveVal = prop.GetPlayerNodeFrom(liveNode).AsInt();
		int localVal = prop.GetPlayerNodeFrom(localNode).AsInt();
		if (localVal > liveVal) {
			prop.SetValue(localVal);
		}
	}
	/// <summary>
	/// Logical OR of both saves; a true value from either side wins and is returned.
	/// </summary>
	public static bool TakeTrueEvvolorNodeBool(EZData.JALVANEX_PlayerProperty<bool> prop, EvvolorNode liveNode, EvvolorNode localNode) {
		bool liveVal = prop.GetPlayerNodeFrom(liveNode).AsBool();
		bool localVal = prop.GetPlayerNodeFrom(localNode).AsBool();
		if (localVal && !liveVal) {
			liveVal = true;
			prop.SetValue(localVal);
		}
		return liveVal;
	}

	/// <summary>
	/// An empty value counts as the current UTC time, and the later time wins. A parse failure is
	/// logged and leaves prop unchanged.
	/// </summary>
	public static void TakeLatestEvvolorNodeDateTime(EZData.JALVANEX_PlayerProperty<string> prop, EvvolorNode liveNode, EvvolorNode localNode) {
		try {
			string liveVal = prop.GetPlayerNodeFrom(liveNode).AsString();
			string localVal = prop.GetPlayerNodeFrom(localNode).AsString();

			DateTime liveDT = string.IsNullOrEmpty(liveVal) ? DateTime.UtcNow : Convert.ToDateTime(liveVal, System.Globalization.CultureInfo.InvariantCulture);
			DateTime localDT = string.IsNullOrEmpty(localVal) ? DateTime.UtcNow : Convert.ToDateTime(localVal, System.Globalization.CultureInfo.InvariantCulture);

			if (localDT > liveDT) {
				liveVal = localDT.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			prop.SetValue(liveVal);
		}
		catch (Exception e) {
			Debug.LogError("exception: " + e.Message);
		}
	}
	/// <summary>
	/// Merge callback for the player save. If either argument is not a string-keyed dictionary, the
	/// live data is returned untouched. Otherwise fields are merged in place on the live node, and
	/// the live node is converted back into a dictionary.
	/// </summary>
	private object MergeMissionData(object liveDictObj, object localDictObj) {

		var liveDict = liveDictObj as Dictionary<string, object>;
		var localDict = localDictObj as Dictionary<string, object>;

		if (liveDict != null && localDict != null) {
			var liveNode = EvvolorNode.CreateFromGenericDictionary(liveDict);
			var localNode = EvvolorNode.CreateFromGenericDictionary(localDict);

			// 1) take bigger of ach counts
			var liveAchi = liveNode["extra"];
			var localAchi = localNode["extra"];
			if (liveAchi != null && localAchi != null && localAchi.Value is Dictionary<string, EvvolorNode>) {
				if (!(liveAchi.Value is Dictionary<string, EvvolorNode>)) {
					liveAchi.SetValue(new Dictionary<string, EvvolorNode>());
				}
				// Only achievement keys 1 to 10 under "extra" are merged, and only those present
				// in the local save.
				for (int sA = 1; sA <= 10; ++sA) {
					string achKey = "achieve___default_" + sA;
					if (localAchi.ContainsKey(achKey)) {
						this.TakeBiggestEvvolorNodeInt( achKey, liveAchi, localAchi);
					}
				}
			} // end achievement backup

			TakeLatestEvvolorNodeDateTime( AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.P_FullLivesTimeProperty, liveNode, localNode);

			TakeBiggestEvvolorNodeInt( m_context.P_MaxUnlockedLevelProperty, liveNode, localNode);

			// 4) take bigger of scores for all levels (single & 3 star)
			int numLevels = m_context.LevelCollection.Count;
			// Walks the context's level collection, so saved scores for levels beyond its count
			// are not merged.
			for ( int i = 0; i < numLevels; ++i) {
				var lc = m_context.LevelCollection.GetItem(i);

				TakeBiggestEvvolorNodeInt( lc.P_ScoreProperty, liveNode, localNode);
				TakeBiggestEvvolorNodeInt( lc.P_NumStarsProperty, liveNode, localNode);
			}

			EZData.Collection<GateContext> gateCollection = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GateCollection;
			for ( int i = 0; i < gateCollection.Count; ++i) {
				GateContext gc = gateCollection.GetItem( i);
				gc.MergeData(liveNode, localNode);
			}

			// now shift the player's boost data around
			BoostRegistry.Instance.MergeData(liveNode, localNode);

			return liveNode.AsGenericDictionary();
		}
		return liveDictObj;
	}
	private void MergeDictionary( string path, object liveDictObj, object localDictObj) {
	}

	#endregion // merging
	



	
	void Start() {
		// The same merge is used for both the player merge-on-load hook and the file dictionary
		// merge.
		RRGXBoxLiveBridge.MergeFileDictionaries = MergeMissionData;

		ConstructLeaderboards( m_levelsData.Count);

		// The coroutine runs for the lifetime of this object.
		StartCoroutine(CheckTotalStars());
	}
	public void SetAllLevelsUnlocked() {
		for ( int i = 0; i < m_context.NumLevels; ++i) {
			m_context.LevelCollection.GetItem(i).IsUnlocked = true;
		}
	}

	/// <summary>
	/// Waits one frame at a time until the total stars are marked dirty, then recomputes them.
	/// </summary>
	public IEnumerator CheckTotalStars() {
		while ( true) {
			while ( ! m_context.TotalStarsDirty) {
				yield return 0;
			}

			m_context.UpdateTotalStars();
		}
	}

	[System.Serializable]
	public class BackgroundInfo {
		/// <summary>
		/// Exclusive upper bound: this background covers levels below lastLevel that earlier
		/// entries do not cover.
		/// </summary>
		public int lastLevel = 0;
		public string background;
	}
	public BackgroundInfo[] m_backgrounds;
	public string m_academyBackground;

	/// <summary>
	/// Picks the first entry whose lastLevel exceeds level; with bounds 10 and 20, level 15 gives
	/// index 1, and level 25 runs past the end and is clamped to the last entry. Negative levels
	/// use the academy background, and an empty name falls back to the last entry.
	/// </summary>
	public UnityEngine.Object LoadBackground( int level) {
		string bgName = string.Empty;
		if ( level < 0) {
			bgName = m_academyBackground;
		}
		else {
			int bgIdx = 0;
			while ( bgIdx < m_backgrounds.Length) {
				if ( m_backgrounds[bgIdx].lastLevel > level) {
					break;
				}
				++bgIdx;
			}
			bgIdx = Mathf.Min( bgIdx, m_backgrounds.Length-1);
			bgName = m_backgrounds[bgIdx].background;
		}

		if ( bgName == string.Empty) {
			Debug.LogError( "level " + level + " appears to be beyond the set backgrounds");
			bgName = m_backgrounds[m_backgrounds.Length-1].background;
		}

		UnityEngine.Object bgObj = UnityEngine.Resources.Load("Backgrounds/" + bgName, typeof(Texture2D));
		if ( bgObj == null) {
			Debug.LogError( "No bg foudn w/ name " + bgName);
		}

		return bgObj;
	}
}
