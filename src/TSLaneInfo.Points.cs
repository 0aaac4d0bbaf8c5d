using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

// The lane's middle points for the editor and its first point.
public partial class TSLaneInfo
{
	[XmlIgnore]
	public List<Vector3> middlePoints;

	public Vector3 StartingPoint => points != null && points.Length > 0 ? points[0].point : Vector3.zero;
}
