/*
 * A UI mute button whose sprite shows the mute state and which toggles that state through
 * AudioToggle. Init reads the saved state, then subscribes to AudioToggle.OnMutePrefUpdated so the
 * sprite follows changes made anywhere. OnDestroy removes that subscription. An optional
 * AudioSource is started after the first frame has finished rendering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

using UnityEngine.SceneManagement;

namespace Martian {

public class MuteBtn : MonoBehaviourInit {
	
	public Sprite onSprite;
	public Sprite offSprite;

	public AudioSource playOnStart;

	private Button muteBtn;
	private bool curMutePref = false;
	/// <summary>
	/// The delegate is kept so OnDestroy can remove the same instance that Init added.
	/// </summary>
	private UnityEngine.Events.UnityAction<bool> onMutePrefUpdated;
	
	protected override void Init() {
		muteBtn = GetComponent<Button>();

		muteBtn.onClick.AddListener(delegate
		{
			ToggleMute();
		});

		curMutePref = PlayerPrefs.GetFloat(AudioToggle.prefKey_AudioVol) == -1;
		UpdateMutePref(curMutePref);

		AudioToggle.OnMutePrefUpdated.AddListener(onMutePrefUpdated = delegate(bool newMutePref)
		{
			UpdateMutePref(newMutePref);
		});
	}

	void OnDestroy()
	{
		AudioToggle.OnMutePrefUpdated.RemoveListener(onMutePrefUpdated);
	}

	void Start()
    {
		if(playOnStart)
			StartCoroutine(DoPlayOnStart());
	}

	IEnumerator DoPlayOnStart()
	{
		// Waiting until the end of the first frame defers playback until after Start has finished
		// for every object.
		yield return new WaitForEndOfFrame();

		playOnStart.Play();
	}

	void ToggleMute()
	{
		// A volume above zero means audio is playing now, so the new state is muted, and the
		// reverse.
		UpdateMutePref(AudioListener.volume > 0);
		// AudioToggle then raises OnMutePrefUpdated, which calls UpdateMutePref again here with
		// the same value.
		AudioToggle.s.UpdateMutePref(curMutePref);
	}

	void UpdateMutePref(bool mutePref)
    {
		muteBtn.image.sprite = mutePref ? offSprite : onSprite;

		curMutePref = mutePref;
    }
}
}
