using UnityEngine;

// Checks to see if the object is out of bounds
public class KillPlaneChecker : MonoBehaviour
{
	/// <summary>
	/// This trigger sits on a child of the Block. Only a layer 9 collider with no Block on itself
	/// or its parent removes the block.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		// It's me, it's me!
		Block block = transform.parent.GetComponent<Block>();
		if (block != null)
		{
			// Already destroying, we can't destroy twice!
			if (block.IsDestroying)
				return;

			// Ignore contact with our own trigger.
			if (other != null && other.gameObject != gameObject)
			{
				if (other.gameObject.layer == Block.kKillTriggerLayer)
				{
					// Only kill the one that triggered, not the parent and children
					if (other.transform.GetComponent<Block>() == null)
					{
						// We need to make sure the Block isn't attached to a parent arch as well, since we are working with bones and structures above us.
						if ((other.transform.parent == null) || (other.transform.parent.GetComponent<Block>() == null))
						{
							// It's us!  Time to pop us off the game board!
							block.TriggerEntered();
						}
					}
				}
			}
		}
	}
}
