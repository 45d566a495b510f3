/*
 * Shrinks the instructions panel away once the countdown starts or the player presses W, S, Left
 * Shift or the left mouse button. A scaleOut of 0 means waiting, and a positive value means the
 * shrink is running.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Martian {
public class InstructionsPanel : MonoBehaviour {

	private float scaleOut = 0f;
	private RectTransform rectTF;

	// Use this for initialization
	void Start () {
		rectTF = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
		if(scaleOut == 0) {
			if(Game.s.gameState == GameState.Countdown
				|| Input.GetKeyDown(KeyCode.W)
				|| Input.GetKeyDown(KeyCode.S)
				|| Input.GetKeyDown (KeyCode.LeftShift)
				|| Input.GetMouseButtonDown(0) )
			{
				scaleOut = 1f;
			}
		} else {
			// The scale falls by 2 per second, so the panel shrinks from 1 to 0 in about half a
			// second and is then deactivated.
			scaleOut -= Time.deltaTime*2f;
			if(scaleOut > 0) {
				rectTF.localScale = new Vector3(scaleOut, scaleOut, scaleOut);
			}
			else {
				gameObject.SetActive(false);
			}
		}
	}
}
}
