using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The HUD scene, loaded additively once and kept: the HUD's UI root with its view model, the
    /// pause button, the dim and input blocker behind popups, the inspector's animations, the
    /// in-level panels and the HUD's popups.
    /// </summary>
    public static class HudScene
    {
        public static void Build()
        {
            GameObject root = SceneKit.Obj("HUD", null);
            NguiRootContext view = root.AddComponent<NguiRootContext>();
            MenuScene.Camera(root.transform);

            InGameViewModel viewModel = null;
            SceneKit.Build("InGameViewModel", null, go =>
            {
                viewModel = go.AddComponent<InGameViewModel>();
                viewModel.View = view;
                viewModel.m_pauseButton = SceneKit.Obj("PauseButton", root.transform);
                SceneKit.Collider(viewModel.m_pauseButton, 80f, 80f);
                viewModel.m_inputBlocker = SceneKit.Obj("HudInputBlocker", root.transform, false);
                SceneKit.Collider(viewModel.m_inputBlocker, 10000f, 10000f);
                viewModel.m_screenDim = SceneKit.Obj("HudScreenDim", root.transform, false);
                GameObject dino = SceneKit.Obj("Dinocrates", root.transform);
                foreach (string anim in new[] { "Blink", "Turn", "TurnedBlink", "TurnBack", "Hop" })
                {
                    SceneKit.Obj(anim, dino.transform, false);
                }
                viewModel.m_dinocratesAnims = dino.AddComponent<DinocratesAnims>();
            });

            HudLevelPanels.Build(root.transform, viewModel);
            HudPanels.Build(root.transform, viewModel);
        }
    }
}
