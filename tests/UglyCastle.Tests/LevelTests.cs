/*
 * Runs the gameplay in real level scenes. Each test enters a level by index, skips the intro where
 * one exists and acts through simulated touches or the Stick and Drop helpers. The helpers here
 * read the board through BlockManager: At looks up a grid cell, which is null when empty, Column
 * finds a piece's grid column, and Screen turns a piece's position into the top-down screen
 * coordinates that touches use. Touch phases 0, 1 and 2 press, move and lift, as the asserts after
 * them show. JALVANEXLevelResetManager.Reset restarts the current level in place, and several
 * tests check the board and HUD after it.
 */
using System.Linq;
using UglyCastle.Scenes;
using UnityEngine;
using Xunit;

/// <summary>The gameplay jobs, run in the level scenes the start builds, after the menu scene.</summary>
public class LevelTests : LevelTest
{
    private static Block At(int x, int y)
    {
        return BlockManager.Instance.GetBlockAt(x, y);
    }

    private static int Count(string name)
    {
        // Names are counted over every transform in the scene, so this catches duplicated clones.
        return Object.FindObjectsOfType<Transform>().Count(t => t.name == name);
    }

    private static BlockPiece[] Offered()
    {
        // The piece the player holds is still IDLE, so it is excluded to leave only pieces on
        // offer.
        return Object.FindObjectsOfType<BlockPiece>().Where(p => p.State == BlockPiece.eBlockState.IDLE && p != BlockManager.Instance.GrabbedPiece).ToArray();
    }

    /// <summary>Where a piece is touched on the screen: a piece on offer by its position, one in play by its centre.</summary>
    private static Vector2 Screen(BlockPiece p, bool offered)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(BlockManager.Instance.Block2WorldCoordinates(offered ? p.transform.localPosition : p.AdjLocalPosition));
        // 720 minus y turns the camera's bottom-up screen y into the top-down y that touches use,
        // for a 720-pixel-high screen.
        return new Vector2(s.x, 720f - s.y);
    }

    private static int Column(BlockPiece p)
    {
        int x, y;
        // ClampToGrid snaps the adjusted position to a cell, and only its x is kept.
        BlockManager.Instance.ClampToGrid(p.AdjLocalPosition, out x, out y);
        return x;
    }

    private static InGameContext Hud
    {
        get { return InGameViewModel.Instance.Context; }
    }

    [Fact]
    public void EnteringALevelBuildsItsBoardAndARetryBuildsItAgain()
    {
        // A level without goals of its own gets the score goal, its target the first star.
        BlockManager bm = Enter(0);
        Goal score = Assert.Single(Object.FindObjectsOfType<Goal>());
        Assert.Equal(GoalContext.eGoalType.SCORE, score.GoalType);
        // Level 0's score target is 80, the first star.
        Assert.Equal(80, score.m_context.TargetVal);

        bm = Enter(3);
        SkipIntro();
        // Level 3 has ground at column 15, row 1, and nothing above it.
        Assert.Equal(BlockType.eBlockType.GROUND, At(15, 1).m_type.m_type);
        Assert.Null(At(15, 2));
        Assert.Null(At(2, 2).m_owningPiece.m_blocks);
        Assert.True(At(6, 2).m_owningPiece is ThronePiece && At(7, 3).m_owningPiece.IsLocked);
        // The height line sits 17 rows of 32 units above the bottom, 544 units up.
        Assert.Equal(bm.BottomY + 17 * 32f, GameObject.Find("HeightLine(Clone)").transform.localPosition.y);
        Assert.Equal(new[] { GoalContext.eGoalType.SCORE, GoalContext.eGoalType.FILL }, Object.FindObjectsOfType<Goal>().Select(g => g.GoalType).OrderBy(t => t));
        BlockPiece bar = Stick("bar", 6, 5);
        // The bar scores 30, and the shown score counts up to it within two seconds.
        Assert.True(RunUntil(() => Hud.ScoreInfo.DisplayScore == 30, 2f));

        // After the reset the stuck bar is gone, the throne and the block at (2, 2) are back, and
        // the castle fill and height line exist once each, not doubled.
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frames(2);
        Assert.True(bar == null && At(6, 4) == null);
        Assert.True(At(6, 3).m_owningPiece is ThronePiece && At(2, 2) != null);
        Assert.Equal(1, Count("CastleFill"));
        Assert.Equal(1, Count("HeightLine(Clone)"));
        Assert.Equal(0, Hud.ScoreInfo.DisplayScore);
        Assert.Equal(BlockManager.eState.PLAYING, bm.m_state);
    }

    [Fact]
    public void TheIntroPausesShowsTheGoalsOneByOneCountsDownAndATapSkipsIt()
    {
        Enter(0);
        Assert.False(JALVANEX.Global.Time.IsPaused());
        // Level 0 on a first play has no intro, while level 2 pauses time for its own.
        Enter(2);
        Assert.True(JALVANEX.Global.Time.IsPaused());
        Assert.False(InGameViewModel.Instance.m_pauseButton.activeSelf);
        Transform goals = GameObject.Find("GoalPanel").GetComponent<InitialGoalPanelController>().m_goals;
        UILabel countdown = GameObject.Find("Countdown").GetComponent<UILabel>();
        // Its two goals come in a second apart, then its fail condition, then the count.
        Assert.True(RunUntil(() => goals.Cast<Transform>().Count(t => t.name == "Goal" && t.gameObject.activeSelf) == 1, 1f));
        // The fail condition is already in the panel once the first goal shows.
        Assert.NotNull(goals.Find("FailGoal(Clone)"));
        EngineLoop.Frames(20);
        // Twenty frames later only one goal is up, because the second follows about a second after
        // the first.
        Assert.Equal(1, goals.Cast<Transform>().Count(t => t.name == "Goal" && t.gameObject.activeSelf));
        Assert.True(RunUntil(() => goals.Cast<Transform>().Count(t => t.name == "Goal" && t.gameObject.activeSelf) == 2, 0.5f));
        Assert.False(countdown.enabled);
        // The count runs 5 down to 1 and then GO, and only after GO does time resume and the pause
        // button come back.
        Assert.True(RunUntil(() => countdown.enabled && countdown.text == "5", 2.2f));
        Assert.True(RunUntil(() => countdown.text == "1", 4.5f));
        Assert.True(RunUntil(() => countdown.text == "GO", 1.2f));
        Assert.True(RunUntil(() => !JALVANEX.Global.Time.IsPaused(), 1.2f));
        Assert.True(InGameViewModel.Instance.m_pauseButton.activeSelf);
        Assert.True(RunUntil(() => !InitialGoalPanelController.IsPanelUp, 1f));

        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frame();
        // A reset plays the intro again, and SkipIntro unpauses at once.
        Assert.True(JALVANEX.Global.Time.IsPaused());
        SkipIntro();
        Assert.False(JALVANEX.Global.Time.IsPaused());
    }

    [Theory]
    [InlineData(0, "BlockSimpleSpawn", 0)]
    [InlineData(1, "BlockSimpleMovingSpawn", 0)]
    [InlineData(2, "BlockXChoice", 3)]
    [InlineData(3, "BlockXDrop", 3)]
    [InlineData(4, "BlockXStack", 6)]
    [InlineData(5, "BlockAssemlyLine", 1)]
    [InlineData(6, "BlockSushiBoat", 4)]
    public void EachDeliveryFeedsPiecesThatFallAndLock(int level, string style, int offered)
    {
        BlockManager bm = Enter(level);
        // Levels from 2 up have an intro to skip.
        if (level >= 2)
        {
            SkipIntro();
        }
        Assert.Equal(style, BlockDeliveryBase.Instance.GetType().Name);
        // Waits for the number of pieces on offer to match. A delivery that offers none must
        // instead have a piece grabbed or dropping.
        Assert.True(RunUntil(() => Offered().Length == offered && (offered > 0 || bm.GrabbedPiece != null || Object.FindObjectsOfType<BlockPiece>().Any(p => p.IsDropping)), 1f));
        int added = 0;
        bm.m_pieceAddedCallback += p => added++;
        if (offered > 0)
        {
            // A tap on a piece on offer takes it, turns it and lets it fall.
            BlockPiece piece = Offered().Where(p => p.transform.localScale.x == 1f).OrderBy(p => p.transform.localPosition.x).First();
            float x = piece.transform.localPosition.x;
            EngineLoop.Frames(10);
            // Only the level 5 and 6 deliveries carry offered pieces leftwards over 10 frames.
            Assert.Equal(level == 5 || level == 6, piece.transform.localPosition.x < x);
            Touch(0, Screen(piece, true));
            // A press and a lift in the same place are a tap, which turns the piece and lets it
            // fall.
            Touch(2, Screen(piece, true));
            Assert.True(piece.IsDropping);
        }
        Assert.True(RunUntil(() => added > 0, 10f));
    }

    [Fact]
    public void ADraggedPieceFollowsTheFingerTurnsOnATapAndSticksWhenHeld()
    {
        BlockManager bm = Enter(2);
        SkipIntro();
        // The piece nearest the middle is taken.
        BlockPiece piece = Offered().OrderBy(p => Mathf.Abs(p.transform.localPosition.x)).First();
        Quaternion turn = piece.transform.localRotation;
        Touch(0, Screen(piece, true));
        Assert.Same(piece, bm.GrabbedPiece);
        Touch(2, Screen(piece, true));
        Assert.Null(bm.GrabbedPiece);
        Assert.True(piece.IsDropping);
        // The tap turned the piece a quarter turn, 90 degrees about z, and the angles are rounded
        // to whole degrees for the comparison.
        Assert.Equal(Mathf.RoundToInt((turn * Quaternion.Euler(0f, 0f, 90f)).eulerAngles.z), Mathf.RoundToInt(piece.transform.localRotation.eulerAngles.z));

        // Taken again as it falls, dragged over the far bank and held there until it sticks.
        Vector2 from = Screen(piece, false);
        Touch(0, from);
        Assert.Same(piece, bm.GrabbedPiece);
        Vector2 to = Cell(12, 2);
        // The drag is spread over four equal moves toward cell (12, 2).
        for (int i = 1; i <= 4; i++)
        {
            Touch(1, from + (to - from) * (i / 4f));
        }
        // The piece does not lock the moment it arrives, only after being held there.
        Assert.False(piece.IsLocked);
        Assert.True(RunUntil(() => piece.IsLocked, 1f));
        Touch(2, to);
        // Its lowest block sits on row 2, somewhere in columns 10 to 14.
        Assert.Equal(2, Enumerable.Range(0, piece.m_blocks.Length).Min(i => piece.GetBlockAt(i).m_gridInfo.m_gridY));
        Assert.InRange(Column(piece), 10, 14);
    }

    [Fact]
    public void ATouchHeldBesideTheFallingPieceSlidesIt()
    {
        BlockManager bm = Enter(1);
        Assert.True(RunUntil(() => bm.GrabbedPiece != null, 1f));
        BlockPiece piece = bm.GrabbedPiece;
        // The target is three columns away and stays on the board: a piece in column 5 heads for
        // 8, one in column 10 for 7.
        int target = Column(piece) < 8 ? Column(piece) + 3 : Column(piece) - 3;
        float y = piece.AdjLocalPosition.y;
        // A touch held for five frames at row 10 of the target column slides the piece there.
        Touch(0, Cell(target, 10));
        EngineLoop.Frames(5);
        Touch(2, Cell(target, 10));
        Assert.Equal(target, Column(piece));
        // It kept falling while it slid.
        Assert.True(piece.AdjLocalPosition.y < y);
        Assert.True(RunUntil(() => piece.IsLocked, 10f));
        // Once this piece locks, the delivery hands over the next one.
        Assert.True(RunUntil(() => bm.GrabbedPiece != null && bm.GrabbedPiece != piece, 4f));
    }

    [Fact]
    public void TheStickSteersTheFallingPieceAndATapOnItTurnsThePiece()
    {
        BlockManager bm = Enter(7);
        SkipIntro();
        Assert.True(RunUntil(() => bm.GrabbedPiece != null, 1f));
        BlockPiece piece = bm.GrabbedPiece;
        int column = Column(piece);
        Quaternion turn = piece.transform.localRotation;
        // The stick's place on the screen for level 7.
        Vector2 stick = new Vector2(1050f, 610f);
        Touch(0, stick);
        // Dragging the stick 48 pixels left moves the piece one column left.
        Touch(1, stick + new Vector2(-48f, 0f));
        Touch(2, stick + new Vector2(-48f, 0f));
        Assert.Equal(column - 1, Column(piece));
        Touch(0, stick);
        // A tap on the stick itself turns the piece a quarter turn, which shows after a frame.
        Touch(2, stick);
        EngineLoop.Frame();
        Assert.Equal(Mathf.RoundToInt((turn * Quaternion.Euler(0f, 0f, 90f)).eulerAngles.z), Mathf.RoundToInt(piece.transform.localRotation.eulerAngles.z));
    }

    [Fact]
    public void ASecondFingerHeldBesideTheFirstStaysDownUntilItLifts()
    {
        Enter(1);
        InputPoller poller = AutoCreatedSingleton<InputPoller>.Instance;
        Touch(0, Cell(12, 12));
        // A second finger with id 1 goes down through the platform's manipulation handler, at a
        // point away from the first.
        UnityPlayer.UnityApp.GetManipulationHandler()(1, 0, 1000f, 300f);
        EngineLoop.Frame();
        Assert.True(poller.GetMouseButtonDown(1));
        EngineLoop.Frames(3);
        // The button stays reported as held until phase 2 lifts the finger.
        Assert.True(poller.GetMouseButton(1));
        UnityPlayer.UnityApp.GetManipulationHandler()(1, 2, 1000f, 300f);
        EngineLoop.Frame();
        Assert.True(poller.GetMouseButtonUp(1));
    }

    [Fact]
    public void AFastDropStopsOnTheBlocksBelow()
    {
        BlockManager bm = Enter(7);
        SkipIntro();
        Assert.True(RunUntil(() => bm.GrabbedPiece != null, 1f));
        BlockPiece piece = bm.GrabbedPiece;
        // Spawning stops so that no new piece takes over as the grabbed one.
        BlockDeliveryBase.Instance.StopSpawning();
        // A drop is added every frame until the piece locks.
        Assert.True(RunUntil(() => { AutoCreatedSingleton<InputManager>.Instance.AddDrop(); return piece.IsLocked; }, 3f));
        // Every block of the piece is registered in the grid at its own cell, so the fast drop did
        // not pass through anything.
        Assert.All(Enumerable.Range(0, piece.m_blocks.Length).Select(piece.GetBlockAt), b => Assert.Same(b, At(b.m_gridInfo.m_gridX, b.m_gridInfo.m_gridY)));
    }

    [Fact]
    public void AnOverloadedArmCracksThenBreaksOffAndBrokenBlocksLoseTheLevel()
    {
        BlockManager bm = Enter(3);
        SkipIntro();
        // The fourth argument turns the piece, in quarter turns.
        Stick("bar", 9, 3, 1);
        // Column 10 is joined to the castle, while the block at (2, 2) is not.
        Assert.True(At(10, 3).IsCastlePart && !At(2, 2).IsCastlePart);
        Assert.False(At(8, 3).m_gridInfo.IsCracked);
        // An arm of six blocks off the throne's side: its first block cracks under the load.
        Stick("bar", 12, 3, 1);
        Assert.True(At(8, 3).m_gridInfo.IsCracked && At(12, 3).IsCastlePart);
        // The HUD's broken-block count reads 3 here, falls to 0 at the loss and is back at 3 after
        // the reset.
        Assert.Equal(3, Hud.BrokenBlockCount);
        // Heavier still, it breaks off: the blocks beyond the break fall, and so does the level.
        Stick("square", 15, 4);
        EngineLoop.Frame();
        // Cells from the crack at column 8 outwards are emptied, while column 7 next to the throne
        // keeps its block.
        Assert.True(At(8, 3) == null && At(12, 3) == null && At(7, 3) != null);
        Assert.True(bm.DestroyedBlocks >= 3);
        Assert.Equal(BlockManager.eState.LOST, bm.m_state);
        Assert.Equal(0, Hud.BrokenBlockCount);

        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frame();
        Assert.Equal(BlockManager.eState.PLAYING, bm.m_state);
        Assert.Equal(3, Hud.BrokenBlockCount);
    }

    [Fact]
    public void TheCastleIsScoredAsItGrowsAndAtTheEndAndStarsFollowTheThresholds()
    {
        BlockManager bm = Enter(0);
        ScoreMeterStarsUI meter = Object.FindObjectOfType<ScoreMeterStarsUI>();
        // Markers at the first and second star of a meter that tops at the third: 80 and 160 of 240.
        Assert.Equal(-50f, meter.m_starMarkers[0].transform.localPosition.y, 3);
        Assert.Equal(50f, meter.m_starMarkers[1].transform.localPosition.y, 3);
        Stick("bar", 6, 3);
        // A bar joined to the castle scores 30, which is under 80, so there are no stars yet.
        Assert.Equal(30, Hud.ScoreInfo.Score);
        Assert.True(RunUntil(() => Hud.ScoreInfo.DisplayScore == 30, 1f));
        Assert.Equal(0, Hud.LevelsInfo.LevelCollection.SelectedItem.CalcStars(Hud.ScoreInfo.Score));
        // A piece that does not hold to the castle scores nothing.
        Stick("bar", 1, 3);
        Assert.Equal(30, Hud.ScoreInfo.Score);
        // The first star: its sound plays as the shown score passes it, and the level is won.
        Stick("square", 10, 3);
        // The square adds 40 for 70, and the next bar brings 100, past the first star.
        Assert.Equal(70, Hud.ScoreInfo.Score);
        Stick("bar", 5, 3);
        Assert.True(RunUntil(() => Count("GainStar1(Clone)") == 1, 1f));
        Assert.Equal(BlockManager.eState.WON, bm.m_state);
        // Counted again at the end, with 500 for a castle without a crack.
        Assert.True(RunUntil(() => LevelsManager.Instance.CurrentScore > 0, 30f));
        // The end count is the 100 score plus 500, so 600 clears the third star's 240 and gives 3.
        Assert.Equal(100 + 500, LevelsManager.Instance.CurrentScore);
        Assert.Equal(3, LevelsManager.Instance.CurrentStars);
        Assert.True(RunUntil(() => Hud.ScoreInfo.DisplayScore == 600, 1f));
    }

    [Fact]
    public void AScoreMeterGoneWithItsObjectIsLeftOutOfTheQuestModesChanges()
    {
        Enter(0);
        Object.Destroy(Object.FindObjectOfType<ScoreMeterStarsUI>().gameObject);
        EngineLoop.Frame();
        // Starting a quest must not throw now that the meter is destroyed.
        Assert.Null(Record.Exception(() => SocialGateManager.Instance.m_context.IsDoingQuest = true));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    public void EachGoalKindIsTrackedAndMeetingThemAllWinsTheLevel(int level)
    {
        BlockManager bm = Enter(level);
        if (level >= 2)
        {
            SkipIntro();
        }
        // False sorts before true, so the level's own goal is taken ahead of the score goal, and
        // the score goal only when it is the only one.
        Goal goal = Object.FindObjectsOfType<Goal>().OrderBy(g => g.GoalType == GoalContext.eGoalType.SCORE).First();
        int before = goal.m_context.CurrentVal;
        switch (level)
        {
            case 0: Stick("square", 8, 5); Stick("bar", 9, 3); Stick("bar", 6, 3); break;
            case 1: Stick("bar", 7, 4); Stick("square", 7, 7); break;
            case 2: Stick("plank", 7, 2); Stick("bar", 10, 2, 1); break;
            case 3: Stick("square", 9, 3); break;
            case 4: Stick("gate", 6, 3); Stick("gate", 9, 3); break;
            case 5: Stick("gate", 9, 3); Stick("window", 9, 4); break;
            case 6: Stick("square", 10, 3); Stick("bar", 6, 3); Stick("bar", 5, 5, 1); break;
            case 7: Stick("square", 9, 2); Stick("tee", 7, 3); break;
        }
        Assert.True(goal.IsComplete && goal.m_context.CurrentVal > before);
        Assert.Equal(BlockManager.eState.WON, bm.m_state);
        int score = 0;
        // Records the score at each change, so it holds the last value before the level ends.
        Hud.ScoreInfo.ScoreProperty.OnChange += () => score = Hud.ScoreInfo.Score;
        // The level is finished once the next level is unlocked.
        Assert.True(RunUntil(() => LevelsManager.Instance.GetContext().P_MaxUnlockedLevel == level + 1, 40f));
        Assert.Equal(score, LevelsManager.Instance.CurrentScore);
        Assert.Equal(Hud.LevelsInfo.LevelCollection.SelectedItem.CalcStars(score), LevelsManager.Instance.CurrentStars);
    }

    [Theory]
    [InlineData(1, 60)]
    [InlineData(2, 3)]
    public void EachFailConditionLosesTheLevelAndARetryResetsItInPlace(int level, int allowance)
    {
        BlockManager bm = Enter(level);
        if (level == 1)
        {
            // With spawning stopped, only the clock runs, and 30 of its 60 seconds pass with the
            // level still playing.
            BlockDeliveryBase.Instance.StopSpawning();
            Assert.True(RunUntil(() => Hud.Timer < allowance - 30, 31f));
            Assert.Equal(BlockManager.eState.PLAYING, bm.m_state);
        }
        else
        {
            SkipIntro();
            for (int lost = 1; lost <= allowance; lost++)
            {
                // Each square dropped in column 7 is lost and uses up one of the 3 pieces allowed.
                BlockPiece p = Drop("square", 7);
                // The last loss ends the level, and the failed panel pauses play.
                Assert.True(RunUntil(() => p == null || bm.m_state == BlockManager.eState.LOST, 8f));
                Assert.Equal(allowance - lost, Hud.PieceCount);
            }
        }
        Assert.True(RunUntil(() => bm.m_state == BlockManager.eState.LOST, 31f));

        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frame();
        Assert.Equal(BlockManager.eState.PLAYING, bm.m_state);
        // The reset gives back the full allowance: 60 seconds, rounded up, or 3 pieces.
        Assert.Equal(allowance, level == 1 ? Mathf.CeilToInt(Hud.Timer) : Hud.PieceCount);
    }

    /// <summary>Turned round in quarter turns, a piece can read just short of a full turn, as 359.99 for 0.</summary>
    [Fact]
    public void ASpecialPieceReadingJustShortOfAFullTurnCountsAsUpright()
    {
        // A gate on the ground scores its bonus: twice its 50.
        Enter(4);
        SkipIntro();
        // 3.99999 quarter turns is just short of a full turn.
        Stick("gate", 6, 3, 3.99999f);
        Assert.True(RunUntil(() => Hud.ScoreInfo.Score == 100, 3f));
        // A window on a gate makes the match.
        BlockManager bm = Enter(5);
        SkipIntro();
        Stick("gate", 9, 3, 3.99999f);
        Stick("window", 9, 4, 3.99999f);
        Assert.Equal(BlockManager.eState.WON, bm.m_state);
    }

    [Fact]
    public void ProgressIsStillInTheProfileAfterTheProgramStartsAgain()
    {
        Enter(0);
        Stick("square", 8, 5);
        Stick("bar", 9, 2);
        Assert.True(RunUntil(() => LevelsManager.Instance.GetContext().P_MaxUnlockedLevel == 1, 30f));
        int score = LevelsManager.Instance.CurrentScore;
        // A frame is run so that the profile holds the result before the restart.
        EngineLoop.Frame();

        // Launch starts the program again, and ToMap goes to the level map, where progress is read
        // from the profile.
        Launch();
        ToMap();
        LevelsManagerContext levels = LevelsManager.Instance.GetContext();
        Assert.Equal(1, levels.P_MaxUnlockedLevel);
        Assert.True(levels.LevelCollection.GetItem(1).IsUnlocked && !levels.LevelCollection.GetItem(2).IsUnlocked);
        Assert.Equal(score, levels.LevelCollection.GetItem(0).P_Score);
        // Level 1 is unlocked and level 2 is not, and level 0 kept its score and 3 stars.
        Assert.Equal(3, levels.LevelCollection.GetItem(0).P_NumStars);
        // Passed, level 0 now has its intro.
        Enter(0);
        Assert.True(JALVANEX.Global.Time.IsPaused());
    }

    [Fact]
    public void TheEffectAndLayoutHelpersActInTheLevelsThatHoldThem()
    {
        // The level's music. The river's ripples: one every 4 seconds, at most 3, each bobbing
        // where it came up; a retry takes them away.
        Enter(2);
        SkipIntro();
        Transform ripples = GameObject.Find("RippleSpawner").transform;
        // One of the two music channels plays the level's in-game track.
        Assert.Contains(new[] { MusicPlayer.Instance.ch1, MusicPlayer.Instance.ch2 }, c => c.isPlaying && c.clip.name.StartsWith("InGameMusic"));
        // The first ripple comes within 4.2 seconds and the third within 8.2 more, and 4.2 further
        // seconds add none past the cap of 3.
        Assert.True(RunUntil(() => ripples.childCount == 1, 4.2f));
        Assert.True(RunUntil(() => ripples.childCount == 3, 8.2f));
        RunSeconds(4.2f);
        Assert.Equal(3, ripples.childCount);
        // The first ripple bobs within 6 units of the spawner's height.
        Assert.InRange(ripples.GetChild(0).position.y, ripples.position.y - 6.01f, ripples.position.y + 6.01f);
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frame();
        Assert.Equal(0, ripples.childCount);
        // The goal posts over the board are centred on their mark.
        Transform posts = GameObject.Find("Posts").transform;
        // The average x of the posts matches the centre mark to 3 decimal places.
        Assert.Equal(GameObject.Find("GoalPostsCenter").transform.position.x, posts.Cast<Transform>().Average(t => t.position.x), 3);

        // A gate on the ground scores its bonus and its loop plays.
        Enter(4);
        SkipIntro();
        Stick("gate", 6, 3);
        AudioSource loop = BlockSFXManager.Instance.GetComponentInChildren<AudioSource>();
        // The gate's looping sound plays once the gate is on the ground.
        Assert.True(loop.isPlaying && loop.clip.name == "gateLoop");

        // Where the ground kills, a piece that reaches it crumbles and falls; the kill plane under
        // the board shatters its blocks, and then the empty piece goes. The banner flutters.
        BlockManager bm = Enter(7);
        SkipIntro();
        Transform banner = GameObject.Find("Banner").transform;
        // A bar dropped in column 2 reaches the ground that kills.
        BlockPiece piece = Drop("bar", 2);
        Assert.True(RunUntil(() => piece.IsCrumbling, 6f));
        Assert.True(bm.DestroyedBlocks >= 3);
        Assert.True(RunUntil(() => Count("Shatter(Clone)") == 1, 6f));
        Assert.True(RunUntil(() => piece == null, 4f));
        Assert.NotEqual(0f, banner.localPosition.y);
        // The banner has moved off 0 and stays within 6 units either way.
        Assert.InRange(banner.localPosition.y, -6f, 6f);
    }
}
