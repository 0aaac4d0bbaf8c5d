/*
 * Samples the SteamVR controllers each frame and publishes button states as public flags that
 * CalibrableInGameObject reads. Update queries the leftmost and rightmost tracked devices for each
 * button, then merges each left/right pair with OR, so either hand counts. Held flags come from
 * GetPress and stay true while the button is down; the PressedDown flags come from GetPressDown
 * and are true only in the frame a press begins. All flags are rewritten each Update, so a reader
 * sees this frame's or the previous frame's values, depending on script execution order.
 */
using UnityEngine;
using Valve.VR;

public class ControllerChecker : MonoBehaviour
{
	#region Members

	// if any of the touchpad or triggers are pressed, the object will be calibrated as long as it's pressed
	private bool triggerLeftPressed;
	private bool triggerRightPressed;
	/// <summary>
	/// Other scripts read the merged public flags; the per-hand private fields are scratch values
	/// refilled each frame.
	/// </summary>
	public bool triggerPressed;

	private bool touchpadLeftPressed;
	private bool touchpadRightPressed;
	public bool touchpadPressed;

	private bool appmenuLeftPressed;
	private bool appmenuRightPressed;
	public bool appmenuPressed;

	private bool xButtonPressed;
	private bool aButtonPressed;
	public bool AorXPressed;

	private bool yButtonPressed;
	private bool bButtonPressed;
	public bool BorYPressed;

	//The general appmenu and not any of the Axis
	private bool appmenuLeftPressedDown;
	private bool appmenuRightPressedDown;
	public bool appmenuPressedDown;

	private bool xButtonPressedDown;
	private bool aButtonPressedDown;
	public bool AorXPressedDown;
	#endregion

	#region Methods

	private void Update()
	{
        // Each button is read once for the leftmost device and once for the rightmost.
        CheckButton(SteamVR_Controller.DeviceRelation.Leftmost, out triggerLeftPressed, EVRButtonId.k_EButton_Axis1);
        CheckButton(SteamVR_Controller.DeviceRelation.Rightmost, out triggerRightPressed, EVRButtonId.k_EButton_Axis1);

        CheckButton(SteamVR_Controller.DeviceRelation.Leftmost, out touchpadLeftPressed, EVRButtonId.k_EButton_Axis0);
        CheckButton(SteamVR_Controller.DeviceRelation.Rightmost, out touchpadRightPressed, EVRButtonId.k_EButton_Axis0);

        CheckButton(SteamVR_Controller.DeviceRelation.Leftmost, out appmenuLeftPressed, EVRButtonId.k_EButton_ApplicationMenu);
        CheckButton(SteamVR_Controller.DeviceRelation.Rightmost, out appmenuRightPressed, EVRButtonId.k_EButton_ApplicationMenu);

        CheckButton(SteamVR_Controller.DeviceRelation.Leftmost, out xButtonPressed, EVRButtonId.k_EButton_A);
        CheckButton(SteamVR_Controller.DeviceRelation.Rightmost, out aButtonPressed, EVRButtonId.k_EButton_A);

        CheckButton(SteamVR_Controller.DeviceRelation.Leftmost, out yButtonPressed, EVRButtonId.k_EButton_Axis0);
        CheckButton(SteamVR_Controller.DeviceRelation.Rightmost, out bButtonPressed, EVRButtonId.k_EButton_Axis0);

        // Example: trigger down on the right hand only gives triggerLeftPressed false and
        // triggerRightPressed true, so triggerPressed is true.
        triggerPressed = triggerLeftPressed || triggerRightPressed;
        touchpadPressed = touchpadLeftPressed || touchpadRightPressed;
        appmenuPressed = appmenuLeftPressed || appmenuRightPressed;
        AorXPressed = xButtonPressed || aButtonPressed;
        BorYPressed = yButtonPressed || bButtonPressed;

        // Press-down flags let one press trigger one action, which the restore toggle in
        // CalibrableInGameObject relies on.
        CheckButtonPressDown(SteamVR_Controller.DeviceRelation.Leftmost, out appmenuLeftPressedDown, EVRButtonId.k_EButton_ApplicationMenu);
        CheckButtonPressDown(SteamVR_Controller.DeviceRelation.Rightmost, out appmenuRightPressedDown, EVRButtonId.k_EButton_ApplicationMenu);

        CheckButtonPressDown(SteamVR_Controller.DeviceRelation.Leftmost, out xButtonPressedDown, EVRButtonId.k_EButton_A);
        CheckButtonPressDown(SteamVR_Controller.DeviceRelation.Rightmost, out aButtonPressedDown, EVRButtonId.k_EButton_A);

        appmenuPressedDown = appmenuLeftPressedDown || appmenuRightPressedDown;
        AorXPressedDown = xButtonPressedDown || aButtonPressedDown;

    }

    /// <summary>
    /// A missing device yields false, so an absent hand reports nothing pressed.
    /// </summary>
    private void CheckButton(SteamVR_Controller.DeviceRelation deviceRelation, out bool buttonToSet, EVRButtonId evrButtonId)
    {
        // index of the controller
        var device = SteamVR_Controller.Input(SteamVR_Controller.GetDeviceIndex(deviceRelation));
        
        //check if button(evrButtonId) is pressed on the controller (device)
        buttonToSet = device != null && device.GetPress(evrButtonId);
    }

    /// <summary>
    /// Same device lookup as CheckButton, but true only on the frame the press starts.
    /// </summary>
    private void CheckButtonPressDown(SteamVR_Controller.DeviceRelation deviceRelation, out bool buttonToSet, EVRButtonId evrButtonId)
    {
        // index of the controller
        var device = SteamVR_Controller.Input(SteamVR_Controller.GetDeviceIndex(deviceRelation));

        //check if button(evrButtonId) is pressed on the controller (device)
        buttonToSet = device != null && device.GetPressDown(evrButtonId);
    }

    #endregion
}
