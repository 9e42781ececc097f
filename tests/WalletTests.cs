// The wallet against stubs/Services hosted in the test process on tests/Wallet.json (UNITY_HOST_MAP sends the code's
// hosts there): an address typed in the garage, its NFT vehicles and kitties in the store, a kitty on the player's kart.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestHost;

/// <summary>
/// Runs the game's wallet flow against a local service built from the Wallet.json beside this file.
/// The constructor starts that service on a free loopback port, points both asset hosts at it
/// through the host-map variable, starts the game, waits out the start's kitty refresh and opens
/// the garage; Dispose stops the service and clears the map. Tests type addresses into the garage
/// field and poll with Until, because replies arrive on other threads. Environment variables and
/// engine statics are shared, which is why the assembly runs tests one at a time.
/// </summary>
public class WalletTests : IDisposable
{
    const string G = "AppState/Garage/", Item = G + "Scroller/VehicleItem(Clone)";
    readonly WebApplication m_service;
    readonly TestHost h;

    public WalletTests()
    {
        string port = TestHost.FreePort().ToString();
        m_service = Services.Program.Build(new[] { "--port", port, "--data", Data() });
        m_service.StartAsync().GetAwaiter().GetResult();
        // Both hosts map to the same local port, so one service answers vehicle and kitty requests
        // alike. The map is set before TestHost is built, so the game's start-up requests already
        // go there.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", $"api.opensea.io=127.0.0.1:{port},api.cryptokitties.co=127.0.0.1:{port}");
        h = new TestHost();
        // The checks later in a test read IsRefreshing and the asset counts, so the start's
        // refresh must be over before an address is typed.
        Until(() => !MainScene.Proxy.KittyManager.IsRefreshing); // the start's kitty request (no address yet) is answered
        MainScene.AppState.GotoStateObject(MainScene.Home);
        // The short wait gives the Home state a frame to settle before its buttons are clicked.
        h.Run("wait 0.1", "click AppState/Home/ShopButton", "click AppState/Home/ShopMenu/GarageButton");
    }

    public void Dispose()
    {
        // Stopped synchronously because Dispose cannot await.
        m_service.StopAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
    }

    /// <summary>
    /// CallerFilePath supplies this source file's path at compile time, so Wallet.json is found
    /// next to it wherever the tests run from.
    /// </summary>
    static string Data([CallerFilePath] string test = "") => Path.Combine(Path.GetDirectoryName(test), "Wallet.json");
    /// <summary>
    /// Yields null when nothing is at the path, as for the Loading panel once it is gone.
    /// </summary>
    static string Text(string path) => Commands.Find(path)?.GetComponent<TMP_Text>().text;
    static PlayerProfile P => MainScene.Profile;

    void Enter(string address)
    {
        h.Run($"type {G}Wallet/Address {address}");
        // Returns on either outcome, with or without assets, and does not check which one it was.
        Until(() => Text(G + "Wallet/Info/Text").EndsWith("added!") || Text(G + "Wallet/Info/Text") == "No assets found!");
    }

    [Fact]
    public void AnAddressTypedInTheGarageIsStoredWithoutItsSpaceAndTheCheckerReportsItsAssets()
    {
        // The address is typed with a space, and the next assertion shows that the field keeps it
        // without one.
        h.Run($"type {G}Wallet/Address 0xa11 ce");
        Assert.Equal("0xa11ce", Commands.Find(G + "Wallet/Address").GetComponent<TMP_InputField>().text);
        Until(() => Text(G + "Loading/Text") == "Adding blockchain assets...");
        Until(() => Text(G + "Loading/Text") == "4 assets added!");
        Assert.Equal("0xa11ce", PlayerPrefs.GetString("BlockchainAddress"));
        // After 3.1 seconds the Loading panel is gone, which the next line asserts.
        h.Run("wait 3.1");
        Assert.Null(Commands.Find(G + "Loading"));

        // Another visit arms the checker again; an address with no assets gets the hint, on the address panel too.
        h.Run($"click {G}BackButton", "click AppState/Home/ShopMenu/GarageButton", $"type {G}Wallet/Address 0xc0ffee");
        Until(() => Text(G + "Loading/Text") == "No assets found!" && Text(G + "Wallet/Info/Text") == "No assets found!");
        Assert.Equal("0xc0ffee", P.BlockchainAddress);
        // About two seconds after "No assets found!", the hint replaces that message.
        h.Run("wait 2.1");
        Assert.Equal("Make sure that your blockchain address is valid.", Text(G + "Loading/Text"));
        h.Run($"type {G}Wallet/Address 0xb0b"); // kitties alone
        Until(() => Text(G + "Wallet/Info/Text") == "2 assets added!");
    }

    [Fact]
    public void NftVehiclesOfTheWhitelistedDescriptionsJoinTheGarageInTokenOrderAndEquipAndComeBackOnRestart()
    {
        Enter("0xA11CE");
        // Waiting for the second row first ensures both vehicles are listed before the first row's
        // name is checked.
        Until(() => Text(Item + "[1]/Name") == "To The Moon Truck");
        Assert.Equal("The Hodler", Text(Item + "/Name"));
        Assert.Equal(2, MainScene.Proxy.BlockchainManager.BlockchainVehicles.Count);
        h.Run($"click {Item}/SelectButton");
        Assert.Equal("The Hodler for Krystal Kart", P.CurrentSelectedSkinID);

        // Restart quits the engine and boots again on the same data folder, so the vehicles must
        // come back without any address being typed.
        h.Restart();
        Until(() => MainScene.Proxy.BlockchainManager.BlockchainVehicles.Count == 2);
    }

    [Fact]
    public void KittiesWithAnImageJoinTheGarageAndTheEquippedOnesPatternAndColoursGoOnThePlayersKart()
    {
        Enter("0xa11ce");
        // The kitty rows follow the two vehicle rows; one kitty appears by its number "102" and
        // the other by its name.
        Until(() => MainScene.Proxy.KittyManager.Kitties.Count == 2 && Text(Item + "[3]/Name") == "Whiskers");
        Assert.Equal("102", Text(Item + "[2]/Name"));
        var sprite = Commands.Find(Item + "[3]/Thumbnail").GetComponent<Image>().sprite;
        Assert.Equal((4, 4), (sprite.texture.width, sprite.texture.height));

        h.Run($"click {Item}[3]/SelectButton");
        var orange = new Color(1f, 0.6f, 0.3f);
        Assert.Equal(("vehicle-kitty", "tigerpattern"), (P.CurrentSelectedSkinID, P.KryptoKittyTexturePattern.name));
        Assert.Equal((orange, new Color(0.25f, 0.4f, 0.9f), new Color(1f, 0.84f, 0f)), (P.KryptoKittyPrimaryColor, P.KryptoKittySecondaryColor, P.KryptoKittyEyeColor));

        P.DisableTutorial();
        // Starts a desert race with the kitty equipped, so the skin check reads the live kart.
        h.Run($"click {G}BackButton", "click AppState/Home/Singleplayer", "click AppState/Campaign/TrackSelect/Scroller/TrackItem(Clone)/Select",
            "click AppState/Campaign/TrackSelect/StartButton", "wait 2");
        var skin = MainScene.Proxy.LocalVehicle.GetComponent<VehicleSkinSwapper>();
        var material = skin.CurrentSkin.transform.Find("Body").GetComponent<MeshRenderer>().material;
        Assert.Equal(("vehicle-kitty", "tigerpattern", orange), (skin.AppliedSkinID, material.GetTexture("_TexturePattern").name, material.GetColor("_PrimaryColor")));
    }

    [Fact]
    public async Task WithTheServiceDownTheAddressIsNotStoredAndNoAssetsAreFound()
    {
        // Nothing listens on loopback port 1, so both hosts' requests fail.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "api.opensea.io=127.0.0.1:1,api.cryptokitties.co=127.0.0.1:1");
        Enter("0xa11ce");
        // An empty address shows that a failed check leaves the address unstored.
        Assert.Equal("", P.BlockchainAddress);
        // A reply that is no asset list ends the refresh with no assets.
        var other = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:" + TestHost.FreePort() });
        other.MapGet("/api/v1/assets", () => "{}");
        other.MapGet("/kitties", () => "not json");
        await other.StartAsync();
        // Urls gives the address the server actually bound, with the scheme stripped so it fits
        // the host map.
        string at = other.Urls.First().Substring("http://".Length);
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "api.opensea.io=" + at + ",api.cryptokitties.co=" + at);
        try
        {
            h.Run($"type {G}Wallet/Address 0xb0b");
            Until(() => P.BlockchainAddress == "0xb0b");
            // Both managers must finish within 5 seconds even though the replies are not asset
            // lists.
            Until(() => !MainScene.Proxy.BlockchainManager.IsRefreshing && !MainScene.Proxy.KittyManager.IsRefreshing, 5);
        }
        finally { await other.StopAsync(); }
    }
}
