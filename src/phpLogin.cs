using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Martian.QA;
using Martian.UI;

namespace Martian {
/// <summary>
/// The player's account: the login form's fields, the login and new-account requests to the game's web
/// service, and what the reply tells of the player.
/// </summary>
public class phpLogin : MonoBehaviour {
	public static phpLogin s;

	public static string formLogin = "";
	public static string formPassword = "";
	public static string formNickname = "";

	public static bool logged;
	public static bool isGuest;
	public static bool lockForms;
	public static bool chatBanned;
	public static float xp;
	public static float xpNeeded;
	public static int curLevel = 1;
	public static int curMotorBucks;
	public static int curRank;

	// The message the login form shows, and what startLogin does: "login" or "newAccount".
	public string formText = "";
	public string guiMode = "login";

	private LoginPanel wiredPanel;

	void Awake() {
		s = this;
		NetworkStatus.onStatusChange += onNetStatusChange;
	}

	void OnDestroy() {
		NetworkStatus.onStatusChange -= onNetStatusChange;
	}

	void Update() {
		var panel = LoginPanel.s;
		if (panel == null) return;
		// Each Lobby brings its own login panel: what is typed there reaches the form fields.
		if (panel != wiredPanel) {
			wiredPanel = panel;
			panel.inputLogin.onEndEdit.AddListener(v => formLogin = v ?? "");
			panel.inputPass.onEndEdit.AddListener(v => formPassword = v ?? "");
			panel.inputNickname.onEndEdit.AddListener(v => { if (SplashUI.s != null) SplashUI.s.ApplyNicknameValue(v ?? ""); });
			onNetStatusChange(NetworkStatus.status);
		}
		panel.txtInfo.text = formText;
		panel.lockFormsObj.SetActive(lockForms);
	}

	// Once the servers are back, the login form shows again (or stays away for a logged player).
	void onNetStatusChange(NetStatus status) {
		if (status != NetStatus.Connected || LoginPanel.s == null) return;
		showLoginPanel(!logged);
	}

	public void startLogin() {
		if (lockForms) return;
		StartCoroutine(doLogin(guiMode == "newAccount" ? "register" : "login"));
	}

	IEnumerator doLogin(string route) {
		lockForms = true;
		var form = Form();
		form.AddField("nickname", formNickname);
		string reply = null;
		yield return Request(route, form, r => reply = r);
		lockForms = false;
		var account = SimpleJson.Parse(reply);
		if (account == null) {
			formText = "Could not reach the server.";
			yield break;
		}
		if (account.GetBool("ok") != true) {
			formText = account.GetString("error") ?? "";
			yield break;
		}
		formLogin = account.GetString("login") ?? formLogin;
		formNickname = account.GetString("nickname") ?? formNickname;
		xp = account.GetFloat("xp") ?? 0;
		curMotorBucks = (int)(account.GetFloat("motorBucks") ?? 0);
		curRank = (int)(account.GetFloat("rank") ?? 0);
		chatBanned = account.GetBool("chatBanned") == true;
		float divider = GameData.s.settings.calcLevelDivider;
		curLevel = LobbyLeaderRows.LevelFromXp(xp, Game.xpCoef, divider);
		xpNeeded = curLevel * divider / Game.xpCoef;
		logged = true;
		isGuest = false;
		guiMode = "login";
		formText = "";
		showLoginPanel(false);
		int newest = (int)(account.GetFloat("newestVersion") ?? 0);
		if (newest > Game.version) LobbyUIBridge.SetVersionGate(true, newest, account.GetString("downloadUrl"));
	}

	public void playAsGuest() {
		logged = true;
		isGuest = true;
		if (formNickname.Length == 0) formNickname = "Guest";
		showLoginPanel(false);
	}

	public static void logout() {
		logged = false;
		isGuest = false;
		formPassword = "";
		showLoginPanel(true);
	}

	// The login form, or no panel at all: the reverse of LoginPanel.showPanelIfNotLogged.
	static void showLoginPanel(bool show) {
		var panel = LoginPanel.s;
		if (panel == null) return;
		panel.GetComponent<Image>().enabled = show;
		panel.panelInfoBox.SetActive(show);
		panel.SetMode(show ? LoginPanel.LoginPanelMode.Login : LoginPanel.LoginPanelMode.Connecting);
	}

	public static int getUpgradePref(int car, int upgrade) {
		return PlayerPrefs.GetInt("upgrade_" + car + "_" + upgrade);
	}

	public static void setUpgradePref(int car, int upgrade, int level) {
		PlayerPrefs.SetInt("upgrade_" + car + "_" + upgrade, level);
	}

	IEnumerator savePlayerCountryCode() {
		if (!logged || isGuest) yield break;
		var form = Form();
		form.AddField("code", PlayerPrefs.GetString("CountryCode"));
		yield return Request("country", form, r => { });
	}

	/// <summary>A form holding the player's login and password, as the web service asks for them.</summary>
	public static WWWForm Form() {
		var form = new WWWForm();
		form.AddField("login", formLogin);
		form.AddField("password", formPassword);
		return form;
	}

	/// <summary>A request to the game's web service: done gets the reply's text, or null when it failed.</summary>
	public static IEnumerator Request(string route, WWWForm form, Action<string> done) {
		string url = GameData.s.settings.serverUrl + route;
		using (var request = form != null ? UnityWebRequest.Post(url, form) : UnityWebRequest.Get(url)) {
			yield return request.SendWebRequest();
			done(request.result == UnityWebRequest.Result.Success ? request.downloadHandler.text : null);
		}
	}
}
}
