// Stand-in for TextMesh Pro: what the text holds after layout. Only the links (<link="id">...</link>)
// are known here; positions are not, so no link is ever under the pointer.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        internal static TMP_TextInfo Parse(TMP_Text owner, string text)
        {
            var info = new TMP_TextInfo();
            var links = new List<TMP_LinkInfo>();
            int i = 0;
            while (text != null && (i = text.IndexOf("<link", i, System.StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                int tagEnd = text.IndexOf('>', i);
                if (tagEnd < 0)
                    break;
                string attribute = text.Substring(i + 5, tagEnd - i - 5).Trim();
                if (attribute.StartsWith("="))
                    attribute = attribute.Substring(1).Trim();
                attribute = attribute.Trim('"', '\'');
                int close = text.IndexOf("</link>", tagEnd, System.StringComparison.OrdinalIgnoreCase);
                string inner = close < 0 ? text.Substring(tagEnd + 1) : text.Substring(tagEnd + 1, close - tagEnd - 1);
                links.Add(new TMP_LinkInfo { linkId = attribute });
                i = close < 0 ? text.Length : close + 7;
            }
            info.linkInfo = links.ToArray();
            return info;
        }
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID() => linkId ?? string.Empty;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link under the position; -1, as no text is laid out here.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
