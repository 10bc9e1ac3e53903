/*
 * Binds a map level icon to its LevelContext by m_levelNum and handles taps on it. Locked levels
 * ignore taps, and a player with no lives gets the lives panel. Otherwise the level is selected
 * and its info panel shown.
 */
using UnityEngine;

[System.Serializable]
public class MapLevel : MonoBehaviour
{
    [HideInInspector]
    public int m_levelNum;

    private LevelContext m_levelContext;
    public ViewModel m_viewModel = null;
    public GameObject[] m_moveNodes;
    public bool m_isApprenticeLevel;
    public GameObject m_mainSpriteGroup;
    public GameObject m_placementSprite;

    // Use this for initialization
    void Awake()
    {
        NguiRootContext root = gameObject.AddComponent<NguiRootContext>();
        LevelsManagerContext levelCollectionContext = SingletonResource<LevelsManager>.Instance.GetContext();

        // The lookup uses m_levelNum in Awake, so the value must already be set on the serialized
        // object.
        m_levelContext = levelCollectionContext.LevelCollection.GetItem(m_levelNum);
        root.SetContext(m_levelContext);

        // Setting up the on/off
        if (m_mainSpriteGroup != null)
            m_mainSpriteGroup.SetActive(true);

        if (m_placementSprite != null)
            m_placementSprite.SetActive(false);
    }

    void OnDestroy()
    {
    }

    public void OnLevelSelect(GameObject sender)
    {
        if(m_levelContext.IsUnlocked == false)
            return;

        //better be at least 1 life
        if (m_viewModel.Context.PlayerInfo.Lives <= 0)
            MonoSingleton<PopupManager>.Instance.ShowLivesPanel();
        else
        {
            m_viewModel.Context.SelectLevel(m_levelNum);
            MonoSingleton<MenuControlUI>.Instance.ShowLevelInfoPanel();
        }
    }

}
