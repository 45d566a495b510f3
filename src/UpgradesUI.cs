/*
 * Changes one upgrade level of the chosen tank. The level is kept in PlayerPrefs under the tank
 * and a 1-based upgrade number, and the motor bucks change locally at once. For a logged-in player
 * who is not a guest, the same change is also sent to the web service, and its reply sets the
 * balance.
 */
using UnityEngine;
using Martian.UI;

namespace Martian {
/// <summary>Buys and sells the chosen tank's upgrades with the account's motor bucks.</summary>
public class UpgradesUI : MonoBehaviour {
	public static UpgradesUI s;

	void Awake() {
		s = this;
	}

	public void BuyUpgrade(int index) {
		int car = Game.chosenCarNum;
		int level = phpLogin.getUpgradePref(car, index + 1);
		int cost = Game.costForUpgrade(level);
		// The level and cost are looked up before the range check, which then refuses a bad index,
		// a maxed stat or too few bucks.
		if (index < 0 || index >= Game.totalUpgrades || level >= GameData.s.settings.maxUpgradeLevelPerStat || phpLogin.curMotorBucks < cost) return;
		apply(car, index, level + 1, -cost);
	}

	// A sale gives back what the level cost.
	public void SellUpgrade(int index) {
		int car = Game.chosenCarNum;
		int level = phpLogin.getUpgradePref(car, index + 1);
		if (index < 0 || index >= Game.totalUpgrades || level <= 0) return;
		// At level 3 this drops to 2 and pays back costForUpgrade(2), the price BuyUpgrade charged
		// to go from 2 to 3.
		apply(car, index, level - 1, Game.costForUpgrade(level - 1));
	}

	void apply(int car, int index, int level, int credits) {
		phpLogin.setUpgradePref(car, index + 1, level);
		phpLogin.curMotorBucks += credits;
		// A guest or a player who is not logged in changes only the local prefs and balance.
		if (!phpLogin.logged || phpLogin.isGuest) return;
		var form = phpLogin.Form();
		form.AddField("amount", credits);
		StartCoroutine(phpLogin.Request("bucks", form, reply => {
			var account = SimpleJson.Parse(reply);
			// Only an ok reply overwrites the balance, with the server's figure; a refused or
			// failed request leaves the local change in place.
			if (account != null && account.GetBool("ok") == true) phpLogin.curMotorBucks = (int)(account.GetFloat("motorBucks") ?? 0);
		}));
	}
}
}
