// Stand-in for the UIWidgets library: a text holder that passes its text on to the Text or
// TextMesh Pro component on the same object (or keeps it when there is none).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UIWidgets
{
    public class TextAdapter : MonoBehaviour
    {
        [SerializeField] string m_Text = string.Empty;

        public string text
        {
            get
            {
                var tmp = GetComponent<TMP_Text>();
                if (tmp != null) return tmp.text;
                var legacy = GetComponent<Text>();
                if (legacy != null) return legacy.text;
                return m_Text;
            }
            set
            {
                m_Text = value ?? string.Empty;
                var tmp = GetComponent<TMP_Text>();
                if (tmp != null) tmp.text = m_Text;
                var legacy = GetComponent<Text>();
                if (legacy != null) legacy.text = m_Text;
            }
        }
    }
}
