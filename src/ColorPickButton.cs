/*
 * Handles a click on a color swatch: if the parent ColorPurchase reports the swatch as owned, the
 * swatch's Image color becomes the player's selected skin color and is applied to the local
 * vehicle; otherwise the purchase is handed to ColorPurchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPickButton : MonoBehaviour
{
    public Image ButtonImage;

    private ColorPurchase m_colorPurchase;

    private void Start()
    {
        // Looked up once here; SelectVehicleColor expects a ColorPurchase on this object or on one
        // of its parents.
        m_colorPurchase = GetComponentInParent<ColorPurchase>();
    }

    public void SelectVehicleColor()
    {
        bool alreadyOwned = m_colorPurchase.IsColorOwned(gameObject);
        if (alreadyOwned)
        { 
            if (m_colorPurchase.PlayerProxy)
            {
                PlayerProfile myProfile = m_colorPurchase.PlayerProxy.LocalPlayerProfile;
                if (myProfile)
                {
                    myProfile.CurrentSelectedSkinColor = GetComponent<Image>().color;
                }

                GameObject localVehicle = m_colorPurchase.PlayerProxy.LocalVehicle;
                if (localVehicle)
                {
                    localVehicle.GetComponent<VehicleSkinSwapper>().SetColor(GetComponent<Image>().color);
                }
            }
        }
        else
        {
            m_colorPurchase.TryToBuyColor(gameObject);
        }
    }
}
