/*
 * Shows one map-size offer as a shop button, with its label, colour and clickability set from the
 * player's bucks and from whether that size is owned. A click selects the map. It then either buys
 * the map through the BuyMapsPanel singleton or hides that panel and loads the map scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Martian.UI
{
    public class BuyMapBtn : MonoBehaviour
    {
        Text priceTxt;
        public int size;
        public int price;
        public string sizeDesc = "Acres";
        bool isOwned;
        bool canAfford;
        Button btn;
        void OnEnable()
        {
            // OnEnable runs on every enable, so the listener is added only the first time; without
            // this guard each re-enable would add another listener and one click would run doClick
            // several times.
            if (!btn)
            {
                btn = GetComponent<Button>();
                btn.onClick.AddListener(() => doClick());
            }
            updateBtn();
        }

        void updateBtn()
        {
            // A price of 0 counts as owned, so free sizes never ask ClientData and show no price.
            if (price == 0) { isOwned = true; } else { isOwned = ClientData.s.isOwned(size); }
            priceTxt = transform.GetChild(0).GetComponent<Text>();
            canAfford = price <= ClientData.s.Bucks;
            // Owned maps stay clickable even when the player cannot afford the listed price.
            btn.interactable = (canAfford || isOwned);
            GetComponent<ButtonTextPointer>().disabledClr = (btn.interactable) ? Color.grey : Color.red;
            string priceStr = "$" + price.Commas();
            if (isOwned) { priceStr = ""; }
            priceTxt.text = size.ToString() + ' ' + sizeDesc + '\n' + priceStr;
        }

        public void doClick()
        {
            // Integer division drops the remainder, so size 12 passes 2 and size 15 passes 3.
            ClientData.s.chooseMap(size / 5);
            if (!isOwned && canAfford)
            {
                BuyMapsPanel.s.purchase(price,size);
                // Refreshes after buying so the label loses its price and the button reflects the
                // new balance.
                updateBtn();
                return;
            }

            BuyMapsPanel.s.hide();
            LoadScene.s.loadSceneName(BuyMapsPanel.s.mapSceneName);
        }
    }
}
