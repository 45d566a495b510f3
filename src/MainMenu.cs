/*
 * Keeps the lobby's create-room choices in its own properties. It copies them, or a listed room's
 * id and levels, into GameData.s.choices and loads the Garage. loadChosenMap, run as the garage's
 * GO, then creates or joins the Photon room. OnJoinedRoom adds the player's nickname to the room
 * and loads the map named in levelName, while a failed create or join logs the error and returns
 * to the Lobby. GameData.s must exist before any of these run, and the leaders text is fetched
 * once in Start.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Martian.Net;

namespace Martian {
/// <summary>The lobby's menu: tabs, the create-room form, and the way from a chosen room to its map.</summary>
public class MainMenu : MonoBehaviour {
	public static MainMenu s;

	public byte maxPlayersPerRoom = 10;

	public string CurrentTab { get; private set; } = "Lobby";
	public int CreateRoomSelectedMapIndex { get; private set; }
	public int CreateRoomMinLevel { get; private set; }
	// -1 is no maximum.
	public int CreateRoomMaxLevel { get; private set; } = -1;
	public bool CreateRoomTreesEnabled { get; private set; }
	public string CreateRoomName { get; private set; } = "";
	// The leaders text, one "nickname TAB xp" line a player.
	public string Leaders { get; private set; } = "";

	void Awake() {
		s = this;
	}

	void Start() {
		StartCoroutine(phpLogin.Request("leaders", null, text => { if (text != null) Leaders = text; }));
	}

	public void setTab(string tab) {
		CurrentTab = tab;
	}

	public void SetCreateRoomMap(int mapIndex) {
		// With three maps, 7 gives 2 and -1 gives 0.
		CreateRoomSelectedMapIndex = Mathf.Clamp(mapIndex, 0, GameData.s.settings.maps.Length - 1);
	}

	// The minimum is kept within 0 and the player's own level.
	public int SetRoomMinLevel(int level) {
		// For example, 12 asked by a level 8 player gives 8.
		CreateRoomMinLevel = Mathf.Clamp(level, 0, phpLogin.curLevel);
		return CreateRoomMinLevel;
	}

	// A maximum of 0 or less is no maximum; a set one is never below the minimum.
	public int SetRoomMaxLevel(int level) {
		// For example, with a minimum of 5, asking 3 gives 5 and asking 0 gives -1.
		CreateRoomMaxLevel = level <= 0 ? -1 : Mathf.Max(level, CreateRoomMinLevel);
		return CreateRoomMaxLevel;
	}

	public void SetCreateRoomTreesEnabled(bool treesEnabled) {
		CreateRoomTreesEnabled = treesEnabled;
	}

	public void SetCreateRoomName(string roomName) {
		CreateRoomName = roomName ?? "";
	}

	public void createRoom(int mapIndex) {
		SetCreateRoomMap(mapIndex);
		var choices = GameData.s.choices;
		// The name is read after the clamp. roomName is cleared so that loadChosenMap creates a
		// room instead of joining one.
		choices.mapName = GameData.s.settings.maps[CreateRoomSelectedMapIndex].name;
		choices.roomName = "";
		choices.newRoomName = CreateRoomName;
		choices.minLevel = CreateRoomMinLevel;
		choices.maxLevel = CreateRoomMaxLevel;
		choices.treesEnabled = CreateRoomTreesEnabled;
		SceneManager.LoadScene("Garage");
	}

	public void JoinRoomByName(string id, string map, int minLevel, int maxLevel) {
		var choices = GameData.s.choices;
		choices.roomName = id;
		choices.mapName = map;
		choices.minLevel = minLevel;
		choices.maxLevel = maxLevel;
		SceneManager.LoadScene("Garage");
	}

	/// <summary>The garage's GO: creates the chosen room, or joins it; OnJoinedRoom then loads its map.</summary>
	public void loadChosenMap() {
		var choices = GameData.s.choices;
		// A non-empty roomName means a join, and the room's own properties are kept.
		if (choices.roomName.Length > 0) {
			PhotonNetwork.JoinRoom(choices.roomName);
			return;
		}
		// Rooms with a minimum level get the map's tournament net version, and all other rooms get
		// its plain net version.
		var props = new Hashtable {
			["levelName"] = choices.mapName,
			["netVersion"] = GameData.s.getMapInfo(choices.mapName).GetNetVersion(choices.minLevel > 0),
			["displayId"] = RoomIdGenerator.NewDisplayId(),
			["roomNicknames"] = "",
		};
		if (choices.minLevel > 0) props["minLevel"] = choices.minLevel;
		// A maximum of -1 leaves the key out of the room properties.
		if (choices.maxLevel >= 0) props["maxLevel"] = choices.maxLevel;
		var options = new RoomOptions { MaxPlayers = maxPlayersPerRoom, IsVisible = !choices.chosePrivateRoom, CustomRoomProperties = props };
		// An empty name is passed as null, so the server names the room.
		PhotonNetwork.CreateRoom(choices.newRoomName.Length > 0 ? choices.newRoomName : null, options, null);
	}

	void OnJoinedRoom() {
		var room = PhotonNetwork.room;
		// The nicknames are joined by commas with no leading comma: "" becomes "nick1", and
		// "nick1" becomes "nick1,nick2".
		string nicknames = room.CustomProperties["roomNicknames"] as string ?? "";
		room.SetCustomProperties(new Hashtable {
			["roomNicknames"] = nicknames.Length > 0 ? nicknames + "," + phpLogin.formNickname : phpLogin.formNickname
		});
		// The map comes from the room's levelName, so a player who joins loads the map its creator
		// chose.
		SceneManager.LoadScene(room.CustomProperties["levelName"] as string);
	}

	void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
		// A failed create is handled exactly like a failed join.
		OnPhotonJoinRoomFailed(codeAndMsg);
	}

	void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
		Debug.Log("[MainMenu] Could not enter the room: " + codeAndMsg[1]);
		SceneManager.LoadScene("Lobby");
	}
}
}
