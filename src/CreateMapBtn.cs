/*
 * On Start, finds the attached Button and reads the text of its child Text label into a local
 * variable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.SceneManagement;

namespace Martian {
public class CreateMapBtn : MonoBehaviour {
	public Text lockedTxt;
	private Button btn;
	
	void Start () {
		btn = GetComponent<Button>();
		var btnLabel = btn.GetComponentInChildren<Text>().text;
	}
}
}
