using UnityEngine;

/// <summary>
/// The inspector character's animations on the HUD: each animation is a child object of the
/// same name, and playing one shows it and hides the others.
/// </summary>
public class DinocratesAnims : MonoBehaviour
{
    public string CurrentAnim { get; private set; }

    public void PlayAnim(string anim)
    {
        CurrentAnim = anim;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(child.name == anim);
        }
    }
}
