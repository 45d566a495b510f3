using UnityEngine;
using Martian.QA;

namespace Martian {
/// <summary>The garage's tank choice: next and previous, wrapping at both ends.</summary>
public class btn_garage_Arrow2 : MonoBehaviour {

	private static int tankCount => GameData.s.settings.carPrefabs.Length;

	// The chosen tank is locked for this player (level, rank or demo limit).
	public static bool curChoiceLocked {
		get {
			var settings = GameData.s.settings;
			var rows = GarageTankRows.Build(tankCount, settings.reqLevelCars, settings.reqRankCars,
				settings.demoUnlockVehicleLevelLimit, Game.curRank, Game.curPlayerLevel, Game.login, Game.chosenCarNum, false);
			return Game.chosenCarNum < rows.Count && rows[Game.chosenCarNum].Locked;
		}
	}

	// A kept choice may name a tank this build no longer has.
	public static void EnsureInit() {
		if (tankCount > 0) Game.chosenCarNum = Mathf.Clamp(Game.chosenCarNum, 0, tankCount - 1);
	}

	public static void CycleCar(int dir, AudioClip clickSnd = null) {
		if (tankCount == 0) return;
		Game.s.setChosenCarNum(((Game.chosenCarNum + dir) % tankCount + tankCount) % tankCount);
		if (clickSnd != null && Camera.main)
			AudioSource.PlayClipAtPoint(clickSnd, Camera.main.transform.position);
	}
}
}
