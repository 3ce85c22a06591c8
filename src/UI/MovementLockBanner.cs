/*
 * Shows a fixed text banner just above a given chat RectTransform and hides it on request. The
 * static Show lazily creates a persistent host and builds the banner hierarchy once. It then moves
 * the banner under the passed RectTransform, pins it to that box's top edge and activates it; Hide
 * only deactivates it. The banner carries no Canvas of its own, so it draws through the canvas the
 * chat box belongs to. Its rounded background is generated in code once and cached.
 */
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Dezentes Banner "Tippmodus – Bewegung deaktiviert" über dem Chatfeld.
    /// Singleton/DontDestroyOnLoad, UGUI-Overlay, eingebackener Rounded-Background.
    /// </summary>
    [SuppressMessage("ReSharper", "Unity.PerformanceCriticalCodeCameraMain")]
    [SuppressMessage("ReSharper", "Unity.PreferNonAllocApi")]
    public class MovementLockBanner : MonoBehaviour
    {
        private const string Message = "Tippmodus – Bewegung deaktiviert";

        private static MovementLockBanner _instance;
        private static Sprite _roundedSprite;

        private GameObject    _root;
        private RectTransform _rt;

        private static MovementLockBanner Instance
        {
            get
            {
                // A destroyed host counts as null in Unity, so a new one is made on demand.
                if (_instance == null)
                {
                    var go = new GameObject("MovementLockBanner");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<MovementLockBanner>();
                }
                return _instance;
            }
        }

        /// <summary>Zeigt das Banner über dem angegebenen RectTransform (typisch chatContainer/Panel).</summary>
        public static void Show(RectTransform chatBox)
        {
            Instance.ShowOver(chatBox);
        }

        public static void Hide()
        {
            if (_instance != null && _instance._root != null)
                _instance._root.SetActive(false);
        }

        private void ShowOver(RectTransform chatBox)
        {
            // The banner is reparented under the chat box, so destroying that box also destroys
            // the banner. _root then reads as null, and the hierarchy is built again here.
            if (_root == null)
                Build();
            // With a null box, the banner keeps its last parent and placement and is only
            // activated.
            if (chatBox != null)
            {
                _rt.SetParent(chatBox, false);
                // The top-center anchor, bottom-center pivot and y=12 put the banner's lower edge
                // 12 units above the box's top edge, centered horizontally.
                _rt.anchorMin = new Vector2(0.5f, 1f);
                _rt.anchorMax = new Vector2(0.5f, 1f);
                _rt.pivot     = new Vector2(0.5f, 0f);
                _rt.anchoredPosition = new Vector2(0f, 12f);
                // Moving the banner to the end of the sibling list draws it over the box's other
                // children.
                _rt.SetAsLastSibling();
            }
            _root.SetActive(true);
            // Forces the layout group and size fitter to size the banner now rather than at the
            // next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rt);
        }

        private void Build()
        {
            _root = new GameObject("Banner",
                typeof(RectTransform), typeof(Image), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), typeof(Shadow));
            _rt = (RectTransform)_root.transform;
            _rt.SetParent(transform, false);

            var img = _root.GetComponent<Image>();
            img.sprite = GetRoundedSprite();
            // Sliced mode uses the sprite's 18 px borders, so the corners stay round at any width.
            img.type = Image.Type.Sliced;
            img.color = new Color(0.10f, 0.11f, 0.135f, 0.96f);
            img.raycastTarget = false;

            var shadow = _root.GetComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.35f);
            shadow.effectDistance = new Vector2(0f, -4f);

            var hlg = _root.GetComponent<HorizontalLayoutGroup>();
            hlg.padding = new RectOffset(24, 24, 10, 10);
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            // The fitter shrinks the banner to the label's preferred size plus the 24 px
            // horizontal and 10 px vertical padding.
            var fit = _root.GetComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(_rt, false);
            var tmp = labelGo.AddComponent<TextMeshProUGUI>();
            tmp.text = Message;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.enableAutoSizing = false;
            tmp.fontSize = 17;
            tmp.fontStyle = FontStyles.Bold;
            tmp.characterSpacing = 2;
            tmp.color = new Color(1f, 1f, 1f, 0.88f);
            tmp.raycastTarget = false;

            // Built hidden; ShowOver activates it right after Build.
            _root.SetActive(false);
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
                    // Each pixel's alpha comes from its distance d to the inner square [18,30]. A
                    // pixel inside the square (d=0) gets 255, and an edge midpoint (d=17.5) still
                    // gets 255. The corner pixel (d≈24.7) gets 0, with a one-pixel fade at radius
                    // 18.
                    var cx = Mathf.Clamp(px, r, size - r);
                    var cy = Mathf.Clamp(py, r, size - r);
                    var d = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                    var a = (byte)(Mathf.Clamp01(r - d + 0.5f) * 255f);
                    pixels[y * size + x] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            _roundedSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(r, r, r, r));
            return _roundedSprite;
        }
    }
}
