/*
 * Drives the score feedback shown on the play panel. It spawns floating score tags for blocks,
 * pieces and holes, and tints piece blocks. Each zoomed tag flies to the object tagged
 * "ScoreLocation", and only when it lands is its value added to the ScoreManager context's
 * DisplayScore; a counter tracks the tags still in flight. It also moves the inspector sprite in
 * and out, setting its head number and animation through context strings. Coroutines run the
 * Dinocrates animation states, the fanfare with parapets and shields, and a queue of goal effects
 * played one at a time. Init must run before any spawn, since tags are parented to the holder it
 * creates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Used as a singleton; every spawn method reads m_FXHolder, which exists only after Init has run
/// with a BlockManager play panel present.
/// </summary>
public class ScoreVisual : SingletonResource<ScoreVisual> {
    /// <summary>
    /// Resting background tint, written back by UnHighlightBlock and UnHighlightPiece.
    /// </summary>
    public Color m_glowColor = Color.blue;
    /// <summary>
    /// Tint HighlightPiece puts on every non-null block of a piece.
    /// </summary>
    public Color m_highlightColor = Color.green;
    /// <summary>
    /// Indexed by the star count in SetReaction, so element 0 plays for zero stars; null entries
    /// play nothing.
    /// </summary>
    public GameObject[] m_inspectorReactionSFX;
    public GameObject m_inspectorGrumble;
    /// <summary>
    /// Below this level SetReaction caps stars at 2; e.g. level 5 with 3 stars gives the Winking
    /// reaction, not Smile.
    /// </summary>
    public int m_inspectorNotThrilledTilLevel = 10;
    /// <summary>
    /// Delay before the tag starts moving, then the flight duration, both in seconds, for the tween
    /// in ZoomToPosition.
    /// </summary>
    public float m_zoomToScoreDelay = 0.2f;
    public float m_zoomToScoreTime = 0.4f;

    /// <summary>
    /// FanfareSeq picks among these four by the rounded z of each parapet location: 0 plain, 1
    /// Left, 2 Right, 3 Both.
    /// </summary>
    public GameObject m_parapetPrefab;
    public GameObject m_parapetPrefabLeft;
    public GameObject m_parapetPrefabRight;
    public GameObject m_parapetPrefabBoth;
    /// <summary>
    /// One entry is picked at random per fanfare and used for every shield location.
    /// </summary>
    public GameObject[] m_shieldPrefabs;

    /// <summary>
    /// These seven are instantiated only in the tutorial, unparented, next to the normal tag in
    /// CreateScoreFXObj.
    /// </summary>
    public GameObject m_scoreBlock;
    public GameObject m_scoreAllCount;
    public GameObject m_scoreSpecialCount;
    public GameObject m_scoreCollection;
    public GameObject m_scoreHole;
    public GameObject m_scoreNegative;
    public GameObject m_scoreSpecialBlock;
    public GameObject m_scoreSpecialBlockBonus;
    public Material m_highlightMat;
    public GameObject m_inspectorSpritePrefab;
    /// <summary>
    /// Indexed by (int)ScoreType with no bounds check, so element order must follow the ScoreType
    /// enum.
    /// </summary>
    public GameObject[] m_scoreFXPrefabs;
    /// <summary>
    /// Same indexing as m_scoreFXPrefabs; a null entry skips the arrival effect for that type.
    /// </summary>
    public GameObject[] m_scoreArriveFXPrefabs;
    /// <summary>
    /// Indexed by (int)GoalContext.eGoalType; a goal whose entry is null is never queued.
    /// </summary>
    public GameObject[] m_goalFXPrefabs;
    public GameObject m_goalSFX;
    public GameObject m_fanFareFX;
    public GameObject m_fireworkSFX;
    
    /// <summary>
    /// Parent of all score tags; its local position, rotation and scale match the play panel's, so
    /// tag positions are in panel coordinates.
    /// </summary>
    private GameObject m_FXHolder;
    /// <summary>
    /// Static, and hiding only deactivates it, so ShowBuildingInspector reuses the first instance
    /// it created.
    /// </summary>
    private static GameObject m_inspector;

    /// <summary>
    /// Tag destination; while null, ZoomToPosition applies scores at once with no flight.
    /// </summary>
    private Transform m_scoreZoomTo;

    /// <summary>
    /// Tags whose score has not yet reached DisplayScore: raised in ZoomToPosition, lowered when
    /// the score is applied.
    /// </summary>
    private int m_liveScoreFX;
    /// <summary>
    /// The head goal is the one playing; SpawnGoalEffect starts the coroutine only when an enqueue
    /// makes the count 1.
    /// </summary>
    private Queue<Goal> m_goalFX = new Queue<Goal>();

    private enum DinoState
    {
        IDLE,
        EXCITED,
        SUPEREXCITED,
        FANFARE
    }
    
    /// <summary>
    /// IDLE lets an excited sequence begin; FANFARE makes both excited sequences exit at their
    /// start.
    /// </summary>
    private DinoState m_dinoState;
    /// <summary>
    /// Set by each excited notification and cleared inside the excited loop, so a notification
    /// during a pass buys another pass.
    /// </summary>
    private bool m_bDinocratesNewlyExcited;

    /// <summary>
    /// True while any zoomed score is still on its way to DisplayScore.
    /// </summary>
    public bool HasLiveScoreFX {
        get { return m_liveScoreFX > 0; }
    }

    /// <summary>
    /// Only resets the counter and the state; running tweens, coroutines, the goal queue and the
    /// excitement flag are left as they are.
    /// </summary>
    public void ResetLevelStart() {
        m_liveScoreFX = 0;
        m_dinoState = DinoState.IDLE;
    }

    public enum ScoreType {
        Block,
        BlockPiece,
        SpecialPiece,
        Match,
        Hole,
        SpecialPieceExtra,
        Cracked,
        FailCond
    }

    /// <summary>
    /// The enum value is the array index, e.g. Hole (4) reads element 4.
    /// </summary>
    private GameObject SelectPrefab(ScoreType t) {
        return m_scoreFXPrefabs[(int)t];
    }

	/// <summary>
	/// Each part is built only when missing, so repeat calls just retry the "ScoreLocation" search
	/// if it found nothing before.
	/// </summary>
	public void Init() {
		if(m_FXHolder == null) {
            m_FXHolder = new GameObject("FXHolder");
			// Parenting comes first so the local resets below place the holder at the panel's
			// origin with unit scale.
			m_FXHolder.transform.parent = BlockManager.Instance.m_playPanel.transform;
            m_FXHolder.layer = BlockManager.Instance.m_playPanel.gameObject.layer;
			m_FXHolder.transform.localPosition = Vector3.zero;
			m_FXHolder.transform.localRotation = Quaternion.identity;
			m_FXHolder.transform.localScale = Vector3.one;
		}
		if(this.m_scoreZoomTo == null) {
		GameObject go = GameObject.FindGameObjectWithTag("ScoreLocation");
		if(go != null) {
            this.m_scoreZoomTo = go.transform;
		}
		}
	}

    /// <summary>
    /// Pulses the shared highlight material from real time, so pausing via timeScale does not
    /// freeze it: v spans -0.4..0.4, brightness 0.2..1.0, period about 1.26 s.
    /// </summary>
    private void LateUpdate() {
        if (UC_Debug.bNoGlow == false) {
            float v = Mathf.Cos(Time.realtimeSinceStartup * 5) * 0.4f;
            Color col = Color.white * (0.6f + v);
            // Alpha is forced back to 1 because multiplying white by the brightness also scales
            // alpha.
            col.a = 1f;
            m_highlightMat.SetColor("_TintColor", col);
        }
    }

    /// <summary>
    /// Rounds the grid location to a cell, e.g. (2.6, 3.4) becomes (3, 3), and shows the hole score
    /// there; the tag does not fly and DisplayScore is not changed.
    /// </summary>
    public void SpawnHole(Vector2 gridLocation)
    {
        BlockManager bm = BlockManager.Instance;
        Transform t = m_FXHolder.transform;
        int x = Mathf.RoundToInt(gridLocation.x);
        int y = Mathf.RoundToInt(gridLocation.y);
        GameObject go_obj = Instantiate(SelectPrefab(ScoreType.Hole)) as GameObject;
        go_obj.transform.parent = t;
        float s = BlockManager.Instance.m_blockSize;
        go_obj.transform.localScale = new Vector3(s, s, s);
        go_obj.transform.localPosition = bm.GetLocalGridPos(x, y);
        UILabel lbl = go_obj.GetComponentInChildren<UILabel>();
        if (lbl != null)
        {
            int holeScore = SingletonResource<ScoreManager>.Instance.scorePerHole;
            // Negatives already carry "-" from ToString; zero and positives get "+", so 0 shows
            // "+0".
            lbl.text = holeScore < 0 ? holeScore.ToString() : "+" + holeScore;
        }
    }

    /// <summary>
    /// Ignored in the tutorial; a null block is accepted and does nothing.
    /// </summary>
    public void UnHighlightBlock(Block b) 
    {
        if (BlockManager.Instance.m_state == BlockManager.eState.TUTORIAL)
        {
            return;
        }

        if (b != null)
        {
            b.BgColor = m_glowColor;
        }
    }

    void KillIt (GameObject which)
    {
        Destroy(which);
    }

    /// <summary>
    /// Tag type: a SpecialPiece gives SpecialPieceExtra when bWithBonus is set, else SpecialPiece;
    /// any other piece gives BlockPiece and bWithBonus is ignored. The tag is always zoomed.
    /// </summary>
    public void HighlightPiece(BlockPiece bp, int score, bool bWithBonus = false) 
    {
        if (BlockManager.Instance.m_state == BlockManager.eState.TUTORIAL)
        {
            return;
        }
        if (bp != null) {
            Vector3 center = HighlightPiece(bp);
            CreateScoreFXObj(center, score, (bp is SpecialPiece) ? (bWithBonus ? ScoreType.SpecialPieceExtra : ScoreType.SpecialPiece) : ScoreType.BlockPiece, true);
        }
    }

    /// <summary>
    /// Tints each block and returns the midpoint of the blocks' rotated local positions plus the
    /// piece position; e.g. blocks at (0,0), (1,0), (0,1), no rotation, piece at (5,5), gives (5.5,
    /// 5.5). Null slots are skipped; in the tutorial it returns zero and tints nothing.
    /// </summary>
    public Vector3 HighlightPiece(BlockPiece bp) 
    {
        if (BlockManager.Instance.m_state == BlockManager.eState.TUTORIAL)
        {
            return Vector3.zero;
        }
        Vector3 v_min = new Vector3(float.MaxValue, float.MaxValue, 0);
        Vector3 v_max = new Vector3(float.MinValue, float.MinValue, 0);
        Quaternion rot = bp.transform.localRotation;
        for (int i=0; i < bp.m_blocks.Length; i++) 
        {
            Block b = bp.GetBlockAt(i);
            if (b != null) 
            {
                // Rotating by the piece's local rotation puts block offsets in the piece's parent
                // space, matching bp.transform.localPosition.
                Vector3 v = rot * b.transform.localPosition;
                if (v.x < v_min.x) 
                {
                    v_min.x = v.x;
                }
                if (v.y < v_min.y) 
                {
                    v_min.y = v.y;
                }
                if (v.x > v_max.x) 
                {
                    v_max.x = v.x;
                }
                if (v.y > v_max.y) 
                {
                    v_max.y = v.y;
                }
                b.BgColor = m_highlightColor;
            }
        }
        return bp.transform.localPosition + Vector3.Lerp(v_min, v_max, 0.5f);
    }

    /// <summary>
    /// Restores the resting tint on every non-null block of the piece; ignored in the tutorial.
    /// </summary>
    public void UnHighlightPiece(BlockPiece bp) 
    {
        if (BlockManager.Instance.m_state == BlockManager.eState.TUTORIAL)
        {
            return;
        }
        if (bp != null) 
        {
            for (int i=0; i < bp.m_blocks.Length; i++) 
            {
                Block b = bp.GetBlockAt(i);
                if (b != null)
                {
                    b.BgColor = m_glowColor;
                }
            }
        }
    }
        
    /// <summary>
    /// Once no tag is in flight, DisplayScore snaps to the real Score, removing any gap built up
    /// from tag additions; a negative count is logged and reset to 0.
    /// </summary>
    private void SafetyScoreCheck()
    {
        if (m_liveScoreFX < 0) {
            Debug.LogError("SOMETHING WENT WRONG.  negative livescorefx");
            m_liveScoreFX=0;
        }
        if(m_liveScoreFX == 0) {
            ScoreContext context = SingletonResource<ScoreManager>.Instance.m_context;
            context.DisplayScore = context.Score;
        }
    }

    /// <summary>
    /// Counts the tag as live, then applies its score either on arrival or at once. The new value
    /// read for CheckStarThresholds is taken after SafetyScoreCheck: e.g. DisplayScore 90, score
    /// 20, Score 120, no other tags, gives 110, snaps to 120, then CheckStarThresholds(90, 120).
    /// </summary>
    public void ZoomToPosition(GameObject go, ScoreType t, int score) 
    {
		m_liveScoreFX++;
        if((m_scoreZoomTo != null)) 
        {
            // The target's world position is converted to block coordinates, the same space as the
            // holder's children.
            Vector3 localPos = BlockManager.Instance.World2BlockCoordinates(m_scoreZoomTo.position);   
            TweenPosition tp = TweenPosition.Begin(go, m_zoomToScoreTime, localPos);
            tp.delay = m_zoomToScoreDelay;
			// The delegate keeps this call's t, score and localPos, so each tag applies its own
			// value when its tween ends.
			tp.onFinished = delegate(UITweener tween) { 
				GameObject.Destroy(tween.gameObject);
				if(m_scoreArriveFXPrefabs[(int)t] != null) {
					Transform fxHolder = m_FXHolder.transform;
					GameObject fx = Instantiate(m_scoreArriveFXPrefabs[(int)t]) as GameObject;
					// Assigning transform.parent keeps world scale, so the prefab's local scale is
					// saved and restored to keep it relative to the holder.
					Vector3 scale= fx.transform.localScale;
					fx.transform.parent = fxHolder;
					fx.transform.localScale = scale;
					fx.transform.localPosition = localPos;
				}
				m_liveScoreFX--;
                
                ScoreContext context = SingletonResource<ScoreManager>.Instance.m_context;
                int oldScore = context.DisplayScore;
                context.DisplayScore = context.DisplayScore + score;
                SafetyScoreCheck();
                SingletonResource<ScoreManager>.Instance.CheckStarThresholds(oldScore, context.DisplayScore);
			};
        }
        else
        {
            // Without a target the tag is left where it was spawned, but its score is still
            // applied.
            m_liveScoreFX--;
            ScoreContext context = SingletonResource<ScoreManager>.Instance.m_context;
            int oldScore = context.DisplayScore;
            context.DisplayScore = context.DisplayScore + score;
            SafetyScoreCheck();
            SingletonResource<ScoreManager>.Instance.CheckStarThresholds(oldScore, context.DisplayScore);
        }
    }

    /// <summary>
    /// Returns the tag so callers can relabel it with UpdateFxObject. With zoom false the tag stays
    /// put, is not counted, and its score is never added to DisplayScore.
    /// </summary>
    public GameObject CreateScoreFXObj(Vector3 localpos, int score, ScoreType t, bool zoom = true) {
        // spawn little tag.
        Transform fxHolder = m_FXHolder.transform;
        if(BlockManager.Exists() && BlockManager.Instance.m_state == BlockManager.eState.TUTORIAL) {
            switch(t) {
            case ScoreType.Block:
            case ScoreType.BlockPiece:
                Instantiate(m_scoreBlock);
                break;
            case ScoreType.Cracked:
                Instantiate(m_scoreNegative);
                // In the tutorial, Cracked uses the SpecialPieceExtra tag and arrival effect;
                // FailCond has no tutorial extra.
                t = ScoreType.SpecialPieceExtra;
                break;
            case ScoreType.Hole:
                Instantiate(m_scoreHole);
                break;
            case ScoreType.Match:
                Instantiate(m_scoreCollection);
                break;
            case ScoreType.SpecialPiece:
                Instantiate(m_scoreSpecialBlock);
                break;
            case ScoreType.SpecialPieceExtra:
                Instantiate(m_scoreSpecialBlockBonus);
                break;
            }
        }
        GameObject go = Instantiate(SelectPrefab(t)) as GameObject;
        // Same scale save and restore as for arrival effects in ZoomToPosition.
        Vector3 scale = go.transform.localScale;
        go.transform.parent = fxHolder;
        go.transform.localScale = scale;
        go.transform.localPosition = localpos;
        UILabel lbl = go.GetComponentInChildren<UILabel>();
        if(lbl != null) {
            lbl.text = score < 0 ? score.ToString() : "+" + score;
        }
        if(zoom) {
            ZoomToPosition(go, t, score);
        }

		return go;
    }

    /// <summary>
    /// Changes only the label; the score applied on arrival is still the one passed to
    /// CreateScoreFXObj.
    /// </summary>
    public void UpdateFxObject(GameObject fx, int score) {
        UILabel lbl = fx.GetComponentInChildren<UILabel>();
        if(lbl != null) {
            lbl.text = score < 0 ? score.ToString() : "+" + score;
        }
    }

    /// <summary>
    /// The first call creates the inspector under the in-game view's camera at z -800; later calls
    /// reactivate it and replay its position tween forward.
    /// </summary>
    public void ShowBuildingInspector() 
    {
        if (m_inspector == null)
        {
            m_inspector = Instantiate(m_inspectorSpritePrefab) as GameObject;
        
            var parentTransform = InGameViewModel.Instance.View.GetComponentInChildren<Camera>().transform;
            m_inspector.transform.parent = parentTransform;

            m_inspector.transform.localScale = Vector3.one;

            Vector3 pos = Vector3.zero;
            pos.z = -800;
            m_inspector.transform.localPosition = pos;
        }
        else
        {
            m_inspector.SetActive(true);
            m_inspector.GetComponentInChildren<TweenPosition>().Play(true);
        }

        // "-1" is written just before each real head number, here and in StartWriting and
        // SetReaction; only the second value remains.
        SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "-1";
        SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "1";
        SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = string.Empty;
        // When the forward tween finishes it calls StartWriting on this object by name, so that
        // method name must not change.
        m_inspector.GetComponentInChildren<TweenPosition>().eventReceiver = this.gameObject;
        m_inspector.GetComponentInChildren<TweenPosition>().callWhenFinished = "StartWriting";
    }

    /// <summary>
    /// Plays the tween in reverse only if the inspector exists and is active; when it ends,
    /// DestroyBuildingInspector is called by name.
    /// </summary>
    public void HideBuildingInspector() 
    {
        if (m_inspector != null && m_inspector.activeInHierarchy)
        {
            m_inspector.GetComponentInChildren<TweenPosition>().Play(false);
            m_inspector.GetComponentInChildren<TweenPosition>().eventReceiver = this.gameObject;
            m_inspector.GetComponentInChildren<TweenPosition>().callWhenFinished = "DestroyBuildingInspector";
            SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = string.Empty;
        }
    }

    /// <summary>
    /// Stops iTween motion and deactivates the inspector without destroying it, so the static
    /// instance is reused.
    /// </summary>
    public void DestroyBuildingInspector()
    {
        iTween.Stop(m_inspector);
        m_inspector.SetActive(false);
    }

    /// <summary>
    /// Each frame, spawns a new grumble whenever the previous one is gone, until SetReaction or
    /// DoFanfare stops this coroutine.
    /// </summary>
    public IEnumerator GrumbleSounds() 
    {
        GameObject fx_inst = null;
        while (true)
        {
            if (fx_inst == null)
            {
                fx_inst = Instantiate(m_inspectorGrumble)as GameObject;
            }

            yield return 0;
        }
    }

    /// <summary>
    /// On LOST only the Banging animation is set and no grumble starts. Clearing eventReceiver
    /// stops later replays of the tween from calling back until Show or Hide set it again.
    /// </summary>
    public void StartWriting()
    {
        if (BlockManager.Instance.m_state == BlockManager.eState.LOST)
        {
            SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = "Banging";
        }
        else
        {
            // Started by name so StopCoroutine("GrumbleSounds") in SetReaction can end it.
            StartCoroutine("GrumbleSounds");
            SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = "Writing";
            SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "-1";
            SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "1";
        }
        m_inspector.GetComponentInChildren<TweenPosition>().eventReceiver = null;
    }

    /// <summary>
    /// Rates the view model's score with the current level's star calculation. Stars 1 shows head
    /// 3, 2 Winking, 3 Smile, and any other count, 0 included, head 2.
    /// </summary>
    public void SetReaction() 
    {
        StopCoroutine("GrumbleSounds");
        int level = SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel;
        int score = InGameViewModel.Instance.Context.ScoreInfo.Score;
        var levelItem =
            SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.GetItem(level);
        int stars = levelItem.CalcStars(score);

        if (level < m_inspectorNotThrilledTilLevel)
        {
            stars = Mathf.Min(2, stars);
        }

        switch (stars)
        {
            case 1:
                SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "-1";
                SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "3";
                SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = string.Empty;
                break;
            case 2:
                SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = "Winking";
                break;
            case 3:
                SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = "Smile";
                break;
            default:
                SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "-1";
                SingletonResource<ScoreManager>.Instance.m_context.InspectorHeadNum = "2";
                SingletonResource<ScoreManager>.Instance.m_context.InspectorAnim = string.Empty;
                break;
        }

        // The length check lets a short array skip reaction sounds for higher star counts.
        if (stars < m_inspectorReactionSFX.Length && m_inspectorReactionSFX[stars] != null)
        {
            Instantiate(m_inspectorReactionSFX[stars]);
        }
    }

    /// <summary>
    /// IDLE moves to EXCITED and starts the sequence; EXCITED only re-arms the flag for another
    /// pass; other states ignore the call.
    /// </summary>
    public void NotifyDinocratesIsExcited()
    {
        if (m_dinoState == DinoState.IDLE)
        {
            m_dinoState = DinoState.EXCITED;
            m_bDinocratesNewlyExcited = true;
            StartCoroutine("DinocratesExcitedSequence");
        }
        else if (m_dinoState == DinoState.EXCITED)
        {
            m_bDinocratesNewlyExcited = true;
        }
    }

    /// <summary>
    /// An excited sequence is stopped and replaced; from any non-FANFARE state a super-excited
    /// sequence is started, and in FANFARE it exits at once.
    /// </summary>
    public void NotifyDinocratesIsSuperExcited()
    {
        if (m_dinoState == DinoState.EXCITED)
        {
            // StopCoroutine by string works here because NotifyDinocratesIsExcited started this
            // sequence by name.
            StopCoroutine("DinocratesExcitedSequence");
            m_dinoState = DinoState.IDLE;
        }
        if (m_dinoState == DinoState.IDLE)
        {
            m_dinoState = DinoState.SUPEREXCITED;
        }
        StartCoroutine(DinocratesSuperExcitedSequence());
    }

    /// <summary>
    /// Worked timing: one notification gives Turn and 1 s, one 6 s pass, then TurnBack and 1 s,
    /// about 8 s before IDLE.
    /// </summary>
    private IEnumerator DinocratesExcitedSequence()
    {
        if (m_dinoState == DinoState.FANFARE)
        {
            yield break;
        }
        var anims = InGameViewModel.Instance.m_dinocratesAnims;
        anims.PlayAnim("Turn");

        yield return new WaitForSeconds(1.0f);
        while (m_bDinocratesNewlyExcited)
        {
            anims.PlayAnim("TurnedBlink");
            yield return new WaitForSeconds(1.0f);
            anims.PlayAnim("TurnedBlink");
            // Cleared between the first and second blink; a notification during the next 4 s sets
            // it again and the loop repeats.
            m_bDinocratesNewlyExcited = false;
            yield return new WaitForSeconds(4.0f);
            anims.PlayAnim("TurnedBlink");
            yield return new WaitForSeconds(1.0f);
        }
        anims.PlayAnim("TurnBack");
        yield return new WaitForSeconds(1.0f);

        anims.PlayAnim("Blink");

        m_dinoState = DinoState.IDLE;
    }

    /// <summary>
    /// Hops for 2 s, blinks, and returns to IDLE.
    /// </summary>
    private IEnumerator DinocratesSuperExcitedSequence()
    {
        if (m_dinoState == DinoState.FANFARE)
        {
            yield break;
        }
        var anims = InGameViewModel.Instance.m_dinocratesAnims;
        anims.PlayAnim("Hop");
        yield return new WaitForSeconds(2.0f);
        anims.PlayAnim("Blink");

        m_dinoState = DinoState.IDLE;
    }

    /// <summary>
    /// Stops every coroutine on this behaviour, including grumble, Dinocrates and goal effects.
    /// Clearing the queue matters: a stopped GoalFXCoroutine would leave goals queued, and
    /// SpawnGoalEffect would never see a count of 1 to start it again.
    /// </summary>
    public void DoFanfare()
    {
        StopAllCoroutines();
        if (m_goalFX.Count > 0)
        {
            m_goalFX.Clear();
        }

        var anims = InGameViewModel.Instance.m_dinocratesAnims;
        anims.PlayAnim("Fanfare");
        StartCoroutine(FanfareSeq());

    }
	
	private void InstantiateFireworksSFX()
	{
	}

    /// <summary>
    /// FANFARE is set first so excited sequences started later exit; only ResetLevelStart returns
    /// the state to IDLE.
    /// </summary>
    private IEnumerator FanfareSeq()
    {
        m_dinoState = DinoState.FANFARE;
        yield return new WaitForSeconds(0.4f);

        if (m_fanFareFX != null) {
            // Set on the main camera here and not restored in this class.
            Camera.main.nearClipPlane = -5;
            // Spawned unparented at the camera position with the prefab's own rotation.
            Instantiate(m_fanFareFX, Camera.main.transform.position, m_fanFareFX.transform.rotation);
			for(int i = 0; i < m_fanFareFX.transform.childCount; i++) {
				ParticleSystem ps = m_fanFareFX.transform.GetChild(i).GetComponent<ParticleSystem>();
				if(ps != null) {
					// Schedules InstantiateFireworksSFX once per child particle system, after that
					// system's start delay.
					Invoke("InstantiateFireworksSFX", ps.startDelay);
				}
			}

            // Parapets appear one after another, three frames apart, each dropping into place.
            if (m_parapetPrefab != null) {
                var parapets = BlockManager.Instance.ParapetLocations();
                for (int i = 0, c = parapets.Count; i < c; ++i)
                {
                    GameObject prefab = null;
                    switch (Mathf.RoundToInt(parapets[i].z))
                    {
                        case 0: prefab = m_parapetPrefab; break;
                        case 1: prefab = m_parapetPrefabLeft; break;
                        case 2: prefab = m_parapetPrefabRight; break;
                        case 3: prefab = m_parapetPrefabBoth; break;
                    }

                    GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity)as GameObject;
                    go.transform.parent = BlockManager.Instance.m_playPanel.transform;
                    // Placed half a cell below its grid location and 20 units toward the camera in
                    // z.
                    Vector3 startPos = BlockManager.Instance.GetLocalGridPos(parapets[i].x, parapets[i].y - 0.5f) + new Vector3(0, 0, -20);
                    go.transform.localPosition = startPos;
                    // After the resting spot is assigned, startPos becomes the same point raised
                    // to grid row 25, where MoveFrom starts the 1 s ease-in drop, ignoring
                    // timescale.
                    startPos.y = BlockManager.Instance.GetLocalGridPos(0, 25).y;
                    iTween.MoveFrom(go, iTween.Hash("ignoretimescale", true, "position", startPos, "time", 1.0f, "easetype", iTween.EaseType.easeInQuad, "islocal", true));
                    go.transform.localScale = Vector3.one * 35;
                    yield return 0;
                    yield return 0;
                    yield return 0;
                }
            }

            // Sorting by x makes shields appear left to right; Random.Range with ints excludes the
            // upper bound, so any prefab index is valid.
            if (m_shieldPrefabs.Length > 0) {
                List<Vector2> shields = BlockManager.Instance.ShieldLocations();
                shields.Sort((Vector2 lhs, Vector2 rhs) => { return lhs.x.CompareTo(rhs.x); });
                int shieldType = Random.Range(0, m_shieldPrefabs.Length);
                for (int i = 0, c = shields.Count; i < c; ++i)
                {
                    if (i == 0)
                    {
                        // A single 0.5 s pause comes before the first shield only.
                        yield return new WaitForSeconds(0.5f);
                    }

                    Vector2 shieldLoc = shields[i];
                    GameObject go = Instantiate(m_shieldPrefabs[shieldType], Vector3.zero, Quaternion.identity)as GameObject;
                    go.transform.parent = BlockManager.Instance.m_playPanel.transform;
                    // The 0.5 offsets centre the shield in its cell.
                    go.transform.localPosition = BlockManager.Instance.GetLocalGridPos(shieldLoc.x + 0.5f, shieldLoc.y + 0.5f) + new Vector3(0, 0, -20);
                    yield return 0;
                    yield return 0;
                    yield return 0;
                }
            }

        }

    }

    /// <summary>
    /// Only the enqueue that takes the queue from empty to one starts a coroutine; a running
    /// coroutine drains later goals itself.
    /// </summary>
    public void SpawnGoalEffect(Goal goal) {
        GoalContext.eGoalType goalType = goal.GoalType;
        GameObject fx = m_goalFXPrefabs[(int)goalType];
        if(fx != null) {
            m_goalFX.Enqueue(goal);
            if(m_goalFX.Count == 1) {
                StartCoroutine(GoalFXCoroutine());
            }
        }

    }

    /// <summary>
    /// Waits one frame, then takes goals in order. The effect plays only for a complete goal while
    /// in the tutorial; other goals are dequeued with no effect.
    /// </summary>
    private IEnumerator GoalFXCoroutine() {
        yield return 0;
        while(m_goalFX.Count > 0) {
            // The goal stays at the head of the queue while its effect plays, so a goal that
            // arrives meanwhile waits for this loop instead of starting another.
            Goal goal = m_goalFX.Peek();
            if(goal.IsComplete && BlockManager.Exists() && BlockManager.Instance.m_state == BlockManager.eState.TUTORIAL) {
                GameObject fx = m_goalFXPrefabs[(int)goal.GoalType];
                GameObject vfxInst = JALVANEXGlobalVFXContainer.SpawnGlobalVFX(fx);
				GameObject sfxInst = Instantiate(m_goalSFX) as GameObject;
				vfxInst.transform.parent = BlockManager.Instance.m_playPanel.transform;
				vfxInst.transform.localPosition = Vector3.zero;
				vfxInst.transform.localRotation = Quaternion.identity;
                vfxInst.transform.localScale = Vector3.one;
                // The effect ends when its object is destroyed; leaving the tutorial meanwhile
                // kills the effect and sound, empties the queue, and stops.
                while (vfxInst != null)
                {
                    
                    if (!BlockManager.Exists() || BlockManager.Instance.m_state != BlockManager.eState.TUTORIAL)
                    {
                        JALVANEXGlobalVFXContainer.KillGlobalVFX(vfxInst);
                        Destroy(sfxInst);
                        m_goalFX.Clear();
                        yield break;
                    }
                    else
                    {
                        yield return 0;
                    }
                }
            }
            m_goalFX.Dequeue();
        }
    }
}
