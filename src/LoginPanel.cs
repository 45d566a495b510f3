/*
 * Drives the login screen's panels through SetMode and sends button presses to the phpLogin
 * singleton. A static NetworkStatus.onStatusChange handler is added in Awake and removed in
 * OnDestroy. When the network status becomes NotConnected, the handler shows the panel in
 * Connecting mode. Login and Create Account both reject short passwords locally and then call the
 * same phpLogin.s.startLogin. The guiMode value written by SetMode is the phpLogin state that
 * differs between the two forms.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.SceneManagement;

namespace Martian {
	public class LoginPanel : MonoBehaviour {

		public static LoginPanel s;

		public enum LoginPanelMode {
			/// <summary>
			/// None reaches the default branch, so no panels change, though SetMode still clears
			/// the password field.
			/// </summary>
			None,
			Connecting,
			Login,
			NewAccount
		}

		public GameObject panelInfoBox;
		public GameObject panelLogin;
		public GameObject panelNewAccount;
		public Button btnRegister;
		public Button btnLogin;
		public Button btnPlayAsGuest;
		public InputField inputNickname;

		public Button btnCancelNewAccount;
		public Button btnCreateNewAccount;

		public GameObject panelInputLogin;
		public GameObject panelInputPass;
		public InputField inputLogin;
		public InputField inputPass;
		public Text txtInfo;
		public GameObject lockFormsObj;

		/// <summary>
		/// A password of 4 characters is rejected before startLogin is called, and one of 5 is
		/// accepted.
		/// </summary>
		int minPasswordLength = 5;

		void Awake() {
			s = this;
			// The handler is removed again in OnDestroy; without that, the static event would keep
			// calling a destroyed panel.
			NetworkStatus.onStatusChange += showPanelIfNotLogged;
		}

		void showPanelIfNotLogged(NetStatus newNetStatus)
		{
			if (newNetStatus == NetStatus.NotConnected)
			{
				// The panel needs an Image on its own GameObject; that image is switched on here
				// so the panel becomes visible.
				var panelImage = GetComponent<Image>();

				panelImage.enabled = true;
				panelInfoBox.SetActive(true);
				// Connecting hides both input rows and both form panels, leaving only the info box
				// shown.
				SetMode(LoginPanelMode.Connecting);
			}
		}

		void OnDestroy()
        {
			NetworkStatus.onStatusChange -= showPanelIfNotLogged;
		}

        void Start()
        {
            btnLogin.onClick.AddListener(delegate
            {
                // The length is read from the static formPassword, while the message goes to the
                // instance phpLogin.s.
                if (phpLogin.formPassword.Length < minPasswordLength)
                {
                    phpLogin.s.formText = "Please enter your Password!";
                    return;
                }
                phpLogin.s.startLogin();
            });
            btnRegister.onClick.AddListener(delegate
            {
                SetMode(LoginPanelMode.NewAccount);
            });
            btnCancelNewAccount.onClick.AddListener(delegate
            {
                SetMode(LoginPanelMode.Login);
            });
            btnCreateNewAccount.onClick.AddListener(delegate
            {
                if (phpLogin.formPassword.Length < minPasswordLength)
                {
                    phpLogin.s.formText = "PROBLEM!\nPassword must be at least " + minPasswordLength + " characters!";
                    return;
                }
                // Calls the same startLogin as the Login button; only the short-password message
                // differs between the two handlers.
                phpLogin.s.startLogin();
            });
            btnPlayAsGuest.onClick.AddListener(delegate
            {
                phpLogin.s.playAsGuest();
            });
        }

        public void SetMode(LoginPanelMode newMode) {
			// Every mode change, Connecting included, clears the password, so a typed password
			// never carries into another form.
			inputPass.text = "";

			switch(newMode) {
			case LoginPanelMode.Connecting:
				panelInputLogin.SetActive(false);
				panelInputPass.SetActive(false);
				panelLogin.SetActive(false);
				panelNewAccount.SetActive(false);
				break;
			case LoginPanelMode.Login:
				panelLogin.SetActive(true);
				panelInputLogin.SetActive(true);
				panelInputPass.SetActive(true);
				panelNewAccount.SetActive(false);
				phpLogin.s.guiMode = "login";
				phpLogin.s.formText = "Please Login or Create an Account";
				break;
			case LoginPanelMode.NewAccount:
				// NewAccount leaves panelInputLogin and panelInputPass as they were; only Login
				// and Connecting set them.
				panelLogin.SetActive(false);
				panelNewAccount.SetActive(true);
				phpLogin.s.guiMode = "newAccount";
				phpLogin.s.formText = "Enter a new Login and Password.";
				break;
			default:
				break;
			}
		}


		void Update() {
			if (Input.GetKeyDown(KeyCode.Return))
			{
				// Return runs the Login button's handler in any mode, including its password check
				// and message.
				btnLogin.onClick.Invoke();
			}
		}
	}
}
