/*
 * Checks the quality selector, which skips some frames, measures a run of frame times and steps
 * QualitySettings down one level when the run is slow. The level stays put when frames are fast,
 * and the selector disables itself. More than ten hitches or jumps over the average also force a
 * step down, whatever the target. The fields capture the static frame time, quality level and
 * cursor flag at construction so that Dispose can restore them.
 */
using UnityEngine;
using Xunit;

public class JALVANEXQualitySelectorTests : EngineTest
{
    private readonly float m_frameTime = EngineLoop.FrameTime;
    private readonly int m_level = QualitySettings.GetQualityLevel();
    private readonly int m_needsCursor = JALVANEXMetroBridge._bMetroNeedsCursor;

    public JALVANEXQualitySelectorTests()
    {
        // Every test starts at level 3, so one step down reads as 2.
        QualitySettings.SetQualityLevel(3, false);
        JALVANEXMetroBridge._bMetroNeedsCursor = 0;
    }

    public override void Dispose()
    {
        EngineLoop.FrameTime = m_frameTime;
        QualitySettings.SetQualityLevel(m_level, false);
        JALVANEXMetroBridge._bMetroNeedsCursor = m_needsCursor;
        base.Dispose();
    }

    /// <summary>Skips 3 frames, then measures 10 at the given frame time against the target.</summary>
    private static void Measure(float frameTime, float targetDT, int frames)
    {
        EngineLoop.FrameTime = frameTime;
        // The arguments are 3 frames to skip, 10 to measure and the target frame time.
        JALVANEXQualitySelector.Instance.StartManageQuality(3, 10, targetDT);
        EngineLoop.Frames(frames);
    }

    [Fact]
    public void SlowFramesStepQualityDownOneLevelPerMeasurement()
    {
        // 0.05 s is above the 0.04 target, so after 3 skipped and 10 measured frames the level
        // drops from 3 to 2, and another 13 frames take it to 1.
        Measure(0.05f, 0.04f, 13);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        EngineLoop.Frames(13);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void FastFramesKeepTheLevelAndEndTheMeasurement()
    {
        // 1/30 s, about 0.033, is under 0.04, so level 3 stays and the selector turns itself off.
        Measure(1f / 30f, 0.04f, 13);
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.False(JALVANEXQualitySelector.Instance.enabled);
    }

    [Fact]
    public void MoreThanTenHitchesStepDownWhateverTheTarget()
    {
        Measure(0.1f, 1f, 13);
        // After 13 frames of 0.1 s against a 1 s target, the ten hitches have not yet triggered a
        // drop, and one more frame makes it happen.
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        EngineLoop.Frame();
        Assert.Equal(2, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void MoreThanTenJumpsOverTheAverageStepDown()
    {
        // Three frames are skipped and three measured at 0.02 s, which sets the average, before
        // the ten slower 0.05 s frames.
        Measure(0.02f, 1f, 6);
        EngineLoop.FrameTime = 0.05f;
        EngineLoop.Frames(10);
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        EngineLoop.Frame();
        Assert.Equal(2, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void AtTheLowestLevelItStopsAndAsksForTheCursorOnce()
    {
        QualitySettings.SetQualityLevel(0, false);
        // At level 0 there is nowhere to step down to, and over 40 frames the cursor flag is set
        // to 1 and no higher.
        Measure(0.05f, 0.04f, 40);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Equal(1, JALVANEXMetroBridge._bMetroNeedsCursor);
    }

    [Fact]
    public void QualityTheUserChoseIsLeftAlone()
    {
        // A non-zero "CustomQual" pref marks a level the user chose, so slow frames change
        // nothing.
        PlayerPrefs.SetInt("CustomQual", 1);
        Measure(0.05f, 0.04f, 13);
        Assert.Equal(3, QualitySettings.GetQualityLevel());
    }
}
