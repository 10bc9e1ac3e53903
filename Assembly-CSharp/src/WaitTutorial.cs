using UnityEngine;
using System.Collections;


public class WaitTutorial: TutorialBasic
{
    public float time;

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        // Game time while it runs; paused, game time stands still, so the game's own real-time
        // delay. Then completes either way.
        if (!JALVANEXTime.IsPaused())
        {
            yield return new WaitForSeconds(time);
        }
        else
        {
            yield return StartCoroutine(JALVANEXMiscTools.Delay(time));
        }

        CompleteTutorial();
    }
}
