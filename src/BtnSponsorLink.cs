/*
 * A mesh button that lights up on mouse hover, using a swapped texture or a tint, and opens a
 * sponsor site over https when clicked. In Awake a non-empty sponsor setting replaces the URL, and
 * the button removes itself from scenes with a build index above Game.offsetLevelNum.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.SceneManagement;

namespace Martian {
	internal class BtnSponsorLink : MonoBehaviour {

		private string parentSiteURL = "sponsor-site.example";			// e.g. yourdomain.com
		private Game g;
		private bool isEnabled = true;
		/// <summary>
		/// Grey level for the idle tint when no hover texture is set; at 0.5 the material colour is
		/// (0.5, 0.5, 0.5), and hovering raises it to white.
		/// </summary>
		public float br = 0.5f;

		public Texture btnTexture;
		public Texture btnTextureOV;
		public string levelToLoad;
		public AudioClip soundhover;
		public AudioClip beep;
		public bool QuitButton = false;

      void Awake()
      {
			Game.s.setCursor(true);
          if (GameData.s.settings.sponsor.Length > 0)
          {
              parentSiteURL = GameData.s.settings.sponsor;
              // This check only runs when a sponsor is configured, so with an empty setting the
              // button stays in every scene.
              if (Application.loadedLevel > Game.offsetLevelNum)
              {
                  GameObject.Destroy(this.gameObject);
              }
          }
	    }
	
		void Start () {
			if(btnTexture) {
				GetComponent<Renderer>().material.mainTexture = btnTexture;
			}
			g = Game.s;
			
			if(!btnTextureOV && GetComponent<Renderer>() != null)
				GetComponent<Renderer>().material.color = new Color(br,br,br);
		}
		
	void OnMouseEnter() {
		// isEnabled guards hover and click, but OnMouseExit still restores the idle look.
		if(!isEnabled)
			return;
		if(soundhover != null) {
			GetComponent<AudioSource>().PlayOneShot(soundhover);
		}
		if(btnTextureOV) {
			GetComponent<Renderer>().material.mainTexture = btnTextureOV;
		} else
			GetComponent<Renderer>().material.color = new Color(1,1,1);
	}
	
	void OnMouseExit() {
		if(btnTexture) {
			GetComponent<Renderer>().material.mainTexture = btnTexture;
		}
		if(!btnTextureOV)
			GetComponent<Renderer>().material.color = new Color(br, br, br);
	}
	
	void OnMouseUp() {
		if(!isEnabled)
			return;
			
		if(beep != null)
			GetComponent<AudioSource>().PlayOneShot(beep);
		if(btnTexture) {
			GetComponent<Renderer>().material.mainTexture = btnTexture;
		}
		Application.OpenURL("https://"+parentSiteURL);
	}
}
}
