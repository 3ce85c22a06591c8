using Dissonance;
using Dissonance.Integrations.MirrorIgnorance;
using UnityEngine;

namespace Miveno.Scripts.VoiceChat
{
    /// <summary>
    /// Floating green icon that appears over a player while they are speaking.
    /// Attached to the player prefab; while no tracked voice state exists the icon
    /// simply stays hidden.
    ///
    /// State comes from DissonanceComms.FindPlayer(dissonanceId).
    /// </summary>
    public class VoiceSpeakingIndicator : MonoBehaviour
    {
        [Tooltip("Height of the icon above the player object's origin (meters).")]
        [SerializeField] private float heightAboveOrigin = 2.35f;
        [Tooltip("World size of the icon (meters).")]
        [SerializeField] private float iconSize = 0.35f;
        [Tooltip("Icon stays visible this long after the last speech frame, so it doesn't flicker with natural pauses.")]
        [SerializeField] private float holdSeconds = 0.25f;

        private MirrorIgnorancePlayer _dissonancePlayer;
        private VoicePlayerState _state;
        private Transform _icon;
        private SpriteRenderer _iconRenderer;
        private Camera _cam;
        private float _stateRefreshTimer;
        /// <summary>
        /// Starts far in the past, so the icon is hidden until the first speech frame.
        /// </summary>
        private float _lastSpeakTime = -10f;

        // One shared sprite for every instance: a green circle with a white speaker glyph.
        private static Sprite _sprite;

        private void Start()
        {
            // Falls back to a parent, so the indicator can sit on a child of the player object.
            _dissonancePlayer = GetComponent<MirrorIgnorancePlayer>()
                                ?? GetComponentInParent<MirrorIgnorancePlayer>();
        }

        private void LateUpdate()
        {
            DissonanceComms comms = DissonanceVoiceManager.Instance != null
                ? DissonanceVoiceManager.Instance.Comms
                : null;

            if (comms == null || _dissonancePlayer == null
                              || !_dissonancePlayer.IsTracking
                              || string.IsNullOrEmpty(_dissonancePlayer.PlayerId))
            {
                SetVisible(false);
                return;
            }

            // Re-resolve the tracked state periodically so a late-arriving playback
            // component is picked up without waiting for a prefab rejoin.
            _stateRefreshTimer -= Time.deltaTime;
            // Also retries every 0.5 s while FindPlayer keeps returning null.
            if (_state == null || _stateRefreshTimer <= 0f)
            {
                _stateRefreshTimer = 0.5f;
                _state = comms.FindPlayer(_dissonancePlayer.PlayerId);
            }

            // Treat the local player as not speaking while their mic is muted.
            if (_state != null && _state.IsSpeaking
                && !(_state.IsLocalPlayer && comms.IsMuted))
            {
                _lastSpeakTime = Time.time;
            }

            // With holdSeconds 0.25, the icon stays up for 0.25 s after the last speaking frame.
            bool show = Time.time - _lastSpeakTime < holdSeconds;
            SetVisible(show);

            if (show)
            {
                FaceCameraYOnly();
            }
        }

        private void SetVisible(bool visible)
        {
            if (!visible)
            {
                if (_icon != null && _icon.gameObject.activeSelf)
                {
                    _icon.gameObject.SetActive(false);
                }
                return;
            }

            // The icon is created on first show, so silent players never get one.
            if (_icon == null)
            {
                CreateIcon();
            }

            if (!_icon.gameObject.activeSelf)
            {
                _icon.gameObject.SetActive(true);
            }
        }

        private void CreateIcon()
        {
            var go = new GameObject("VoiceSpeakingIcon");
            _icon = go.transform;
            _icon.SetParent(transform, false);
            _icon.localPosition = new Vector3(0f, heightAboveOrigin, 0f);
            _icon.localScale = Vector3.one * iconSize;

            _iconRenderer = go.AddComponent<SpriteRenderer>();
            _iconRenderer.sprite = GetSprite();
            _iconRenderer.sortingOrder = 10;
        }

        /// <summary>Spins the icon around Y only so it always reads upright for the camera.</summary>
        private void FaceCameraYOnly()
        {
            if (_cam == null || !_cam.isActiveAndEnabled)
            {
                _cam = Camera.main;
            }

            if (_cam == null || _icon == null)
            {
                return;
            }

            // Points away from the camera, so the sprite's front faces it.
            Vector3 toCam = _icon.position - _cam.transform.position;
            toCam.y = 0f;
            // Skips LookRotation when the camera is straight above or at the icon, since a zero
            // vector has no direction.
            if (toCam.sqrMagnitude > 0.0001f)
            {
                _icon.rotation = Quaternion.LookRotation(toCam);
            }
        }

        /// <summary>
        /// Procedural green circle with three white speaker-wave bars, built once and cached.
        /// Keeps the indicator code-only — no art asset or prefab edits required.
        /// </summary>
        private static Sprite GetSprite()
        {
            if (_sprite != null)
            {
                return _sprite;
            }

            const int size = 64;
            // Radius 31 px in a 64 px texture, leaving a 1 px margin for the antialiased edge.
            const float R = size * 0.5f - 1f;
            const float C = size * 0.5f;
            var body = new Color32(46, 204, 113, 255);   // green
            var clear = new Color32(0, 0, 0, 0);

            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;   // smooths the texture edge for free

            var px = new Color32[size * size];

            // Speaker-wave glyph: three white bars of rising height (center taller).
            float[] barCx = { C - 10f, C, C + 10f };
            float[] barH = { 12f, 22f, 12f };     // full height in px

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float fx = x + 0.5f;
                    float fy = y + 0.5f;
                    float d = Mathf.Sqrt((fx - C) * (fx - C) + (fy - C) * (fy - C));

                    // Soft antialiased disc edge.
                    float alpha = Mathf.Clamp01(R - d + 0.5f);
                    if (alpha <= 0f)
                    {
                        px[y * size + x] = clear;
                        continue;
                    }

                    Color32 c = body;

                    // White wave bars.
                    for (int i = 0; i < barCx.Length; i++)
                    {
                        // Each bar is 6 px wide, centred at 22, 32 and 42, and as tall as barH
                        // around the centre row.
                        if (Mathf.Abs(fx - barCx[i]) <= 3f && Mathf.Abs(fy - C) <= barH[i] * 0.5f)
                        {
                            c = new Color32(255, 255, 255, 255);
                            break;
                        }
                    }

                    c.a = (byte)(alpha * 255f);
                    px[y * size + x] = c;
                }
            }

            tex.SetPixels32(px);
            tex.Apply();

            // 64 pixels per unit makes the sprite 1 world unit wide before the iconSize scale.
            _sprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
            return _sprite;
        }
    }
}
