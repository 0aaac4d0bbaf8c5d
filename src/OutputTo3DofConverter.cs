/*
 * Static conversions between vehicle-frame values in -1..1 and 3DOF platform values in 0..1, all
 * built on MathUtils.Scale. The acceleration conversions also reorder axes.
 */
using UnityEngine;

public class OutputTo3DofConverter {
	
	/// <summary>
	/// Converts vehicle acceleration to DOF acceleration (-1, 1) -> (0, 1)
	/// </summary>
	public static Vector3 To3DofAcceleration(Vector3 acceleration)
	{
		// Vehicle (x, y, z) becomes (scaled -z, scaled x, scaled y), so the negated z feeds the
		// first platform axis.
		return new Vector3
                        (	MathUtils.Scale(-acceleration.z, -1.0f, 1.0f, 0.0f, 1.0f),
			                MathUtils.Scale( acceleration.x, -1.0f, 1.0f, 0.0f, 1.0f),
			                MathUtils.Scale( acceleration.y, -1.0f, 1.0f, 0.0f, 1.0f));
	}

	public static Vector2 To3DofPitch(Vector2 rotation)
	{
		rotation.x = MathUtils.Scale(rotation.x, -1.0f, 1.0f, 0.0f, 1.0f);
		rotation.y = MathUtils.Scale(rotation.y, -1.0f, 1.0f, 0.0f, 1.0f);
		return rotation;
	}

	public static float To3DofPitch(float pitch)
	{
		return MathUtils.Scale( pitch, -1.0f, 1.0f, 0.0f, 1.0f);
	}

	/// <summary>
	/// Convert DOF acceleration to Vehicle acceleration (0, 1) -> (-1, 1)
	/// </summary>
	public static Vector3 ToVehicleAcceleration(Vector3 dofAcceleration)
	{
		// Undoes the acceleration reordering: dof y returns to x, dof z returns to y, and dof x,
		// rescaled and negated, returns to z.
		return new Vector3
                        (MathUtils.Scale(dofAcceleration.y, 0.0f, 1.0f, -1.0f, 1.0f),
					    MathUtils.Scale(dofAcceleration.z, 0.0f, 1.0f, -1.0f, 1.0f),
					    -1.0f * MathUtils.Scale(dofAcceleration.x, 0.0f, 1.0f, -1.0f, 1.0f)
	           );
	}
}
