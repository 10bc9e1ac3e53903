/*
 * Asks the ad manager to show an ad at one location while this component is enabled and to hide it
 * when disabled, so an ad's lifetime follows the object's active state.
 */
using UnityEngine;
using System;

public class JALVANEXAdRequester : MonoBehaviour, IUnitySerializable
{
    #region properties

    public string m_adLocation;

    #endregion

    public JALVANEXAdRequester() { }

    //--------------------------------------
    #region unity methods
        
	protected virtual void OnEnable ()
	{
        Debug.Log("JALVANEXAdRequester: " + m_adLocation + " on", "AD");
	    JALVANEXAdManager.Instance.ShowAd(m_adLocation, true);
	}
    
	protected virtual void OnDisable()
	{		
        Debug.Log("JALVANEXAdRequester: " + m_adLocation + " off", "AD");
        // Checks that the manager exists first, so disabling while objects are being torn down
        // hides only through a live manager.
        if (JALVANEXAdManager.Exists())
        {
            JALVANEXAdManager.Instance.ShowAd(m_adLocation, false);
        }
	}
	
	#endregion

    #region IUnitySerializable Members
public override void Unity_Serialize()
{
UnityEngine.Serialization.SerializedStateWriter.Instance.WriteString(m_adLocation);
}
public override void Unity_Deserialize()
{
this.m_adLocation = (UnityEngine.Serialization.SerializedStateReader.Instance.ReadString() as global::System.String);
}
public override void Unity_RemapPPtrs()
{

}
public  JALVANEXAdRequester  (  global::System.UIntPtr dummy) : base(dummy) { }
    #endregion
}
