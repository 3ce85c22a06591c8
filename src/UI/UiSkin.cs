/*
 * Applies a dark rounded look to a TMP_Dropdown in code, for both its closed field and its option
 * list template. All rounded surfaces share a single 32×32 sprite generated at runtime and cached
 * in a static field. Colours come from the static palette fields, and button states use one shared
 * ColorBlock built by HoverColors.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Dark-card styling for dropdowns.
    /// </summary>
    public static class UiSkin
    {
        public static readonly Color PanelBg = new Color(0.10f, 0.11f, 0.135f, 0.98f);
        public static readonly Color FieldBg = new Color(0.16f, 0.17f, 0.21f, 1f);
        public static readonly Color Accent  = new Color(0.30f, 0.80f, 0.66f, 1f);
        public static readonly Color TextMain = new Color(1f, 1f, 1f, 0.92f);
        public static readonly Color TextDim  = new Color(1f, 1f, 1f, 0.55f);
        static readonly Color RowHover = new Color(1f, 1f, 1f, 0.10f);

        static Sprite _roundedSprite;

        /// <summary>
        /// Null or absent parts are skipped one by one. A missing template returns early, so the
        /// list panel, rows, item text and scrollbar are then left unstyled.
        /// </summary>
        public static void SkinDropdown(TMP_Dropdown dd)
        {
            if (dd == null) return;

            var closedImage = dd.GetComponent<Image>();
            if (closedImage != null)
            {
                closedImage.sprite = GetRoundedSprite();
                closedImage.type = Image.Type.Sliced;
                closedImage.color = FieldBg;
            }

            dd.colors = HoverColors();

            if (dd.captionText != null)
            {
                dd.captionText.color = TextMain;
            }
            // The arrow is looked up by the child name "Arrow"; a renamed child is simply not
            // recoloured.
            var arrow = dd.transform.Find("Arrow");
            if (arrow != null && arrow.TryGetComponent(out Image arrowImage))
            {
                arrowImage.color = TextDim;
            }

            var template = dd.template;
            if (template == null) return;
            var panelImage = template.GetComponent<Image>();
            if (panelImage != null)
            {
                panelImage.sprite = GetRoundedSprite();
                panelImage.type = Image.Type.Sliced;
                panelImage.color = PanelBg;
            }
            // includeInactive is true because a dropdown template is normally kept inactive. The
            // first Toggle found is styled as the row that the dropdown copies for each option.
            var toggle = template.GetComponentInChildren<Toggle>(true);
            if (toggle != null)
            {
                toggle.colors = HoverColors();
                if (toggle.targetGraphic is Image rowBg)
                {
                    rowBg.sprite = GetRoundedSprite();
                    rowBg.type = Image.Type.Sliced;
                    rowBg.color = RowHover;
                }
                if (toggle.graphic is Image check)
                {
                    check.color = Accent;
                }
            }
            if (dd.itemText != null)
            {
                dd.itemText.color = TextMain;
            }

            var scrollbar = template.GetComponentInChildren<Scrollbar>(true);
            if (scrollbar != null)
            {
                var sbBg = scrollbar.GetComponent<Image>();
                if (sbBg != null) sbBg.color = new Color(1f, 1f, 1f, 0.05f);
                if (scrollbar.targetGraphic is Image handle)
                {
                    handle.sprite = GetRoundedSprite();
                    handle.type = Image.Type.Sliced;
                    handle.color = new Color(1f, 1f, 1f, 0.25f);
                }
            }
        }

        /// <summary>
        /// Tints multiply the graphic's own colour. With white as the normal tint, the background
        /// colours set in SkinDropdown show as they are, while pressed at 0.85 darkens them by 15%.
        /// </summary>
        public static ColorBlock HoverColors()
        {
            return new ColorBlock
            {
                normalColor = Color.white,
                highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f),
                pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f),
                selectedColor = Color.white,
                disabledColor = new Color(1f, 1f, 1f, 0.45f),
                colorMultiplier = 1f,
                fadeDuration = 0.08f
            };
        }

        /// <summary>
        /// Builds an anti-aliased rounded rectangle with a corner radius of 10 once, then returns
        /// the cached sprite.
        /// </summary>
        public static Sprite GetRoundedSprite()
        {
            if (_roundedSprite != null) return _roundedSprite;
            const int size = 32;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Each pixel centre is clamped into the inner square 10..22, and its distance
                    // to that clamped point measures how far it sits outside the rounded shape.
                    float px = x + 0.5f;
                    float py = y + 0.5f;
                    float cx = Mathf.Clamp(px, 10f, size - 10);
                    float cy = Mathf.Clamp(py, 10f, size - 10);
                    float dist = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                    // Alpha falls from 255 to 0 over one pixel at radius 10. For pixel (2,3): dx
                    // 7.5, dy 6.5, dist≈9.925, so 10−9.925+0.5=0.575 gives alpha 146. Pixel (0,0)
                    // gives dist≈13.4 and alpha 0.
                    byte a = (byte)(Mathf.Clamp01(10f - dist + 0.5f) * 255f);
                    pixels[y * size + x] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            // The 10-pixel border on each side makes the sprite nine-sliced, so stretched images
            // keep corners of the same radius.
            _roundedSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.Tight, new Vector4(10, 10, 10, 10));
            return _roundedSprite;
        }
    }
}
