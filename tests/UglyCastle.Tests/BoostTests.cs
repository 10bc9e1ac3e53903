using System.Collections.Generic;
using System.Linq;
using UglyCastle.Scenes;
using UnityEngine;
using Xunit;
using Type = BoostContext.eBoostType;

/// <summary>The boosts chosen before a level and used in it, their prompts, and the tutorials, from the map into the levels.</summary>
public class BoostTests : LevelTest
{
    private static Boost Boost(Type type)
    {
        return BoostRegistry.Instance.GetBoost(type);
    }

    /// <summary>The text a shown label reads, or null.</summary>
    private static string Text(string name)
    {
        GameObject label = GameObject.Find(name);
        return label == null ? null : label.GetComponent<UILabel>().text;
    }

    /// <summary>A tap on a cell of the board, as a finger down and up there.</summary>
    private static void Tap(int x, int y)
    {
        Touch(0, Cell(x, y));
        Touch(2, Cell(x, y));
    }

    /// <summary>A ghost piece brought onto the board at a cell and let go.</summary>
    private static BlockPiece Ghost(BlockManager bm, int x, int y)
    {
        BlockPiece ghost = bm.SpawnPiece(LevelPrefabs.Piece("ghost").gameObject).GetComponent<BlockPiece>();
        ghost.transform.localPosition = bm.GetLocalGridPos(x, y);
        ghost.ActivatePiece();
        return ghost;
    }

    /// <summary>Where a piece in play is touched on the screen: at its centre.</summary>
    private static Vector2 At(BlockPiece p)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(BlockManager.Instance.Block2WorldCoordinates(p.AdjLocalPosition));
        return new Vector2(s.x, 720f - s.y);
    }

    [Fact]
    public void ABoostChosenInTheLevelPopupCostsAChargeAndItsPieceComesAndActs()
    {
        Boost support = Boost(Type.BLOCK_SUPPORT);
        support.Unlock();
        support.Unlock();
        Assert.Equal(3, support.Charges);
        Run("tap Level1", "frames 10");
        Assert.Equal("3", GameObject.Find("SupportBoostButton/Charges").GetComponent<UILabel>().text);
        // Unlocked, a block boost is chosen; a tap unchooses it, another chooses it again.
        Run("tap SupportBoostButton");
        Assert.False(support.IsActivated);
        Run("tap SupportBoostButton", "tap LevelPlayButton", "frames 3");
        Assert.Equal(2, support.Charges);
        Assert.False(support.IsActivated);
        BlockManager bm = BlockManager.Instance;
        BlockDeliveryBase.Instance.StopSpawning();
        BlockPiece piece = null;
        for (int i = 0; i < 6 && piece == null; i++)
        {
            piece = bm.SpawnPiece().GetComponent<BlockPiece>();
            piece = piece.m_connectedBoost == Type.BLOCK_SUPPORT ? piece : null;
        }
        Assert.NotNull(piece);
        // Set beside the throne, it takes weight off its neighbours and marks them.
        Stick(piece.m_pieceSpriteName, 9, 3);
        Assert.Equal(Type.BLOCK_SUPPORT, bm.GetBlockAt(8, 3).BoostType);
        Assert.Equal(Type.INVALID, bm.GetBlockAt(7, 3).BoostType);
    }

    [Fact]
    public void AllFourBlockBoostsChosenComeAmongThePieces()
    {
        foreach (Type type in new[] { Type.BLOCK_SUPPORT, Type.BLOCK_GHOST, Type.BLOCK_RANDOM, Type.BLOCK_EXTENDER })
        {
            Boost(type).Unlock();
        }
        Run("tap Level1", "frames 10", "tap LevelPlayButton", "frames 3");
        BlockDeliveryBase.Instance.StopSpawning();
        int boosts = 0;
        for (int i = 0; i < 20; i++)
        {
            boosts += BlockManager.Instance.SpawnPiece().GetComponent<BlockPiece>().m_connectedBoost != Type.INVALID ? 1 : 0;
        }
        Assert.True(boosts >= 2);
    }

    [Fact]
    public void TheGhostPassesThroughBlocksUntilTouchedAndTheExtenderGrowsUpward()
    {
        BlockManager bm = Enter(2);
        SkipIntro();
        BlockPiece ghost = Ghost(bm, 3, 8);
        Assert.True(RunUntil(() => ghost.AdjLocalPosition.y < bm.GetLocalGridPos(3, 3).y, 5f));
        Assert.True(ghost.IsUnsafePlacement);
        // Touched, it falls no more.
        Touch(0, At(ghost));
        int x, y, x2, y2;
        bm.ClampToGrid(ghost.AdjLocalPosition, out x, out y);
        EngineLoop.Frames(20);
        bm.ClampToGrid(ghost.AdjLocalPosition, out x2, out y2);
        Assert.Equal(y, y2);
        Touch(2, At(ghost));

        Stick("extender", 3, 4);
        Assert.All(Enumerable.Range(4, 6), row => Assert.NotNull(bm.GetBlockAt(3, row)));
        Assert.Null(bm.GetBlockAt(3, 10));
    }

    [Fact]
    public void AGhostDraggedPastTheRightEdgeComesBackOntoTheBoard()
    {
        BlockManager bm = Enter(2);
        SkipIntro();
        BlockPiece ghost = Ghost(bm, 12, 10);
        EngineLoop.Frame();
        // Both its blocks dragged off the board, two columns past its edge.
        Vector2 down = At(ghost);
        Touch(0, down);
        Touch(1, down + Cell(bm.m_gridSizeX + 1, 10) - Cell(12, 10));
        Touch(2, down + Cell(bm.m_gridSizeX + 1, 10) - Cell(12, 10));
        EngineLoop.Frame();
        Assert.All(Enumerable.Range(0, ghost.m_blocks.Length).Select(ghost.GetBlockAt), b => Assert.InRange(b.m_gridInfo.m_gridX, 0, bm.m_gridSizeX - 1));
        Assert.False(ghost.IsUnsafePlacement);
    }

    [Fact]
    public void AGhostOnTheSlideLevelLeavesTheHoldToThePiecesAfterIt()
    {
        BlockManager bm = Enter(1);
        BlockPiece ghost = bm.SpawnPiece(LevelPrefabs.Piece("ghost").gameObject).GetComponent<BlockPiece>();
        ghost.ActivatePiece();
        RunSeconds(8f);
        Assert.True(RunUntil(() => bm.GrabbedPiece != null && bm.GrabbedPiece != ghost, 3f));
    }

    [Fact]
    public void EachInGameBoostActsWhereThePlayerTaps()
    {
        foreach (Type type in new[] { Type.REINFORCE, Type.SCAFFOLDING, Type.SHIELD, Type.SLOW_MO })
        {
            Boost(type).Unlock();
        }
        BlockManager bm = Enter(0);
        BlockDeliveryBase.Instance.StopSpawning();
        // Reinforce aims until a cell is tapped: that block and the two under it hold more.
        float hold = bm.GetBlockAt(7, 3).GetMaxSupportedWeight();
        Run("tap ReinforceButton");
        Assert.True(Boost(Type.REINFORCE).IsActivated);
        Tap(7, 3);
        Assert.Equal(hold + 2f * bm.GetBlockAt(7, 3).m_type.m_supportMaxWeight, bm.GetBlockAt(7, 3).GetMaxSupportedWeight());
        Assert.Equal(Type.REINFORCE, bm.GetBlockAt(7, 2).BoostType);
        Assert.Equal(Type.INVALID, bm.GetBlockAt(8, 3).BoostType);
        Assert.False(Boost(Type.REINFORCE).IsActivated);
        Assert.Equal(2, Boost(Type.REINFORCE).Charges);
        // Scaffolding fills the gap under an arm off the throne.
        Stick("bar", 10, 3, 1);
        Run("tap ScaffoldingButton");
        Tap(10, 2);
        Assert.IsType<ScaffoldBlock>(bm.GetBlockAt(10, 2));
        Assert.True(bm.GetBlockAt(10, 2).m_owningPiece.IsLocked);
        // The shield marks one block.
        Run("tap ShieldButton");
        Tap(8, 3);
        Assert.Equal(Type.SHIELD, bm.GetBlockAt(8, 3).BoostType);
        // Slow motion slows play; lost, the level gives its charge back.
        Run("tap SlowMoButton", "frames 70");
        Assert.Equal(0.3f, Time.timeScale, 3);
        Assert.Equal(2, Boost(Type.SLOW_MO).Charges);
        FailBase.ExternalLose();
        Assert.Equal(3, Boost(Type.SLOW_MO).Charges);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ACrackedBlockWithoutACrackOverlayMendsOnceReinforced()
    {
        Boost(Type.REINFORCE).Unlock();
        BlockManager bm = Enter(3);
        SkipIntro();
        Stick("bar", 9, 3, 1);
        bm.GetBlockAt(8, 3).m_brokenSprite = null;
        Stick("bar", 12, 3, 1);
        Assert.True(bm.GetBlockAt(8, 3).m_gridInfo.IsCracked);
        Run("tap ReinforceButton");
        Tap(8, 3);
        Assert.False(bm.GetBlockAt(8, 3).m_gridInfo.IsCracked);
    }

    [Fact]
    public void SlowMotionEndsWithItsBoostAndASecondUseRunsItsOwnTime()
    {
        Boost(Type.SLOW_MO).Unlock();
        Enter(0);
        BlockDeliveryBase.Instance.StopSpawning();
        Run("tap SlowMoButton");
        Assert.True(RunUntil(() => !Boost(Type.SLOW_MO).IsActivated, 12f));
        Assert.Equal(1f, Time.timeScale);
        Run("tap SlowMoButton", "frames 90");
        Assert.Equal(0.3f, Time.timeScale, 3);
    }

    [Fact]
    public void ChoosingAGridBoostPutsAwayTheOneAiming()
    {
        InGameGridBoost reinforce = (InGameGridBoost)Boost(Type.REINFORCE);
        reinforce.Unlock();
        Boost(Type.SHIELD).Unlock();
        Enter(0);
        Run("tap ReinforceButton", "tap ShieldButton");
        Assert.False(reinforce.IsActivated || reinforce.m_gridCollider.enabled);
        Assert.True(Boost(Type.SHIELD).IsActivated);
    }

    /// <summary>Its cursor gone and its collider off, so the next screen takes its touches.</summary>
    [Fact]
    public void AGridBoostStillAimingWhenTheLevelIsWonOrLostIsPutAway()
    {
        InGameGridBoost reinforce = (InGameGridBoost)Boost(Type.REINFORCE);
        reinforce.Unlock();
        BlockManager bm = Enter(0);
        Run("tap ReinforceButton");
        Stick("square", 8, 5);
        Stick("bar", 9, 3);
        Stick("bar", 6, 3);
        Assert.Equal(BlockManager.eState.WON, bm.m_state);
        Assert.False(reinforce.IsActivated || reinforce.m_gridCollider.enabled);

        Enter(3);
        SkipIntro();
        Run("tap ReinforceButton");
        FailBase.ExternalLose();
        Assert.False(reinforce.IsActivated || reinforce.m_gridCollider.enabled);
    }

    [Fact]
    public void ALockedBoostOrOneOutOfChargesOpensItsPromptWhichHoldsTheGameUntilAnswered()
    {
        Run("tap Level1", "frames 10", "tap GhostBoostButton", "frames 10");
        Assert.True(Shown("BoostLockedPanel"));
        Assert.Equal("Ghost", Text("BoostLockedName"));
        Assert.True(JALVANEX.Global.Time.IsPaused());
        Run("tap BoostLockedOkButton", "frames 10");
        Assert.False(Shown("BoostLockedPanel"));
        Assert.False(JALVANEX.Global.Time.IsPaused());

        Boost ghost = Boost(Type.BLOCK_GHOST);
        ghost.Unlock();
        ghost.Charges = 0;
        Run("tap GhostBoostButton", "tap GhostBoostButton", "frames 10");
        Assert.True(Shown("BoostOutPanel"));
        Assert.Equal("Ghost", Text("BoostOutName"));
        Assert.True(JALVANEX.Global.Time.IsPaused());
        // Its store button sells the ghost: bought with skulls, it gives the charges.
        Assert.Equal("Ghost", Text("BoostOutBuyButton/Name"));
        JALVANEXCurrency.Instance.AddCurrency("skulls", 100);
        Run("tap BoostOutBuyButton", "frames 3");
        Assert.Equal(3, ghost.Charges);
        Run("back", "frames 10");
        Assert.False(Shown("BoostOutPanel"));
        Assert.False(JALVANEX.Global.Time.IsPaused());

        // In a level, the HUD's boosts ask the same.
        Run("tap LevelPlayButton", "frames 3", "tap SlowMoButton", "frames 10");
        Assert.True(Shown("BoostLockedPanel"));
        Assert.Equal("Slow Motion", Text("BoostLockedName"));
        Assert.True(JALVANEX.Global.Time.IsPaused());
    }

    /// <summary>A bar brought in over the board and taken there by a touch, as the first steps ask.</summary>
    private static BlockPiece TakeBar()
    {
        BlockManager bm = BlockManager.Instance;
        BlockPiece bar = bm.SpawnPiece(LevelPrefabs.Piece("bar").gameObject).GetComponent<BlockPiece>();
        bar.transform.localPosition = bm.GetLocalGridPos(9, 12);
        bar.ActivatePiece();
        // Upright, as the mark wants it.
        bar.transform.localRotation = Quaternion.identity;
        Assert.True(RunUntil(() => Text("TipTitle") == "Take it", 1f));
        Vector2 down = At(bar);
        Touch(0, down);
        Assert.True(RunUntil(() => Text("TipTitle") == "Hold it", 1f));
        // The finger keeps its place on the piece as it drags it.
        Vector2 offset = down - At(bar);
        Touch(1, Cell(9, 8) + offset);
        Touch(1, Cell(9, 3) + offset);
        return bar;
    }

    [Fact]
    public void ATutorialShowsItsTipsOneAtATimeAdvancesOnEachMoveAndRestartsOnARetry()
    {
        BlockManager bm = Enter(0);
        BlockDeliveryBase.Instance.StopSpawning();
        // Let go on the mark too soon, the bar lies there: after a while the hint shows.
        BlockPiece bar = TakeBar();
        Touch(2, Cell(9, 3));
        Assert.True(RunUntil(() => bar.IsLocked, 1f));
        Assert.False(Shown("HoldHint"));
        Assert.True(RunUntil(() => Shown("HoldHint"), 2.5f));
        Assert.Equal("Hold it", Text("TipTitle"));

        // A retry starts the lesson again.
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frames(2);
        Assert.False(Shown("HoldHint"));
        Assert.True(GameObject.Find("Spawned").GetComponent<TutorialBasic>().enabled);
        // Held still on the mark, it sticks, and the next step pauses play until a tap.
        bar = TakeBar();
        Assert.True(RunUntil(() => bar.IsLocked, 2f));
        Touch(2, Cell(9, 3));
        Assert.True(RunUntil(() => Text("TipTitle") == "Well done", 1f));
        Assert.True(JALVANEX.Global.Time.IsPaused());
        Tap(12, 10);
        Assert.False(JALVANEX.Global.Time.IsPaused());
        Assert.True(RunUntil(() => Text("TipTitle") == "Turn it", 1f));
        Assert.False(bm.CanMovePieces);
    }

    [Fact]
    public void AnAutoClosingTipClosedByItsStepLeavesTheNextStepsTipAlone()
    {
        Enter(0);
        BlockDeliveryBase.Instance.StopSpawning();
        BlockPiece bar = BlockManager.Instance.SpawnPiece(LevelPrefabs.Piece("bar").gameObject).GetComponent<BlockPiece>();
        Assert.True(RunUntil(() => Text("TipTitle") == "Take it", 1f));
        // Past the first tip's own time, the next step still waits for its piece to be taken.
        EngineLoop.Frames(120);
        Assert.True(GameObject.Find("Grabbed").GetComponent<TutorialBasic>().enabled);
        Assert.Equal("Take it", Text("TipTitle"));
    }

    /// <summary>Turned round in quarter turns, a piece can read just short of a whole angle, as 359.99 for 0.</summary>
    [Fact]
    public void APieceWhoseTurnReadsJustShortOfAWholeAngleCountsAsTurnedToIt()
    {
        // The plank across the river at the mark, which takes it either way round, then only upright.
        Enter(2);
        SkipIntro();
        OnPieceReleasedTutorial released = GameObject.Find("Released").GetComponent<OnPieceReleasedTutorial>();
        Stick("plank", 7, 2, 3.99999f);
        Assert.False(released.enabled);
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frames(2);
        SkipIntro();
        released.m_rotationAllowance = OnPieceReleasedTutorial.RotationAllowance.ALLOW_EXACT;
        Stick("plank", 7, 2, 3.99999f);
        Assert.False(released.enabled);

        // The first steps' turn, to an upright mark; the turned sprites are named for 0.
        BlockManager bm = Enter(0);
        BlockDeliveryBase.Instance.StopSpawning();
        Transform basics = GameObject.Find("BasicsTutorial").transform;
        OnPieceRotatedTutorial turn = basics.Find("Rotated").GetComponent<OnPieceRotatedTutorial>();
        turn.m_objPos.transform.localRotation = Quaternion.identity;
        basics.Find("Click").GetComponent<TutorialBasic>().NextTutorial();
        BlockPiece bar = bm.SpawnPiece(LevelPrefabs.Piece("bar").gameObject).GetComponent<BlockPiece>();
        bar.m_bHasRotatedSprites = true;
        bar.transform.localPosition = bm.GetLocalGridPos(9, 10);
        EngineLoop.Frame();
        bar.transform.localRotation = Quaternion.Euler(0f, 0f, 269.999f);
        bar.ActivatePiece();
        bm.GrabPiece(bar);
        bm.TryRotatePiece();
        Assert.False(turn.enabled);
        Assert.Equal("bar_0", bar.GetBlockAt(0).m_sprite.spriteName);
    }

    [Fact]
    public void TheAcademyHandsEachBoostAChargeAndTakesOnlyTheMarkedSquare()
    {
        BlockManager bm = Enter(6);
        SkipIntro();
        // The lesson's first tip shows once the goals have gone; a tap starts it.
        Assert.True(RunUntil(() => Text("TipTitle") == "The academy", 2f));
        Tap(12, 12);
        Assert.True(RunUntil(() => Text("TipTitle") == "Reinforce", 2f));
        Boost reinforce = Boost(Type.REINFORCE);
        Assert.False(reinforce.IsUnlocked);
        Assert.Equal(1, reinforce.Charges);
        Run("tap ReinforceButton");
        Assert.False(Shown("BoostLockedPanel"));
        Assert.True(RunUntil(() => Shown("GridReinforce"), 1f));
        Tap(8, 3);
        Assert.Equal(Type.INVALID, bm.GetBlockAt(8, 3).BoostType);
        Assert.True(reinforce.IsActivated);
        Tap(7, 3);
        Assert.Equal(Type.REINFORCE, bm.GetBlockAt(7, 3).BoostType);
        Assert.Equal(0, reinforce.Charges);
        Assert.True(GameObject.Find("ClickShield").GetComponent<TutorialBasic>().enabled);
    }

    [Fact]
    public void AWaitThatPausesPlayEndsAfterItsTime()
    {
        Enter(6);
        SkipIntro();
        Transform academy = GameObject.Find("BoostTutorial").transform;
        academy.Find("GridScaffolding").GetComponent<TutorialBasic>().NextTutorial();
        EngineLoop.Frame();
        Assert.True(JALVANEX.Global.Time.IsPaused());
        Assert.True(RunUntil(() => academy.Find("ClickSlowMo").gameObject.activeSelf, 2.5f));
        Assert.False(JALVANEX.Global.Time.IsPaused());
    }

    [Fact]
    public void ARandomPieceHandedOverLeavesTheGroundWhole()
    {
        BlockManager bm = Enter(2);
        SkipIntro();
        BlockPiece random = bm.SpawnPiece(LevelPrefabs.Piece("random").gameObject).GetComponent<BlockPiece>();
        EngineLoop.Frames(2);
        Assert.NotNull(random.GetComponentInChildren<RandomBlockRoulette>().GrabPieceFromDelivery());
        Assert.NotNull(bm.GetBlockAt(0, 0));
    }

    [Fact]
    public void ARandomPieceThatLandsStaysOnTheBoard()
    {
        BlockManager bm = Enter(0);
        BlockDeliveryBase.Instance.StopSpawning();
        RandomBlockRoulette roulette = bm.SpawnPiece(LevelPrefabs.Piece("random").gameObject).GetComponentInChildren<RandomBlockRoulette>();
        EngineLoop.Frames(2);
        BlockPiece piece = roulette.GrabPieceFromDelivery();
        piece.transform.localPosition = bm.GetLocalGridPos(8, 10);
        piece.ActivatePiece();
        // The roulette rides on the shape it has dealt last.
        Assert.True(RunUntil(() => roulette.gameObject.GetComponentInParent<BlockPiece>().IsLocked, 10f));
        piece = roulette.gameObject.GetComponentInParent<BlockPiece>();
        RunSeconds(3f);
        Assert.True(piece != null && piece.IsLocked);
    }

    [Fact]
    public void ARandomPieceOnTheSlideLevelChangesShapeAsItFallsAndStaysWhereItLands()
    {
        Boost(Type.BLOCK_RANDOM).Unlock();
        LevelsManager.Instance.GetContext().P_MaxUnlockedLevel = 1;
        Run("tap Level2", "frames 10", "tap LevelPlayButton", "frames 3");
        RandomBlockRoulette roulette = null;
        Assert.True(RunUntil(() => (roulette = Object.FindObjectOfType<RandomBlockRoulette>()) != null, 20f));
        // The piece the roulette rides: the placeholder it came on, then each shape it deals in
        // the last one's place as it falls.
        var shapes = new HashSet<BlockPiece>();
        BlockPiece piece = null;
        Assert.True(RunUntil(() =>
        {
            piece = roulette.transform.parent.GetComponent<BlockPiece>();
            shapes.Add(piece);
            return piece.IsLocked;
        }, 30f));
        Assert.True(shapes.Count >= 3);
        RunSeconds(3f);
        Assert.True(piece != null && piece.IsLocked);
        Assert.True(RunUntil(() => BlockManager.Instance.GrabbedPiece != null && BlockManager.Instance.GrabbedPiece != piece, 10f));
    }

    [Fact]
    public void AWonLevelRevealsTheBlockItUnlocksThenItsButtons()
    {
        LevelsManager.Instance.GetContext().P_MaxUnlockedLevel = 3;
        Run("tap Level4", "frames 10", "tap LevelPlayButton", "frames 60");
        SkipIntro();
        Stick("square", 9, 3);
        Assert.True(RunUntil(() => Text("UnlockedName") == "plank", 40f));
        Assert.True(RunUntil(() => Shown("UnlockNextButton"), 1f));
        Run("tap UnlockNextButton", "frames 60");
        Assert.True(Shown("EOGMapButton"));
    }
}
