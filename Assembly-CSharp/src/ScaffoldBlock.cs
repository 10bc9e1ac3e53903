/*
 * A Block that also keeps a reference to another Block, hidden from the inspector.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class ScaffoldBlock : Block
{
	[HideInInspector] public Block m_prevBlock;
}
