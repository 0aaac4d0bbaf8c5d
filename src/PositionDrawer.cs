/*
 * Keeps a trail of the object's last num positions, adding one sample per frame. The trail is
 * drawn as gizmo spheres whose size and opacity grow from the oldest sample to the newest.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Visual debug
/// </summary>
public partial class PositionDrawer : MonoBehaviour
{
	public int num = 0;

	void Awake()
	{
		positionQueue = new Queue<Vector3>(num);
	}

	void Update()
	{
		Vector3 position = transform.position;
		positionQueue.Enqueue(position);

		// The queue holds at most num samples; when num is 0, each new sample is removed as soon
		// as it is added.
		if (positionQueue.Count > num)
		{
			positionQueue.Dequeue();
		}
	}

	[ContextMenu("Clear")]
	private void Clear()
	{
		positionQueue.Clear();
	}

	void OnDrawGizmos()
	{
		if (positionQueue == null) return;
		int index = 0;
		int total = positionQueue.Count;
		foreach(var pos in positionQueue )
		{
			// With 10 samples, the oldest has fraction 0 and is invisible, and the newest has
			// fraction 0.9 and radius 0.09.
			float fraction = (float)index/total;
			float radius = 0.1f * fraction;
			float alpha = fraction;
			Color col = this.c;
			col.a = alpha;
			Gizmos.color = col;
			Gizmos.DrawSphere(pos,radius);
			index++;
		}
	}
}
