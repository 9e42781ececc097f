using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public partial class Purchaser : MonoBehaviour, IStoreListener
{
    public LocalPlayerProxy PlayerProxy;
    public Text Purchase100CrystalsTextMesh;
    public Text Purchase250CrystalsTextMesh;
    public Text Purchase600CrystalsTextMesh;
    public Text Purchase2500CrystalsTextMesh;
    public GameObject LoadingObject;

    private static IStoreController m_StoreController; // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    // General product identifiers for the consumable products.
    // Use these handles in the code to reference which product to purchase. Also use these values 
    // when defining the Product Identifiers on the various store's sites.
    public static string kProductIDConsumable100 = "consumable100";
    public static string kProductIDConsumable250 = "consumable250";
    public static string kProductIDConsumable600 = "consumable600";
    public static string kProductIDConsumable2500 = "consumable2500";

    // Apple App Store-specific product identifier for the subscription product.
    private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";

    // Google Play Store-specific product identifier subscription product.
    private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";


    void Start()
    {
        if (!PlayerProxy)
        {
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.
        builder.AddProduct(kProductIDConsumable100, ProductType.Consumable);
        builder.AddProduct(kProductIDConsumable250, ProductType.Consumable);
        builder.AddProduct(kProductIDConsumable600, ProductType.Consumable);
        builder.AddProduct(kProductIDConsumable2500, ProductType.Consumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyConsumable100()
    {
        BuyProductID(kProductIDConsumable100);
    }

    public void BuyConsumable500()
    {
        BuyProductID(kProductIDConsumable250);
    }

    public void BuyConsumable1000()
    {
        BuyProductID(kProductIDConsumable600);
    }

    public void BuyConsumable2000()
    {
        BuyProductID(kProductIDConsumable2500);
    }


    void BuyProductID(string productId)
    {
        if (String.Equals(productId, kProductIDConsumable100))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
            // The consumable item has been successfully purchased, add 100 coins to the player's in-game score.
            PlayerProxy.LocalPlayerProfile.Currency += 100;
        }
        else if (String.Equals(productId, kProductIDConsumable250))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
            // The consumable item has been successfully purchased, add 250 coins to the player's in-game score.
            PlayerProxy.LocalPlayerProfile.Currency += 250;
        }
        else if (String.Equals(productId, kProductIDConsumable600))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
            // The consumable item has been successfully purchased, add 600 coins to the player's in-game score.
            PlayerProxy.LocalPlayerProfile.Currency += 600;
        }
        else if (String.Equals(productId, kProductIDConsumable2500))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
            // The consumable item has been successfully purchased, add 2500 coins to the player's in-game score.
            PlayerProxy.LocalPlayerProfile.Currency += 2500;
        }
        else
        {
            Debug.Log(String.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", productId));
        }
    }



    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    private void SetPriceText(IStoreController controller, int productIndex, Text text)
    {
        if (text == null || controller == null || controller.products == null || controller.products.all == null || controller.products.all.Length <= productIndex)
        {
            return;
        }
        text.text = controller.products.all[productIndex].metadata.localizedPriceString;
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        SetPriceText(controller, 0, Purchase100CrystalsTextMesh);
        SetPriceText(controller, 1, Purchase250CrystalsTextMesh);
        SetPriceText(controller, 2, Purchase600CrystalsTextMesh);
        SetPriceText(controller, 3, Purchase2500CrystalsTextMesh);
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable100, StringComparison.Ordinal))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The consumable item has been successfully purchased, add 100 coins to the player's in-game score.
            PlayerProxy.LocalPlayerProfile.Currency += 100;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable250, StringComparison.Ordinal))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            PlayerProxy.LocalPlayerProfile.Currency += 250;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable600, StringComparison.Ordinal))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            PlayerProxy.LocalPlayerProfile.Currency += 600;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable2500, StringComparison.Ordinal))
        {
            Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            PlayerProxy.LocalPlayerProfile.Currency += 2500;
        }
        // Or ... an unknown product has been purchased by this user. Fill in additional products here....
        else
        {
            Debug.Log(String.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        LoadingObject.SetActive(false);

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        LoadingObject.SetActive(false);
    }
}
