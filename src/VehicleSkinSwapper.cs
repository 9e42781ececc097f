/*
 * Spawns and colors a vehicle's skin. Each frame, when enabled, it takes the skin ID, the body
 * color and the kitty pattern and colors from the quickplay slot if there is one. Otherwise it
 * uses the local profile, but only for vehicles without AIControl. SetSkin must come first,
 * because the color setters write to the renderers of CurrentSkin. Each setter remembers what it
 * last applied and returns early on a repeat, so the per-frame calls only do work when a value
 * changes.
 */
using UnityEngine;


public partial class VehicleSkinSwapper : MonoBehaviour
{
    LocalPlayerProxy m_playerProxy;

    [HideInInspector]
    public string AppliedSkinID;
    [HideInInspector]
    public GameObject CurrentSkin;

    public Transform VehicleSkinParent;

    /// <summary>
    /// Last applied values, compared on each call to skip repeated material writes.
    /// </summary>
    Texture m_appliedKittyTexturePattern;
    Color m_appliedSkinColor;
    Color m_appliedKittyPrimaryColor;
    Color m_appliedKittySecondaryColor;
    Color m_appliedKittyEyeColor;
    public bool SetSkinOnUpdate = true;
    public float SkinScale = 1.5f;

    /// <summary>
    /// Looked up again on every access.
    /// </summary>
    VehicleDrive Drive { get { return GetComponent<VehicleDrive>(); } }
    QuickplaySlot Slot { get { return QuickplaySlot.GetMatchSlot(this); } }
    LocalPlayerProxy SceneProxy { get { return Drive.SceneProxy; } }

    

    void OnEnable()
    {
        m_playerProxy = FindObjectOfType<LocalPlayerProxy>();

    }

    void Update()
    {
        if (SetSkinOnUpdate)
        {
            if (Slot && Slot.PlayerVehicleSkinID != null)
            {
                // Runs only when the slot has a skin ID. Later calls are cheap, since each setter
                // skips unchanged values.
                SetSkin(Slot.PlayerVehicleSkinID);
                SetColor(Slot.PlayerVehicleSkinColor);

                // The pattern name is resolved to a texture on every frame before the change check
                // in SetKittyColor.
                Texture tex = SceneProxy.KittyManager.KittyColors.GetTextureFromName(Slot.PlayerKittyVehicleTexturePatternName);
                SetKittyColor(
                        tex,
                        Slot.PlayerKittyVehiclePrimaryColor,
                        Slot.PlayerKittyVehicleSecondaryColor,
                        Slot.PlayerKittyVehicleEyeColor);
            }

            else if (!Slot && SceneProxy && SceneProxy.LocalPlayerProfile && !GetComponent<AIControl>())
            {
                // Used only without a slot, when the scene proxy has a profile and the vehicle has
                // no AIControl. The values are read through the proxy found in OnEnable.
                SetSkin(m_playerProxy.LocalPlayerProfile.CurrentSelectedSkinID);
                SetColor(m_playerProxy.LocalPlayerProfile.CurrentSelectedSkinColor);

                SetKittyColor(
                            m_playerProxy.LocalPlayerProfile.KryptoKittyTexturePattern,
                            m_playerProxy.LocalPlayerProfile.KryptoKittyPrimaryColor,
                            m_playerProxy.LocalPlayerProfile.KryptoKittySecondaryColor,
                            m_playerProxy.LocalPlayerProfile.KryptoKittyEyeColor);
            }
        }
    }

    public void DestroySkin()
    {
        if (CurrentSkin)
        {
            Destroy(CurrentSkin);
        }
    }

    public void SetSkin(string id)
    {
        // A null or empty ID leaves the current skin in place.
        if (id == null || id == string.Empty)
        {
            return;
        }

        // Skipping an ID that is already applied is what stops Update from spawning a new skin
        // every frame.
        if (AppliedSkinID == id)
            return;

        // Unity's Destroy takes effect at the end of the frame, so the old skin lingers until
        // then.
        DestroySkin();

        Debug.Log("VehicleSkinSwapper.SetSkin(" + id + ")");

        // Get desc
        VehicleDesc desc = SceneProxy.PackResManager.GetVehicleDescByID(id);
        if (!desc)
        {
            // By this point the previous skin has been destroyed and AppliedSkinID still holds the
            // old ID. The profile falls back to its default skin ID.
            Debug.LogError("No VehicleDesc with ID: " + id);
            SceneProxy.LocalPlayerProfile.CurrentSelectedSkinID = SceneProxy.LocalPlayerProfile.DefaultSkinID;
            return;
        }

        // Find prefab from desc
        GameObject skinPrefab = desc.Prefab;

        // Spawn
        try
        {
            // The skin is spawned as a child of VehicleSkinParent. If spawning throws, the error
            // is logged and CurrentSkin keeps its previous reference.
            CurrentSkin = Instantiate(skinPrefab, VehicleSkinParent);
        }
        catch (System.Exception err)
        {
            // Log prefab name in case the exception is due to missing script.
            Debug.Log("[VehicleSkinSwapper] Exception while spawning skin " + skinPrefab.name + ".");
            Debug.Log(err.ToString());
        }

        Debug.Log("[VehicleSkinSwapper] Instanciated skin " + CurrentSkin.name + ".");

        // Scale
        if (Drive.m_mode != VehicleDrive.Mode.TurnTable)
        {
            // Scale is set on the parent, not the skin, and is skipped in turntable mode.
            VehicleSkinParent.transform.localScale = Vector3.one * SkinScale;
        }

        // Cache current skin ID
        AppliedSkinID = id;

        // The new skin has the prefab's colours: forget the applied ones
        m_appliedSkinColor = Color.clear;
        m_appliedKittyTexturePattern = null;
        m_appliedKittyPrimaryColor = m_appliedKittySecondaryColor = m_appliedKittyEyeColor = Color.clear;
    }

    public void SetColor(Color col)
    {
        // An unchanged color returns early without touching any materials.
        if (m_appliedSkinColor == col)
            return;

        MeshRenderer[] renderers = CurrentSkin.GetComponentsInChildren<MeshRenderer>();
        foreach (var rend in renderers)
        {
            // Reading Renderer.material gives a per-renderer material instance, so the color does
            // not change the shared material of other vehicles.
            var mat = rend.material;
            mat.SetColor("_VehicleColor", col);
        }

        m_appliedSkinColor = col;
    }

    /// <summary>
    /// Returns the last color applied, which is Color.clear after a new skin or after OnDisable.
    /// </summary>
    public Color GetColor()
    {
        return m_appliedSkinColor;
    }

    public void SetKittyColor(Texture tex, Color pri, Color sec, Color eye)
    {
        // All four values must match for the call to be skipped; any single change rewrites every
        // renderer.
        if (m_appliedKittyTexturePattern == tex &&
            m_appliedKittyPrimaryColor == pri &&
            m_appliedKittySecondaryColor == sec &&
            m_appliedKittyEyeColor == eye)
            return;

        MeshRenderer[] renderers = CurrentSkin.GetComponentsInChildren<MeshRenderer>();
        foreach (var rend in renderers)
        {
            var mat = rend.material;
            mat.SetTexture("_TexturePattern", tex);
            mat.SetColor("_PrimaryColor", pri);
            mat.SetColor("_SecondaryColor", sec);
            mat.SetColor("_EyeColor", eye);
        }

        m_appliedKittyTexturePattern = tex;
        m_appliedKittyPrimaryColor = pri;
        m_appliedKittySecondaryColor = sec;
        m_appliedKittyEyeColor = eye;
    }

    /// <summary>
    /// Clearing the ID and the body color makes the next enable spawn and recolor the skin from
    /// scratch.
    /// </summary>
    void OnDisable()
    {
        DestroySkin();
        AppliedSkinID = string.Empty;
        m_appliedSkinColor = Color.clear;
    }
}
