/*
 * Deactivates its own GameObject on Start, with no condition checked.
 */
using UnityEngine;

public class DisableIfWP8 : MonoBehaviour
{
    #region Unity callbacks

    void Start()
    {
        gameObject.SetActive(false);
    }

    #endregion
}
