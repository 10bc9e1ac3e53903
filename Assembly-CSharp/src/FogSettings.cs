/*
 * Sets up scene fog in two ways: Unity's built-in RenderSettings fog, and global shader values
 * read by custom fog shaders. ApplySettings runs from Awake, including in edit mode because of
 * ExecuteInEditMode, and is public so it can be called again after settings change. In play mode,
 * with m_bCustomFog and m_bSearchForDiffuse set, it swaps the shaders of scene mesh materials
 * named Diffuse, Specular or MultiTexBlend for fog-aware ones. Those shaders are looked up lazily
 * and cached in static fields shared by all instances.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FogSettings : MonoBehaviour 
{
	public Color        m_color	= Color.white;
	public float        m_density	= 0.5f;
	public float        m_startDistance	= 500.0f;
	public float        m_endDistance	= 800.0f;
	public FogMode      m_mode	= FogMode.Linear;
	public bool			m_bHWFog = false;
	public bool			m_bCustomFog = true;
	public bool			m_bSearchForDiffuse = true;

	/// <summary>
	/// The Shader.Find result is cached for every instance; the lookup repeats only while the
	/// cached value is still null.
	/// </summary>
	static Shader _customFogLin = null;
	static Shader customFogLin
	{
		get
		{
			if ( _customFogLin == null )
			{
				_customFogLin = Shader.Find("DiffuseFogLinear");
			}

			return _customFogLin;
		}
	}

	static Shader _customFogExp = null;
	static Shader customFogExp
	{
		get
		{
			if ( _customFogExp == null )
			{
				_customFogExp = Shader.Find( "DiffuseFogExp" );
			}

			return _customFogExp;
		}
	}

	static Shader _customFogExp2 = null;
	static Shader customFogExp2
	{
		get
		{	
			if ( _customFogExp2 == null )
			{
				_customFogExp2 = Shader.Find("DiffuseFogExp2");
			}

			return _customFogExp2;
		}
	}

	static Shader _customFogSpecLin = null;
	static Shader customFogSpecLin
	{
		get
		{
			if ( _customFogSpecLin == null )
			{
				_customFogSpecLin = Shader.Find("SpecFogLinear" );
			}

			return _customFogSpecLin;
		}
	}

	static Shader _customFogMultiTex = null;
	static Shader customFogMultiTex
	{
		get
		{
			if ( _customFogMultiTex == null )
			{
				_customFogMultiTex = Shader.Find("MultiTexBlendFog");
			}

			return _customFogMultiTex;
		}
	}

	void Awake()
	{
		ApplySettings();
	}

	void OnDestroy()
	{
		if ( m_bCustomFog )
		{
			// Overwrites the global start and end values this component set, so they no longer
			// hold its distances after it is destroyed.
			Shader.SetGlobalFloat("_JALVANEX_FOG_START", 99999.0f );
			Shader.SetGlobalFloat("_JALVANEX_FOG_END",0.0f);
		}
	}

	void ReplaceDiffuse()
	{
		Shader customFog = null;
		// Only the Diffuse replacement depends on the fog mode; the Specular and MultiTexBlend
		// replacements are the same for every mode.
		switch ( m_mode )
		{
		case FogMode.Linear:
			customFog = customFogLin;
			break;
		case FogMode.Exponential:
			customFog = customFogExp;
			break;
		case FogMode.ExponentialSquared:
			customFog = customFogExp2;
			break;
		}

		// Only renderers active at call time are found, so objects spawned later keep their
		// original shaders.
		MeshRenderer[] renderers = FindObjectsOfType(typeof(MeshRenderer)) as MeshRenderer[];
		foreach( MeshRenderer mr in renderers )
		{
			for ( int i = 0; i < mr.sharedMaterials.Length; ++i )
			{
				// The name check reads sharedMaterials, but the write goes through materials,
				// which gives the renderer its own material copies and leaves the shared assets
				// unchanged.
				if ( mr.sharedMaterials[i].shader.name == "Diffuse" )
				{
					mr.materials[i].shader = customFog;
				}
				else if ( mr.sharedMaterials[i].shader.name == "Specular")
				{
					mr.materials[i].shader = customFogSpecLin;
				}
				else if ( mr.sharedMaterials[i].shader.name == "MultiTexBlend" )
				{
					mr.materials[i].shader = customFogMultiTex;
				}

			}
		}
	}

	public void ApplySettings()
	{
		// Edit mode outside play always turns on built-in fog, even when m_bHWFog is false.
		if ( m_bHWFog || ( Application.isEditor && !Application.isPlaying ) )
		{
			RenderSettings.fog			= true;
			RenderSettings.fogColor		= m_color;
			RenderSettings.fogDensity	= m_density;
			RenderSettings.fogEndDistance = m_endDistance;
			RenderSettings.fogMode		= m_mode;
			RenderSettings.fogStartDistance = m_startDistance;
		}
		else
		{
			RenderSettings.fog = false;
		}

		if ( m_bCustomFog )
		{
			Shader.SetGlobalColor("_JALVANEX_FOG_COLOR", m_color );
			Shader.SetGlobalFloat("_JALVANEX_FOG_START", m_startDistance );
			Shader.SetGlobalFloat("_JALVANEX_FOG_END",m_endDistance);
			Shader.SetGlobalFloat("_JALVANEX_FOG_DENSITY", m_density );

			// Shader replacement happens only during play, so edit-mode calls never change scene
			// materials.
			if ( m_bSearchForDiffuse && Application.isPlaying )
			{
				ReplaceDiffuse();
			}
		}
	}
}
