/*
 * Builds a debug menu once in Init from Other.json. Each top-level key becomes a labelled group,
 * and each entry under it becomes a button. A button runs a debug function by name and then closes
 * the panel. Show, Refresh and Hide are empty, so the menu is never rebuilt.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// One JSON entry: Name labels the button, and FunctionName is the string handed to
/// DebugFunctions.Execute.
/// </summary>
public class DebugFunctionInfo
{
    public string Name;

    public string FunctionName;
}

public class PanelDebug : PanelBase
{
    public ItemList OperationItemList;

    private Dictionary<string, List<DebugFunctionInfo>> FunctionMap;

    public override void Init(params object[] args)
    {
        FunctionMap = LitJson.JsonMapper.ToObject<Dictionary<string, List<DebugFunctionInfo>>>(FileUtil.GameDataDir + "Other.json", true);
        OperationItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        ShowList();
    }

    public override void UnInit()
    {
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

    private void ShowList()
    {
        foreach (KeyValuePair<string, List<DebugFunctionInfo>> item in FunctionMap)
        {
            TransformContainer c = mContainer[OperationItemList.InstantiateItem()];
            c["Label"].TextMeshProUGUI.text = item.Key;
            ItemList itemList = c["OperationItemList"].ItemList;
            itemList.Init();
            foreach (DebugFunctionInfo item2 in item.Value)
            {
                TransformContainer c2 = c[itemList.InstantiateItem()];
                c2["Text"].TextMeshProUGUI.text = item2.Name;
                // foreach gives each iteration its own item2, so every button captures and runs
                // its own entry.
                c2.SetButtonOnClick(delegate
                {
                    DebugFunctions.Execute(item2.FunctionName);
                    UIManager.Instance.Close(this);
                });
            }
        }
    }
}
