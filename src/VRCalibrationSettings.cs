/*
 * Inspector-only data: a calibration file name suffix and a list of calibrable objects.
 */
using UnityEngine;
using Zenject;

public class VRCalibrationSettings : MonoBehaviour
{
	[Tooltip("The name of the Calibration File will be 'calibration_' followed by the name you add")]
	public string nameAdditionToFile;
	public CalibrableObject[] calibrableObjects;

}
