/*
 * Base for a purchasable boost: each instance keeps its live state (charges, unlock and activation
 * flags, grid position) in a BoostContext built in Awake from the inspector fields. It exposes
 * that state through accessors, UI hooks and a data-binding collection. Subclasses supply the
 * boost type and the effect, and ApplyBoost spends one charge, marks the player data dirty, runs
 * the effect and logs an analytics event. Unlock grants free charges, which A/B test data can
 * override, and MergeData reconciles the unlock and charge state between two EvvolorNode copies.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Boost : MonoBehaviour {
	public string                           m_visualOverlaySprite;
	public string                           m_spriteName;
	public JALVANEXStoreItem                     m_storeItem;
	/// <summary>
	/// Fallback count of free charges granted on unlock; GetFreeCharges overwrites it when test
	/// data supplies a valid freeCharges value.
	/// </summary>
	public int                              m_incCharges = 3;

	/// <summary>
	/// Holds all persistent and bound state; it is null until Awake runs, so the accessors below
	/// need Awake to have run first.
	/// </summary>
	protected BoostContext                  m_context;

	#region abstract
	protected abstract void ApplyBoostEffect();
	protected abstract void SetBoostType();
	#endregion

	#region accessors
	public BoostContext.eBoostType GetBoostType() {
		return m_context.BoostType_InCode;
	}

	public bool HasCharges{
		get{ return m_context.P_Charges > 0;}
	}
	public int Charges{
		get{ return m_context.P_Charges; }
		set{ m_context.P_Charges = value; }
	}
	public bool IsUnlocked{
		get { return m_context.P_IsUnlocked; }
	}
	public bool IsActivated{
		get { return m_context.P_IsActivated; }
	}
	public string BoostName{
		get { return m_context.Name; }
	}
	#endregion

	/// <summary>
	/// Does nothing at zero charges; the charge is spent and the player marked dirty before the
	/// effect runs, and a tutorial use logs the object name with _tutorial appended.
	/// </summary>
	public void ApplyBoost(bool bIsTutorial = false){
		if(HasCharges) {
            Charges--;
			AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();

			ApplyBoostEffect();
			Dictionary<string,string> parameters = new Dictionary<string, string>();
			parameters["which"] = this.name + (bIsTutorial? "_tutorial" : string.Empty);
			JALVANEXAnalytics.LogEventWithParameters("Game.BoostUsed", parameters, false, false);
		}
	}

	#region overridable Unity methods
	protected virtual void Awake(){
		// m_storeItem must be assigned before Awake because its display name is read here; the
		// free-charge count is read from the A/B data at this point.
		m_context = new BoostContext (){ m_boost = this, SpriteName = m_spriteName, IncCharges = GetFreeCharges(),Name = m_storeItem.m_displayName};
		m_context.SetStoreItem(m_storeItem);
		// Subclasses write BoostType_InCode into the context, so this call must come after the
		// context is created.
		SetBoostType ();
	}
	#endregion

	#region UI methods
	public virtual void UI_ShowBoost(){
		if (m_context.UseGrid){
            m_context.ResetGridXY();
        }
	}
	
	public virtual void UI_HideBoost(){
		if(m_context.UseGrid){
            // Moves the context's grid position to (-1,-1) while the boost is hidden.
            m_context.SetGridXY(-1,-1);
        }
	}

	public void AddToCollection(EZData.Collection<BoostContext> collection){
		collection.Add (m_context);
	}
	#endregion
	
	#region DATA
	/// <summary>
	/// Has an effect only on the first unlock; free charges add to any charges already held, e.g. 2
	/// held plus 3 free gives 5, and block boosts also start activated.
	/// </summary>
	public void Unlock(){
		if (!m_context.P_IsUnlocked)
		{
			int add = GetFreeCharges();
			m_context.IncCharges = add;
			m_context.P_Charges += add;
			m_context.P_IsUnlocked = true;
			//if it is a block boost - set it to be true by default.
			if (this is BlockBoost){
				m_context.P_IsActivated = true;
			}
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
        }
	}

	/// <summary>
	/// Returns m_incCharges unless the test data for the store item key holds an integer
	/// freeCharges, which then replaces m_incCharges for later calls too; a non-numeric value keeps
	/// the previous count.
	/// </summary>
	protected int GetFreeCharges() {
		if (m_storeItem == null) {
			Debug.LogError("Invalid Life AB setup. expected storeitem not found");
			return m_incCharges;
		}
		Dictionary<string,string> testData = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData(m_storeItem.Key);
		if (testData == null) {
			return m_incCharges;
		}
		int result;
		if ( testData.ContainsKey("freeCharges") && int.TryParse(testData["freeCharges"].ToString(),out result))
		{
			m_incCharges = result;
		}
		return m_incCharges;
	}
	#endregion

	public void ApplyContext(NguiRootContext rc){
		rc.SetContext (m_context);
	}

	#region cloud methods
	public void MergeData(EvvolorNode liveNode, EvvolorNode localNode){
		// Charges are merged only when the unlock flag resolves to true, and then the larger
		// charge count is kept.
		if (LevelsManager.TakeTrueEvvolorNodeBool(m_context.P_IsUnlockedProperty,liveNode,localNode))
		{
			LevelsManager.TakeBiggestEvvolorNodeInt(m_context.P_ChargesProperty,liveNode,localNode);
		}
	}
	#endregion
}
