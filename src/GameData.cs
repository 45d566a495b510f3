using System;
using UnityEngine;

namespace Martian {
/// <summary>The game's settings (set in the scene) and the choices the player made in the lobby.</summary>
public class GameData : MonoBehaviour {
	public static GameData s;

	[Serializable]
	public class MapInfo {
		public string name;
		public bool hasTreesOption;
		public bool webGLEnabled = true;
		public int netVersion = 1;
		public int tournamentNetVersion = 2;

		public int GetNetVersion(bool tournamentRoom) {
			return tournamentRoom ? tournamentNetVersion : netVersion;
		}
	}

	[Serializable]
	public class Settings {
		// Empty keeps the sponsor button's own address.
		public string sponsor = "";
		public GameObject[] carPrefabs = new GameObject[0];
		public int maxUpgradeLevelPerStat = 5;
		public int[] reqLevelCars = { 1, 3, 6, 10 };
		public int[] reqRankCars = { 0, 0, 1, 2 };
		public int demoUnlockVehicleLevelLimit = 3;
		public MapInfo[] maps = {
			new MapInfo { name = "Desert", hasTreesOption = false },
			new MapInfo { name = "Forest", hasTreesOption = true },
			new MapInfo { name = "Moon", webGLEnabled = false },
		};
		public float calcLevelDivider = 50f;
		// The game's web service (the game-server stand-in on this machine).
		public string serverUrl = "http://127.0.0.1:5055/";
	}

	[Serializable]
	public class Choices {
		public bool chosePrivateRoom;
		public string mapName = "";
		// The room to join; empty when the player creates one.
		public string roomName = "";
		public string newRoomName = "";
		public int minLevel;
		public int maxLevel = -1;
		public bool treesEnabled;
	}

	public Settings settings = new Settings();
	public Choices choices = new Choices();

	void Awake() {
		s = this;
	}

	public bool hasMap(string mapName) {
		return getMapInfo(mapName) != null;
	}

	public MapInfo getMapInfo(string mapName) {
		return Array.Find(settings.maps, m => m != null && m.name == mapName);
	}
}
}
