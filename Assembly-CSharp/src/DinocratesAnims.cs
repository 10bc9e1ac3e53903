using UnityEngine;

/// <summary>
/// The inspector character's animations on the HUD: each animation is a child object of the
/// same name, and playing one shows it and hides the others.
/// </summary>
public class DinocratesAnims : MonoBehaviour
{
    public void PlayAnim(string anim)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(child.name == anim);
        }
    }
}
