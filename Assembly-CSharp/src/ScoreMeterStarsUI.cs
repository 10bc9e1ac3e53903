/*
 * Positions the two lower star markers on a vertical score meter so each sits at its threshold's
 * share of the meter's height. The top of the meter stands for the quest's score target while a
 * quest is running, and for the level's third-star score otherwise. Start draws the meter once,
 * then redraws it whenever the quest flag changes.
 */
using EZData;
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class ScoreMeterStarsUI : MonoBehaviour, JALVANEXNotifyReset 
{
    public GameObject m_meterTop;
    public GameObject m_meterBottom;
    public GameObject[] m_starMarkers;

    private void Start () 
    {
        OnReset();
        SocialGateManager.Instance.m_context.IsDoingQuestProperty.OnChange += UpdateMeter;
    }

    /// <summary>
    /// The gate manager outlives this meter, so the handler goes with the meter.
    /// </summary>
    private void OnDestroy()
    {
        if (SocialGateManager.Exists())
        {
            SocialGateManager.Instance.m_context.IsDoingQuestProperty.OnChange -= UpdateMeter;
        }
    }
	
    public void OnReset ()
    {
        UpdateMeter();
    }

    public void UpdateMeter()
    {
        float meterHeight = m_meterTop.transform.localPosition.y - m_meterBottom.transform.localPosition.y;

        InGameContext ic = InGameViewModel.Instance.Context;

        float maxScore = SocialGateManager.Instance.m_context.IsDoingQuest ? (float)SocialGateManager.Instance.m_context.GateCollection.SelectedItem.QuestCollection.SelectedItem.ScoreTarget : (float)ic.LevelsInfo.LevelCollection.SelectedItem.Star3;
		float star2 = (float)ic.LevelsInfo.LevelCollection.SelectedItem.Star2;
		float star1 = (float)ic.LevelsInfo.LevelCollection.SelectedItem.Star1;

        // Worked example: with the bottom at y 0, the top at y 200, a maximum of 4000 and Star1 at
        // 1000, star1ypos is 1000 / 4000 * 200 + 0 = 50.
        float star2ypos = star2 / maxScore * meterHeight + m_meterBottom.transform.localPosition.y;
		float star1ypos = star1 / maxScore * meterHeight + m_meterBottom.transform.localPosition.y;

        // Marker 0 takes the first-star height and marker 1 the second; only y changes, and x and
        // z are kept.
        m_starMarkers[0].transform.localPosition = new Vector3(m_starMarkers[0].transform.localPosition.x, star1ypos, m_starMarkers[0].transform.localPosition.z);
        m_starMarkers[1].transform.localPosition = new Vector3(m_starMarkers[1].transform.localPosition.x, star2ypos, m_starMarkers[1].transform.localPosition.z);
    }
}
