/*
 * Keeps the latest instance in s and loads a scene by name through SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Martian {
public class LoadScene : MonoBehaviour {
	public static LoadScene s;

	void Awake() {
		s = this;
	}

	public void loadSceneName(string sceneName) {
		SceneManager.LoadScene(sceneName);
	}
}
}
