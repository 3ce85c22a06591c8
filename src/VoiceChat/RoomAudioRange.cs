using UnityEngine;

namespace Miveno.Scripts.VoiceChat
{
    /// <summary>
    /// Shared linear spatial falloff applied to voice playback audio sources.
    /// </summary>
    public static class RoomAudioRange
    {
        /// <summary>
        /// Full volume up to 15 m, fading linearly to silence at 30 m; halfway, at 22.5 m, gives
        /// half volume.
        /// </summary>
        public const float FullVolumeRadius = 15f;
        public const float SilentDistance = 30f;

        /// <summary>
        /// Null sources are skipped, so players without playback audio can be passed in.
        /// </summary>
        public static void Apply(AudioSource source)
        {
            if (source == null)
            {
                return;
            }

            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = FullVolumeRadius;
            source.maxDistance = SilentDistance;
        }
    }
}
