using System;
using UglyCastle.Scenes;
using UnityEngine;

/// <summary>
/// Base of the tests that play a level: the game started and taken to the map as a player does,
/// then a level entered as the level popup's Play button enters it; touches go in as the typed
/// commands give them, in pixels from the top left of a 1200x720 screen.
/// </summary>
public abstract class LevelTest : GameStartTest
{
    protected LevelTest()
    {
        UnityEngine.Random.seed = 7;
        ToMap();
    }

    protected static BlockManager Enter(int level)
    {
        LevelsManager.Instance.LoadLevel(level);
        EngineLoop.Frames(3);
        return BlockManager.Instance;
    }

    /// <summary>The screen point of a cell's centre.</summary>
    protected static Vector2 Cell(int x, int y)
    {
        return new Vector2(360f + 32f * x, 680f - 32f * y);
    }

    /// <summary>A finger going down (0), moving (1) or up (2) at a screen point, then a frame.</summary>
    protected static void Touch(int phase, Vector2 at)
    {
        UnityPlayer.UnityApp.GetManipulationHandler()(0, phase, at.x, at.y);
        EngineLoop.Frame();
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
    protected static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (int i = 0; i < Mathf.CeilToInt(seconds / EngineLoop.FrameTime) && !condition(); i++)
        {
            EngineLoop.Frame();
        }
        return condition();
    }

    /// <summary>Taps through the intro once it has slid in: the first tap starts the countdown, the second ends it.</summary>
    protected static void SkipIntro()
    {
        RunUntil(() => !InGameViewModel.Instance.m_inputBlocker.activeSelf, 2f);
        GameObject.Find("GoalPanel").SendMessage("OnClick");
        GameObject.Find("GoalPanel").SendMessage("OnClick");
        EngineLoop.Frame();
    }

    /// <summary>
    /// Brings a piece of the kind onto the board, turned a number of quarter turns, and holds it
    /// at a cell until it sticks, through the calls a held drag makes.
    /// </summary>
    protected static BlockPiece Stick(string piece, int x, int y, float turns = 0f)
    {
        BlockManager bm = BlockManager.Instance;
        BlockPiece p = bm.SpawnPiece(LevelPrefabs.Piece(piece).gameObject).GetComponent<BlockPiece>();
        p.transform.localRotation = Quaternion.Euler(0f, 0f, 90f * turns);
        p.ActivatePiece();
        bm.ReleasePiece();
        bm.GrabPiece(p);
        bm.TryMovePiece(bm.GetLocalGridPos(x, y).x - p.AdjLocalPosition.x, bm.GetLocalGridPos(x, y).y - p.AdjLocalPosition.y);
        p.HackForceStick();
        bm.TryAttachPiece(0.7f);
        EngineLoop.Frame();
        return p;
    }

    /// <summary>Brings a piece of the kind onto the board over a column and lets it go: it falls.</summary>
    protected static BlockPiece Drop(string piece, int x, int turns = 0)
    {
        BlockManager bm = BlockManager.Instance;
        BlockPiece p = bm.SpawnPiece(LevelPrefabs.Piece(piece).gameObject).GetComponent<BlockPiece>();
        p.transform.localRotation = Quaternion.Euler(0f, 0f, 90f * turns);
        p.ActivatePiece();
        bm.ReleasePiece();
        bm.GrabPiece(p);
        bm.TryMovePiece(bm.GetLocalGridPos(x, 12).x - p.AdjLocalPosition.x, bm.GetLocalGridPos(x, 12).y - p.AdjLocalPosition.y);
        bm.ReleasePiece();
        return p;
    }
}
