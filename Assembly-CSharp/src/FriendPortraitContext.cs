/*
 * Holds one friend-portrait slot of a gate as two player properties: whether the slot is filled,
 * and which picture URL it shows. GateContext creates one per slot and watches the filled flag.
 */
using EZData;

public class FriendPortraitContext : Context
{
    public FriendPortraitContext(int afterLevel, int num)
    {
        //data registration
        P_AcquiredProperty.SetDataKey(afterLevel + "_friendUnlock_" + num);
        P_ImageURLProperty.SetDataKey(afterLevel + "_friendUnlockImage_" + num); 
    }


    private readonly JALVANEX_PlayerProperty<bool> _privateP_AcquiredProperty = new JALVANEX_PlayerProperty<bool>();

    public JALVANEX_PlayerProperty<bool> P_AcquiredProperty
    {
        get { return _privateP_AcquiredProperty; }
    }

    public bool P_Acquired
    {
        get { return P_AcquiredProperty.GetValue(); }
        set { P_AcquiredProperty.SetValue(value); }
    }

    private readonly JALVANEX_PlayerProperty<string> _privateP_ImageURLProperty = new JALVANEX_PlayerProperty<string>();

    public JALVANEX_PlayerProperty<string> P_ImageURLProperty
    {
        get { return _privateP_ImageURLProperty; }
    }

    public string P_ImageURL
    {
        get { return P_ImageURLProperty.GetValue(); }
        set { P_ImageURLProperty.SetValue(value); }
    }
}
