/*
 * Highlights the squares a grid boost affects and completes when the player clicks the grid square
 * under this object. On enable it registers as the current tutorial, waits for the block manager,
 * converts its local position to a grid square, adds one overlay per affected square and turns off
 * the back button until completion. CheckWaitClick tests a clicked square against the current
 * tutorial.
 */
using UnityEngine;
using System.Collections;

public class InGameGridBoostTutorial : TutorialBasic
{
    public BoostContext.eBoostType m_boostType;
    public GameObject m_squareOverlay;
    protected static InGameGridBoostTutorial s_currentTut;
    /// <summary>
    /// -1,-1 means no square yet, so CheckSquare matches only (-1,-1) until the coroutine sets the
    /// real square.
    /// </summary>
    protected Vector2 m_gridSquare = -Vector2.one;

    /// <summary>
    /// With no current tutorial every click passes and bIsTutorial is false. Otherwise only the
    /// target square passes, and that click turns the back button back on and completes the
    /// tutorial.
    /// </summary>
    public static bool CheckWaitClick(int gridX, int gridY, out bool bIsTutorial)
    {
        if(s_currentTut != null)
        {
            bIsTutorial = true;
            bool bSuccess = s_currentTut.CheckSquare(gridX, gridY);
            if(bSuccess)
			{
				if (MonoSingleton<PopupManager>.Exists())
				{
					MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "InGameGridBoostTutorial");
				}

                s_currentTut.CompleteTutorial();
			}
            return bSuccess;
        }

        bIsTutorial = false;
        return true;
    }

    virtual protected bool CheckSquare(int gridX, int gridY)
    {
        // Rounds the stored square, so (2,3) matches only gridX 2 and gridY 3.
        return gridX == Mathf.RoundToInt(m_gridSquare.x) &&
            gridY == Mathf.RoundToInt(m_gridSquare.y);
    }

    protected override void OnEnable()
    {
        s_currentTut = this;        // Ensures only one of these is active at any time

        base.OnEnable();
        StartCoroutine(WaitBlockManager());
    }

    IEnumerator WaitBlockManager()
    {
        while (!MonoSingleton<BlockManager>.Exists())
        {
            yield return 0;
        }

		if (MonoSingleton<PopupManager>.Exists())
		{
			MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "InGameGridBoostTutorial");
		}

        int gridX = 0, gridY = 0;
        MonoSingleton<BlockManager>.Instance.ClampToGrid(transform.localPosition, out gridX, out gridY);
        m_gridSquare = new Vector2(gridX, gridY);
        Vector2[] squares = HighlightedSquaresArray();
        if (squares != null)
        {
            for (int i = 0; i < squares.Length; ++i)
            {
                CreateHighlightedSquare(squares[i]);
            }
        }
        else
        {
            // Nothing to highlight, do nothing and just complete the tutorial
			if (MonoSingleton<PopupManager>.Exists())
			{
				MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "InGameGridBoostTutorial");
			}
            CompleteTutorial();
        }
    }

    virtual protected void CreateHighlightedSquare(Vector2 gridSquare)
    {
        GameObject overlay = Instantiate(m_squareOverlay) as GameObject;
        overlay.transform.parent = transform;
        // Overlays are children at gridSquare times block size: (1,-1) with block size 64 lands at
        // (64,-64). They are then moved 100 units along negative z.
        overlay.transform.localPosition = gridSquare * MonoSingleton<BlockManager>.Instance.m_blockSize;
        overlay.transform.localPosition -= 100 * Vector3.forward;
        overlay.transform.localScale = new Vector3(MonoSingleton<BlockManager>.Instance.m_blockSize, MonoSingleton<BlockManager>.Instance.m_blockSize, 1.0f);
    }

    /// <summary>
    /// Returns null when the registry's boost for m_boostType is not an InGameGridBoost, which
    /// makes the coroutine complete right away.
    /// </summary>
    virtual protected Vector2[] HighlightedSquaresArray()
    {
        InGameGridBoost boost = SingletonResource<BoostRegistry>.Instance.GetBoost(m_boostType) as InGameGridBoost;
        if (boost != null)
        {
            return boost.m_affectedSquares;
        }
        return null;
    }

    protected override void OnDisable()
    {
        // Only the registered instance clears the static, so disabling an older instance leaves a
        // newer one registered.
        if (s_currentTut == this)
        {
            s_currentTut = null;
        }
        base.OnDisable();
    }
}
