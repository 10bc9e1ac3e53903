/*
 * Pages through help screens by sliding them sideways. On enable, page 0 sits at x = 0 and every
 * other page at x = 2000. Each Next press tweens the current page to x = -2000 and the following
 * one to x = 0 over one second, and the next button hides once the last page is shown. The support
 * button opens an external link.
 */
using UnityEngine;

public class HelpPanelUI : MonoBehaviour
{
    public GameObject[] m_helpPages;
    public GameObject m_nextButton;
    private int pageNum;

    #region Unity methods
    // Called when the object this script is attached to is enabled
    void OnEnable()
    {
        pageNum = 0;
        m_nextButton.SetActive(true);
        for (int i = 0; i <= m_helpPages.Length-1; i++)
        {
            Transform tform = m_helpPages[i].gameObject.transform;
            if (i == 0)
            {
                // Only x is reset; each page keeps its own y and z.
                tform.localPosition = new Vector3(0, tform.localPosition.y, tform.localPosition.z);
            }
            else
            {
                tform.localPosition = new Vector3(2000, tform.localPosition.y, tform.localPosition.z);
            }
        }
    }

    public void NextButtonPressed()
    {
        // Pre-increment, then compare. With 3 pages, the first press gives pageNum 1 and the
        // button stays; the second gives 2 = Length-1 and hides the button, so presses cannot step
        // past the last page.
        if (++pageNum >= m_helpPages.Length -1) m_nextButton.SetActive(false);

        for (int i = 0; i <= m_helpPages.Length - 1; i++)
        {
            Transform tform = m_helpPages[i].gameObject.transform;
            if (i == pageNum - 1)
            {
                // The "ignoretimescale" option keeps the slide independent of Time.timeScale.
                iTween.MoveTo(tform.gameObject, iTween.Hash("position", new Vector3(-2000, tform.localPosition.y, tform.localPosition.z), "time", 1f, "isLocal", true, "ignoretimescale", true));
            }
            else if (i == pageNum)
            {
                iTween.MoveTo(tform.gameObject, iTween.Hash("position", new Vector3(0, tform.localPosition.y, tform.localPosition.z), "time", 1f, "isLocal", true, "ignoretimescale", true));
            }
        }
    }

    public void SupportButtonPressed()
    {
        Application.OpenURL("http://go.microsoft.com/fwlink/?LinkId=335795 ");
    }
    #endregion
}
