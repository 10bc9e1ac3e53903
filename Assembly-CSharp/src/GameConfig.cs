/*
 * Holds gameplay tuning values as public fields with defaults on a Singleton-based instance. The
 * class only stores them; it has a default constructor and one that passes a pointer to the base.
 */
using System;
using UnityEngine;

public class GameConfig : Singleton<GameConfig>
{
	public float m_minPlayableWidth = 640f;

	public float m_startingDropSpeedDrag = 100f;

	public float m_startingDropSpeedOther = 300f;

	public float m_accelerateFactor = 10f;

	public float m_waitCounter = 0.2f;

	public float m_keyRepeatRate = 10f;

	public float m_rotKeyRepeatRate = 5f;

	public float m_horizontalScalar = 1f;

	public float m_hangingScalar = 1f;

	public float m_neighborDistribution = 0.6f;

	public int m_numShadesOfRed = 4;

	public float m_crackOnPercLeft = 0.95f;

	public GameConfig()
	{
	}

	public GameConfig(UIntPtr dummy)
		: base(dummy)
	{
	}
}
