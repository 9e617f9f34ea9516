using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// An editor field that shows a value as text, with a button that opens its editor and one that
/// clears it. Setting a handler replaces the previous one.
/// </summary>
public class InfoButtonUI : MonoBehaviour
{
    public Text InfoText;
    public Button EditBtn;
    public Button ClearBtn;

    public void SetText(string text)
    {
        InfoText.text = text;
    }

    public void SetOnEditBtn(UnityAction callback)
    {
        EditBtn.onClick.RemoveAllListeners();
        if (callback != null)
        {
            EditBtn.onClick.AddListener(callback);
        }
    }

    public void SetOnClearBtn(UnityAction callback)
    {
        ClearBtn.onClick.RemoveAllListeners();
        if (callback != null)
        {
            ClearBtn.onClick.AddListener(callback);
        }
    }
}
