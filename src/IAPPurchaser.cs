/*
 * The shop's store listener (Unity IAP): three cash packs and a one-time starter pack. A bought
 * product goes to the server's receipt check; only a passed check credits its cash, marks the
 * starter pack, saves and reports the income.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using TELTATRA;

public class IAPPurchaser : MonoBehaviour, IStoreListener {
    /// <summary>
    /// The four arrays line up by index: ids[i] is titled titles[i] and pays cash[i].
    /// </summary>
    public static string[] ids = { "cash1", "cash2", "cash3", "starterpack" };
    public static string[] titles = { "Pile of Cash", "Bag of Cash", "Vault of Cash", "Starter Pack" };
    public static int[] cash = { 5000, 25000, 100000, 20000 };

    private IStoreController controller;

    void Start() {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in ids) {
            // Only the starter pack, ids[3], is non-consumable.
            builder.AddProduct(id, id == ids[3] ? ProductType.NonConsumable : ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public Product getProduct(string id) {
        // The controller is null until OnInitialized, and while it is null purchases are refused.
        if (controller == null) {
            return null;
        }
        return controller.products.WithID(id);
    }

    public int getCashForProduct(string id) {
        // An id that is not in ids gives index -1, which throws IndexOutOfRangeException.
        return cash[Array.IndexOf(ids, id)];
    }

    public void BuyProductID(string id) {
        Product p = getProduct(id);
        if (p == null) {
            Debug.Log("IAP store not ready: " + id);
            return;
        }
        controller.InitiatePurchase(p);
    }

    public void OnInitialized(IStoreController c, IExtensionProvider e) {
        controller = c;
    }

    public void OnInitializeFailed(InitializationFailureReason reason) {
        Debug.Log("IAP init failed: " + reason);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        // The purchase is reported Complete at once, and the cash waits for the server's answer in
        // validated.
        Game.game.ValidateIAPPurchase(new IAPCallData(validated, args.purchasedProduct));
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// The callback for the server's receipt check. Nothing is credited when the check fails.
    /// </summary>
    void validated(bool pass, Product p) {
        if (!pass) {
            Debug.Log("IAP check refused: " + p.definition.id);
            return;
        }
        int c = getCashForProduct(p.definition.id);
        Game.game.gameData.cash += c;
        // The starter pack also gets its own mark before the save.
        if (p.definition.id == ids[3]) {
            Game.game.setPurchasedStarterPack();
        }
        Game.game.save();
        Game.game.showGotCash(c);
        GAConnector.sourceIAPIncome(c, p);
        GAConnector.purchased(p);
    }

    public void OnPurchaseFailed(Product p, PurchaseFailureReason reason) {
        Debug.Log("IAP purchase failed: " + p.definition.id + " " + reason);
    }
}
