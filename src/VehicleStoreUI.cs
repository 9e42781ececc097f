/*
 * Builds the vehicle store's scrolling list from three sources: regular vehicles, collected
 * kitties and chain-owned vehicles, each as an instantiated item with select and buy buttons.
 * Ownership of regular vehicles is read from PlayerPrefs, keyed by vehicle ID with the value
 * "Owned". Buying runs BuySelectVehicle, then ProcessClick, which opens a confirmation, then
 * ConfirmBuy, which charges the profile and rebuilds the list. Selecting an owned item writes its
 * ID into the local profile as the equipped skin. Update polls the kitty and chain lists and the
 * profile's skin color to rebuild or re-tint when they change.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

//Handles UI and behaviour of the vehicle store
public class VehicleStoreUI : InGameStoreUI {

    public VehicleDesc KittyDesc;

    //We store the last amount of kitties to detech when a new kitty has been aquired
    int KittyAmount = 0;
    /// <summary>
    /// Like KittyAmount, counts the chain vehicles actually added in the last rebuild.
    /// </summary>
    int BlockchainAmount = 0;

    /// <summary>
    /// Set by any regular-vehicle click and read later by ProcessClick.
    /// </summary>
    VehicleDesc descTryingToProcess;
    /// <summary>
    /// Set only when the player can afford the item; ConfirmBuy charges this one.
    /// </summary>
    VehicleDesc vehicleTryingToBuy;

    public float SkinColorAlpha = 0.4f;

    public float StatsMaxWidth = 100.0f;
    public float StatsMaxValue = 5.0f;

    public Gradient StatsGradient;    // Gives a color depending on strength of stat

    public VehicleStoreUI()
    {
        SelectedItemColor = Color.cyan;
        // Clear marks no tint as applied yet, so the first refresh tints unless the profile color
        // is also clear.
        m_appliedSkinColor = Color.clear;
    }

    protected void OnEnable()
    {
        base.OnEnable();
        RefreshVehicleStore();
    }

    void RefreshSkinColor()
    {
        // Skips the loop when the profile color has not changed since the last tint.
        if (PlayerProxy.LocalPlayerProfile.CurrentSelectedSkinColor == m_appliedSkinColor)
            return;

        m_appliedSkinColor = PlayerProxy.LocalPlayerProfile.CurrentSelectedSkinColor;

        Color thumbnailColor = m_appliedSkinColor;

        // The thumbnail overlay keeps the skin hue but uses SkinColorAlpha, 0.4 by default, as its
        // opacity.
        thumbnailColor.a = SkinColorAlpha;

        foreach (var itemObject in m_items)
        {
            var item = itemObject.GetComponent<StoreItemUI>();
            if(item)
            {
                item.ThumbnailColor.color = thumbnailColor;
            }
        }
    }

    void Update()
    {
        // Only growth of either list triggers a rebuild; a shrinking list is not detected here.
        if (KittyAmount < PlayerProxy.KittyManager.Kitties.Count)
        {
            RefreshVehicleStore();
        }
        if (BlockchainAmount < PlayerProxy.BlockchainManager.BlockchainVehicles.FindAll(v => v.Desc != null).Count)
        {
            RefreshVehicleStore();
        }

        //Update the applied skin color in case if it has changed
        RefreshSkinColor();
    }

    private void AddVehicleToStore(VehicleDesc desc)
    {
        GameObject storeItemGameObject = Instantiate(VehicleStoreItemPrefab, Scroller);
        storeItemGameObject.transform.localScale = new Vector3(1, 1, 1);
        storeItemGameObject.transform.localPosition = Vector3.zero;
        storeItemGameObject.SetActive(true);

        StoreItemUI storeItemUI = storeItemGameObject.GetComponent<StoreItemUI>();
        storeItemUI.Thumbnail.sprite = desc.Thumbnail;
        storeItemUI.ThumbnailColor.sprite = desc.ThumbnailColor;

        storeItemUI.Thumbnail.color = Color.white;
        storeItemUI.ThumbnailColor.color = Color.clear;

        storeItemUI.VehicleStatsObject.SetActive(false);

        storeItemUI.NameText.text = desc.Name;
        storeItemUI.BuyText.text = desc.Cost.ToString("F0");

        storeItemUI.SelectButton.onClick.AddListener(() => SelectVehicle(desc, storeItemUI));
        storeItemUI.BuyButton.onClick.AddListener(() => BuySelectVehicle(desc, storeItemUI));

        var savedIDOwned = PlayerPrefs.GetString(desc.ID);

        // Owned vehicles go to the top with no buy button; unowned ones go to the bottom.
        if (savedIDOwned != "Owned")
        {
            storeItemGameObject.transform.SetAsLastSibling();
            storeItemUI.BuyButton.gameObject.SetActive(true);
        }
        else
        {
            storeItemGameObject.transform.SetAsFirstSibling();
            storeItemUI.BuyButton.gameObject.SetActive(false);
        }

        m_items.Add(storeItemGameObject);

        // Re-highlights the equipped vehicle after each rebuild.
        if (PlayerProxy.LocalPlayerProfile.CurrentSelectedSkinID == desc.ID)
        {
            SelectItem(storeItemUI);
        }
    }

    private void AddKittyToStore(KryptoKittyManager.KittyInformation kitty)
    {
        GameObject kittyItem = Instantiate(VehicleStoreItemPrefab, Scroller);
        kittyItem.transform.localScale = new Vector3(1, 1, 1);
        kittyItem.transform.localPosition = Vector3.zero;
        kittyItem.SetActive(true);

        StoreItemUI storeItemUI = kittyItem.GetComponent<StoreItemUI>();

        storeItemUI.Thumbnail.sprite = kitty.StoreSpriteReference;

        storeItemUI.ThumbnailColor.enabled = false;

        storeItemUI.VehicleStatsObject.SetActive(false);

        storeItemUI.NameText.text = kitty.Name;

        storeItemUI.SelectButton.onClick.AddListener(() => SelectVehicle(kitty, storeItemUI));
        // Both buttons equip the kitty, since kitties have no purchase; the buy button is hidden
        // anyway.
        storeItemUI.BuyButton.onClick.AddListener(() => SelectVehicle(kitty, storeItemUI));

        storeItemUI.BuyButton.gameObject.SetActive(false);

        // Added after the regular vehicles, so kitties end up above them.
        kittyItem.transform.SetAsFirstSibling();

        m_items.Add(kittyItem);
    }

    private void AddBlockchainVehicleToStore(BlockchainManager.BlockchainVehicleData blockchainVehicle)
    {
        GameObject vehicleItem = Instantiate(VehicleStoreItemPrefab, Scroller);
        vehicleItem.transform.localScale = new Vector3(1, 1, 1);
        vehicleItem.transform.localPosition = Vector3.zero;
        vehicleItem.SetActive(true);

        StoreItemUI storeItemUI = vehicleItem.GetComponent<StoreItemUI>();

        storeItemUI.Thumbnail.sprite = blockchainVehicle.Desc.Thumbnail;

        storeItemUI.ThumbnailColor.enabled = false;

        storeItemUI.VehicleStatsObject.SetActive(false);

        storeItemUI.NameText.text = blockchainVehicle.Desc.Name;

        storeItemUI.SelectButton.onClick.AddListener(() => SelectVehicle(blockchainVehicle, storeItemUI));
        storeItemUI.BuyButton.onClick.AddListener(() => SelectVehicle(blockchainVehicle, storeItemUI));

        storeItemUI.BuyButton.gameObject.SetActive(false);

        // Added last, these end up above both kitties and regular vehicles.
        vehicleItem.transform.SetAsFirstSibling();

        m_items.Add(vehicleItem);
    }

    void SelectVehicle(VehicleDesc desc, StoreItemUI item)
    {
        descTryingToProcess = desc;

        // Stats are shown even for unowned vehicles; equipping happens only when owned.
        ActivateStatsInfo(desc, item);
        
        if (PlayerPrefs.GetString(desc.ID) == "Owned")
        {
            SelectItem(item);
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI/vehicle_equip");
            PlayerProxy.LocalPlayerProfile.CurrentSelectedSkinID = desc.ID;
        }
    }

    void SelectVehicle(KryptoKittyManager.KittyInformation kitty, StoreItemUI item)
    {
        // Every kitty shares KittyDesc's stats and ID; what tells kitties apart is the pattern and
        // colors copied into the profile.
        ActivateStatsInfo(KittyDesc, item);
        SelectItem(item);
        FMODUnity.RuntimeManager.PlayOneShot("event:/UI/vehicle_equip");
        PlayerProxy.LocalPlayerProfile.CurrentSelectedSkinID = KittyDesc.ID;
        PlayerProxy.LocalPlayerProfile.KryptoKittyTexturePattern = kitty.TexturePattern;
        PlayerProxy.LocalPlayerProfile.KryptoKittyPrimaryColor = kitty.PrimaryColor;
        PlayerProxy.LocalPlayerProfile.KryptoKittySecondaryColor = kitty.SecondaryColor;
        PlayerProxy.LocalPlayerProfile.KryptoKittyEyeColor = kitty.EyeColor;
    }

    void SelectVehicle(BlockchainManager.BlockchainVehicleData blockchainVehicle, StoreItemUI item)
    {
        ActivateStatsInfo(blockchainVehicle.Desc, item);
        SelectItem(item);
        FMODUnity.RuntimeManager.PlayOneShot("event:/UI/vehicle_equip");
        PlayerProxy.LocalPlayerProfile.CurrentSelectedSkinID = blockchainVehicle.Desc.ID;
    }

    void BuySelectVehicle(VehicleDesc desc, StoreItemUI item)
    {
        descTryingToProcess = desc;
        var savedIDOwned = PlayerPrefs.GetString(desc.ID);

        // Clicking buy on an owned vehicle does nothing. Off iOS the purchase prompt opens
        // immediately; on iOS it is handed to the permission check, given this object's name and
        // the method name "Callback".
        if (savedIDOwned != "Owned")
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                ProcessClick();
                return;
            }
            iOSICloudPermission.VerifyPermission(gameObject.name, "Callback");
        }
    }

    public override void ProcessClick()
    {
        base.ProcessClick();
        // Equal balance counts as affordable: 500 Krystals buys a 500-cost vehicle.
        if (PlayerProxy.LocalPlayerProfile.Currency >= descTryingToProcess.Cost)
        {
            BuyConfirmation.SetActive(true);
            vehicleTryingToBuy = descTryingToProcess;
        }
        else
        {
            NotAffordableObject.SetActive(true);
        }

        // The price text is set in both branches.
        ConfirmationText.text = "Buy Vehicle for " + descTryingToProcess.Cost + " Krystals";            
    }

    public void ConfirmBuy()
    {
        // Uses vehicleTryingToBuy, which ProcessClick sets only on the affordable path.
        PlayerProxy.LocalPlayerProfile.Currency -= vehicleTryingToBuy.Cost;
        PlayerProxy.LocalPlayerProfile.AddNewVehicleDescToOwned(vehicleTryingToBuy);
        Debug.Log("You bought: " + vehicleTryingToBuy.Name);
        RefreshVehicleStore();
    }

    /// <summary>
    /// Grants ownership without charging currency and without rebuilding the list.
    /// </summary>
    public void AddVehicleToOwnedForFree(VehicleDesc freeVehicle)
    {
        PlayerProxy.LocalPlayerProfile.AddNewVehicleDescToOwned(freeVehicle);
        Debug.Log("[VehicleStoreUI] You got: " + freeVehicle.Name);
    }

    /// <summary>
    /// Each bar's width is its stat times StatsMaxWidth / StatsMaxValue, and its color is sampled
    /// at stat / StatsMaxValue. With the defaults 100 and 5 that is 20 per point, so a speed of 3
    /// gives a 60-wide bar colored at 0.6 on the gradient. Only one item's stats panel is visible
    /// at a time.
    /// </summary>
    void ActivateStatsInfo(VehicleDesc desc, StoreItemUI item)
    {
        // Hide vehicle stats on currently selected vehicle
        if (CurrentSelectedStatsObject)
            CurrentSelectedStatsObject.SetActive(false);

        // Show newly selected vehicle stats
        CurrentSelectedStatsObject = item.VehicleStatsObject;
        CurrentSelectedStatsObject.SetActive(true);

        // Calculating factor from stats count to width
        float toStat = StatsMaxWidth / StatsMaxValue;

        // Calculating final width
        float speedStatWidth = desc.SpeedParameter * toStat;

        // Adding Value to size of sprite (graphic showing the stats for the car)
        item.SpeedStats.sizeDelta = new Vector2(speedStatWidth, item.SpeedStats.sizeDelta.y);

        // Adding lerp color to adapt color to stats (low stat = red, high stat = green)
        item.SpeedStats.GetComponent<Image>().color = StatsGradient.Evaluate(desc.SpeedParameter / StatsMaxValue);


        // Calculating final width
        float gripStatWidth = desc.GripParameter * toStat;

        // Adding Value to size of sprite (graphic showing the stats for the car)
        item.GripStats.sizeDelta = new Vector2(gripStatWidth, item.GripStats.sizeDelta.y);

        // Adding lerp color to adapt color to stats (low stat = red, high stat = green)
        item.GripStats.GetComponent<Image>().color = StatsGradient.Evaluate(desc.GripParameter / StatsMaxValue);


        // Calculating final width
        float controlStatWidth = desc.HandlingParameter * toStat;

        // Adding Value to size of sprite (graphic showing the stats for the car)
        item.ControlStats.sizeDelta = new Vector2(controlStatWidth, item.ControlStats.sizeDelta.y);

        // Adding lerp color to adapt color to stats (low stat = red, high stat = green)
        item.ControlStats.GetComponent<Image>().color = StatsGradient.Evaluate(desc.HandlingParameter / StatsMaxValue);
    }

    /// <summary>
    /// The item must be non-null; the previous selection's background returns to white.
    /// </summary>
    public void SelectItem(StoreItemUI item)
    {
        if(m_currentSelectedItem)
        {
            m_currentSelectedItem.BackgroundPanel.color = Color.white;
        }
            

        m_currentSelectedItem = item;
        m_currentSelectedItem.BackgroundPanel.color = SelectedItemColor;
    }

    public void RefreshVehicleStore()
    {
        // Counters restart from zero so Update compares against what this rebuild actually added.
        ClearItems();

        KittyAmount = 0;
        BlockchainAmount = 0;

        for (int i = 0; i < PlayerProxy.PackResManager.Vehicles.Count; i++)
        {
            var prefabVehicle = PlayerProxy.PackResManager.Vehicles[i];

            // A vehicle hidden from the store still appears once it is owned.
            if(prefabVehicle.ShowInStore || PlayerPrefs.GetString(prefabVehicle.ID) == "Owned")
                AddVehicleToStore(prefabVehicle);
        }

        for (int i = 0; i < PlayerProxy.KittyManager.Kitties.Count; i++)
        {
            var kitty = PlayerProxy.KittyManager.Kitties[i];
            AddKittyToStore(kitty);
            KittyAmount++;
        }

        for (int i = 0; i < PlayerProxy.BlockchainManager.BlockchainVehicles.Count; i++)
        {
            var blockchainVehicle = PlayerProxy.BlockchainManager.BlockchainVehicles[i];
            // Entries without a descriptor are skipped and not counted.
            if (blockchainVehicle.Desc != null)
            {
                AddBlockchainVehicleToStore(blockchainVehicle);
                BlockchainAmount++;
            }
        }

        SetupWhitespacesBookmarksAndPosition();

        // New items start with a clear tint, so resetting here forces RefreshSkinColor to re-tint
        // them all.
        m_appliedSkinColor = Color.clear;
        RefreshSkinColor();
    }

    /// <summary>
    /// Items are destroyed on disable and rebuilt by OnEnable.
    /// </summary>
    private void OnDisable()
    {
        ClearItems();
    }
}
