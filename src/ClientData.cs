using UnityEngine;

namespace Martian {
/// <summary>The buy-land player's bucks and land, kept in PlayerPrefs.</summary>
public class ClientData : MonoBehaviour {
	public static ClientData s;

	public int startBucks = 25000;
	// What an owned acre adds to the net worth.
	public int acreValue = 1000;

	void Awake() {
		s = this;
	}

	public int Bucks {
		get { return PlayerPrefs.GetInt("Bucks", startBucks); }
		set { PlayerPrefs.SetInt("Bucks", value); }
	}

	public int netWorth {
		get { return Bucks + PlayerPrefs.GetInt("OwnedAcres") * acreValue; }
	}

	public bool isOwned(int size) {
		return PlayerPrefs.GetInt("OwnedMap" + size) == 1;
	}

	public void ownMap(int size) {
		if (isOwned(size)) return;
		PlayerPrefs.SetInt("OwnedMap" + size, 1);
		PlayerPrefs.SetInt("OwnedAcres", PlayerPrefs.GetInt("OwnedAcres") + size);
	}

	public void chooseMap(int index) {
		PlayerPrefs.SetInt("ChosenMap", index);
	}
}
}
