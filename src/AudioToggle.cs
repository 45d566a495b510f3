/*
 * Keeps the game's global mute state in PlayerPrefs, applies it to AudioListener.volume and
 * broadcasts each change through OnMutePrefUpdated. A stored value of -1 means muted, and anything
 * else means full volume. The saved state is re-applied in Awake, Init and OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.SceneManagement;

namespace Martian {
public class AudioToggle : MonoBehaviourInit {

	static public string prefKey_AudioVol = "AudioVol";
	public static UnityEvent<bool> OnMutePrefUpdated = new UnityEvent<bool>();
	public bool isMuted => AudioListener.volume == 0;

	public static AudioToggle s;

	void Awake()
	{
		// PlayerPrefs.GetFloat returns 0 for a missing key, so a first run with no saved value
		// starts unmuted.
		UpdateMutePref(PlayerPrefs.GetFloat(prefKey_AudioVol) == -1);
	}

	protected override void Init() {
		s = this;
		UpdateMutePref(PlayerPrefs.GetFloat(prefKey_AudioVol) == -1);
	}

	void OnEnable()
	{
		UpdateMutePref(PlayerPrefs.GetFloat(prefKey_AudioVol) == -1);
	}

    public void ToggleMute()
    {
        UpdateMutePref(!isMuted);
    }

    public void UpdateMutePref(bool isMutedPref)
    {
        AudioListener.volume = isMutedPref ? 0 : 1;

        // Muted is saved as -1 rather than 0, so a saved value of 0 still reads as unmuted.
        PlayerPrefs.SetFloat(prefKey_AudioVol, AudioListener.volume == 0 ? -1 : AudioListener.volume);

        OnMutePrefUpdated?.Invoke(isMutedPref);
    }
}
}
