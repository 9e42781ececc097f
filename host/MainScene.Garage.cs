// The garage and stores: the home's shop button (ShopButton) opens a menu of three AppState screens: "Garage"
// (VehicleStoreUI, colour swatches with ColorPurchase/ColorPickButton), "Tracks" (TrackStoreUI) and "Krystals" (the
// InAppStoreRequest gate over the Purchaser's packs, restore and the rewarded ad button). Also the ads (UnityAdsScript,
// UnityAdsPlacement with its raycast blocker), the home's share prompt (SocialSharingPrompt, NativeSharing,
// DefaultSharingDialog), the local notifications (NotificationHandler: a free track, a free vehicle) and the rate
// prompt's buttons (Sample). The garage also holds the wallet's address panel (BlockchainWalletSaver) and loading checker.
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class MainScene
{
    public static GameObject Garage, TrackStore, Krystals, ShareUI;
    public static VehicleStoreUI VehicleStore;
    public static TrackStoreUI TrackStoreUI;
    public static NotificationHandler Notifications;

    /// <summary>
    /// Builds the shop menu and its three screens, then the ads, the share prompt, the
    /// notifications and the rate buttons. Build runs BuildCore first, so Home, Proxy and AppState
    /// already exist here. The order inside matters: VehicleStore and Garage must be set before
    /// BuildWallet, and Notifications before any Notification call.
    /// </summary>
    static partial void BuildGarage()
    {
        // The shop button's click runs OpenAndCloseShop over GameShopObjects, which is this menu.
        // The three screen buttons made by Screen are placed in this menu.
        var menu = Ui.Obj("ShopMenu", Home);
        var shop = Ui.Button("ShopButton", Home, null, "Shop").gameObject.AddComponent<ShopButton>();
        shop.GameShopObjects = new[] { menu };
        shop.GetComponent<Button>().onClick.AddListener(shop.OpenAndCloseShop);

        Garage = Screen("Garage", menu);
        // The confirm lambda reads the static VehicleStore field when clicked, not the local. It
        // works because the same statement assigns the field before any click can happen.
        var vehicles = VehicleStore = Store<VehicleStoreUI>(Garage, "VehicleItem", () => VehicleStore.ConfirmBuy());
        // The stats gradient runs from red at 0 to green at 1.
        vehicles.StatsGradient.colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.green, 1f) };
        BuildWallet();
        var colors = Ui.Obj("Colors", Garage).AddComponent<ColorPurchase>();
        colors.PlayerProxy = Proxy;
        // The out argument writes the panel's label straight into colors.ConfirmationText. The Buy
        // button runs ConfirmBuy and then hides the panel.
        colors.ConfirmationObject = Panel(colors.gameObject, "BuyConfirmation", () => colors.ConfirmBuy(), out colors.ConfirmationText);
        // With a null confirm the panel gets only an "OK" close button. The out variable text is
        // used only to set the message below.
        colors.CannotAffordObject = Panel(colors.gameObject, "NotAffordable", null, out var text);
        text.text = "Not enough Krystals";
        // A cost of 0 makes a swatch free, so White and Red are free; Blue costs 50 and Gold 200.
        // The IDs become "color-white", "color-red", "color-blue" and "color-gold".
        Swatch(colors, "White", Color.white, 0);
        Swatch(colors, "Red", Color.red, 0);
        Swatch(colors, "Blue", Color.blue, 50);
        Swatch(colors, "Gold", new Color(1f, 0.84f, 0f), 200);

        TrackStore = Screen("Tracks", menu);
        TrackStoreUI = Store<TrackStoreUI>(TrackStore, "TrackItem", () => TrackStoreUI.ConfirmBuy());
        TrackStoreUI.BackgroundColor = Color.white;

        Krystals = Screen("Krystals", menu);
        // Purchaser and InAppStoreRequest share the Krystals object, and the gate is handed the
        // purchaser. The gate is given three objects: Loading, Denied, and Granted, which is the
        // packs group.
        var purchaser = Krystals.AddComponent<Purchaser>();
        var gate = Krystals.AddComponent<InAppStoreRequest>();
        purchaser.PlayerProxy = Proxy;
        gate.InAppPurchaseManager = purchaser;
        gate.InitializeLoading = Ui.Obj("Loading", Krystals);
        gate.LoadingText = Ui.Label("Text", gate.InitializeLoading);
        gate.Denied = Ui.Label("Denied", Krystals, "iCloud permission is needed to buy Krystals").gameObject;
        var packs = gate.Granted = Ui.Obj("Packs", Krystals);
        // Each Pack call returns the Text placed inside its button, and the purchaser's matching
        // field receives it.
        purchaser.Purchase100CrystalsTextMesh = Pack(packs, "100", purchaser.BuyConsumable100);
        purchaser.Purchase250CrystalsTextMesh = Pack(packs, "250", purchaser.BuyConsumable500);
        purchaser.Purchase600CrystalsTextMesh = Pack(packs, "600", purchaser.BuyConsumable1000);
        purchaser.Purchase2500CrystalsTextMesh = Pack(packs, "2500", purchaser.BuyConsumable2000);
        Ui.Button("RestoreButton", packs, purchaser.RestorePurchases, "Restore purchases");
        purchaser.LoadingObject = Ui.Label("Purchasing", Krystals, "Purchasing...").gameObject;
        // The purchasing label is hidden until a purchase turns it on.
        purchaser.LoadingObject.SetActive(false);

        var ads = Ui.Obj("Ads");
        ads.AddComponent<UnityAdsScript>();
        var placement = ads.AddComponent<UnityAdsPlacement>();
        placement.PlayerProxy = Proxy;
        // The blocker is an Image child of the ads object, kept by the placement.
        placement.AdRaycastBlocker = Ui.Add<Image>("AdRaycastBlocker", ads).gameObject;
        // The ad button sits in the packs group beside the purchase buttons. RewardedAdButton is
        // given the same placement that the click calls ShowRewardAd on.
        var adButton = Ui.Button("AdButton", packs, placement.ShowRewardAd, "Watch an ad: 4 Krystals");
        adButton.gameObject.AddComponent<RewardedAdButton>().AdsPlacement = placement;

        // Created with false, like the panels that buttons later show. The close button hides it
        // again with SetActive(false).
        ShareUI = Ui.Obj("SharePrompt", Home, false);
        var input = Ui.Add<TMP_InputField>("Message", ShareUI);
        input.text = "I'm racing karts on my table!";
        // One 64×64 texture is shared by both sharing components.
        var image = new Texture2D(64, 64);
        var sharing = ShareUI.AddComponent<NativeSharing>();
        sharing.PlayerProxy = Proxy;
        sharing.UIObject = ShareUI;
        sharing.TextInputField = input;
        sharing.ShareImage = image;
        var dialog = ShareUI.AddComponent<DefaultSharingDialog>();
        dialog.PlayerProxy = Proxy;
        dialog.TextInputField = input;
        dialog.ShareImage = image;
        // ShareText takes the message as it stands now. Later typing reaches the dialog only
        // through TextInputField.
        dialog.ShareText = input.text;
        Ui.Label("Text", ShareUI, "Share and get 5 Krystals");
        Ui.Button("ShareButton", ShareUI, sharing.ShareScreenshotWithText, "Share");
        Ui.Button("ShareIOSButton", ShareUI, dialog.CreateSharingDialog, "Share (iOS)");
        Ui.Button("CloseButton", ShareUI, () => ShareUI.SetActive(false), "Not now");
        var prompt = Home.AddComponent<SocialSharingPrompt>();
        prompt.PlayerProxy = Proxy;
        prompt.SocialSharing = sharing;

        Notifications = Ui.Obj("Notifications").AddComponent<NotificationHandler>();
        // The free track uses Day 0, Minute 1 and the free vehicle Day 1, Minute 0. The delivery
        // lambdas index GameAssets.Tracks[1] and Vehicles[2] only when they run, so those lists
        // need at least 2 and 3 entries by then.
        Notification("notification-free-track", "A free track is waiting", "Come back and race Harbour Run for free!", 0, 1,
            () => TrackStoreUI.AddTrackToOwnedForFree(GameAssets.Tracks[1]));
        Notification("notification-free-vehicle", "A free kart is waiting", "The Racer is yours: come back and drive it!", 1, 0,
            () => VehicleStore.AddVehicleToOwnedForFree(GameAssets.Vehicles[2]));

        var rate = Ui.Obj("Rate", Home).AddComponent<Sample>();
        Ui.Button("EventButton", rate.gameObject, rate.IncreaseEvent, "Good moment");
        Ui.Button("RateButton", rate.gameObject, rate.ShowRatePopup, "Rate us");
    }

    // The wallet: the kitties and NFT vehicles of the stored address (refreshed at start and when the garage's address
    // panel stores a new one), the colour and pattern names of the kitties' attributes, and the loading checker that
    // reports a refresh on each garage visit.
    static void BuildWallet()
    {
        // The wallet hangs under the proxy's object. Each manager is stored both on the proxy and
        // in a local.
        var wallet = Ui.Obj("Wallet", Proxy.gameObject);
        var kitties = Proxy.KittyManager = wallet.AddComponent<KryptoKittyManager>();
        var chain = Proxy.BlockchainManager = wallet.AddComponent<BlockchainManager>();
        // The chained assignment gives the kitty manager and the blockchain manager the same
        // proxy.
        kitties.PlayerProxy = chain.PlayerProxy = Proxy;
        var names = kitties.KittyColors = wallet.AddComponent<KryptoKittyColors>();
        names.KittyDefaultTexture = new Texture2D(8, 8) { name = "totesbasic" };
        names.KittyColors = new List<KryptoKittyColors.KittyColorInformation>();
        names.KittyTextures = new List<KryptoKittyColors.KittyTextureInformation>();
        // Each (name, colour) pair becomes one KittyColorInformation entry, giving five colour
        // names in all.
        foreach (var (name, color) in new[] { ("orangesoda", new Color(1f, 0.6f, 0.3f)), ("shadowgrey", new Color(0.5f, 0.5f, 0.55f)),
            ("royalblue", new Color(0.25f, 0.4f, 0.9f)), ("gold", new Color(1f, 0.84f, 0f)), ("sapphire", new Color(0.1f, 0.3f, 0.8f)) })
            names.KittyColors.Add(new KryptoKittyColors.KittyColorInformation { Name = name, Color = color });
        // Each pattern name gets its own 8×8 texture carrying the same name.
        foreach (var name in new[] { "tigerpattern", "spock" })
            names.KittyTextures.Add(new KryptoKittyColors.KittyTextureInformation { Name = name, Texture = new Texture2D(8, 8) { name = name } });
        VehicleStore.KittyDesc = GameAssets.KittyKart;

        // The address panel is the blockchain manager's input object, placed under Garage and
        // created with false. The saver on it is wired to the proxy, both managers, the address
        // field and an info label.
        var panel = chain.BlockchainInputObject = Ui.Obj("Wallet", Garage, false);
        var saver = panel.AddComponent<BlockchainWalletSaver>();
        saver.SceneProxy = Proxy;
        saver.BlockManager = chain;
        saver.KittyManager = kitties;
        saver.AddressInputField = Ui.Add<TMP_InputField>("Address", panel);
        saver.PlaceholderText = Ui.Label("Placeholder", saver.AddressInputField.gameObject);
        saver.AdressInformationObject = Ui.Obj("Info", panel);
        saver.AddressInfoText = Ui.Label("Text", saver.AdressInformationObject);
        // The loading checker sits on Garage itself. It has its own Loading info object, separate
        // from the saver's Info object.
        var checker = Garage.AddComponent<BlockchainLoadingChecker>();
        checker.BlockManager = chain;
        checker.KittyManager = kitties;
        checker.AdressInformationObject = Ui.Obj("Loading", Garage, false);
        checker.AddressInfoText = Ui.Label("Text", checker.AdressInformationObject);
    }

    /// <summary>
    /// Each screen is a state object under AppState, and its button in the shop menu calls
    /// GotoStateObject with it. Every screen gets a Back button that runs AppState.GoBack, carrying
    /// AndroidBack, and a currency label with CurrencyTracker.
    /// </summary>
    static GameObject Screen(string name, GameObject menu)
    {
        var screen = Ui.Obj(name, AppState.gameObject);
        Ui.Button(name + "Button", menu, () => AppState.GotoStateObject(screen), name);
        Ui.Button("BackButton", screen, AppState.GoBack, "Back").gameObject.AddComponent<AndroidBack>();
        Ui.Label("Currency", screen).gameObject.AddComponent<CurrencyTracker>();
        return screen;
    }

    /// <summary>
    /// Shared by both stores: T must derive from InGameStoreUI.
    /// </summary>
    static T Store<T>(GameObject screen, string item, UnityAction confirm) where T : InGameStoreUI
    {
        var store = screen.AddComponent<T>();
        store.PlayerProxy = Proxy;
        store.Scroller = Ui.Obj("Scroller", screen).AddComponent<RectTransform>();
        // One item prefab fills both the track and vehicle item fields, so either store type finds
        // it.
        store.TrackStoreItemPrefab = store.VehicleStoreItemPrefab = Engine.CreatePrefab(item, go =>
        {
            var ui = go.AddComponent<StoreItemUI>();
            ui.BackgroundPanel = go.AddComponent<Image>();
            ui.Thumbnail = Ui.Add<Image>("Thumbnail", go);
            ui.ThumbnailColor = Ui.Add<Image>("ThumbnailColor", go);
            ui.NameText = Ui.Label("Name", go);
            ui.SelectButton = Ui.Button("SelectButton", go, null, "Select");
            ui.BuyButton = Ui.Button("BuyButton", go);
            ui.BuyText = Ui.Label("Price", ui.BuyButton.gameObject);
            ui.VehicleStatsObject = Ui.Obj("Stats", go);
            // Each stat bar is kept as the RectTransform of an Image under Stats.
            ui.SpeedStats = Ui.Add<Image>("Speed", ui.VehicleStatsObject).GetComponent<RectTransform>();
            ui.GripStats = Ui.Add<Image>("Grip", ui.VehicleStatsObject).GetComponent<RectTransform>();
            ui.ControlStats = Ui.Add<Image>("Control", ui.VehicleStatsObject).GetComponent<RectTransform>();
        });
        store.OwnedBookmark = Engine.CreatePrefab("OwnedBookmark", go => go.AddComponent<TextMeshProUGUI>().text = "Owned");
        store.NotOwnedBookmark = Engine.CreatePrefab("StoreBookmark", go => go.AddComponent<TextMeshProUGUI>().text = "Store");
        store.SideWhitespacePrefab = Engine.CreatePrefab("Whitespace", go => go.AddComponent<RectTransform>());
        // Only the buy confirmation gets a Buy button. The other two panels reuse text to set
        // their messages.
        store.BuyConfirmation = Panel(screen, "BuyConfirmation", confirm, out store.ConfirmationText);
        store.NotAffordableObject = Panel(screen, "NotAffordable", null, out var text);
        text.text = "Not enough Krystals";
        store.ICloudPermissionDeniedObject = Panel(screen, "ICloudDenied", null, out text);
        text.text = "iCloud permission is needed to buy";
        return store;
    }

    /// <summary>
    /// Panels start with false and are hidden again by their own buttons. With confirm, Buy runs
    /// confirm and then hides the panel, and the close button reads "Cancel"; without it, only an
    /// "OK" button is made.
    /// </summary>
    static GameObject Panel(GameObject parent, string name, UnityAction confirm, out TextMeshProUGUI text)
    {
        var panel = Ui.Obj(name, parent, false);
        text = Ui.Label("Text", panel);
        if (confirm != null) Ui.Button("ConfirmButton", panel, () => { confirm(); panel.SetActive(false); }, "Buy");
        Ui.Button("CloseButton", panel, () => panel.SetActive(false), confirm != null ? "Cancel" : "OK");
        return panel;
    }

    static void Swatch(ColorPurchase colors, string name, Color color, int cost)
    {
        var swatch = Ui.Button(name, colors.gameObject);
        var pick = swatch.gameObject.AddComponent<ColorPickButton>();
        pick.ButtonImage = swatch.GetComponent<Image>();
        pick.ButtonImage.color = color;
        swatch.onClick.AddListener(pick.SelectVehicleColor);
        // The ID is the lower-cased name, for example "Gold" becomes "color-gold". Free is true
        // only when cost is 0.
        var settings = new ColorPurchase.ColorPurchaseSettings { ColorID = "color-" + name.ToLowerInvariant(), ColorObject = swatch.gameObject, Free = cost == 0, Cost = cost };
        settings.LockImage = Ui.Add<Image>("Lock", swatch.gameObject);
        colors.Colors.Add(settings);
    }

    /// <summary>
    /// The button label reads "&lt;amount&gt; Krystals". The returned Text is a child of the
    /// button, named Price.
    /// </summary>
    static Text Pack(GameObject packs, string amount, UnityAction buy)
    {
        var button = Ui.Button("Pack" + amount, packs, buy, amount + " Krystals");
        return Ui.Add<Text>("Price", button.gameObject);
    }

    static void Notification(string id, string title, string body, int days, int minutes, UnityAction deliver)
    {
        var settings = new NotificationHandler.NotificationSettings { ID = id, Title = title, Body = body, Day = days, Minute = minutes, NotificationEvent = new UnityEvent() };
        settings.NotificationEvent.AddListener(deliver);
        Notifications.Notifications.Add(settings);
    }
}
