/*
 * Serializable lane data read from and written to XML: each lane holds its points, connectors,
 * neighbour links, speed, density and occupancy settings. The allowed vehicle types and the lane's
 * extra info are stored as enums in code but go to XML as plain ints through wrapper properties.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class TSConnectorOtherPoints
{
	[XmlElement("lane")]
	public int lane = -1;

	[XmlElement("connector")]
	public int connector = -1;

	[XmlElement("pointIndex")]
	public int pointIndex = -1;
}
[Serializable]
public partial class TSLaneInfo
{
	public enum LaneTypeInfo
	{
		Bridge,
		AdjacentLanesToTheLeft,
		Ceiling
	}

	[Flags]
	public enum VehicleType
	{
		Taxi = 1 << 0,
		Bus = 1 << 1,
		Light = 1 << 2,
		Medium = 1 << 3,
		Heavy = 1 << 4,
		Train = 1 << 5,
		Heavy_Machinery = 1 << 6,
		Pedestrians = 1 << 7,
		BRT_Bus = 1 << 8,
		user_Taxi = 1 << 9,
		user_Bus = 1 << 10,
		user_Light = 1 << 11,
		user_Medium = 1 << 12,
		user_Heavy = 1 << 13,
		user_Train = 1 << 14,
		user_Heavy_Machinery = 1 << 15,
		user_Pedestrians = 1 << 16,
		user_BRT_Bus = 1 << 17,
		Cyclist = 1 << 18,
		user_Cyclist = 1 << 19,
		Railway = 1 << 20
	}

	[XmlElement("key")]
	public string key;

	[XmlElement("LaneWidth")]
	public float laneWidth;

	[XmlIgnore]
	public VehicleType vehicleType;

	[XmlElement("MaxSpeedAllowed")]
	public float maxSpeed;

	[XmlArray("AllPoints")]
	[XmlArrayItem("point")]
	[SerializeField]
	public TSPoints[] points;

	[XmlArray("Connectors")]
	[XmlArrayItem("connector")]
	[SerializeField]
	public TSLaneConnector[] connectors;

	/// <summary>
	/// Index of the linked lane on the right; -1 from the constructor means no link.
	/// </summary>
	[XmlElement("RightLinkIndex")]
	public int laneLinkRight;

	[XmlElement("LeftLinkIndex")]
	public int laneLinkLeft;

	[XmlElement("TrafficDensity")]
	public float trafficDensity;

	[XmlElement("Ocupation")]
	public float totalOcupation;

	[XmlElement("TotalDistance")]
	public float totalDistance;

	[XmlIgnore]
	public LaneTypeInfo laneAuxInfo;

	[XmlIgnore]
	public TSTrafficLight trafficLight;

	[XmlElement("MaxOcupation")]
	public float maxTotalOcupation;

	public int localizedMaxSpeed;

	[XmlElement("VehicleTypeMask")]
	public int vehicleTypeMask
	{
		get
		{
			return (int)vehicleType;
		}
		set
		{
			vehicleType = (VehicleType)value;
		}
	}

	[XmlElement("LaneAuxInfoMask")]
	public int laneAuxInfoMask
	{
		get
		{
			return (int)laneAuxInfo;
		}
		set
		{
			laneAuxInfo = (LaneTypeInfo)value;
		}
	}

	public TSLaneInfo()
	{
		key = string.Empty;
		middlePoints = new List<Vector3>();
		laneWidth = 2.5f;
		// Casting -1 sets every bit, so a new lane allows every vehicle type.
		vehicleType = (VehicleType)(-1);
		maxSpeed = 50f;
		laneLinkRight = -1;
		laneLinkLeft = -1;
		trafficDensity = 1f;
		maxTotalOcupation = 75f;
	}
}
