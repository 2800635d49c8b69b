// Stand-in for TextMesh Pro text components (TMPro): keeps the state the game sets and reads; no rendering.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public class TMP_TextInfo { public int characterCount; }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex tags = new Regex("<[^<>]*>");
        readonly TMP_TextInfo info = new TMP_TextInfo();
        public string text { get; set; } = "";
        public TMP_FontAsset font;
        public Material fontMaterial;
        public float fontSize = 36f;
        public int maxVisibleCharacters = 99999;

        public void SetText(string sourceText) => text = sourceText;
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
        // Counts the characters shown: the text without its rich-text tags.
        public TMP_TextInfo textInfo { get { info.characterCount = tags.Replace(text ?? "", "").Length; return info; } }
        // A plain estimate: each character is half the font size wide.
        public float preferredWidth => textInfo.characterCount * fontSize * 0.5f;
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
