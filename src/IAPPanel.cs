/*
 * Shows one in-app product from IAPPurchaser, chosen by the index iap. The text starts empty, and
 * each frame it checks until the purchaser returns the product, then fills the title, the
 * localized price and the cash amount once, with inited stopping further checks. Buy asks the
 * purchaser to buy that product.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;

public class IAPPanel : MonoBehaviour
{
    public Text title;
    public Text cash;
    public TMP_Text price;
    public Image image;
    public int iap;

    private bool inited = false;

    void Start()
    {
        title.text = string.Empty;
        price.text = string.Empty;
    }

    void Update()
    {
        if(!inited)
        {
            Product p = TELTATRA.Game.iap.getProduct(IAPPurchaser.ids[iap]);
            if(p != null)
            {
                inited = true;

                ProductMetadata meta = p.metadata;

                title.text = IAPPurchaser.titles[iap];
                price.text = meta.localizedPriceString;

                cash.text = TELTATRA.PlayerData.getCashString(TELTATRA.Game.iap.getCashForProduct(p.definition.id));
            }
        }
    }

    public void Buy()
    {
        Debug.Log("Trying to buy: " + iap);
        TELTATRA.Game.iap.BuyProductID(IAPPurchaser.ids[iap]);
    }
}
