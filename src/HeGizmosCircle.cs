/*
 * Draws one circle, or two circles sharing a centre, as editor gizmos in the object's local XZ
 * plane. Both gizmo callbacks apply the object's transform and a colour, pick the radii by type,
 * and then restore the previous gizmo matrix and colour.
 */
using UnityEngine;

public class HeGizmosCircle : MonoBehaviour
{

	public int type;
	public float m_inR;
	public float m_outR;
	public float m_Radius = 1f;
    public float m_Theta = 0.1f;

	public Color m_Color = Color.green;

	void OnDrawGizmos()
    {
        if (transform == null) return;
		// The angle step has a floor so the drawing loop cannot stall on a zero or negative step.
		if (m_Theta < 0.0001f) m_Theta = 0.0001f;
		var oldMatrix = Gizmos.matrix;
		var oldColor = Gizmos.color;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = m_Color;
		// Type 0 draws m_Radius. Any other value draws both m_inR and m_outR.
		if (type == 0)
		{
			DrawCicle(m_Radius);
		}
		else
		{
			DrawCicle(m_inR);
			DrawCicle(m_outR);
		}
		Gizmos.color = oldColor;
		Gizmos.matrix = oldMatrix;


    }

	void OnDrawGizmosSelected()
	{
        if (transform == null) return;
		if (m_Theta < 0.0001f) m_Theta = 0.0001f;
		var oldMatrix = Gizmos.matrix;
		var oldColor = Gizmos.color;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.red;
		if (type == 0)
		{
			DrawCicle(m_Radius);
		}
		else
		{
			DrawCicle(m_inR);
			DrawCicle(m_outR);
		}
		Gizmos.color = oldColor;
		Gizmos.matrix = oldMatrix;
	}

	void DrawCicle(float r)
	{
		var start = Vector3.zero;
		var firstPos = Vector3.zero;
		// Steps by m_Theta radians. With 0.1 this gives about 63 points, from 0 to 6.2, and the
		// final line closes the gap back to the first point.
		for (float angle = 0f; angle < Mathf.PI * 2f; angle += m_Theta)
		{
			float x = r * Mathf.Cos(angle);
			float z = r * Mathf.Sin(angle);
			var end = new Vector3(x, 0f, z);
			// Only the first point matches, because the angle starts at exactly 0 and the step is
			// positive.
			if (angle == 0)
				firstPos = end;
			else
				Gizmos.DrawLine(start, end);

            start = end;
        }
		Gizmos.DrawLine(firstPos, start);
	}
}
