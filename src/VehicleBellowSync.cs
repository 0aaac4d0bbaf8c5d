/*
 * For bellows objects with a child named root, registers each direct child of that root as a net
 * child, then removes itself in the default configuration.
 */
using UnityEngine;

public class VehicleBellowSync : NetAuthorityBehaviour
{
	protected override bool ShouldAddBehaviour()
	{
		var desc = GetComponent<BellowsDescriptor>();
		var bellows = TransformUtils.FindChildByName(transform, "root");

		return ObjectUtil.IsNotNull(desc) && ObjectUtil.IsNotNull(bellows);
	}

	protected override void AddBehaviourToGameObject()
	{
		var bellows = TransformUtils.FindChildByName(transform, "root");

		// Only the direct children of root are iterated.
		foreach (Transform t in bellows)
		{
			NetGameObjectUtils.AddNetChild(gameObject, t.gameObject, true);
		}
	}

	protected override void DefaultConfiguration()
	{
		DestroyImmediate(this, true);
	}
}
