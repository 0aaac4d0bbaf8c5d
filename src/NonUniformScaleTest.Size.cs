using UnityEngine;

public partial class NonUniformScaleTest
{
	// Container size in the connected body's local units (box extents, ellipsoid or cylinder diameters).
	public Vector3 size;
}
