using UnityEngine;

/// <summary>
/// Sits on an object that belongs to a pool: returning it hides the object, so its pool can hand it
/// out again, where another object would be destroyed.
/// </summary>
public class JALVANEXGameObjectPoolMember : MonoBehaviour
{
    public void PoolReturn()
    {
        gameObject.SetActive(false);
    }
}
