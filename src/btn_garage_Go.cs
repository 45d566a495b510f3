using UnityEngine;

namespace Martian {
/// <summary>The legacy GO button of the garage.</summary>
public class btn_garage_Go : MonoBehaviour {
	public void DoGo() {
		if (!btn_garage_Arrow2.curChoiceLocked)
			MainMenu.s.loadChosenMap();
	}
}
}
