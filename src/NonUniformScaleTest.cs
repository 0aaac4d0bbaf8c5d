using UnityEngine;
using EdyCommonTools;

public partial class NonUniformScaleTest : MonoBehaviour
{
	public enum Shape { Sphere, Box, Cylinder }

	public Shape shape;

	[Range( 0, 1 )]
	public float fill;

	[Range( -1, 1 )]
	public float testX;

	public float testY;

	Rigidbody m_rb;
	ConfigurableJoint m_joint;
	SoftJointLimit m_limit;

	public NonUniformScaleTest ()
	{
		size = Vector3.one;
		fill = 1;
	}

	void OnEnable ()
	{
		m_rb = GetComponent<Rigidbody>();
		m_joint = GetComponent<ConfigurableJoint>();

		// Diagonal inertia proportional to mass and size: a 10 kg body with size (1,2,1) gets
		// (0.5,1,0.5).
		m_rb.inertiaTensor = m_rb.mass * 0.05f * size;
		Debug.Log("Inertia: " + m_rb.inertiaTensor + " " + m_rb.inertiaTensorRotation);
	}

	void Update ()
	{
		// Offset of this body from the joint anchor, in the connected body's space.
		Vector3 p0 = m_joint.connectedBody.transform.InverseTransformPoint(transform.position) - m_joint.connectedAnchor;
		float r0 = ContainerRadius( shape, size * 0.5f, p0, fill );

		Debug.DrawRay(m_joint.connectedBody.transform.TransformPoint(m_joint.connectedAnchor), 
			m_joint.connectedBody.transform.TransformDirection(p0.normalized * r0),
			GColor.deepOrange);
	}

	void FixedUpdate ()
	{
		// Uses where the body will be one step ahead, from its velocity relative to the container.
		// The limit then already fits when the joint is solved.
		Vector3 p0 = m_joint.connectedBody.transform.InverseTransformPoint(m_rb.position + (m_rb.velocity - m_joint.connectedBody.GetPointVelocity(m_rb.position)) * Time.deltaTime) - m_joint.connectedAnchor;
		Vector3 hs = size * 0.5f;

		m_limit.limit = ContainerRadius( shape, hs, p0, fill );
		m_joint.linearLimit = m_limit;
	}

	void OnDrawGizmos ()
	{
		Gizmos.color = GColor.purple;
		Gizmos.DrawWireSphere( transform.position, 0.1f );

		if (m_joint != null) {
			Gizmos.color = GColor.green;
			Gizmos.matrix = m_joint.connectedBody.transform.localToWorldMatrix;
			Gizmos.DrawWireCube( m_joint.connectedAnchor, size );
			}
	}


	//
	// Tools for containers
	//

	/// <summary>
	/// Return the distance from the center of the container to its
	/// surface along the specified direction. Shape is one of the
	/// shapes that can be used as fluid containers. Semiaxes is a vector with the
	/// container semiaxes in local space, and dir is the direction
	/// to probe in local space. The result is in local units.
	/// </summary>
	public static float ContainerRadius (Shape shape, Vector3 semiAxes, Vector3 direction, float fillLevel)
	{
		// Full container (fillLevel 1) returns 0. Empty (0) returns the bare box or cylinder
		// radius. Unit-cube Box toward (1,1,0) at fill 0.5: lerp(1.414, 1, 0.5) = 1.207, times 0.5
		// = 0.604.
		float r = 0;

		float ellipsoidRadius = EllipsoidRadius( semiAxes, direction );

		// Assume ellipsoid is concentric and/or fillLevel == 1
		switch (shape) {
		case Shape.Sphere:
			r = ellipsoidRadius;
			break;
		case Shape.Box:
			r = Mathf.Lerp( BoxRadius( semiAxes, direction ), ellipsoidRadius, fillLevel );
			break;
		case Shape.Cylinder:
			r = Mathf.Lerp( CylinderRadius( semiAxes, direction ), ellipsoidRadius, fillLevel );
			break;
		}

		// Half-filled containers (fillLevel == 0.5f) have radius / 2
		return r * Mathf.Clamp01( 1 - fillLevel );
	}

	/// <summary>
	/// Given a 2D ellipse with semiaxes a and b along x and y axes
	/// respectively, and a 2D direction, return the distance on the
	/// ellipse to its center along that direction.
	/// </summary>
	public static float EllipseRadius (float a, float b, float x, float y)
	{
		// A zero-length direction divides by zero and yields NaN. Example: a=2, b=1, direction
		// (1,0) gives 2.
		float r = Mathf.Sqrt( x*x + y*y );
		float sin = y / r;
		float cos = x / r;
		float asin_x = a * sin;
		float bcos_y = b * cos;
	
		return (a*b) / Mathf.Sqrt( asin_x*asin_x + bcos_y*bcos_y );
	}

	/// <summary>
	/// Given the semimajor axis and semiminor axis of an ellipse, return
	/// half the length of the chord defined by the horizontal line that
	/// passes vertically at y. If y belongs outside the ellipse, return 0.
	/// </summary>
	public static float EllipseHorizontalSemiChord (float a, float b, float y)
	{
		// x2 is b² - y². For a=2, b=1, y=0 the half chord is 2.
		float x2 = (b+y) * (b-y);
		return x2 < 0? 0 : a * Mathf.Sqrt( x2 ) / b;
	}

	/// <summary>
	/// Given the semiaxes of a rectangle and a 2D direction, return
	/// the radius of the rectangle along that direction. Note that
	/// direction must represent a radial direction, not an arbitrary
	/// vector.
	/// </summary>
	public static float RectangleRadius (float a, float b, float x, float y)
	{
		float fx, fy;	// Coordinates of the intersecting point

		// If the direction is steeper than the diagonal, it hits the horizontal edge (y = +-b)
		if (MathUtility.FastAbs(y/x) > MathUtility.FastAbs(b/a)) {
			fy = b * Mathf.Sign(y);
			fx = fy * x / y;
			}
		// Else, it hits the vertical edge (x = +-a)
		else {
			fx = a * Mathf.Sign(x);
			fy = fx * y / x;
			}
	
		return Mathf.Sqrt(fx*fx + fy*fy);
	}

	/// <summary>
	/// Given an ellipsoid center and semiaxes, and a radial direction,
	/// return the distance on the surface of the ellipsoid along that
	/// direction. An ellipsoid has the same center but different radius
	/// along each axis.
	/// </summary>
	public static float EllipsoidRadius (Vector3 semiAxes, Vector3 dir)
	{
		// Temps
		float ab = semiAxes.x * semiAxes.y,
			  ac = semiAxes.x * semiAxes.z,
			  bc = semiAxes.y * semiAxes.z,
			  abc = ab * semiAxes.z;

		// Vector length and normalized components
		float rs = dir.magnitude;
		// A zero direction makes these NaN, and the result too.
		float uz = dir.z / rs;
		float uy = dir.y / rs;
		float ux = dir.x / rs;
	
		// Temps
		float abu = ab * uz,
			  acu = ac * uy,
			  bcu = bc * ux;
	
		return abc / Mathf.Sqrt( abu*abu + acu*acu + bcu*bcu );
	}

	/// <summary>
	/// Given the semiaxes of a box centered in local space and a
	/// direction, return the distance from the center to the box
	/// surface along that direction.
	/// </summary>
	public static float BoxRadius (Vector3 semiAxes, Vector3 dir)
	{
		// Reduces 3D to two 2D steps: the rectangle radius in the xy plane becomes the second
		// semiaxis of a rectangle spanned by z and the xy distance. A unit cube along (1,1,0)
		// gives √2.
		float xhs = RectangleRadius( semiAxes.x, semiAxes.y, dir.x, dir.y );
		float rs = Mathf.Sqrt( dir.x*dir.x + dir.y*dir.y );
	
		return RectangleRadius( semiAxes.z, xhs, dir.z, rs );
	}

	public static float CylinderRadius (Vector3 semiAxes, Vector3 dir)
	{
		// Same reduction as BoxRadius, with an elliptical xy cross-section.
		float xhs = EllipseRadius( semiAxes.x, semiAxes.y, dir.x, dir.y );
		float rs = Mathf.Sqrt( dir.x*dir.x + dir.y*dir.y );
	
		return RectangleRadius( semiAxes.z, xhs, dir.z, rs );
	}

}
