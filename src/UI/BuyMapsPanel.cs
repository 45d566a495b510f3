/*
 * Runs the map-purchase screen: it shows the player's bucks and net worth, and it applies
 * purchases started by BuyMapBtn. A purchase deducts the price, records the size as owned, hides
 * the panel's children and shows a confirmation panel. One real-time second later a coroutine
 * loads the map scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Martian.UI
{
    public class BuyMapsPanel : MonoBehaviour
    {
        public Text playerBucksTxt;
        public Text playerNetWorthTxt;
        public string mapSceneName = "Farm";
        public string purchaseCommodityName = "Acre";
        public GameObject purchasedPanel;
        public static BuyMapsPanel s;
        // Start is called before the first frame update
        void Start()
        {
            // The singleton is set in Start, so BuyMapBtn.doClick can reach this panel only after
            // Start has run.
            s = this;
            updateBucks();
        }

        public void updateBucks()
        {
            playerBucksTxt.text = "You have $" + ClientData.s.Bucks.Commas();
            playerNetWorthTxt.text = "_Net Worth_" + '\n' + "$" + ClientData.s.netWorth.Commas();
        }

        public void purchase(int price,int amount)
        {
            // The balance is not checked here; BuyMapBtn calls this only when its canAfford check
            // passed.
            ClientData.s.Bucks -= price;
            ClientData.s.ownMap(amount);
            // The coroutine runs on this component, so the scene load waits the one second shown
            // by showPurchased.
            StartCoroutine(showPurchaseAndLoadScene(amount));
        }

        IEnumerator showPurchaseAndLoadScene(int amount)
        {
            showPurchased(amount);
            yield return new WaitForSeconds(1f);
            LoadScene.s.loadSceneName(mapSceneName);
        }

        public void showPurchased(int amount)
        {
            hide();
            purchasedPanel.SetActive(true);
            // For example, amount 40 with the default name gives "You Purchased", a line break,
            // then "40 Acres!".
            purchasedPanel.GetComponentInChildren<Text>().text = "You Purchased" + '\n' + amount.ToString() + ' ' + purchaseCommodityName + 's' + '!';
        }

        public void hide()
        {
            transform.HideChildren();
        }
    }
}
