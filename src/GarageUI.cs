/*
 * Garage-scene panel built on SplashUI that publishes itself as GarageUI.s in Awake, and on exit
 * records the action with PlayerActionTracking before loading the Lobby scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

namespace Martian {
	public class GarageUI : SplashUI {
		public static GarageUI s;

		[Header("GarageUI")]
		public GameObject upgradesPanel;

		void Awake() {
			s = this;
		}

		public void exitToLobby()
        {
            StopAllCoroutines(); // so we don't show any more "promo" / sales texts
            PlayerActionTracking.s.AddAction(PlayerActionTracking.ActionType.ClickedReturnToLobbyFromGarage);
            SceneManager.LoadScene("Lobby");
        }
    }
}
