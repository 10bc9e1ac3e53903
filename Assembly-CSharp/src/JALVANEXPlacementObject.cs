/*
 * Draws a scene-view gizmo at the object's position: a sphere of radius m_gizmoSize in
 * m_gizmoColor, plus three axis-aligned lines, each m_gizmoSize long and centered on that
 * position.
 */
using UnityEngine;

public class JALVANEXPlacementObject : MonoBehaviour
{
	public float m_gizmoSize = 0.25f;
	
	public Color m_gizmoColor = Color.yellow;
	
	private void OnDrawGizmos()
	{
		Gizmos.color = this.m_gizmoColor;
		Gizmos.DrawSphere(base.transform.position, this.m_gizmoSize);
		Gizmos.DrawLine(base.transform.position - new Vector3(-this.m_gizmoSize / 2f, 0f, 0f), base.transform.position - new Vector3(this.m_gizmoSize / 2f, 0f, 0f));
		Gizmos.DrawLine(base.transform.position - new Vector3(0f, -this.m_gizmoSize / 2f, 0f), base.transform.position - new Vector3(0f, this.m_gizmoSize / 2f, 0f));
		Gizmos.DrawLine(base.transform.position - new Vector3(0f, 0f, -this.m_gizmoSize / 2f), base.transform.position - new Vector3(0f, 0f, this.m_gizmoSize / 2f));
	}
}
