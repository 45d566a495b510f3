using UnityEngine;
using UnityEngine.UI;

namespace Martian {
public class SplashUI : MonoBehaviour {
	public static SplashUI s;

	[Header("SplashUI")]
	public Text newsText;
	public GameObject loadingObj;
	public InputField nicknameInput;

	void Awake() {
		s = this;
	}

	void Start() {
		// The news comes from the server when the lobby starts.
		if (newsText != null)
			StartCoroutine(phpLogin.Request("news", null, text => { if (text != null) newsText.text = text; }));
	}

	/// <summary>The one place a nickname edit is applied.</summary>
	public void ApplyNicknameValue(string value) {
		phpLogin.formNickname = value;
		if (nicknameInput != null) nicknameInput.text = value;
	}
}
}
