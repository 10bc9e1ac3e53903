using UnityEngine;

/// <summary>
/// The level is lost when its m_amount seconds of play have run out. Paused time does not count.
/// </summary>
public class FailTimer : FailBase
{
    public override void OnReset()
    {
        base.OnReset();
        HUD.FailCondition_InCode = InGameContext.eFailCondition.TIMER;
        HUD.Timer = m_amount;
    }

    void Update()
    {
        if (MonoSingleton<BlockManager>.Instance.m_state != BlockManager.eState.PLAYING || HUD.Timer <= 0f)
        {
            return;
        }
        HUD.Timer = Mathf.Max(0f, HUD.Timer - Time.deltaTime);
        if (HUD.Timer <= 0f)
        {
            ExternalLose();
        }
    }

    public override void ApplyFailBoost()
    {
        HUD.Timer += m_failBoostAmount;
    }
}
