using UnityEngine;
using Xunit;

public class JALVANEXPlacementObjectTests : EngineTest
{
    [Fact]
    public void DrawsItsGizmoInItsOwnColor()
    {
        JALVANEXPlacementObject marker = new GameObject("marker").AddComponent<JALVANEXPlacementObject>();
        marker.m_gizmoColor = Color.red;
        Gizmos.color = Color.white;
        EngineLoop.SendToAll("OnDrawGizmos", null);
        Assert.True(Gizmos.color == Color.red);
    }
}
