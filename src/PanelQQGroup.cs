/*
 * Lists a fixed set of chat-group numbers with their join links. Each row shows a localised label
 * with a Chinese ordinal and the group number, and its button opens the link through
 * Application.OpenURL. The list is built once in Init; Show, Refresh, Hide and UnInit do nothing,
 * so the rows persist for the panel's lifetime.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PanelQQGroup : PanelBase
{
    public ItemList ItemList;
    /// <summary>
    /// The order of the pairs sets the row numbering, starting with the first pair as group one.
    /// </summary>
    private List<KeyValuePair<string, string>> InfoList; // Kv.Key:群号, Kv.Value:加群链接

    public override void Init(params object[] args)
    {
        InfoList = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("100000001","http://qm.qq.com/cgi-bin/qm/qr?_wv=1027&k=GROUP_KEY_1&authKey=AUTH_KEY_1&noverify=0&group_code=100000001"),
            new KeyValuePair<string, string>("100000002","http://qm.qq.com/cgi-bin/qm/qr?_wv=1027&k=GROUP_KEY_2&authKey=AUTH_KEY_2&noverify=0&group_code=100000002"),
            new KeyValuePair<string, string>("100000003","http://qm.qq.com/cgi-bin/qm/qr?_wv=1027&k=GROUP_KEY_3&authKey=AUTH_KEY_3&noverify=0&group_code=100000003"),
            new KeyValuePair<string, string>("100000004","http://qm.qq.com/cgi-bin/qm/qr?_wv=1027&k=GROUP_KEY_4&authKey=AUTH_KEY_4&noverify=0&group_code=100000004"),
            new KeyValuePair<string, string>("100000005","http://qm.qq.com/cgi-bin/qm/qr?_wv=1027&k=GROUP_KEY_5&authKey=AUTH_KEY_5&noverify=0&group_code=100000005")
        };
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        // Rows are created only here, so calling Init again would add a second copy of every row.
        ShowList();
    }

    public override void Show(params object[] args)
    {
        
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        
    }

    public override void UnInit()
    {
        
    }

    private void ShowList()
    {
        ItemList.Init();
        for (int i = 0; i < InfoList.Count; i++)
        {
            // The index is copied per iteration so that each button's closure opens its own row's
            // link; i + 1 gives the one-based ordinal in the label.
            int index = i;
            TransformContainer container = mContainer[ItemList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("江湖{0}群：{1}", Singleton<LocalizationManager>.Instance.GetChineseNumber(i + 1), InfoList[i].Key);
            container["Button"].SetButtonOnClick(() =>
            {
                Application.OpenURL(InfoList[index].Value);
            });
        }
    }
}
