using UnityEngine;

[System.Serializable]
public class MapFriendPicture : MonoBehaviour 
{
	private int LevelNum = -1;
	public NguiWWWTextureBinding textureBinding;
	public NguiVisibilityBinding visBinding;

	void Awake()
	{
		// Expects to sit directly under a MapLevel, whose root context is its level's: the paths are
		// read from that level.
		MapLevel ml = transform.parent.GetComponent<MapLevel>();
		if(ml != null)
			LevelNum = ml.m_levelNum;

		if(textureBinding != null)
			textureBinding.Path = "FriendScore.ImageURL";
		if(visBinding != null)
			visBinding.Path = "FriendScore.ImageURL";
	}
}
