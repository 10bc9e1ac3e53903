/*
 * Grants one charge of the chosen boost and completes once the player activates that boost,
 * exposing itself through ActiveTutorial meanwhile. A coroutine started on enable first waits for
 * the block and level managers.
 */
using UnityEngine;
using System.Collections;

public class ClickBoostTutorial : TutorialBasic
{
    public BoostContext.eBoostType m_boostType;
    static ClickBoostTutorial s_activeTutorial;
    public static ClickBoostTutorial ActiveTutorial
    {
        get { return s_activeTutorial; }
    }

    protected override void OnEnable()
    {        
        base.OnEnable();
        StartCoroutine(WaitClickButton());
    }

    IEnumerator WaitClickButton()
    {
		while (!MonoSingleton<BlockManager>.Exists())
		{
			yield return 0;
		}
		
		while (!SingletonResource<LevelsManager>.Exists())
		{
			yield return 0;
		}

		int currlvl = SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel;
		
		if (!Application.isEditor)
		{
			// Outside the editor, playing a level below the highest unlocked one leaves the
			// coroutine without completing the tutorial.
			bool isTutorialRelevant = SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel <= currlvl;

			if (!isTutorialRelevant)
			{
				yield break;
			}
		}

		yield return 0;

        s_activeTutorial = this;
        Boost boost = SingletonResource<BoostRegistry>.Instance.GetBoost(m_boostType);

        if (boost != null)
        {
            // Charges are capped at 4: 2 becomes 3, and 4 stays 4.
            boost.Charges = Mathf.Min(boost.Charges + 1, 4);
            while (!boost.IsActivated) yield return 0;
        }

        s_activeTutorial = null;
        CompleteTutorial();
    }
}
