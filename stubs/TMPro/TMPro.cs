// Stand-in for TextMeshPro: text components that hold what the scripts set, and link hit tests on
// <link="id">label</link> against a plain one-line layout of the visible characters (no renderer):
// each character is half the font size wide and the font size high, from the text's position.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    public enum FontStyles { Normal, Bold, Italic }

    public struct TMP_LinkInfo
    {
        internal string id;
        internal int firstCharacterIndex, characterCount;

        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TextAlignmentOptions alignment;
        public bool enableAutoSizing;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public float characterSpacing;

        /// <summary>The links of the current text, counted in visible characters; other tags are skipped.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                int visible = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    int close = text[i] == '<' ? text.IndexOf('>', i) : -1;
                    if (close < 0)
                    {
                        visible++;
                        continue;
                    }
                    string tag = text.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("link="))
                        links.Add(new TMP_LinkInfo { id = tag.Substring(5).Trim('"', '\''), firstCharacterIndex = visible });
                    else if (tag == "/link" && links.Count > 0)
                    {
                        var last = links[links.Count - 1];
                        last.characterCount = visible - last.firstCharacterIndex;
                        links[links.Count - 1] = last;
                    }
                    i = close;
                }
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public TMP_Text textComponent;
    }

    public class TMP_Dropdown : Selectable
    {
        public TMP_Text captionText, itemText;
        public RectTransform template;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Index of the link under the position, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var origin = text.transform.position;
            float width = text.fontSize * 0.5f;
            if (position.y < origin.y || position.y > origin.y + text.fontSize || position.x < origin.x) return -1;
            int character = (int)((position.x - origin.x) / width);
            var links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
                if (character >= links[i].firstCharacterIndex && character < links[i].firstCharacterIndex + links[i].characterCount)
                    return i;
            return -1;
        }
    }
}
