using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// <summary>
/// A path of points, drawn as a line.
/// </summary>
public class PathLine
{
	public List<Vector3> linePoints = new List<Vector3>();
	public VectorLine line;

	public PathLine()
	{
		line = new VectorLine("PathLine", linePoints, 2f);
	}

	public void Append(Vector3 point)
	{
		linePoints.Add(point);
	}

	public void UpdateLine()
	{
		line.Draw3D();
	}

	public void HideLine()
	{
		line.active = false;
	}

	public void DestroyLine()
	{
		VectorLine.Destroy(ref line);
	}

	// The point at a distance along the path; the last point past its end.
	public Vector3 GetPoint(float distance)
	{
		for (int i = 1; i < linePoints.Count; i++)
		{
			float segment = Vector3.Distance(linePoints[i - 1], linePoints[i]);
			if (distance <= segment)
			{
				return Vector3.Lerp(linePoints[i - 1], linePoints[i], segment > 0 ? distance / segment : 0);
			}
			distance -= segment;
		}
		return linePoints[linePoints.Count - 1];
	}
}
