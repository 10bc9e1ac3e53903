/*
 * Computes a castle's score by walking its blocks bottom row first, left to right, and adding
 * points in phases. Every build gets the per-piece base score, placement bonuses for special
 * pieces and matched constructs from unlocked goals; only the end-of-game pass adds holes,
 * leftover fail-condition resources and a no-cracks bonus. CalcScore runs the full end-of-game
 * pass with pauses, sound prefabs and achievement counts. CalcScoreInGame reruns the same pass
 * with inGame true, where LocalDelay removes the waits, then shows popups for the piece just
 * placed. All phases share m_context: CalcScoreCoroutine zeroes m_context.Score and the phases add
 * into m_context.ScoreProperty, so they are meant to run only inside that coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EZData;
using JALVANEXClient;
using Bitrave;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Point values, multipliers, bonus piece lists, delays and labels are public serialized fields, so
/// values set on the Unity asset replace these defaults. Running totals and labels live in
/// m_context.
/// </summary>
public class ScoreManager : SingletonResource<ScoreManager>, IUnitySerializable {
	#region Score Variables
	/// <summary>
	/// Shared scoring state (score, display score, current label and scoring flags) written by
	/// every phase below. It is created in Awake, so no scoring call may run before Awake.
	/// </summary>
	[HideInInspector]
	public ScoreContext m_context;
	
	// Per-Event Score Variables
	public int scorePerBlock = 100;
	/// <summary>
	/// Added once per hole location found by CountHoles, both to the score and to DisplayScore.
	/// </summary>
	public int scorePerHole = 125;
	/// <summary>
	/// Added once, at game end, only when the castle has no cracked locations at all.
	/// </summary>
	public int m_noCracksBonus = 500;

	// Score Multipliers for Placement
	public float scoreMultiplierArchSpecial		= 2.0f;
	/// <summary>
	/// Each placement multiplier, the arch one above included, adds base × (multiplier − 1): at 2.0
	/// a piece whose Score is 150 earns 150 extra, so its contribution is doubled; at 1.0 it earns
	/// nothing.
	/// </summary>
	public float scoreMultiplierTorchSpecial	= 2.0f;
	public float scoreMultiplierGateOnGround	= 2.0f;
	public float scoreMultiplierWindowAboveGround= 2.0f;
	public float scoreMultiplierWindowFramed	= 2.0f;
	public float scoreMultiplierFlagAtTop		= 2.0f;
	public float scoreMultiplierGargoyleBonus	= 2.0f;

	// Fail Condition Bonus Values
	public int scoreFailExtraPieces = 100;
	/// <summary>
	/// Points per 5-second step of remaining timer when the level fails on time.
	/// </summary>
	public int scoreFailExtraTime = 100;
	/// <summary>
	/// Points per remaining unit of the broken-block allowance when the level fails on broken
	/// blocks.
	/// </summary>
	public int scoreFailExtraBlocks = 100;

	/// <summary>
	/// Indexed 0, 1 and 2 for the first, second and third star thresholds in CheckStarThresholds,
	/// so it needs at least three entries.
	/// </summary>
	public GameObject[] m_gainStarSFX;
	public GameObject m_loseStarSFX;
	
	// Named Placements that score bonus points
	public List<SpecialPiece> m_archPiece;
	/// <summary>
	/// Prefabs that mark a piece as eligible for a bonus. TryScore methods compare sprite names
	/// against each non-null entry; the flag list is compared through m_pieceSpriteName.
	/// </summary>
	public List<SpecialPiece> m_torchPiece;
	public List<SpecialPiece> m_gatePiece;
	public List<SpecialPiece> m_windowPiece;
	public List<BlockPiece> m_flagPiece;
	public List<BlockPiece> m_gargoylePiece;
	
	// Timing and Delay Variables
	public float blockMultiplierDelay = 1.0f;
	/// <summary>
	/// Pause after each counted block or fail-condition unit. All delays here become no waits
	/// during in-game recounts.
	/// </summary>
	public float blockCountDelay = 0.5f;
	public float holeCountDelay = 0.2f;
	public float delayBetweenScores = 1.0f;
	public float delayAtEnd = 2.0f;

	/// <summary>
	/// Labels assigned to m_context.ScoringLabel as each phase or bonus starts, so the display
	/// names the points currently being added.
	/// </summary>
	public LocalizedString m_ExtraBrokenBlocks	= new LocalizedString("Extra Broken Blocks");
	public LocalizedString m_ExtraTime			= new LocalizedString("Extra Time");
	public LocalizedString m_ExtraPieces		= new LocalizedString("Extra Blocks");
	public LocalizedString m_CastleBlocks		= new LocalizedString("Castle Blocks");
	public LocalizedString m_MatchConstruct		= new LocalizedString("Bonus Constructs");
	public LocalizedString m_GateBonus			= new LocalizedString("Gate On Ground");
	public LocalizedString m_AboveGroundWindowBonus = new LocalizedString("Window Above Ground");
	public LocalizedString m_FramedWindowBonus 	= new LocalizedString("Framed Window");
	public LocalizedString m_FlagsAtTopBonus	= new LocalizedString("Flag At Top");
	public LocalizedString m_GargoyleBonus		= new LocalizedString("Gargoyle Over Water");
	public LocalizedString m_TorchBonus			= new LocalizedString("Torch Adjacency");
	public LocalizedString m_ArchBonus			= new LocalizedString("Arch Above Spaces");
	public LocalizedString m_Holes				= new LocalizedString("Holes");
	public LocalizedString m_CrackedBlocks		= new LocalizedString("Structurally Sound!");
	#endregion
	
	#region Init Functions
	/// <summary>
	/// Builds the shared context with an empty label; every scoring method reads or writes
	/// m_context.
	/// </summary>
	private void Awake() {
		// Initialize the contextual data for the game.
		m_context = new ScoreContext() {
			ScoringLabel = string.Empty,
		};
	}
	#endregion
	
	#region Public Interface
	/// <summary>
	/// Starts end-of-game scoring: resets the label and end-of-game display score, sets IsScoring,
	/// prepares visuals and fanfare, then runs the full pass. onComplete receives the final score
	/// once the pass ends.
	/// </summary>
	public void CalcScore( System.Action<int> onComplete )
	{
		m_context.ScoringLabel = string.Empty;
		m_context.IsScoring = true;
		m_context.EndGameDisplayScore = 0;
		
		SingletonResource<ScoreVisual>.Instance.Init();
		
		SingletonResource<ScoreVisual>.Instance.DoFanfare();

		// inGame false selects the full pass with pauses, sounds, achievements and the holes,
		// fail-extra and cracks phases.
		StartCoroutine(CalcScoreCoroutine(onComplete, false));
	}
	
	public void CalcScoreInGame(BlockPiece justAdded)
	{
		// Recounts only while the block manager is in NORMAL state; calls in any other state are
		// ignored and the score is not updated.
		if(MonoSingleton<BlockManager>.Instance.m_state == BlockManager.eState.NORMAL)
		{
			SingletonResource<ScoreVisual>.Instance.Init();
			StartCoroutine(CalcScoreInGameCoroutine(justAdded));
		}
	}
	
	/// <summary>
	/// Snapshots the score, reruns the whole count without pauses, then shows popups for what the
	/// placed piece gained and, if the total rose by less than that, the shortfall.
	/// </summary>
	private IEnumerator CalcScoreInGameCoroutine(BlockPiece justAdded)
	{
		int oldScore = m_context.Score;
		
		// Waits for the full recount to finish so m_context.Score holds the new total before it is
		// compared with oldScore.
		yield return StartCoroutine(CalcScoreCoroutine(null, true));
		
		if( justAdded != null )
		{
			int positiveScore = 0;
			Vector3 localPosition = justAdded.LocalPieceCenter;
			
			// Only intact castle pieces get gain popups; crumbling or non-castle pieces skip
			// straight to the loss check below.
			if( justAdded.IsCrumbling == false && justAdded.IsCastlePart == true )
			{
				SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, justAdded.Score, justAdded is SpecialPiece ? ScoreVisual.ScoreType.SpecialPiece : ScoreVisual.ScoreType.BlockPiece, true);
				positiveScore += justAdded.Score;
				
				// Sorted by grid row then column, the same order CalcScoreCoroutine uses, because
				// HighestNonFlagY scans from the end to find the top row.
				List<Block> blocks = MonoSingleton<BlockManager>.Instance.GetCastleBlocksCopy();
				
				if( justAdded is SpecialPiece ) {
					blocks.Sort(delegate(Block x, Block y) {
						var z = x.m_gridInfo.m_gridY.CompareTo(y.m_gridInfo.m_gridY);
						return z != 0 ? z : x.m_gridInfo.m_gridX.CompareTo(y.m_gridInfo.m_gridX);
					});
					
					SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsExcited();
					
					int highestNonFlag = HighestNonFlagY(blocks);
					SpecialPiece sp = justAdded as SpecialPiece;
					
					if( TryScoreFlag(sp, highestNonFlag) )
					{
						SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
						yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
						// Same formula as ScoreWithMult: a flag with Score 200 and multiplier 2.0
						// shows an extra 200. Each bonus popup waits 0.8 s first, so several
						// bonuses appear one after another.
						int val = Mathf.RoundToInt(justAdded.Score * (scoreMultiplierFlagAtTop - 1.0f));
						SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, val, ScoreVisual.ScoreType.SpecialPieceExtra, true);
						positiveScore += val;
					}
					if( TryScoreGate(sp) )
					{
						SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
						yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
						int val = Mathf.RoundToInt(justAdded.Score * (scoreMultiplierGateOnGround - 1.0f));
						SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, val, ScoreVisual.ScoreType.SpecialPieceExtra, true);
						positiveScore += val;
					}
					if( TryScoreGargoyle(sp) )
					{
						SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
						yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
						int val = Mathf.RoundToInt(justAdded.Score * (scoreMultiplierGargoyleBonus - 1.0f));
						SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, val, ScoreVisual.ScoreType.SpecialPieceExtra, true);
						positiveScore += val;
					}
					if( TryScoreTorch(sp) )
					{
						SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
						yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
						int val = Mathf.RoundToInt(justAdded.Score * (scoreMultiplierTorchSpecial - 1.0f));
						SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, val, ScoreVisual.ScoreType.SpecialPieceExtra, true);
						positiveScore += val;
					}
					if( TryScoreArch(sp) )
					{
						SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
						yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
						int val = Mathf.RoundToInt(justAdded.Score * (scoreMultiplierArchSpecial - 1.0f));
						SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, val, ScoreVisual.ScoreType.SpecialPieceExtra, true);
						positiveScore += val;
					}
					// Both window tests run before the branch so they share one pause and one
					// popup whose value is the sum of whichever bonuses passed.
					bool bAboveGround = TryScoreWindowAboveGround(sp);
					bool bFramed = TryScoreWindowFramed(sp);
					if( bAboveGround || bFramed )
					{
						SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
						yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
						int val = 0;
						if(bAboveGround)
						{
							val += Mathf.RoundToInt(justAdded.Score * (scoreMultiplierWindowAboveGround - 1.0f));
						}
						if(bFramed)
						{
							val += Mathf.RoundToInt(justAdded.Score * (scoreMultiplierWindowFramed - 1.0f));
						}
						SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, val, ScoreVisual.ScoreType.SpecialPieceExtra, true);
						positiveScore += val;
					}
				}
				
				
				#region Local score of constructs
				// Gathers unlocked construct goals that list a prefab with the new piece's sprite
				// name; the break keeps a goal from being added twice when it lists that sprite
				// more than once.
				List<GoalMatchConstruct> constructs = new List<GoalMatchConstruct>();
				var unlocks = SingletonResource<LevelsManager>.Instance.m_unlocks;
				for (int i = 0; i < unlocks.Count; i++) {
					GoalMatchConstruct goal = unlocks[i].unlockable as GoalMatchConstruct;
					if (goal != null)
					{
						for (int j = 0; j < goal.m_piecePrefabs.Count; j++)
						{
							if (goal.m_piecePrefabs[j].GetSpriteName() == justAdded.GetSpriteName())
							{
								constructs.Add(goal);
								break;
							}
						}
					}
				}
				
				// Piece location tables are built only when at least one goal could involve the
				// new piece.
				if(constructs.Count > 0)
				{
					// Get all the locations of special pieces in the castle.
					Dictionary<int, GoalMatchConstruct.PieceMatch> pieceLocations;
					Dictionary<string, List<GoalMatchConstruct.PieceMatch>> matchDict;
					MonoSingleton<BlockManager>.Instance.GetSpecialPieceLocations(out pieceLocations, out matchDict);
					
					for (int i = 0; i < constructs.Count; i++) {
						GoalMatchConstruct goal = constructs[i];
						
						if (goal != null) {
							// Unlike CountConstructs, this asks only for matches that include
							// justAdded, so existing matches are not shown again.
							var localMatches = goal.GetConstructsForPiece(matchDict, pieceLocations, justAdded);
							
							// Check if we have any valid matches.
							if(localMatches != null && localMatches.Count > 0)
							{
								foreach (GoalMatchConstruct.FullMatch match in localMatches)
								{
									// Highlight the matching pieces.
									Vector3 localPos = Vector3.zero;
									for (int j = 0; j < match.pieceHashes.Count; j++)
									{
										GoalMatchConstruct.PieceMatch pieceMatch = pieceLocations[match.pieceHashes[j]];
										localPos += SingletonResource<ScoreVisual>.Instance.HighlightPiece(pieceMatch.piece);
									}
									// The popup position is the mean of the highlighted pieces'
									// positions: pieces at (1,0,0) and (3,0,0) give (2,0,0).
									localPos /= match.pieceHashes.Count;
									
									SingletonResource<ScoreVisual>.Instance.NotifyDinocratesIsSuperExcited();
									// The delay is stepped by hand so its yields come from this
									// coroutine without starting another one.
									IEnumerator delay = JALVANEXMiscTools.Delay(0.8f);
									while (delay.MoveNext()) {
										yield return delay.Current;
									}
									
									// Create the score effect on the piece highlight.
									if(MonoSingleton<BlockManager>.Instance.m_state != BlockManager.eState.NORMAL)
									{
										SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPos, goal.m_score, ScoreVisual.ScoreType.Match, true);
									}
									
									// Add the score.
									positiveScore += goal.m_score;
									SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, goal.m_score, ScoreVisual.ScoreType.Match, true);
									
									// Un-Highlight the matching pieces.
									for (int j = 0; j < match.pieceHashes.Count; j++)
									{
										GoalMatchConstruct.PieceMatch pieceMatch = pieceLocations[match.pieceHashes[j]];
										SingletonResource<ScoreVisual>.Instance.UnHighlightPiece(pieceMatch.piece);
									}
								}
							}
						}
					}
				}
				#endregion
			}
				
			// If the recount rose by less than the gains shown, the shortfall is shown as a
			// negative Cracked popup: old 1000, gains 300, new 1200 gives neg = 1200 − 1000 − 300
			// = −100.
			if(MonoSingleton<BlockManager>.Exists() && 
				MonoSingleton<BlockManager>.Instance.m_state == BlockManager.eState.NORMAL && oldScore+positiveScore > m_context.Score )
			{
				int neg = m_context.Score - oldScore - positiveScore;
				
				// A crumbling piece shows its loss at once; otherwise the pause lets it follow the
				// gain popups.
				if( !justAdded.IsCrumbling) {
					yield return StartCoroutine(JALVANEXMiscTools.Delay(0.8f));
				}
				
				SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPosition, neg, ScoreVisual.ScoreType.Cracked, true);
            }
			
		}
	}
	
	/// <summary>
	/// Plays a gain effect only for the highest star crossed upward (else-if), so 900 → 2100 with
	/// thresholds 1000/2000/3000 plays only the second-star effect. A single loss effect plays if
	/// any threshold is crossed downward. Nothing plays during a quest.
	/// </summary>
	public void CheckStarThresholds(int oldScore, int newScore) {
		if(!SocialGateManager.Instance.m_context.IsDoingQuest) {
			LevelContext levelContext = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem;
			if(oldScore < levelContext.Star3 && newScore >= levelContext.Star3) {
				Instantiate(m_gainStarSFX[2]);
			} else if(oldScore < levelContext.Star2 && newScore >= levelContext.Star2) {
				Instantiate(m_gainStarSFX[1]);
			} else if(oldScore < levelContext.Star1 && newScore >= levelContext.Star1) {
				Instantiate(m_gainStarSFX[0]);
			}
			
			if(newScore < levelContext.Star1 && oldScore >= levelContext.Star1 ||
			   newScore < levelContext.Star2 && oldScore >= levelContext.Star2 ||
			   newScore < levelContext.Star3 && oldScore >= levelContext.Star3 )
			   {
				Instantiate(m_loseStarSFX);
			   }
		}
	}
	
	public IEnumerator CalcScoreCoroutine( System.Action<int> onComplete, bool inGame ) {
		if( !inGame ) {
			// End-of-game only: waits 3 s, shows the building inspector and waits for live score
			// effects to finish before flagging that end-of-game scoring has started.
			yield return new WaitForSeconds(3);
			SingletonResource<ScoreVisual>.Instance.ShowBuildingInspector();
			while(SingletonResource<ScoreVisual>.Instance.HasLiveScoreFX) {
				yield return 0;
			}
			m_context.EOG_ScoringStarted = true;
		}

		// Every phase adds onto this zero, so an in-game call recomputes the whole castle rather
		// than adding a delta.
		m_context.Score = 0;
		List<Block> blocks = MonoSingleton<BlockManager>.Instance.GetCastleBlocksCopy();
		// Orders blocks bottom row first, then left to right. This sets the counting order, and
		// HighestNonFlagY relies on the last entries being the top row.
		blocks.Sort(delegate(Block x, Block y) {
			var z = x.m_gridInfo.m_gridY.CompareTo(y.m_gridInfo.m_gridY);
			return z != 0 ? z : x.m_gridInfo.m_gridX.CompareTo(y.m_gridInfo.m_gridX);
		});

		// Blocks, specials and constructs run in both modes. Each nested enumerator is drained so
		// its yields pass through this coroutine in order.
		IEnumerator e = CountBlocks(blocks, inGame);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		e = CountSpecials(blocks, inGame);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		e = CountConstructs(inGame);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		// Holes, leftover fail-condition resources and the no-cracks bonus count only at game end.
		if( !inGame ) {
			e = CountHoles(inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			e = CountFailExtra();
			while (e.MoveNext()) {
				yield return e.Current;
			}
			e = CountCracks(inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}
		if( !inGame ) {
			SingletonResource<ScoreVisual>.Instance.SetReaction();
		}
		// Final pause before the result is reported; it adds no wait in game.
		e = LocalDelay(delayAtEnd, inGame);
		while (e.MoveNext()) {
			yield return e.Current;
		}

		// Clear the scoring text label at the end of the calculation.
		m_context.ScoringLabel = string.Empty;
		// One frame passes with the label cleared before the callback runs.
		yield return 0;

		// Calls back to any registered method
		if( onComplete != null ) {
			onComplete(m_context.Score);
		}

		// The display property is set only after the celebration effects finish, so the shown
		// number jumps to the final score at the end.
		if( !inGame ) {
			// Wait for the celebration animations to finish before updating to the score wax tablet.
			while(SingletonResource<ScoreVisual>.Instance.HasLiveScoreFX) {
				yield return 0;
			}

			// Set the wax tablet display to the actual score number.
			m_context.DisplayScoreProperty.SetValue(m_context.Score);
		}
		// Cleared in both modes, including in-game recounts that never set it.
		m_context.EOG_ScoringStarted = false;
	}
	#endregion

	/// <summary>
	/// Turns the leftover resource of the level's fail condition into points one unit per step and
	/// consumes the resource itself down to zero. One popup is created on the first unit, updated
	/// with the running total, then zoomed. If the condition matches none of the three cases, or
	/// nothing is left, no points are added and no trailing pause occurs.
	/// </summary>
	public IEnumerator CountFailExtra() {
		var gp = MonoSingleton<InGameViewModel>.Instance.Context;
		var score = m_context.ScoreProperty;

		bool bScored = false;
		
		Vector3 pos = MonoSingleton<BlockManager>.Instance.GetLocalGridPos(2,2);
		GameObject scoreFx = null;
		int extraScore = 0;
		IEnumerator e;
		switch(MonoSingleton<InGameViewModel>.Instance.Context.FailCondition_InCode) {
		case InGameContext.eFailCondition.PIECES:
			m_context.ScoringLabel = m_ExtraPieces;
			var pieceCount = gp.PieceCountProperty;
			// With 3 pieces left and 100 per piece the popup shows 100, 200, then 300, and the
			// piece count ends at 0.
			while(pieceCount.GetValue() > 0) {
				bScored = true;
				score.SetValue(score.GetValue() + scoreFailExtraPieces);
				pieceCount.SetValue(pieceCount.GetValue() - 1);
				extraScore += scoreFailExtraPieces;
	
				Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);

				// The special-count sound marks the last unit.
				if( pieceCount.GetValue() <= 0 ) {
					Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
				}
				if(scoreFx == null) {
					scoreFx = SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(pos, extraScore, ScoreVisual.ScoreType.FailCond, false);
				} else {
					SingletonResource<ScoreVisual>.Instance.UpdateFxObject(scoreFx, extraScore);
				}
				e = LocalDelay(blockCountDelay, false);
				while (e.MoveNext()) {
					yield return e.Current;
				}
			}
			if(scoreFx != null) {
				SingletonResource<ScoreVisual>.Instance.ZoomToPosition(scoreFx, ScoreVisual.ScoreType.FailCond, extraScore);
			}
			break;
		case InGameContext.eFailCondition.BROKEN_BLOCKS:
			m_context.ScoringLabel = m_ExtraBrokenBlocks;
			var brokenBlockCount = gp.BrokenBlockCountProperty;
			while(brokenBlockCount.GetValue() > 0) {
				bScored = true;
				score.SetValue(score.GetValue() + scoreFailExtraBlocks);
				brokenBlockCount.SetValue(brokenBlockCount.GetValue() - 1);
				extraScore += scoreFailExtraBlocks;
	
				Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
	
				if( brokenBlockCount.GetValue() <= 0 ) {
					Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
				}
				if(scoreFx == null) {
					scoreFx = SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(pos, extraScore, ScoreVisual.ScoreType.FailCond, false);
				} else {
					SingletonResource<ScoreVisual>.Instance.UpdateFxObject(scoreFx, extraScore);
				}
				e = LocalDelay(blockCountDelay, false);
				while (e.MoveNext()) {
					yield return e.Current;
				}
			}
			if(scoreFx != null) {
				SingletonResource<ScoreVisual>.Instance.ZoomToPosition(scoreFx, ScoreVisual.ScoreType.FailCond, extraScore);
			}
			break;
		case InGameContext.eFailCondition.TIMER:
			m_context.ScoringLabel = m_ExtraTime;
			while(gp.Timer > 0) {
				bScored = true;
				score.SetValue(score.GetValue() + scoreFailExtraTime);
				// The timer drops 5 per step, clamped at 0: 12 s left steps 12 → 7 → 2 → 0, three
				// steps for 300 points with defaults.
				gp.Timer = Mathf.Max(gp.Timer - 5.0f,0);
				extraScore += scoreFailExtraTime;
	
				Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
	
				if( gp.Timer <= 0 ) {
					Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
				}
				if(scoreFx == null) {
					scoreFx = SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(pos, extraScore, ScoreVisual.ScoreType.FailCond, false);
				} else {
					SingletonResource<ScoreVisual>.Instance.UpdateFxObject(scoreFx, extraScore);
				}
				e = LocalDelay(blockCountDelay, false);
				while (e.MoveNext()) {
					yield return e.Current;
				}
			}
			if(scoreFx != null) {
				SingletonResource<ScoreVisual>.Instance.ZoomToPosition(scoreFx, ScoreVisual.ScoreType.FailCond, extraScore);
			}
			break;
		}

		// Pause only if something was scored, so an empty phase costs no time.
		if( bScored ) {
			e = LocalDelay(delayBetweenScores, false);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}
	}
	
	/// <summary>
	/// Adds each distinct owning piece's Score once, however many of its blocks appear,
	/// highlighting it while its points are added.
	/// </summary>
	public IEnumerator CountBlocks( List<Block> blocks, bool inGame ) {
		var score = m_context.ScoreProperty;

		bool bScored = false;
		// Count up all castle blocks.
		HashSet<BlockPiece> pieces = new HashSet<BlockPiece>();
		m_context.ScoringLabel = m_CastleBlocks;
		IEnumerator e;
		for( int a=0; a<blocks.Count; ++a) {
			// HashSet.Add returns false for a piece already seen, so each piece counts once. It
			// runs before the throne test, so the throne is marked seen and never scored.
			if (blocks[a]!=null && blocks[a].m_owningPiece != null && blocks[a].m_owningPiece.m_blocks!=null && pieces.Add(blocks[a].m_owningPiece)
				&& blocks[a].m_owningPiece.BlockStringID != MonoSingleton<BlockManager>.Instance.m_thronePrefab.BlockStringID)
			{
				int pieceScore = blocks[a].m_owningPiece.Score;
				SingletonResource<ScoreVisual>.Instance.HighlightPiece(blocks[a].m_owningPiece, pieceScore, false);
				score.SetValue(score.GetValue() + pieceScore);
				
				if(!inGame) {
					Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
				}
				e = LocalDelay(blockCountDelay, inGame);
				while (e.MoveNext()) {
					yield return e.Current;
				}
				SingletonResource<ScoreVisual>.Instance.UnHighlightPiece(blocks[a].m_owningPiece);

				// bScored only decides whether the trailing pause runs.
				if(!bScored) {
					bScored = true;
				}
			}
		}
		if( bScored && !inGame) {
			e = LocalDelay(delayBetweenScores, inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}
	}

	/// <summary>
	/// For each distinct SpecialPiece, tests every placement bonus in a fixed order and adds base ×
	/// (multiplier − 1) for each test passed, so one piece can earn several bonuses. The label
	/// switches to each bonus's name as it scores.
	/// </summary>
	public IEnumerator CountSpecials( List<Block> blocks, bool inGame ) {
		var score = m_context.ScoreProperty;

		HashSet<BlockPiece> pieces = new HashSet<BlockPiece>();

		// Computed once from the sorted list, before any flag is tested.
		int highestNonFlag = HighestNonFlagY(blocks);
		
		m_context.ScoringLabel = string.Empty;
		
		bool bScored = false;
		IEnumerator e;
		for( int a=0; a<blocks.Count; ++a ) {
			if (blocks[a]!=null && blocks[a].m_owningPiece != null && blocks[a].m_owningPiece.m_blocks!=null && pieces.Add(blocks[a].m_owningPiece)) 
			{
				SpecialPiece charp = blocks[a].m_owningPiece as SpecialPiece;
				if( charp != null ) {
					bool pieceScored = false;
					int pieceScore = charp.Score;

					if( TryScoreGate(charp) ) {
						bScored = true;
						pieceScored = true;

						m_context.ScoringLabel = m_GateBonus;
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
						
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						}
						e = ScoreWithMult(score, charp, pieceScore, scoreMultiplierGateOnGround, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
					}
					if( TryScoreWindowAboveGround(charp) ) {
						bScored = true;
						pieceScored = true;

						m_context.ScoringLabel = m_AboveGroundWindowBonus;
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
						
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						} 
						e = ScoreWithMult(score, charp, pieceScore, scoreMultiplierWindowAboveGround, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
					} 
					if( TryScoreGargoyle(charp) ) {
						bScored = true;
						pieceScored = true;

						if(!inGame) {
							// Achievement counters advance only at game end, so in-game recounts
							// do not inflate them.
							UC_GameInfo.achievement_Gargling.Add(1);
						}
						m_context.ScoringLabel = m_GargoyleBonus;
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
						
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						}
						e = ScoreWithMult(score, charp, pieceScore, scoreMultiplierGargoyleBonus, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
					}
					if( TryScoreTorch(charp) ) {
						bScored = true;
						pieceScored = true;

						if(!inGame) {
							UC_GameInfo.achievement_LightMyFire.Add(1);
						}
						m_context.ScoringLabel = m_TorchBonus;
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);

							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						}
						e = ScoreWithMult(score, charp, pieceScore, scoreMultiplierTorchSpecial, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
					}
					if( TryScoreArch(charp) ) {
						bScored = true;
						pieceScored = true;

						m_context.ScoringLabel = m_ArchBonus;
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
						
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						}
						e = ScoreWithMult(score, charp, pieceScore, scoreMultiplierArchSpecial, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
					}
					if( TryScoreFlag(charp, highestNonFlag) ) {
						bScored = true;
						pieceScored = true;

						m_context.ScoringLabel = m_FlagsAtTopBonus;
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
						
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						}
						e = ScoreWithMult(score, charp, pieceScore, scoreMultiplierFlagAtTop, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
					}

					// Called for every special piece, telling it whether any bonus applied.
					charp.SpecialPieceFX(pieceScored);
				}
			}
		}

		if( bScored && !inGame) {
			e = LocalDelay(delayBetweenScores, inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}

	}

	/// <summary>
	/// Adds Mathf.RoundToInt(scoreVal × (mult − 1)) and highlights the piece with that amount for
	/// blockMultiplierDelay: 150 at 2.0 adds 150, 150 at 1.5 adds 75.
	/// </summary>
	private IEnumerator ScoreWithMult(EZData.Property<int> score, BlockPiece p, int scoreVal, float mult, bool inGame) {
		int adjScore = Mathf.RoundToInt(scoreVal * (mult-1.0f));
		SingletonResource<ScoreVisual>.Instance.HighlightPiece(p, adjScore, true);
		score.SetValue(score.GetValue() + adjScore);
		IEnumerator e = LocalDelay(blockMultiplierDelay, inGame);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		SingletonResource<ScoreVisual>.Instance.UnHighlightPiece(p);
	}

	/// <summary>
	/// Needs blocks sorted ascending by row. Scans from the end and returns the row of the first
	/// non-null, owned block whose piece sprite matches no flag prefab; returns 0 for an empty list
	/// or when only flags or null blocks remain.
	/// </summary>
	private int HighestNonFlagY(List<Block> blocks) {
		for( int a=blocks.Count-1; a>=0; --a ) {
			if (blocks[a]!=null && blocks[a].m_owningPiece != null )
			{
				bool isFlag = false;
				for (int i = 0; i < m_flagPiece.Count; i++)
				{
					if( m_flagPiece[i] != null && blocks[a].m_owningPiece.m_pieceSpriteName == m_flagPiece[i].m_pieceSpriteName )
					{
						isFlag = true;
						break;
					}
                }
				if( !isFlag ) {
					return blocks[a].m_gridInfo.m_gridY;
				}
			}
        }
		return 0;
	}
	
	/// <summary>
	/// True for an unrotated, valid torch when any adjacent block belongs to a SpecialPiece or a
	/// ThronePiece; adjacency to plain pieces or empty cells does not count.
	/// </summary>
	private bool TryScoreTorch(SpecialPiece p) {
		// Only unrotated pieces (z angle rounding to 0, or to 360 from just below it) can earn
		// placement bonuses. The same gate appears in every TryScore method.
		if (Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z) % 360 != 0) {
			return false;
		}
		if (!p.IsValid) {
			return false;
		}
		
		for (int i = 0; i < m_torchPiece.Count; i++)
		{
			if (m_torchPiece[i] != null && p.GetSpriteName() == m_torchPiece[i].GetSpriteName())
			{
				// Check for valid torch placement
				IndexedHashSet<Block> neighbors = p.CheckForAdjacentBlocks();
                for( int a=0; a<neighbors.Count; ++a ) {
					BlockPiece bp = neighbors.GetItemAtIndex(a).m_owningPiece;
					if( bp != null ) {
						if( (bp is SpecialPiece) || (bp is ThronePiece) ) {
							return true;
						}
					}
                }
			}
		}
		return false;

	}
	
	/// <summary>
	/// True for an unrotated, valid gate when any of its blocks sits on row 0 or has, directly
	/// below, an existing cell that no piece owns and that is not water.
	/// </summary>
	private bool TryScoreGate(SpecialPiece p) {
		if (Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z) % 360 != 0) {
			return false;
		}
		if (!p.IsValid) {
			return false;
		}
		
		for (int i = 0; i < m_gatePiece.Count; i++)
		{
			if (m_gatePiece[i] != null && p.GetSpriteName() == m_gatePiece[i].GetSpriteName())
			{
				// Check for 4 square gates that are placed at grid height.
				BlockManager bm = MonoSingleton<BlockManager>.Instance;
				for (int b = 0; b < p.m_blocks.Length; ++b) {
					Block block = p.GetBlockAt(b);
					Block checkBlock = bm.GetBlockAt(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY-1);
					
					// && binds tighter than ||, so a block on row 0 passes on its own without a
					// lookup result.
					if(block.m_gridInfo.m_gridY == 0 || checkBlock != null && checkBlock.m_owningPiece == null && checkBlock.m_type.m_type != BlockType.eBlockType.WATER) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True for an unrotated, valid arch only if no block is on row 0 and every existing cell
	/// directly below is either part of the arch itself or unowned and not EMPTY type. A missing
	/// cell below does not fail the test.
	/// </summary>
	private bool TryScoreArch(SpecialPiece p) {
		if (Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z) % 360 != 0) {
			return false;
		}
		if (!p.IsValid) {
			return false;
		}

		for (int i = 0; i < m_archPiece.Count; i++) {
			if (m_archPiece[i] != null && p.GetSpriteName() == m_archPiece[i].GetSpriteName()) {
				// Grid below one vertical space needs to be empty.
				BlockManager bm = MonoSingleton<BlockManager>.Instance;
				for (int b = 0; b < p.m_blocks.Length; ++b) {
					Block block = p.GetBlockAt(b);
					Block checkBlock = bm.GetBlockAt(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY - 1);
					
					if(block.m_gridInfo.m_gridY == 0 || checkBlock != null && (checkBlock.m_owningPiece != null && checkBlock.m_owningPiece != p || checkBlock.m_type.m_type == BlockType.eBlockType.EMPTY)) {
						return false;
					}
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True for an unrotated, valid window only if no block is on row 0 and no existing cell
	/// directly below is unowned ground other than water. Pieces, water or a missing cell beneath
	/// every block all pass.
	/// </summary>
	private bool TryScoreWindowAboveGround(SpecialPiece p) {
		if (Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z) % 360 != 0) {
			return false;
		}
		if (!p.IsValid) {
			return false;
		}
		
		for (int i = 0; i < m_windowPiece.Count; i++)
		{
			if (m_windowPiece[i] != null && p.GetSpriteName() == m_windowPiece[i].GetSpriteName())
			{
				// Must happen not on the ground.
				BlockManager bm = MonoSingleton<BlockManager>.Instance;
				for (int b = 0; b < p.m_blocks.Length; ++b) {
					Block block = p.GetBlockAt(b);
					Block checkBlock = bm.GetBlockAt(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY-1);
					
					if(block.m_gridInfo.m_gridY == 0 || checkBlock != null && checkBlock.m_owningPiece == null && checkBlock.m_type.m_type != BlockType.eBlockType.WATER) {
						return false;
					}
				}
				
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Always false, so the framed-window bonus never adds points in either pass.
	/// </summary>
	private bool TryScoreWindowFramed(SpecialPiece p) {
		return false;
	}

	private bool TryScoreGargoyle(SpecialPiece p) {
		if (Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z) % 360 != 0) {
			return false;
		}
		if (!p.IsValid) {
			return false;
		}
		
		for (int i = 0; i < m_gargoylePiece.Count; i++)
		{
			if (m_gargoylePiece[i] != null && p.GetSpriteName() == m_gargoylePiece[i].GetSpriteName())
			{
				// Go from each space and check for water below. (score once per spout)
				// Gargoyles must be placed on top of a solid block
				//  such that water could spurt out of the X column it occupies.
				// Each column is checked only once, so a gargoyle several blocks tall does not
				// scan the same column twice. Any water anywhere below in a column is enough.
				HashSet<int> cols = new HashSet<int>();
				for (int b = 0; b < p.m_blocks.Length; ++b) {
					Block block = p.GetBlockAt(b);
					int x = block.m_gridInfo.m_gridX;
					if (cols.Add(x)) {
						// Scans from the row under the block down to row 0: a block at row 4
						// checks rows 3, 2, 1 and 0, and one water cell anywhere there is enough.
						for (int y = block.m_gridInfo.m_gridY - 1; y >= 0; --y) {
							Block checkBlock = MonoSingleton<BlockManager>.Instance.GetBlockAt(x, y);
							if (checkBlock != null && checkBlock.m_type.m_type == BlockType.eBlockType.WATER) {
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True for an unrotated, valid flag when any of its blocks is above topNonFlagY: with the
	/// highest non-flag row 5, a flag on rows 6–7 passes and one on rows 4–5 fails. Flags match by
	/// m_pieceSpriteName, not GetSpriteName.
	/// </summary>
	private bool TryScoreFlag(BlockPiece p, int topNonFlagY) {
		if (Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z) % 360 != 0) {
			return false;
		}
		if (!p.IsValid) {
			return false;
		}
		
		for (int i = 0; i < m_flagPiece.Count; i++)
		{
			if (m_flagPiece[i] != null && p.m_pieceSpriteName == m_flagPiece[i].m_pieceSpriteName)
			{
				for (int b = 0; b < p.m_blocks.Length; ++b) {
					Block block = p.GetBlockAt(b);
					if(block.m_gridInfo.m_gridY > topNonFlagY) {
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// For every unlocked construct goal, adds goal.m_score once per full match that GetConstructs
	/// reports, highlighting the matched pieces while the points are added.
	/// </summary>
	public IEnumerator CountConstructs(bool inGame)
	{
		Dictionary<int, GoalMatchConstruct.PieceMatch> pieceLocations;
		Dictionary<string, List<GoalMatchConstruct.PieceMatch>> matchDict;
		MonoSingleton<BlockManager>.Instance.GetSpecialPieceLocations(out pieceLocations, out matchDict);
		
		var score = m_context.ScoreProperty;

		bool bScored = false;
		var unlocks = SingletonResource<LevelsManager>.Instance.m_unlocks;
		IEnumerator e;
		for (int i = 0; i < unlocks.Count; i++) {
			GoalMatchConstruct goal = unlocks[i].unlockable as GoalMatchConstruct;
			if (goal != null) {
				var matches = goal.GetConstructs(matchDict, pieceLocations);
				
				if(matches != null && matches.Count > 0)
				{
					foreach (GoalMatchConstruct.FullMatch match in matches)
					{
						if(!inGame) {
							UC_GameInfo.achievement_ByTheBook.Add(1);
						}

						m_context.ScoringLabel = m_MatchConstruct;

						Vector3 localPos = Vector3.zero;
						for (int j = 0; j < match.pieceHashes.Count; j++)
						{
							GoalMatchConstruct.PieceMatch pieceMatch = pieceLocations[match.pieceHashes[j]];
							localPos += SingletonResource<ScoreVisual>.Instance.HighlightPiece(pieceMatch.piece);
						}
						localPos /= match.pieceHashes.Count;
						
						// As in the in-game popup, the centre popup appears only outside NORMAL
						// state.
						if(MonoSingleton<BlockManager>.Instance.m_state != BlockManager.eState.NORMAL) {
							SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(localPos, goal.m_score, ScoreVisual.ScoreType.Match, true);
						}
						score.SetValue(score.GetValue() + goal.m_score);
						
						if(!inGame) {
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
						
							Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);
						}
						e = LocalDelay(blockMultiplierDelay, inGame);
						while (e.MoveNext()) {
							yield return e.Current;
						}
						for (int j = 0; j < match.pieceHashes.Count; j++)
						{
							GoalMatchConstruct.PieceMatch pieceMatch = pieceLocations[match.pieceHashes[j]];
							SingletonResource<ScoreVisual>.Instance.UnHighlightPiece(pieceMatch.piece);
						}
					}
					
					// Set only when a goal had at least one match, so the trailing pause needs a
					// scored construct.
					if(!bScored) {
						bScored = true;
					}
				}
			}
		}

		if( bScored && !inGame) {
			e = LocalDelay(delayBetweenScores, inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}
		// Ends with one more frame even in game, so the recount never finishes in the same frame
		// it reaches here.
		yield return 0;
	}
	
	/// <summary>
	/// True when the neighbouring cell is missing or owned by no piece.
	/// </summary>
	private bool CheckNeighborForNotFramed(Block neighbor) {
		return neighbor == null || neighbor.m_owningPiece == null;
	}
	
	/// <summary>
	/// Sorts hole locations by z, then y, then x; z groups locations, and a change in the rounded z
	/// starts a new group with a sound and pause. Each location adds scorePerHole: z values 1, 1, 2
	/// pause before the first and third locations and add 3 × 125 = 375 with defaults.
	/// </summary>
	public IEnumerator CountHoles( bool inGame ) {
		List<Vector3> holes = MonoSingleton<BlockManager>.Instance.GetHoleLocations();

		holes.Sort(delegate(Vector3 a, Vector3 b) {
			var z = a.z.CompareTo(b.z);
			var y = a.y.CompareTo(b.y);
			var x = a.x.CompareTo(b.x);
			return z != 0 ? z : y != 0 ? y : x;
		});

		var score = m_context.ScoreProperty;

		if( holes.Count > 0 ) {
			m_context.ScoringLabel = m_Holes;
			// More than 20 locations at game end adds to the achievement, but only while it is
			// still locked.
			if(!inGame && holes.Count > 20 && !UC_GameInfo.achievement_HoleyCathedral.IsUnlocked()) {
				UC_GameInfo.achievement_HoleyCathedral.Add(1);
			}
		}
		int holeNum = 0;
		IEnumerator e;
		for( int a=0; a<holes.Count; ++a ) {
			// holeNum starts at 0, so leading locations whose z rounds to 0 join the first group
			// without a sound or pause.
			bool newHole = (holeNum != Mathf.RoundToInt(holes[a].z));
			if( newHole ) {
				if(!inGame) {
					Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
				}
				holeNum = Mathf.RoundToInt(holes[a].z);
				e = LocalDelay(holeCountDelay, inGame);
				while (e.MoveNext()) {
					yield return e.Current;
				}
			}
			SingletonResource<ScoreVisual>.Instance.SpawnHole(holes[a]);
			score.SetValue(score.GetValue() + scorePerHole);
            m_context.DisplayScore = m_context.DisplayScore + scorePerHole;
		}

		if( holes.Count > 0 && !inGame) {
			Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
			
			Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreHole);
			e = LocalDelay(delayBetweenScores, inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}       
	}

    /// <summary>
    /// Adds m_noCracksBonus with a popup at the castle middle only when no cracked locations exist;
    /// any crack skips the bonus and the pause. It runs only in the end-of-game pass.
    /// </summary>
    public IEnumerator CountCracks(bool inGame) {
        List<Vector2> cracks = MonoSingleton<BlockManager>.Instance.GetCrackedLocations();
		
        if( cracks.Count <= 0 ) {
            var score = m_context.ScoreProperty;

			m_context.ScoringLabel = m_CrackedBlocks;
            Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreAllCount);
            		
            Instantiate(SingletonResource<ScoreVisual>.Instance.m_scoreSpecialCount);

            score.SetValue(score.GetValue() + m_noCracksBonus);
            
            float x, y;
            SingletonResource<ScoreVisual>.Instance.CreateScoreFXObj(
                MonoSingleton<BlockManager>.Instance.GetCastleMiddle(out x, out y), 
                m_noCracksBonus, 
                ScoreVisual.ScoreType.Cracked, 
                true
            );

			IEnumerator e = LocalDelay(delayBetweenScores, inGame);
			while (e.MoveNext()) {
				yield return e.Current;
			}
        }
	}

	/// <summary>
	/// In game it ends at once, adding no waits; otherwise it steps the shared delay routine so its
	/// yields pass through the caller.
	/// </summary>
	private IEnumerator LocalDelay(float sec, bool inGame) {
		if(inGame) {
			yield break;
		}
		IEnumerator e = JALVANEXMiscTools.Delay(sec);
		while (e.MoveNext()) {
			yield return e.Current;
		}
	}
}
