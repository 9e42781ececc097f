/*
 * Lets the player pick a steering mode from three buttons and stores the choice in the local
 * player profile as the name of the Mode enum value. Start reads the saved mode to mark its
 * button. Each Save method writes the profile when a proxy exists and then marks its button.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class SteeringSaver : MonoBehaviour
{
    public LocalPlayerProxy PlayerProxy;
    public Image JoystickImage;
    public Image CameraImage;
    public Image TouchImage;
    public Color ButtonPressColor;
    public Color ButtonStartColor;
    
    private Image[] m_allImages;

    public SteeringSaver()
    {
        ButtonPressColor = Color.grey;
    }

    void Start()
    {
        // The joystick image's colour at Start becomes the unpressed colour for all three images.
        ButtonStartColor= JoystickImage.color;

        m_allImages = new Image[3] { JoystickImage, CameraImage, TouchImage };

        if(!PlayerProxy)
        {
            PlayerProxy = GameObject.FindObjectOfType<LocalPlayerProxy>();
        }

        // Without a proxy no button is marked, though the Save methods still recolour.
        if(!PlayerProxy)
        {
            return;
        }

        var driveMode = PlayerProxy.LocalPlayerProfile.DriveMode;

        if(driveMode == VehicleDrive.Mode.Joystick.ToString())
        {
            PressButton(JoystickImage);
        }
        else if(driveMode == VehicleDrive.Mode.CameraAim.ToString())
        {
            PressButton(CameraImage);
        }
        else if(driveMode == VehicleDrive.Mode.Touch.ToString())
        {
            PressButton(TouchImage);   
        }

    }

    public void SaveJoystick()
    {
        if(PlayerProxy)
        {
            PlayerProxy.LocalPlayerProfile.DriveMode = VehicleDrive.Mode.Joystick.ToString();
        }

        PressButton(JoystickImage);
    }

    public void SaveCamera()
    {
        if(PlayerProxy)
        {
            PlayerProxy.LocalPlayerProfile.DriveMode = VehicleDrive.Mode.CameraAim.ToString();
        }

        PressButton(CameraImage);
    }

    public void SaveTouch()
    {
        if(PlayerProxy)
        {
            PlayerProxy.LocalPlayerProfile.DriveMode = VehicleDrive.Mode.Touch.ToString();
        }

        PressButton(TouchImage);
    }

    public void PressButton(Image buttonImage)
    {
        // Needs Start to have filled m_allImages; all three reset before the chosen one is tinted,
        // so only one looks pressed.
        foreach(var img in m_allImages)
        {
            img.color = ButtonStartColor;
        }

        buttonImage.color = ButtonPressColor;
    }
}
