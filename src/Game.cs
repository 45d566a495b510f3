using UnityEngine;

namespace Martian {
public enum GameState {
	Menu,
	Countdown
}

/// <summary>
/// The game's root manager. Its object holds the other managers and outlives every scene change; a
/// Lobby loaded again throws its second set away.
/// </summary>
public class Game : MonoBehaviour {
	public static Game s;

	static public string prefKey_chosenCarNum = "chosenCarNum";

	// Scenes above this index are the map scenes.
	public static int offsetLevelNum = 1;
	public static int chosenCarNum = 0;
	public static int totalUpgrades = 4;
	public static float xpCoef = 1f;
	// The client's version, compared with the newest one the server names.
	public static int version = 3;
	public static string displayVersion = "Version " + version;
	public static bool isSinglePlayer = false;

	public GameState gameState = GameState.Menu;
	public Texture2D cursorHover;

	// The same values phpLogin holds. A player with no account (a guest) has no login.
	public static int curRank => phpLogin.curRank;
	public static int curPlayerLevel => phpLogin.curLevel;
	public static string login => phpLogin.logged && !phpLogin.isGuest ? phpLogin.formLogin : "";

	void Awake() {
		if (s != null && s != this) {
			DestroyImmediate(gameObject);
			return;
		}
		s = this;
		DontDestroyOnLoad(gameObject);
		chosenCarNum = PlayerPrefs.GetInt(prefKey_chosenCarNum);
	}

	public void setCursor(bool visible) {
		Cursor.visible = visible;
	}

	public static void setCursorHover(bool hover) {
		Cursor.SetCursor(hover && s != null ? s.cursorHover : null, Vector2.zero, CursorMode.Auto);
	}

	public void setChosenCarNum(int carNum) {
		chosenCarNum = carNum;
		PlayerPrefs.SetInt(prefKey_chosenCarNum, carNum);
	}

	// Each level of an upgrade costs 100 more than the one before it.
	public static int costForUpgrade(int level) {
		return 100 * (level + 1);
	}
}
}
