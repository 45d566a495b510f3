using UnityEngine;
using UnityEngine.Audio;

namespace Martian.UI
{
    /// <summary>
    /// Stamps scene-derived [0,1] floats onto AudioMixer params (<c>arousal</c> + <c>valence</c>)
    /// so audio reflects room count and player level. ≤2Hz polling avoids per-frame overhead.
    ///
    /// Assign the AudioMixer asset in the inspector; it must expose params named
    /// <c>arousal</c> and <c>valence</c>.
    /// Without an AudioMixer this is a no-op.
    /// </summary>
    public class LobbyMusicDirector : MonoBehaviour
    {
        [Tooltip("AudioMixer that exposes 'arousal' and 'valence' parameters.")]
        public AudioMixer mixer;

        [Tooltip("Exposed mixer parameter name for energy/intensity.")]
        public string arousalParam = "arousal";

        [Tooltip("Exposed mixer parameter name for mood/positivity.")]
        public string valenceParam = "valence";

        [Tooltip("Room count that maps to maximum arousal (0–1 linear clamp).")]
        public int maxRoomsForArousal = 10;

        [Tooltip("Player level that maps to maximum valence (0–1 linear clamp).")]
        public int maxLevelForValence = 50;

        // ≤2Hz cadence
        private const float UpdateHz = 2f;
        private float _nextUpdate;

        private void Update()
        {
            // Checked before the throttle, so assigning a mixer later takes effect on the next
            // frame.
            if (mixer == null) return;
            if (Time.unscaledTime < _nextUpdate) return;
            // 1 / 2 Hz gives at most one update every 0.5 s, on unscaled time.
            _nextUpdate = Time.unscaledTime + (1f / UpdateHz);

            var lobby = LobbyUIBridge.s;
            // Without a lobby bridge the mixer keeps its last values.
            if (lobby == null) return;

            int rooms = lobby.LastRoomCount;
            int level = phpLogin.curLevel;

            // Max(1, …) guards against dividing by a zero setting. For example, 4 rooms with the
            // default 10 gives 0.4, and 15 rooms clamps to 1.
            float arousal = Mathf.Clamp01((float)rooms / Mathf.Max(1, maxRoomsForArousal));
            // With the default 50, level 20 gives 0.4.
            float valence = Mathf.Clamp01((float)level / Mathf.Max(1, maxLevelForValence));

            // SetFloat only sets parameters the mixer exposes, so the names must match exactly.
            mixer.SetFloat(arousalParam, arousal);
            mixer.SetFloat(valenceParam, valence);
        }
    }
}
