using EZData;
using UnityEngine;

/// <summary>
/// What the UI shows of a boost and what the player owns of it. Charges, unlock and the pre-level
/// activation are kept in the player's profile under the boost type's keys; a grid boost also
/// holds the cell it aims at.
/// </summary>
public class BoostContext : Context
{
    /// <summary>
    /// The video reward draws from PerMatch_Clock up to Special_Clock, so the game's boosts stand
    /// between the two.
    /// </summary>
    public enum eBoostType
    {
        INVALID,
        PerMatch_Clock,
        BLOCK_GHOST,
        BLOCK_EXTENDER,
        BLOCK_SUPPORT,
        BLOCK_RANDOM,
        REINFORCE,
        SCAFFOLDING,
        SHIELD,
        SLOW_MO,
        Special_Clock
    }

    public Boost m_boost;

    private JALVANEXStoreItem m_storeItem;

    private readonly Property<int> _privateBoostTypeProperty = new Property<int>();
    private readonly Property<string> _privateSpriteNameProperty = new Property<string>();
    private readonly Property<string> _privateNameProperty = new Property<string>();
    private readonly Property<int> _privateIncChargesProperty = new Property<int>();
    private readonly JALVANEX_PlayerProperty<int> _privateP_ChargesProperty = new JALVANEX_PlayerProperty<int>();
    private readonly JALVANEX_PlayerProperty<bool> _privateP_IsUnlockedProperty = new JALVANEX_PlayerProperty<bool>();
    private readonly JALVANEX_PlayerProperty<bool> _privateP_IsActivatedProperty = new JALVANEX_PlayerProperty<bool>();
    private readonly Property<int> _privateGridXProperty = new Property<int>();
    private readonly Property<int> _privateGridYProperty = new Property<int>();

    public Property<int> BoostTypeProperty { get { return _privateBoostTypeProperty; } }
    public eBoostType BoostType_InCode
    {
        get { return (eBoostType)BoostTypeProperty.GetValue(); }
        set
        {
            BoostTypeProperty.SetValue((int)value);
            P_ChargesProperty.SetDataKey("boostCharges_" + value, 0);
            P_IsUnlockedProperty.SetDataKey("boostUnlocked_" + value, false);
            P_IsActivatedProperty.SetDataKey("boostActivated_" + value, false);
        }
    }
    public Property<string> SpriteNameProperty { get { return _privateSpriteNameProperty; } }
    public string SpriteName { get { return SpriteNameProperty.GetValue(); } set { SpriteNameProperty.SetValue(value); } }
    public Property<string> NameProperty { get { return _privateNameProperty; } }
    public string Name { get { return NameProperty.GetValue(); } set { NameProperty.SetValue(value); } }
    public Property<int> IncChargesProperty { get { return _privateIncChargesProperty; } }
    public int IncCharges { get { return IncChargesProperty.GetValue(); } set { IncChargesProperty.SetValue(value); } }
    public JALVANEX_PlayerProperty<int> P_ChargesProperty { get { return _privateP_ChargesProperty; } }
    public int P_Charges { get { return P_ChargesProperty.GetValue(); } set { P_ChargesProperty.SetValue(value); } }
    public JALVANEX_PlayerProperty<bool> P_IsUnlockedProperty { get { return _privateP_IsUnlockedProperty; } }
    public bool P_IsUnlocked { get { return P_IsUnlockedProperty.GetValue(); } set { P_IsUnlockedProperty.SetValue(value); } }
    public JALVANEX_PlayerProperty<bool> P_IsActivatedProperty { get { return _privateP_IsActivatedProperty; } }
    public bool P_IsActivated { get { return P_IsActivatedProperty.GetValue(); } set { P_IsActivatedProperty.SetValue(value); } }
    public Property<int> GridXProperty { get { return _privateGridXProperty; } }
    public int GridX { get { return GridXProperty.GetValue(); } }
    public Property<int> GridYProperty { get { return _privateGridYProperty; } }
    public int GridY { get { return GridYProperty.GetValue(); } }

    /// <summary>A boost aimed at a cell of the board.</summary>
    public bool UseGrid
    {
        get { return m_boost is InGameGridBoost; }
    }

    public JALVANEXStoreItem StoreItem
    {
        get { return m_storeItem; }
    }

    public void SetGridXY(int x, int y)
    {
        GridXProperty.SetValue(x);
        GridYProperty.SetValue(y);
    }

    /// <summary>No cell aimed at until the pointer picks one.</summary>
    public void ResetGridXY()
    {
        SetGridXY(-1, -1);
    }

    /// <summary>
    /// A tap on the boost's button (the level popup's choice, the HUD's in-game boosts): it becomes
    /// the selected boost. A locked boost (unless a tutorial waits for it) or one out of charges
    /// opens its prompt; a block boost is chosen, or unchosen, for the level to come; a grid boost
    /// shows its cursor until a cell of the board is tapped, slow motion starts; a second tap puts
    /// the cursor away, or ends slow motion once it may be.
    /// </summary>
    public void Choose()
    {
        MonoSingleton<ViewModel>.Instance.Context.SelectedBoost = this;
        InGameBoost inGame = m_boost as InGameBoost;
        ClickBoostTutorial tutorial = ClickBoostTutorial.ActiveTutorial;
        if (!P_IsUnlocked && (tutorial == null || tutorial.m_boostType != BoostType_InCode))
        {
            MonoSingleton<PopupManager>.Instance.ShowBoostLockedPanel();
        }
        else if (P_IsActivated)
        {
            if (inGame == null)
            {
                P_IsActivated = false;
            }
            else if (!(inGame is SlowMo))
            {
                inGame.DeactivateInGameBoost();
            }
            else if (((SlowMo)inGame).CanDeactivateSlowMo())
            {
                ((SlowMo)inGame).DeactivateInGameBoostPlayEndSound();
            }
        }
        else if (P_Charges <= 0)
        {
            MonoSingleton<PopupManager>.Instance.ShowGetMorePanel();
        }
        else if (inGame == null)
        {
            P_IsActivated = true;
        }
        else if (UseGrid)
        {
            // A grid boost still aiming is put away, as a second tap on its button does.
            SingletonResource<BoostRegistry>.Instance.ClearInGameBoostActivation(true);
            P_IsActivated = true;
            m_boost.UI_ShowBoost();
            ((InGameGridBoost)m_boost).UpdateGrid = true;
        }
        else if (inGame.CanApply())
        {
            m_boost.ApplyBoost();
        }
    }

    /// <summary>
    /// The item that sells this boost: buying it adds the boost's charges.
    /// </summary>
    public void SetStoreItem(JALVANEXStoreItem item)
    {
        m_storeItem = item;
        StoreItem_GiveBoost giver = item != null ? item.GetComponent<StoreItem_GiveBoost>() : null;
        if (giver != null)
        {
            giver.m_boostPurchaseAction = () => {
                P_Charges += IncCharges;
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
            };
        }
    }
}
