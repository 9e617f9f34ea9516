/*
 * Sets a UI Text's localized string and per-language font whenever the component is enabled; every
 * Apply call also appends the component to the static Texts list.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class LocalizationText : MonoBehaviour
{
    public static List<LocalizationText> Texts = new List<LocalizationText>();

    public int LocalizationID = 0;

    public List<Font> m_FontMap;
    public Font m_DefaultFont;

    private void OnEnable()
    {
        Apply();
    }

    public void Apply()
    {
        Text text = GetComponent<Text>();
        
        Texts.Add(this);
        
        // An ID of -1 skips the lookup, and a null result also keeps the current text.
        if (LocalizationID != -1)
        {
            var str = Singleton<LocalizationManager>.Instance.GetText(LocalizationID);
            if (str != null)
            {
                text.text = str;
            }   
        }

        // The language ID indexes m_FontMap; ID 2 with two entries falls back to m_DefaultFont,
        // and with neither the font is left as it was.
        var i = Singleton<LocalizationManager>.Instance.GetCurLanguageID();
        if (i >= 0 && m_FontMap.Count > i && m_FontMap[i] != null)
        {
            text.font = m_FontMap[i];
        }
        else if (m_DefaultFont != null)
        {
            text.font = m_DefaultFont;
        }
    }
}
