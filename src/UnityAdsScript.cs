/*
 * Initializes Unity Monetization at Start with the stored game ID and the TestMode flag.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Monetization;


public class UnityAdsScript : MonoBehaviour
{
    string gameId = "YOUR_GAME_ID";
    public bool TestMode = true;

    void Start()
    {
        Monetization.Initialize(gameId, TestMode);
    }
}
