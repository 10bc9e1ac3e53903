using UnityEngine;
using Xunit;

public class LevelResetTests : EngineTest
{
    [Fact]
    public void ResetRestoresRemovedObjectsAndDestroysSpawnedOnes()
    {
        GameObject block = new GameObject("block");
        block.transform.position = new Vector3(1f, 0f, 0f);
        block.AddComponent<JALVANEXResetable>();
        block.AddComponent<SelfDestruct>().m_deathTime = 1f;
        JALVANEXResetable spawned = new GameObject("spawned").AddComponent<JALVANEXResetable>();
        spawned.m_bAlwaysExists = false;
        block.transform.position = new Vector3(5f, 0f, 0f);
        block.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        block.transform.localScale = new Vector3(2f, 2f, 2f);
        RunSeconds(1.1f);
        Assert.False(block.activeSelf);

        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        EngineLoop.Frame();
        Assert.True(block.activeSelf);
        Assert.True(block.transform.position == new Vector3(1f, 0f, 0f));
        Assert.True(block.transform.rotation == Quaternion.identity);
        Assert.True(block.transform.localScale == Vector3.one);
        Assert.True(spawned == null);
        RunSeconds(0.5f);
        Assert.True(block.activeSelf);
    }

    [Fact]
    public void RemovingASpawnedObjectDestroysIt()
    {
        JALVANEXResetable spawned = new GameObject("spawned").AddComponent<JALVANEXResetable>();
        spawned.m_bAlwaysExists = false;
        JALVANEXResetable.Remove(spawned.gameObject);
        EngineLoop.Frame();
        Assert.True(spawned == null);
    }
}
