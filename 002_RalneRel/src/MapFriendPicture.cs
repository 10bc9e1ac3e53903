using UnityEngine;

[System.Serializable]
public class MapFriendPicture : MonoBehaviour 
{
	private int LevelNum = -1;
	public NguiWWWTextureBinding textureBinding;
	public NguiVisibilityBinding visBinding;

	void Awake()
	{
		// Expects to sit directly under a MapLevel; otherwise the paths use -1.
		MapLevel ml = transform.parent.GetComponent<MapLevel>();
		if(ml != null)
			LevelNum = ml.m_levelNum;

		if(textureBinding != null)
			textureBinding.Path = "LevelsInfo.LevelCollection." + LevelNum.ToString() + ".HighScores.FriendScore.ImageURL";
		if(visBinding != null)
			visBinding.Path = "LevelsInfo.LevelCollection." + LevelNum.ToString() + ".HighScores.FriendScore.ImageURL";
	}
}
