using UnityEngine;

/// <summary>
/// Marks an object that takes part in a level reset. On a reset an object that always exists gets
/// its starting pose and active state back and its JALVANEXNotifyReset components are told; an
/// object spawned during play is destroyed.
/// </summary>
public class JALVANEXResetable : MonoBehaviour
{
    public bool m_bAlwaysExists = true;

    private bool m_initialActive;
    private Vector3 m_initialPosition;
    private Quaternion m_initialRotation;
    private Vector3 m_initialScale;

    private void Awake()
    {
        m_initialActive = gameObject.activeSelf;
        m_initialPosition = transform.localPosition;
        m_initialRotation = transform.localRotation;
        m_initialScale = transform.localScale;
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Register(this);
    }

    private void OnDestroy()
    {
        if (JALVANEXLevelResetManager.Exists())
        {
            JALVANEXLevelResetManager.Instance.Unregister(this);
        }
    }

    /// <summary>
    /// Takes the place of Destroy for resetable objects: one that always exists is only hidden,
    /// so a reset can bring it back.
    /// </summary>
    public static void Remove(GameObject go)
    {
        JALVANEXResetable resetable = go.GetComponent<JALVANEXResetable>();
        if (resetable != null && resetable.m_bAlwaysExists)
        {
            go.SetActive(false);
        }
        else
        {
            Destroy(go);
        }
    }

    public void ResetObject()
    {
        if (!m_bAlwaysExists)
        {
            Destroy(gameObject);
            return;
        }
        transform.localPosition = m_initialPosition;
        transform.localRotation = m_initialRotation;
        transform.localScale = m_initialScale;
        gameObject.SetActive(m_initialActive);
        foreach (JALVANEXNotifyReset notify in GetComponents<JALVANEXNotifyReset>())
        {
            notify.OnReset();
        }
    }
}
