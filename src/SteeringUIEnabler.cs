/*
 * Shows the on-screen joystick or the drive button to match the drive mode each time the object is
 * enabled, and hides both when it is disabled. The mode comes from the player profile, or else
 * from the assigned VehicleDrive.
 */
using UnityEngine;

public partial class SteeringUIEnabler : MonoBehaviour
{
    public LocalPlayerProxy PlayerProxy;
    public VehicleDrive Drive;
    public GameObject JoystickObject;
    public GameObject DriveButtonObject;

    private void OnEnable()
    {
        if(!PlayerProxy)
        {
            PlayerProxy = GameObject.FindObjectOfType<LocalPlayerProxy>();
        }

        var driveMode = string.Empty;
        if(PlayerProxy)
        {
            driveMode = PlayerProxy.LocalPlayerProfile.DriveMode;
        }
        else if(Drive)
        {
            // Used only when no player proxy can be found.
            driveMode = Drive.m_mode.ToString();
        }

        if(driveMode == VehicleDrive.Mode.Joystick.ToString())
        {
            JoystickObject.SetActive(true);
            DriveButtonObject.SetActive(false);
        }
        else if(driveMode == VehicleDrive.Mode.CameraAim.ToString())
        {
            JoystickObject.SetActive(false);
            DriveButtonObject.SetActive(true);
        }
        else
        {
            // Touch mode, or no mode found, hides both controls.
            JoystickObject.SetActive(false);
            DriveButtonObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        JoystickObject.SetActive(false);
        DriveButtonObject.SetActive(false);
    }
}
