/*
 * Downloads the kitties owned by an address from a web API and turns each one into a
 * KittyInformation with its image, a sprite and colors resolved through KittyColors.
 * RefreshKittys, called from Start with the local player's address, restarts the GetKitty
 * coroutine, which fills Kitties one entry at a time. Other code can poll IsRefreshing and
 * AssetsAdded to follow progress while images arrive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class KryptoKittyManager : MonoBehaviour
{
    [System.Serializable]
    public class KittyInformation
    {
        public string Name;
        public Texture2D kittyImage;
        public Texture TexturePattern;
        public Color PrimaryColor;
        public Color SecondaryColor;
        public Color EyeColor;
        public Sprite StoreSpriteReference;
    }

    public LocalPlayerProxy PlayerProxy;

    JArray JsonKitties;

    Coroutine m_activeCoroutine;

    public bool IsRefreshing = false;
    public int AssetsAdded = 0;

    public KryptoKittyColors KittyColors;

    public List<KittyInformation> Kitties;

    // Use this for initialization
    void Start()
    {
        if (Application.isEditor)
        {
            gameObject.SetActive(true);
            // Needs PlayerProxy and its LocalPlayerProfile set, since the address is read here.
            RefreshKittys(PlayerProxy.LocalPlayerProfile.BlockchainAddress);
        }
        else
        {
            gameObject.SetActive(true);
            RefreshKittys(PlayerProxy.LocalPlayerProfile.BlockchainAddress);
        }
    }


    public void RefreshKittys(string blockchainAddress)
    {
        // Only one fetch runs at a time: the previous coroutine is stopped and Kitties is
        // replaced, so its partial results are dropped.
        if (m_activeCoroutine != null)
        {
            StopCoroutine(m_activeCoroutine);
        }

        Kitties = new List<KittyInformation>();
        m_activeCoroutine = StartCoroutine(GetKitty(blockchainAddress));
    }

    IEnumerator GetKitty(string blockchainAddress)
    {
        IsRefreshing = true;
        AssetsAdded = 0;
        // The request carries limit=20 and an empty offset, and only this one request is made.
        string kittyRequest = ("https://api.cryptokitties.co/kitties?offset=&limit=20&owner_wallet_address=" + blockchainAddress);
        using (UnityWebRequest newWebRequest = UnityWebRequest.Get(kittyRequest))
        {
            yield return newWebRequest.SendWebRequest();

            // When the request fails, Kitties stays empty.
            if (newWebRequest.isNetworkError || newWebRequest.isHttpError)
            {
                Debug.Log(newWebRequest.error);
            }
            else
            {
                //Now we need to parse it using newtonsoft library (Json.Net)
                //We will use JObject to carry object "{" then each item within "," seperated by commas
                //We are now carrying the result of the key results here, which has an array of our kitties. Every item within the array is a kitty with kitty stats.
                JsonKitties = null;
                // A missing or non-array results value makes the as-cast null, and unparsable text
                // is logged; in either case the loop below runs over an empty array.
                try { JsonKitties = JObject.Parse(newWebRequest.downloadHandler.text)["results"] as JArray; }
                catch (JsonReaderException e) { Debug.Log(e.Message); }

                foreach (JToken kitty in JsonKitties ?? new JArray())
                {
                    KittyInformation kInfo = new KittyInformation();
                    // A kitty whose name is absent or null is listed under its id.
                    kInfo.Name = (string)kitty["name"] ?? (string)kitty["id"];
                    string imageURL = kitty["image_url"].ToString();
                    // Images are fetched one after another. A failed download skips that kitty
                    // without adding it, and the continue still disposes the request.
                    using (UnityWebRequest textureRequest = UnityWebRequestTexture.GetTexture(imageURL))
                    {
                        yield return textureRequest.SendWebRequest();

                        if (textureRequest.isNetworkError || textureRequest.isHttpError)
                        {
                            Debug.Log(textureRequest.error);
                            continue;
                        }
                        else
                        {
                            kInfo.kittyImage = ((DownloadHandlerTexture)textureRequest.downloadHandler).texture;

                            kInfo.kittyImage.filterMode = FilterMode.Point;
                            // Apply(false, true) uploads without rebuilding mipmaps and drops the
                            // CPU copy, so the pixels can no longer be read from script.
                            kInfo.kittyImage.Apply(false, true);

                            //Color background
                            kInfo.TexturePattern = KittyColors.GetTextureFromName((string)kitty["background"]);
                            // The JSONPath filter selects the description of the
                            // enhanced_cattributes entry whose type matches; if no entry matches,
                            // null is the name looked up.
                            kInfo.PrimaryColor = KittyColors.GetColorFromName((string)kitty.SelectToken("enhanced_cattributes[?(@.type=='colorprimary')].description"));
                            kInfo.SecondaryColor = KittyColors.GetColorFromName((string)kitty.SelectToken("enhanced_cattributes[?(@.type=='colorsecondary')].description"));
                            kInfo.EyeColor = KittyColors.GetColorFromName((string)kitty.SelectToken("enhanced_cattributes[?(@.type=='coloreyes')].description"));

                            // The sprite spans the whole image with a centered pivot.
                            kInfo.StoreSpriteReference = Sprite.Create(kInfo.kittyImage, new Rect(0, 0, kInfo.kittyImage.width, kInfo.kittyImage.height), new Vector2(0.5f, 0.5f));
                            Kitties.Add(kInfo);
                            // AssetsAdded counts only kitties actually added, so it matches
                            // Kitties.Count.
                            AssetsAdded++;
                        }
                    }
                }
            }
        }

        IsRefreshing = false;
        yield break;
    }
}
