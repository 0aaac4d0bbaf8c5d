/*
 * A scene component that holds every lane as an XML-serializable array, along with the editor's
 * menu selections and tuning values such as point resolution and curve speed multipliers. The two
 * nested classes pair an enum value with a display name for the preset lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Unity adds a TSTrafficLightCheck to the same object whenever this component is added.
/// </summary>
[RequireComponent(typeof(TSTrafficLightCheck))]
public class TSMainManager : MonoBehaviour
{
	[Serializable]
	public class VehicleTypePresets
	{
		public TSLaneInfo.VehicleType vehicleType;

		public string name;
	}

	[Serializable]
	public class LaneTypeInfo
	{
		public TSLaneInfo.LaneTypeInfo laneType;

		public string name;
	}

	[XmlArray("Lanes")]
	[XmlArrayItem("Lane")]
	[SerializeField]
	public TSLaneInfo[] lanes;

	public float visualLinesWidth = 5f;

	public int menuSelection;

	public int laneMenuSelection;

	public int connectionsMenuSelection;

	public int settingsMenuSelection;

	public TSLaneInfo.LaneTypeInfo defaultLaneInfo;

	public bool junctionsProcessed;

	/// <summary>
	/// Resolution for lane points; resolutionConnectors below is the matching value for connectors.
	/// </summary>
	public float resolution = 4f;

	public float resolutionConnectors = 2.3f;

	public float laneCurveSpeedMultiplier = 0.7f;

	public float connectorsCurveSpeedMultiplier = 0.7f;

	/// <summary>
	/// -1 sets every VehicleType bit, so the default allows every vehicle type.
	/// </summary>
	public TSLaneInfo.VehicleType defaultVehicleType = (TSLaneInfo.VehicleType)(-1);

	[SerializeField]
	public List<VehicleTypePresets> vehicleTypePresets = new List<VehicleTypePresets>();

	public float scaleFactor = 1f;

	[SerializeField]
	public List<LaneTypeInfo> laneType = new List<LaneTypeInfo>();
}
