/*
 * Config subclass that adds no parsing and no A/B tests to the base processing.
 */
using UnityEngine;
using UnityEngine.Serialization;


public class JALVANEXConfigXML : JALVANEXConfig
{

	protected override void ProcessCfg(string text)
	{
		base.ProcessCfg(text);
	}

	protected override void ApplyABTests()
	{
	}
}
