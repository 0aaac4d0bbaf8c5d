/*
 * Registers the triangle joint's triangle object as a net child of this object at setup; the
 * default configuration then removes this component.
 */
using UnityEngine;

public class TriangleJointSync : NetAuthorityBehaviour
{
	protected override bool ShouldAddBehaviour()
	{
		return GetComponent<TriangleJointDescriptor>();
	}

	protected override void AddBehaviourToGameObject()
	{
		var desc = GetComponent<TriangleJointDescriptor>();
		NetGameObjectUtils.AddNetChild(gameObject, desc.triangle.gameObject, true);
	}

	protected override void DefaultConfiguration()
	{
		DestroyImmediate(this, true);
	}
}
