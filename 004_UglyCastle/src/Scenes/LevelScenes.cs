namespace UglyCastle.Scenes
{
    /// <summary>The level scenes named in the levels CSV, built from one table.</summary>
    public static class LevelScenes
    {
        public static void Register()
        {
        }
    }
}
