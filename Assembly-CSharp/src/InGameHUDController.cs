using UnityEngine;

/// <summary>
/// The HUD's way out of a level: back to the map, which walks the marker on when the level just
/// won unlocked the next one.
/// </summary>
public class InGameHUDController : MonoBehaviour
{
    public void ExitToMap()
    {
        LevelsManagerContext levels = SingletonResource<LevelsManager>.Instance.GetContext();
        MapControlUI.sMoveToNextLevel = levels.ShowNewLevelUnlockedMovement;
        levels.ShowNewLevelUnlockedMovement = false;
        JALVANEXTime.UnPause();
        MonoSingleton<InGameViewModel>.Instance.Context.IsGamePaused = false;
        Application.LoadLevel("empty");
        AutoCreatedSingleton<UIRootManager>.Instance.SetActiveUIRoot(UC_GameInfo.eUIRoots.Main.ToString());
        SingletonResource<MusicControl>.Instance.MapMusic();
        JALVANEXAnalytics.OnMenuShown("Main");
    }

    /// <summary>
    /// The end of level's Next: back to the map, where the marker walks on to the level just
    /// unlocked and that level's popup opens.
    /// </summary>
    public void NextLevelButtonPressed()
    {
        MapControlUI.sOpenLevelPopupAfterMove = SingletonResource<LevelsManager>.Instance.GetContext().ShowNewLevelUnlockedMovement;
        ExitToMap();
    }
}
