// Stand-in for TextMesh Pro: the text graphics (TMP_Text, TextMeshProUGUI). Nothing is drawn; the
// text, colour and size read back, the preferred size is a rough measure (as the engine's Text),
// and textInfo lists the <link> tags of the text.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] [TextArea(5, 10)] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_enableWordWrapping = true;
        TMP_TextInfo m_textInfo;
        bool m_textInfoDirty = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                value = value ?? string.Empty;
                if (m_text == value)
                    return;
                m_text = value;
                m_textInfoDirty = true;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                if (m_fontSize == value)
                    return;
                m_fontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText.ToString();
        }

        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0, 0f, 0f);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1, 0f);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);

        /// <summary>TextMesh Pro's own format: {n} or {n:d} puts argument n with d decimals (0 when
        /// no d is given); {n.00} puts it with as many decimals as zeros follow the point.</summary>
        static string Format(string format, float arg0, float arg1, float arg2)
        {
            if (format == null)
                return string.Empty;
            var sb = new StringBuilder(format.Length + 16);
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                int close = c == '{' ? format.IndexOf('}', i) : -1;
                if (close > i + 1)
                {
                    string spec = format.Substring(i + 1, close - i - 1);
                    int colon = spec.IndexOf(':');
                    int dot = colon < 0 ? spec.IndexOf('.') : -1;
                    string indexText = colon >= 0 ? spec.Substring(0, colon) : dot >= 0 ? spec.Substring(0, dot) : spec;
                    if (int.TryParse(indexText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) && index >= 0 && index <= 2)
                    {
                        int decimals = dot >= 0 ? spec.Length - dot - 1 : 0;
                        if (colon >= 0)
                            int.TryParse(spec.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals);
                        float value = index == 0 ? arg0 : index == 1 ? arg1 : arg2;
                        sb.Append(Math.Round((double)value, Math.Max(0, Math.Min(decimals, 15)), MidpointRounding.AwayFromZero)
                            .ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sizes come from TextMeasure, with the font size rounded to whole points and no font
        /// asset, so they will not match TextMesh Pro's glyph-based layout.
        /// </summary>
        public virtual float preferredWidth => TextMeasure.Width(m_text, Mathf.RoundToInt(m_fontSize));

        public virtual float preferredHeight => TextMeasure.Height(m_text, Mathf.RoundToInt(m_fontSize),
            rectTransform != null ? rectTransform.rect.width : 0f, m_enableWordWrapping, 1f);

        /// <summary>Information about the laid out text: here, its links.</summary>
        public TMP_TextInfo textInfo
        {
            // Reparsed on the first read after the text changes, so it is current at once; in
            // TextMesh Pro it fills in only when the mesh is generated (or ForceMeshUpdate is
            // called), and it holds characters, words and lines as well as links.
            get
            {
                if (m_textInfo == null || m_textInfoDirty)
                {
                    m_textInfo = TMP_TextInfo.Parse(this, m_text);
                    m_textInfoDirty = false;
                }
                return m_textInfo;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
