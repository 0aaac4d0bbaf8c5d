/*
 * Places a calibrable piece at the pose stored by the VR service once the scene VR service is
 * ready, and deactivates the object outside VR. Zenject calls OnInject, which either applies the
 * pose at once or subscribes OnVrReady to the ready event. CalibrableInGameObject reads the lock
 * flags while dragging and saves piece as its enum number.
 */
using TellaDor.Services;
using TellaDor.Services.VR;
using UnityEngine;
using Zenject;

public partial class CalibrableObject : MonoBehaviour
{
    #region Members

    public CalibrablePiece piece;

    private IGlobalVRService globalVrService;
    private ISceneVRService vrService;

    [UnityEngine.Header("Locked degrees of freedom")]
    public bool LockTranslateX;
    public bool LockTranslateY;
    public bool LockTranslateZ;
    
    public bool LockRotateX;
    public bool LockRotateY;
    public bool LockRotateZ;
    

    /// <summary>
    /// SaveCalibration writes these as integers, so the member order sets the saved numbers: Wheel
    /// is 0 and VehicleDashboard is 7.
    /// </summary>
    public enum CalibrablePiece
	{
		Wheel,        
		Handlers,
		LeftThrone,
		RightThrone,
		ParkingBrake,
		Seat,
		PedalLevers,
        VehicleDashboard,
    }
    #endregion

    static CalibrableObject()
    {
        // OnVrReady treats this value as "no stored value" for both position and Euler rotation.
        INVALID_POSITION = new Vector3(5000f, 5000f, 5000f);
    }

    [Inject]
    private void OnInject(ISceneVRService vrService, IGlobalVRService globalVrService)
    {
        this.vrService = vrService;
        this.globalVrService = globalVrService;

        if (this.globalVrService.IsVR())
        {
            if (vrService.IsServiceReady)
            {
                OnVrReady(null);
            }else
                vrService.OnServiceReady += OnVrReady;
            
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnVrReady(IService service)
    {
        // OnInject calls this directly with null when the service is already ready; only an event
        // call unsubscribes.
        if(service != null)
            vrService.OnServiceReady -= OnVrReady;
        //Read from VRDevice
        var position = globalVrService.GetCalibratedPosition(piece);
        if (position != INVALID_POSITION)
            transform.localPosition = globalVrService.GetCalibratedPosition(piece);
        var rotation = globalVrService.GetCalibratedRotation(piece);
        if(rotation != INVALID_POSITION)
            transform.localRotation = Quaternion.Euler(globalVrService.GetCalibratedRotation(piece));
    }

    public void ApplyValue(Vector3 position)
    {
        transform.localPosition = position;
    }
}
