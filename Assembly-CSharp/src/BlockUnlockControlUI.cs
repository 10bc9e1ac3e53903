/*
 * A popup that plays an unlock reveal once the view model's unlock delegate brings it in. When the
 * transition-in finishes, it posts the unlocked block's name and then shows the label, the block
 * piece and the next button half a second apart. OnReset hides all three so each showing starts
 * blank. OnDestroy removes the handler that Start added.
 */
using UnityEngine;
using System.Collections;

public class BlockUnlockControlUI : PopupPanelTemplateUI 
{
  public GameObject m_nextButton;
  public GameObject m_blockPiece;
  public GameObject m_unlockedLabel;

	public override void Start()
  {
    if (ViewModel.Exists())
    {
      ViewModel.Instance.Context.m_UnlockDelegate += TransitionIn;
    }

    base.Start();
  }

  public void OnDestroy()
  {
    if (ViewModel.Exists())
    {
      ViewModel.Instance.Context.m_UnlockDelegate -= TransitionIn;
    }
  }

  public override void OnReset()
  {
    base.OnReset ();
    // Hidden here so the coroutine can reveal them in order each time the popup opens.
    m_blockPiece.SetActive(false);
    m_nextButton.SetActive(false);
    m_unlockedLabel.SetActive(false);
  }

  public override void OnTransitionInFinished()
  {
    base.OnTransitionInFinished ();
    UCWallPosts.PostForUnlockedSomething(MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Name);

    StartCoroutine(BlockUnlockSequence());
  }

  public override void OnTransitionOutFinished()
  {
    base.OnTransitionOutFinished ();
  }

  IEnumerator BlockUnlockSequence()
  {
    GetComponent<BasicSound>().Play();
    m_unlockedLabel.SetActive(true);
    yield return new WaitForSeconds(0.5f);
    
    m_blockPiece.SetActive(true);
    yield return new WaitForSeconds(0.5f);

    m_nextButton.SetActive(true);

    yield return new WaitForSeconds(1.0f);
  }
}
