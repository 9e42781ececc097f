/*
 * Base behaviour for a scrolling store list. It holds the shared prefabs and dialogs, adds the
 * decorative entries around the item cards under Scroller, and clears every child when disabled.
 * OnEnable starts a fresh item list and hides the buy, not-affordable and permission-denied
 * dialogs. The native iCloud permission check answers through Callback, which runs the virtual
 * ProcessClick only on a "true" answer. The base ProcessClick does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
/// <summary>
/// Class in charge of the in-game store UI
/// 
/// </summary>
public partial class InGameStoreUI : MonoBehaviour
{
    public LocalPlayerProxy PlayerProxy;
    public Transform Scroller;
    public GameObject TrackStoreItemPrefab;
    public GameObject VehicleStoreItemPrefab;
    public GameObject OwnedBookmark;
    public GameObject NotOwnedBookmark;
    public GameObject SideWhitespacePrefab;
    public GameObject BuyConfirmation;
    public GameObject NotAffordableObject;
    public GameObject ICloudPermissionDeniedObject;
    public Color SelectedItemColor;
    public Color BackgroundColor;
    /// <summary>
    /// This class adds only the two side whitespaces to the list. ClearItems also destroys every
    /// Scroller child, so objects missing from the list are removed as well.
    /// </summary>
    protected List<GameObject> m_items;
    protected StoreItemUI m_currentSelectedItem;
    protected GameObject CurrentSelectedStatsObject;
    protected Color m_appliedSkinColor;
    public TextMeshProUGUI ConfirmationText;

    protected void OnEnable()
    {
        m_items = new List<GameObject>();
        BuyConfirmation.SetActive(false);
        NotAffordableObject.SetActive(false);
        ICloudPermissionDeniedObject.SetActive(false);
    }

    protected void ClearItems()
    {
        //Clean items list (Not really needed)
        foreach (GameObject item in m_items)
        {
            Destroy(item);
        }
        m_items.Clear();

        //Clean items
        foreach (Transform item in Scroller.transform)
        {
            // Destroy takes effect at the end of the frame, so the children can be enumerated
            // while they are being destroyed. They still count in childCount until then.
            Destroy(item.gameObject);
        }
    }

    protected void SetupWhitespacesBookmarksAndPosition()
    {
        //Setups the dummy bookmarks for decorative and apparent 3D closed hand cards animation
        GameObject ownedBookmark = Instantiate(OwnedBookmark, Scroller);
        ownedBookmark.transform.SetAsFirstSibling();

        //Setups the bookmark before the first not owned item

        for (int i = 0; i < Scroller.childCount; i++)
        {
            Transform child = Scroller.GetChild(i);
            if (child.GetComponent<StoreItemUI>())
            {
                if (child.GetComponent<StoreItemUI>().BuyButton.gameObject.activeSelf)
                {
                    GameObject notOwnedBookmark = Instantiate(NotOwnedBookmark, Scroller);
                    // The bookmark starts as the last child and moves to index i, pushing the
                    // first card with an active buy button one step right. The break keeps the
                    // loop from reaching that card again.
                    notOwnedBookmark.transform.SetSiblingIndex(i);
                    break;
                }
            }
        }
        GameObject whitespace = Instantiate(SideWhitespacePrefab, Scroller);
        whitespace.transform.localScale = new Vector3(1f, 1f, 1f);
        whitespace.transform.localPosition = Vector3.zero;
        // Placed in front of the owned bookmark. The final order is whitespace, owned bookmark,
        // the cards with the not-owned bookmark among them, then whitespace2.
        whitespace.transform.SetAsFirstSibling();
        m_items.Add(whitespace);

        GameObject whitespace2 = Instantiate(SideWhitespacePrefab, Scroller);
        whitespace2.transform.localScale = new Vector3(1f, 1f, 1f);
        whitespace2.transform.localPosition = Vector3.zero;
        whitespace2.transform.SetAsLastSibling();
        m_items.Add(whitespace2);

        //Defines the scroll start position
        Scroller.localPosition = new Vector3(1000, Scroller.localPosition.y, Scroller.localPosition.z);
    }

    //This name is determined by the plugin developer unfortunatelly
    public void Callback(string permissionWasGranted)
    {
        Debug.Log("Callback.permissionWasGranted = " + permissionWasGranted);
        // Only the exact string "true" counts as granted, and any other answer shows the denied
        // object.
        if (permissionWasGranted == "true")
        {
            ProcessClick();
        }
        else
        {
            ICloudPermissionDeniedObject.SetActive(true);
        }

    }
    public virtual void ProcessClick()
    {

    }
    void OnDisable()
    {
        ClearItems();
    }
}
