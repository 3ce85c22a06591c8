/*
 * Shows a bottom-centre hint telling the player which key to hold to speak, and hides it again.
 * The first Show creates one persistent object holding this component. The first ShowKey then
 * builds an overlay canvas on that object, with a rounded pill and a label under it. Later calls
 * only change the label text and toggle the pill's active state. Hide works only on a pill that
 * has already been built.
 */
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Hinweis-Pille unten in der Bildmitte: welche Taste zum Sprechen gehalten werden muss.
    /// Singleton/DontDestroyOnLoad, UGUI-Overlay, Rounded-Sprite aus <see cref="UiSkin"/>.
    /// </summary>
    [SuppressMessage("ReSharper", "Unity.PreferNonAllocApi")]
    public class PushToTalkHintBadge : MonoBehaviour
    {
        private static PushToTalkHintBadge _instance;

        private GameObject      _root;
        private TextMeshProUGUI _label;

        private static PushToTalkHintBadge Instance
        {
            get
            {
                // This uses Unity's overloaded null check, so an instance whose object was
                // destroyed is treated as missing and a fresh one is created.
                if (_instance == null)
                {
                    var go = new GameObject("PushToTalkHintBadge");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<PushToTalkHintBadge>();
                }
                return _instance;
            }
        }

        /// <summary>Zeigt die Pille mit der Sprechtaste <paramref name="key"/>.</summary>
        public static void Show(KeyCode key)
        {
            Instance.ShowKey(key);
        }

        public static void Hide()
        {
            // Hide never creates the instance, so calling it before any Show does nothing.
            if (_instance != null && _instance._root != null)
                _instance._root.SetActive(false);
        }

        private void ShowKey(KeyCode key)
        {
            // The pill is built on the first ShowKey of each instance, because a built instance
            // always has _root set.
            if (_root == null)
                Build();
            _label.text = $"Halte {key} zum Sprechen";
            _root.SetActive(true);
        }

        private void Build()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // This canvas draws above any overlay canvas with a lower sorting order.
            canvas.sortingOrder = 40;

            _root = new GameObject("Hint",
                typeof(RectTransform), typeof(Image), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), typeof(Shadow));
            var rt = (RectTransform)_root.transform;
            rt.SetParent(transform, false);
            // With the anchors and pivot both at the bottom centre, the anchored position of (0,
            // 110) puts the pill's lower edge 110 units above the bottom of the screen, centred
            // horizontally.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(0f, 110f);

            var img = _root.GetComponent<Image>();
            img.sprite = UiSkin.GetRoundedSprite();
            img.type = Image.Type.Sliced;
            img.color = UiSkin.PanelBg;
            // The pill is not a raycast target, so it never blocks clicks on UI beneath it.
            img.raycastTarget = false;

            var shadow = _root.GetComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.35f);
            shadow.effectDistance = new Vector2(0f, -4f);

            var hlg = _root.GetComponent<HorizontalLayoutGroup>();
            // Together with the preferred-size fitter, the pill's width becomes the label's
            // preferred width plus 40, and its height becomes the label's height plus 16.
            hlg.padding = new RectOffset(20, 20, 8, 8);
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;

            var fit = _root.GetComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(rt, false);
            _label = labelGo.AddComponent<TextMeshProUGUI>();
            _label.alignment = TextAlignmentOptions.Center;
            _label.fontSize = 17;
            _label.fontStyle = FontStyles.Bold;
            _label.color = UiSkin.TextMain;
            _label.raycastTarget = false;

            // The pill starts hidden, and ShowKey activates it only after setting the label text.
            _root.SetActive(false);
        }
    }
}
