/*
 * Each public On… method plays its clip once on the AudioSource beside this component, and a clip
 * left unset plays nothing; s points to the instance that woke last.
 */
using UnityEngine;

namespace Martian.UI
{
    /// <summary>Plays the lobby's UI cues through the AudioSource beside it.</summary>
    public class UiSfxDirector : MonoBehaviour
    {
        public static UiSfxDirector s;

        public AudioClip joinRoomClip;
        public AudioClip createRoomClip;
        public AudioClip tabChangeClip;
        public AudioClip loginClip;

        void Awake() { s = this; }

        public void OnJoinRoom() => Play(joinRoomClip);
        public void OnCreateRoom() => Play(createRoomClip);
        public void OnTabChange() => Play(tabChangeClip);
        public void OnLogin() => Play(loginClip);

        private void Play(AudioClip clip)
        {
            if (clip != null) GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }
}
