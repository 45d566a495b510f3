/*
 * Checks the typed minimum and maximum room levels, clamps them and writes the results back into
 * the input fields. The limits are static, so every instance shares them, and OnEnable resets both
 * to 0. A value of 0 means no limit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Martian {

public class ReqLevelInput : MonoBehaviour {
	
	/// <summary>
	/// These limits are shared by every ReqLevelInput, so editing one field through one instance
	/// can change the other's value.
	/// </summary>
	protected static int roomMinLevel = 0;
	protected static int roomMaxLevel = 0;

	void OnEnable() {
		roomMinLevel = 0;
		roomMaxLevel = 0;
    }

	public void setRoomMinLevel(InputField inputTxt) {
		// A disabled component starts no update, and an empty field is left alone.
		if(inputTxt.text.Length > 0 && enabled)
			StartCoroutine(updateRoomMinLevel(inputTxt));
	}
	
	IEnumerator updateRoomMinLevel(InputField inputTxt) {
		// The value is read from the displayed text after end of frame, once the field has
		// updated. Text that is not a number, such as a lone minus sign, reads as 0.
		yield return new WaitForEndOfFrame();
		int.TryParse(inputTxt.textComponent.text, out roomMinLevel);
		// Example: with phpLogin.curLevel at 12, typing 40 gives 12; if the maximum was 5, it is
		// raised to 12.
		if(roomMinLevel >= 0) {
			if(roomMinLevel > 999)
				roomMinLevel = 999;
			if(roomMinLevel > phpLogin.curLevel)
				roomMinLevel = phpLogin.curLevel;
				
			if(roomMaxLevel > 0 && roomMinLevel > roomMaxLevel)
				roomMaxLevel = roomMinLevel;
		} else {
			roomMinLevel = 0;
		}
		// MainMenu.s.SetRoomMinLevel returns the value to keep, and the field shows that returned
		// value.
		roomMinLevel = MainMenu.s.SetRoomMinLevel(roomMinLevel);
		inputTxt.text = roomMinLevel.ToString();
	}

	public void setRoomMaxLevel(InputField inputTxt) {
		if(inputTxt.text.Length > 0 && enabled) 
			StartCoroutine(updateRoomMaxLevel(inputTxt));
	}

	IEnumerator updateRoomMaxLevel(InputField inputTxt) {
		yield return new WaitForEndOfFrame();
		int.TryParse(inputTxt.textComponent.text, out roomMaxLevel);
		// Zero or a negative number clears the maximum rather than setting one.
		if(roomMaxLevel > 0) {
			if(roomMaxLevel > 999)
				roomMaxLevel = 999;
			// Example: a minimum of 10 and a typed maximum of 3 gives a maximum of 10.
			if(roomMinLevel > 0 && roomMaxLevel < roomMinLevel)
				roomMaxLevel = roomMinLevel;
		} else {
			roomMaxLevel = 0;
		}
		roomMaxLevel = MainMenu.s.SetRoomMaxLevel(roomMaxLevel);
		inputTxt.text = roomMaxLevel.ToString();
	}
}
}
