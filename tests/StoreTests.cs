using System;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using StandIn;
using UnityEngine;
using UnityEngine.Monetization;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// Path prefixes: G is the garage, K the Krystals screen and S the share prompt on the home
    /// screen.
    /// </summary>
    const string G = "AppState/Garage/", Item = G + "Scroller/VehicleItem(Clone)", K = "AppState/Krystals/", S = "AppState/Home/SharePrompt";
    /// <summary>
    /// Reflection handle on Purchaser's private static store controller; Home sets it to null and
    /// the Krystals test reads it to start purchases directly.
    /// </summary>
    static readonly FieldInfo IapStore = typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static);

    // The game at its home screen (the IAP connection of an earlier game dropped: Purchaser keeps it in a static),
    // then the shop menu's screen if one is named, with the given Krystals.
    static TestHost Home(string screen = null, int currency = 0, string data = null)
    {
        IapStore.SetValue(null, null);
        var h = new TestHost(data);
        MainScene.AppState.GotoStateObject(MainScene.Home);
        h.Run("wait 0.1");
        if (screen == null) return h;
        // The balance is set only when a screen is opened, so a home-only call keeps the balance
        // already saved in the data folder.
        MainScene.Profile.Currency = currency;
        h.Run("click AppState/Home/ShopButton", $"click AppState/Home/ShopMenu/{screen}Button");
        return h;
    }

    /// <summary>
    /// An object that Commands.Find does not return counts as not shown.
    /// </summary>
    static bool Active(string path) => Commands.Find(path) != null;
    static string Text(string path) => Commands.Find(path).GetComponent<TMPro.TMP_Text>().text;

    [Fact]
    public void TrackStoreListsOwnedFirstAndBuysWithKrystalsOrSaysNotAffordable()
    {
        const string T = "AppState/Tracks/", Track = T + "Scroller/TrackItem(Clone)";
        // 200 Krystals pay for the 150 harbour track once and leave 50, which cannot pay for it a
        // second time.
        var h = Home("Tracks", 200);
        Assert.Equal("Desert Loop", Text(Track + "/Name"));
        Assert.False(Active(Track + "/BuyButton"));
        Assert.Equal("150", Text(Track + "[1]/BuyButton/Price"));
        // The fourth child of the scroller must be a StoreBookmark object.
        Assert.StartsWith("StoreBookmark", MainScene.TrackStore.transform.Find("Scroller").GetChild(3).name);

        h.Run($"click {Track}[1]/BuyButton");
        Assert.Equal("Buy Track for 150 Krystals", Text(T + "BuyConfirmation/Text"));
        h.Run($"click {T}BuyConfirmation/ConfirmButton");
        Assert.Equal((50, "Owned"), (MainScene.Profile.Currency, PlayerPrefs.GetString("track-harbour")));
        Assert.Equal("Harbour Run", Text(Track + "/Name"));

        // Clearing the owned mark and reopening the screen puts the harbour track back on sale;
        // with 50 left, buying shows NotAffordable and no confirmation.
        PlayerPrefs.SetString("track-harbour", "");
        h.Run($"click {T}BackButton", "click AppState/Home/ShopMenu/TracksButton", $"click {Track}[1]/BuyButton");
        Assert.True(Active(T + "NotAffordable") && !Active(T + "BuyConfirmation"));
    }

    [Fact]
    public void GarageBuysAndEquipsVehiclesAndColoursAndTheShopButtonOpensAndCloses()
    {
        // 400 Krystals: the vehicle in the third slot costs 300, leaving 100, and the blue colour
        // costs 50, leaving 50, which cannot pay for gold.
        var h = Home("Garage", 400);
        h.Run($"click {Item}[2]/BuyButton", $"click {G}BuyConfirmation/ConfirmButton", $"click {Item}/SelectButton");
        Assert.Equal((100, "vehicle-racer"), (MainScene.Profile.Currency, MainScene.Profile.CurrentSelectedSkinID));
        var speed = Commands.Find(Item + "/Stats/Speed");
        // The selected vehicle's speed bar is 100 wide and green, and its item is tinted cyan.
        Assert.Equal((100f, Color.green), (speed.GetComponent<RectTransform>().sizeDelta.x, speed.GetComponent<Image>().color));
        Assert.Equal(Color.cyan, Commands.Find(Item).GetComponent<Image>().color);
        // Exactly one instance of the equip sound event must exist.
        FMODUnity.RuntimeManager.GetEventDescription("event:/UI/vehicle_equip").getInstanceList(out var sounds);
        Assert.Single(sounds);

        // Blue is clicked again after buying it; the balance still shows a single 50 charge, and
        // gold opens NotAffordable.
        h.Run($"click {G}Colors/Blue", $"click {G}Colors/BuyConfirmation/ConfirmButton", $"click {G}Colors/Blue", $"click {G}Colors/Gold");
        Assert.Equal((50, Color.blue), (MainScene.Profile.Currency, MainScene.Profile.CurrentSelectedSkinColor));
        Assert.False(Active(G + "Colors/Blue/Lock"));
        Assert.True(Active(G + "Colors/NotAffordable"));

        // The shop menu stays active behind the garage; after going back, the shop button closes
        // it.
        Assert.True(MainScene.Home.transform.Find("ShopMenu").gameObject.activeSelf);
        h.Run($"click {G}BackButton", "click AppState/Home/ShopButton");
        Assert.False(Active("AppState/Home/ShopMenu"));
    }

    [Fact]
    public void StoresWaitForTheICloudAnswerAndAChainVehicleWithoutDescDoesNotRebuild()
    {
        var h = Home("Garage", 1000);
        // G[..^1] drops the trailing slash so the message goes to the Garage object; Callback
        // false is the iCloud answer that denies access.
        h.Run($"send {G[..^1]} Callback false");
        Assert.True(Active(G + "ICloudDenied"));
        // After a buy is started and its confirmation closed while access is denied, a true answer
        // leaves the buy confirmation active.
        h.Run($"click {Item}[1]/BuyButton", $"click {G}BuyConfirmation/CloseButton", $"send {G[..^1]} Callback true");
        Assert.True(Active(G + "BuyConfirmation"));

        h.Run($"click {Item}/SelectButton");
        var item = Commands.Find(Item);
        // A chain vehicle is added under a name with no vehicle description; a tenth of a second
        // later the selected item still exists and still shows its stats.
        MainScene.Proxy.BlockchainManager.BlockchainVehicles.Add(new BlockchainManager.BlockchainVehicleData { Name = "unknown" });
        h.Run("wait 0.1");
        Assert.True(item && item.transform.Find("Stats").gameObject.activeSelf);

        h.Run($"click {G}BackButton", "click AppState/Home/ShopMenu/KrystalsButton", $"send {K[..^1]} Callback false");
        Assert.True(Active(K + "Denied") && !Active(K + "Loading"));
    }

    [Fact]
    public void KrystalPacksShowOnceTheStoreIsUpAndBuyThroughPurchaser()
    {
        // No balance is given, so it starts at 0 and the 250 pack makes it exactly 250.
        var h = Home("Krystals");
        Assert.True(Active(K + "Packs") && !Active(K + "Loading"));
        h.Run($"click {K}Packs/Pack250");
        Assert.Equal(250, MainScene.Profile.Currency);

        var store = (IStoreController)IapStore.GetValue(null);
        // With the loading object shown, a purchase that is not paid adds nothing and opens no
        // Purchasing screen; a paid one adds 100, so 250 becomes 350.
        MainScene.Krystals.GetComponent<Purchaser>().LoadingObject.SetActive(true);
        store.InitiatePurchase("consumable100");
        Assert.Equal(250, MainScene.Profile.Currency);
        Assert.False(Active(K + "Purchasing"));
        UnityPurchasing.StandInPaid = true;
        try { store.InitiatePurchase("consumable100"); } finally { UnityPurchasing.StandInPaid = false; }
        Assert.Equal(350, MainScene.Profile.Currency);
    }

    [Fact]
    public void AFinishedRewardedAdGivesFourKrystalsAndLiftsTheBlocker()
    {
        var h = Home("Krystals");
        Assert.True(Commands.Find(K + "Packs/AdButton").GetComponent<Button>().interactable);
        // Execute runs the click without letting time pass, so the blocker is checked while the ad
        // is still on screen.
        h.Commands.Execute($"click {K}Packs/AdButton");
        Assert.True(Active("Ads/AdRaycastBlocker"));
        h.Run("wait 0.1");
        Assert.Equal(4, MainScene.Profile.Currency);
        Assert.False(Active("Ads/AdRaycastBlocker"));

        // A skipped ad pays nothing and still removes the blocker.
        Environment.SetEnvironmentVariable("ADS_RESULT", "Skipped");
        try { h.Run($"click {K}Packs/AdButton"); } finally { Environment.SetEnvironmentVariable("ADS_RESULT", null); }
        Assert.Equal(4, MainScene.Profile.Currency);
        Assert.False(Active("Ads/AdRaycastBlocker"));

        // A non-rewarded ad leaves the balance at 4 and the blocker gone.
        UnityEngine.Object.FindObjectOfType<UnityAdsPlacement>().ShowNonRewardAd();
        h.Run("wait 0.3");
        Assert.False(Active("Ads/AdRaycastBlocker"));
        Assert.Equal(4, MainScene.Profile.Currency);
    }

    [Fact]
    public void TheSharePromptShowsOnTheFifthAndEveryTenthMatchAndSharingGivesFiveKrystals()
    {
        var h = Home();
        MainScene.Profile.Currency = 0;
        // Each pair is a matches-won count and whether the prompt shows on the next start: 5, 10
        // and 20 show it, 4 and 7 do not.
        foreach (var (won, shown) in new[] { (4, false), (5, true), (7, false), (10, true), (20, true) })
        {
            MainScene.Profile.MatchesWon = won;
            // Starting again on the same data folder makes the game read the new count at
            // start-up.
            h = Home(null, 0, h.DataPath);
            Assert.Equal(shown, Active(S));
        }
        // Sharing pays 5 and closes the prompt; the shared body is the typed message, a line break
        // and the store link.
        h.Run($"type {S}/Message Look at my kart", $"click {S}/ShareButton");
        Assert.Equal(5, MainScene.Profile.Currency);
        Assert.False(Active(S));
        Assert.StartsWith("Look at my kart\nhttps://play.google.com/store/apps/details?id=", NativeShare.StandInShares[^1].Body);

        // The prompt is shown again by hand, and the iOS share pays another 5, so 5 becomes 10.
        MainScene.ShareUI.SetActive(true);
        h.Run($"type {S}/Message iOS kart", $"click {S}/ShareIOSButton");
        Assert.Equal(10, MainScene.Profile.Currency);
        Assert.False(Active(S));
        Assert.StartsWith("iOS kart\n", SA.iOS.Social.ISN_UIActivityViewController.StandInPresented[^1].Text);

        // A failed share pays nothing and the dialog stays.
        MainScene.ShareUI.SetActive(true);
        Environment.SetEnvironmentVariable("IOS_SHARE_ERROR", "cancelled");
        try { h.Run($"click {S}/ShareIOSButton"); } finally { Environment.SetEnvironmentVariable("IOS_SHARE_ERROR", null); }
        Assert.Equal(10, MainScene.Profile.Currency);
        Assert.True(Active(S));
    }

    [Fact]
    public void NotificationsAreScheduledOnceAndDeliverTheirGiftOnceAfterTheirTime()
    {
        // Scheduled is a static list kept across tests, so it is compared with its size before
        // this start.
        int scheduled = NotificationManager.Scheduled.Count;
        var h = Home();
        // A first start schedules two notifications; the last waits one day, and the saved
        // free-track date lies within about a minute from now.
        Assert.Equal(scheduled + 2, NotificationManager.Scheduled.Count);
        Assert.Equal(TimeSpan.FromDays(1), NotificationManager.Scheduled[^1].Delay);
        var due = DateTime.Parse(PlayerPrefs.GetString("notification-free-trackDate"));
        Assert.InRange((due - DateTime.Now).TotalSeconds, -1, 61);

        // A restart before the date schedules nothing new and does not give the track.
        h = h.Restart();
        Assert.Equal(scheduled + 2, NotificationManager.Scheduled.Count);
        Assert.Equal("Scheduled", PlayerPrefs.GetString("notification-free-track"));
        Assert.NotEqual("Owned", PlayerPrefs.GetString("track-harbour"));

        // Moving the date two minutes into the past, in the "g" format that the parse above reads,
        // makes the next start give the harbour track and mark the gift Delivered, while the
        // vehicle gift stays Scheduled.
        PlayerPrefs.SetString("notification-free-trackDate", DateTime.Now.AddMinutes(-2).ToString("g"));
        h = h.Restart();
        Assert.Equal(("Owned", "Delivered"), (PlayerPrefs.GetString("track-harbour"), PlayerPrefs.GetString("notification-free-track")));
        Assert.Equal("Scheduled", PlayerPrefs.GetString("notification-free-vehicle"));

        // After the track is taken away, another restart does not give it again, so the gift is
        // delivered once.
        PlayerPrefs.SetString("track-harbour", "");
        h.Restart();
        Assert.NotEqual("Owned", PlayerPrefs.GetString("track-harbour"));
    }

    [Fact]
    public void EachStartCountsASessionAndTheRateButtonsCountEventsAndReachThePrompt()
    {
        // Three starts count three sessions, and three clicks on the event button count three
        // events.
        var h = Home().Restart().Restart();
        MainScene.AppState.GotoStateObject(MainScene.Home);
        h.Run("wait 0.1", "click AppState/Home/Rate/EventButton", "click AppState/Home/Rate/EventButton", "click AppState/Home/Rate/EventButton");
        Assert.Equal((3, 3), (PlayerPrefs.GetInt(VALMEBEX.Prefs.SESSION_COUNT), PlayerPrefs.GetInt(VALMEBEX.Prefs.EVENT_COUNT)));
        // The rate button sets the postponed count to 1.
        h.Run("click AppState/Home/Rate/RateButton");
        Assert.Equal(1, PlayerPrefs.GetInt(VALMEBEX.Prefs.POSTPONED));
    }
}
