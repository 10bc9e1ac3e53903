/*
 * Config subclass that logs an error, then runs the base A/B and notification step.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class JALVANEXConfigJSON : JALVANEXConfig
{
	protected override void ProcessCfg(string text)
	{
		Debug.LogError("Not implemented in WP8");
		
		// now do A/B
		base.ProcessCfg(text);
	}
	
	protected override void ApplyABTests()
	{
	}
}
