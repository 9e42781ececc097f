/*
 * Fetches the assets owned by a blockchain address from a web API and keeps those whose
 * description appears in an allow-list, pairing each with the matching VehicleDesc from the pack
 * resources. RefreshBlockchainVehicles restarts the fetch coroutine, which raises IsRefreshing
 * while it runs and counts accepted entries in AssetsAdded. Other components poll these two fields
 * to report progress. Start runs a refresh for the address saved on the local player profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class BlockchainManager : MonoBehaviour
{
    [System.Serializable]
    public class BlockchainVehicleData
    {
        public string Name;
        public string UniqueType;
        public VehicleDesc Desc;
    }

    public LocalPlayerProxy PlayerProxy;
    public GameObject BlockchainInputObject;

    private JArray JsonBlockchainVehicles;


    /// <summary>
    /// An asset is kept only if its description equals one of these strings exactly. The same
    /// string is then used as the VehicleDesc ID to look up.
    /// </summary>
    private List<string> IncludeTheseBlockchainVehicleDescriptions =
        new List<string>()
        {
                        "To The Moon Truck for Krystal Kart",
                        "The I-van on Tech for Krystal Kart",
                        "The Hodler for Krystal Kart"
        };


    Coroutine m_activeCoroutine;

    public bool IsRefreshing;
    public int AssetsAdded;

    public List<BlockchainVehicleData> BlockchainVehicles;

    void Start()
    {
        if (Application.isEditor)
        {
            BlockchainInputObject.SetActive(true);
            gameObject.SetActive(true);
            RefreshBlockchainVehicles(PlayerProxy.LocalPlayerProfile.BlockchainAddress);
        }
        else
        {
            BlockchainInputObject.SetActive(true);
            gameObject.SetActive(true);
            RefreshBlockchainVehicles(PlayerProxy.LocalPlayerProfile.BlockchainAddress);
        }
    }

    public void RefreshBlockchainVehicles(string blockchainAddress)
    {
        // Only one fetch runs at a time. A new refresh cancels the previous coroutine so that its
        // results cannot be added to the freshly cleared list.
        if (m_activeCoroutine != null)
        {
            StopCoroutine(m_activeCoroutine);
        }

        BlockchainVehicles = new List<BlockchainVehicleData>();
        m_activeCoroutine = StartCoroutine(GetBlockchainVehicles(blockchainAddress));
    }

    IEnumerator GetBlockchainVehicles(string blockchainAddress)
    {
        IsRefreshing = true;

        // An empty address ends the fetch without sending any request, leaving BlockchainVehicles
        // as the empty list set by RefreshBlockchainVehicles.
        if(blockchainAddress == string.Empty)
        {
            IsRefreshing = false;
            yield break;
        }

        AssetsAdded = 0;

        using (UnityWebRequest www =
            UnityWebRequest.Get("https://api.opensea.io/api/v1/assets?owner="
            + blockchainAddress + "&asset_contract_address=0x4780b255bf380c4581b428768448345fe8db9be1&order_by=token_id&order_direction=asc"))
        {
            // The coroutine is suspended here until the response or a network failure arrives, and
            // IsRefreshing stays true across those frames.
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                IsRefreshing = false;
                Debug.Log(www.error);
            }
            else
            {
                JArray vehicles = null;
                // Malformed JSON is logged and leaves vehicles null. A missing or non-array
                // "assets" field also gives null through the as cast. Both cases fall back to an
                // empty array in the loop, so the refresh ends with no vehicles.
                try { vehicles = JObject.Parse(www.downloadHandler.text)["assets"] as JArray; }
                catch (JsonReaderException e) { Debug.Log(e.Message); }


                foreach(JToken v in vehicles ?? new JArray())
                {
                    string vehicleUniqueId = (string)v["description"];
                   

                    // Assets whose description is missing or not in the list are skipped. Each
                    // match adds one entry and one to AssetsAdded, so three listed assets in the
                    // response give AssetsAdded 3.
                    if(IncludeTheseBlockchainVehicleDescriptions.Contains(vehicleUniqueId))
                    {
                        var blockChainData = new BlockchainVehicleData();
                        string vehicleName = (string)v["name"];

                        blockChainData.Name = vehicleName;
                        blockChainData.UniqueType = vehicleUniqueId;
                        Debug.Log("vehicleUniqueId: " + vehicleUniqueId);
                        // Desc is null when no pack vehicle has this ID.
                        blockChainData.Desc = GetDesc(vehicleUniqueId);

                        BlockchainVehicles.Add(blockChainData);

                        AssetsAdded++;
                    }
                }
            }
        }

        // This runs after every completed path, including the request-error path, so pollers see
        // the flag drop once the request finishes.
        IsRefreshing = false;
    }

    VehicleDesc GetDesc(string uniqueId)
    {
        // A linear search that returns the first VehicleDesc whose ID matches, or null if none
        // does.
        foreach(var vd in PlayerProxy.PackResManager.Vehicles)
        {
            if(vd.ID == uniqueId)
            {
                return vd;
            }
        }

        return null;
    }
}
