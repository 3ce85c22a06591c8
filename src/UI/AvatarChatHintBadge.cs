/*
 * Shows one screen-space label pill above a world-space anchor for as long as callers keep calling
 * Show every frame. The static Show lazily creates a single persistent host object and builds the
 * pill hierarchy on first use. Each call records the anchor, the height and the unscaled time of
 * the call. LateUpdate then either re-projects the pill onto the anchor or deactivates it once
 * calls have stopped for longer than KeepAliveSeconds. Hide switches it off at once, and the
 * rounded background sprite is generated in code once and cached in a static field.
 */
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Kleine Hinweis-Pille über einer AvatarChat-Figur: "Klick zum Chatten".
    /// Singleton/DontDestroyOnLoad, UGUI-Overlay, Rounded eingebacken.
    /// Der Owner ruft <see cref="Show"/> jedes Frame auf solange er im Fokus ist; ohne frische Aufrufe geht der Hinweis aus.
    /// </summary>
    [SuppressMessage("ReSharper", "Unity.PerformanceCriticalCodeCameraMain")]
    [SuppressMessage("ReSharper", "Unity.PreferNonAllocApi")]
    public class AvatarChatHintBadge : MonoBehaviour
    {
        private const string DefaultLabel = "Klick zum Chatten";
        /// <summary>
        /// Grace period in unscaled seconds. With the last Show at t=10.00, the pill stays on until
        /// LateUpdate sees a time past 10.20.
        /// </summary>
        private const float KeepAliveSeconds = 0.2f;

        private static AvatarChatHintBadge _instance;
        private static Sprite _roundedSprite;

        private GameObject      _pill;
        private RectTransform   _pillRt;
        private CanvasGroup     _pillCg;
        private TextMeshProUGUI _label;

        private Transform _anchor;
        private float     _worldHeight;
        private float     _lastPingTime;
        private Camera    _cam;

        private static AvatarChatHintBadge Instance
        {
            get
            {
                // Unity's null check also treats a destroyed component as null, so a host that was
                // removed is recreated on the next call.
                if (_instance == null)
                {
                    var go = new GameObject("AvatarChatHintBadge");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AvatarChatHintBadge>();
                }
                return _instance;
            }
        }

        /// <summary>Zeigt die Pille über <paramref name="anchor"/>; pro Frame aufrufen solange aktiv. Wird nicht alle <see cref="KeepAliveSeconds"/> erneuert, schaltet sie ab.</summary>
        public static void Show(Transform anchor, float worldHeight, string label = null)
        {
            Instance.ShowInternal(anchor, worldHeight, label);
        }

        /// <summary>Blendet die Pille sofort aus (z.B. Fenster geschlossen).</summary>
        public static void Hide()
        {
            // This only deactivates the pill; the anchor and label stay stored until the next Show
            // replaces them. Nothing is built if Show was never called.
            if (_instance != null && _instance._pill != null)
                _instance._pill.SetActive(false);
        }

        private void ShowInternal(Transform anchor, float worldHeight, string label)
        {
            // A null anchor is ignored without refreshing the timer, so a pill shown earlier still
            // times out.
            if (anchor == null)
                return;
            if (_pill == null)
                Build();
            _anchor = anchor;
            _worldHeight = worldHeight;
            // Unscaled time keeps the timeout working while Time.timeScale is zero.
            _lastPingTime = Time.unscaledTime;
            var text = string.IsNullOrEmpty(label) ? DefaultLabel : label;
            // The text is written only when it differs, so repeated per-frame calls with the same
            // label leave it untouched.
            if (_label.text != text)
                _label.text = text;
            if (!_pill.activeSelf)
                _pill.SetActive(true);
            UpdatePosition();
        }

        private void LateUpdate()
        {
            if (_pill == null || !_pill.activeSelf)
                return;
            // A destroyed anchor also compares equal to null here, which hides the pill instead of
            // reading a dead transform.
            if (_anchor == null || Time.unscaledTime - _lastPingTime > KeepAliveSeconds)
            {
                _pill.SetActive(false);
                return;
            }
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // Camera.main is looked up again only when the cached camera is gone or disabled, for
            // example after a scene change.
            if (_cam == null || !_cam.isActiveAndEnabled)
                _cam = Camera.main;
            if (_cam == null)
                return;
            var world = _anchor.position + Vector3.up * _worldHeight;
            var screen = _cam.WorldToScreenPoint(world);
            // A non-positive depth means the point lies behind the camera. The pill is made
            // transparent rather than deactivated, so it stays alive and reappears once the point
            // is back in front.
            if (screen.z <= 0f)
            {
                _pillCg.alpha = 0f;
                return;
            }
            _pillCg.alpha = 1f;
            // An overlay canvas places UI in pixel coordinates, so the screen point is used
            // directly once its depth is cleared. With the bottom-center pivot, the pill sits just
            // above the projected point; an anchor at (0,0,0) with worldHeight 2 projects (0,2,0).
            screen.z = 0f;
            _pillRt.position = screen;
        }

        private void Build()
        {
            // The canvas goes on the persistent host itself, so the pill is an overlay that
            // survives scene loads. Sort order 50 draws it above overlay canvases with a lower
            // order.
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 50;

            _pill = new GameObject("Pill",
                typeof(RectTransform), typeof(CanvasGroup), typeof(Image),
                typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), typeof(Shadow));
            _pillRt = (RectTransform)_pill.transform;
            _pillCg = _pill.GetComponent<CanvasGroup>();
            _pillRt.SetParent(transform, false);
            _pillRt.anchorMin = _pillRt.anchorMax = new Vector2(0f, 0f);
            _pillRt.pivot = new Vector2(0.5f, 0f);
            var img = _pill.GetComponent<Image>();
            img.sprite = GetRoundedSprite();
            // Sliced mode uses the sprite's 18 px borders, which keeps the corners round however
            // wide the label makes the pill.
            img.type = Image.Type.Sliced;
            img.color = new Color(0.14f, 0.15f, 0.18f, 0.97f);
            img.raycastTarget = false;
            var shadow = _pill.GetComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.45f);
            shadow.effectDistance = new Vector2(0f, -4f);
            var hlg = _pill.GetComponent<HorizontalLayoutGroup>();
            hlg.padding = new RectOffset(14, 18, 9, 9);
            hlg.spacing = 9f;
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            // The layout group sizes the dot and the label, and the fitter resizes the pill to
            // their preferred size, so a longer label widens it.
            var fit = _pill.GetComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var dot = new GameObject("Dot", typeof(RectTransform), typeof(LayoutElement), typeof(Image));
            dot.transform.SetParent(_pillRt, false);
            var dotLe = dot.GetComponent<LayoutElement>();
            dotLe.preferredWidth = 13;
            dotLe.preferredHeight = 13;
            var dotImg = dot.GetComponent<Image>();
            dotImg.sprite = GetRoundedSprite();
            dotImg.type = Image.Type.Simple;
            dotImg.color = new Color(0.30f, 0.80f, 0.66f, 1f);
            dotImg.raycastTarget = false;

            var labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(_pillRt, false);
            _label = labelGo.AddComponent<TextMeshProUGUI>();
            _label.text = DefaultLabel;
            _label.alignment = TextAlignmentOptions.Center;
            _label.enableAutoSizing = false;
            _label.fontSize = 20;
            _label.fontStyle = FontStyles.Bold;
            _label.characterSpacing = 1;
            _label.color = Color.white;
            _label.raycastTarget = false;

            _pill.SetActive(false);
        }

        private static Sprite GetRoundedSprite()
        {
            if (_roundedSprite != null)
                return _roundedSprite;
            const int size = 48;
            const float r = 18f;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var pixels = new Color32[size * size];
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var px = x + 0.5f;
                    var py = y + 0.5f;
                    // Clamping the pixel center into the inner square [18,30] yields the nearest
                    // point of that square. The distance d is therefore measured outside the
                    // square and is zero inside it.
                    var cx = Mathf.Clamp(px, r, size - r);
                    var cy = Mathf.Clamp(py, r, size - r);
                    var d = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                    // Alpha fades from 255 to 0 across about one pixel around radius r. The corner
                    // pixel (0,0) has d≈24.7 and gets 0, while the edge-middle pixel (0,24) has
                    // d=17.5 and gets 255.
                    var a = (byte)(Mathf.Clamp01(r - d + 0.5f) * 255f);
                    pixels[y * size + x] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            // The 18 px border on every side defines the nine-slice corners used by sliced images;
            // pixels per unit is 100.
            _roundedSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(r, r, r, r));
            return _roundedSprite;
        }
    }
}
