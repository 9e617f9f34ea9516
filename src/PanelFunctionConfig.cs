/*
 * Edits the function configs held in FunctionModel's FunctionConfigMap. The rows list the map's
 * keys in SortConfigList order; edit opens the trigger config editor with a callback that writes
 * the result back, remove deletes the entry, and new asks for a name first and then opens the same
 * editor. Changes go straight into the in-memory map; only the save button rebuilds the
 * return-type index and writes the game data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class PanelFunctionConfig : PanelBase
{
    public ItemList ItemList;
    /// <summary>
    /// Map keys sorted by SortConfigList; the index in this list is the row index given to
    /// InitItem.
    /// </summary>
    private List<string> FunctionNameList;
    public override void Init(params object[] args)
    {
        ItemList.Init(InitItem);
        mContainer["NewBtn"].SetButtonOnClick(OnNewBtn);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        FunctionNameList = ListPool<string>.Get();
        UpdateList(true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        ItemList.SetDynamicTotalCount(0, false);
        ListPool<string>.Recycle(FunctionNameList);
    }

    public override void UnInit()
    {
        
    }

    void UpdateList(bool reset)
    {
        FunctionNameList.Clear();
        foreach (var kvp in SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap)
        {
            FunctionNameList.Add(kvp.Key);
        }
        FunctionNameList.Sort(SingletonMonoBehaviour<FunctionModel>.Instance.SortConfigList);
        ItemList.SetDynamicTotalCount(FunctionNameList.Count, reset);
    }

    void InitItem(Transform transform, int index)
    {
        if (!isOpen) return;
        var container = mContainer[transform];
        var key = FunctionNameList[index];
        // The key and config are captured each time a row is filled, and both handlers are set
        // again, so they act on the entry the row shows now.
        var config = SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap[key];
        container["Name"].TextMeshProUGUI.text = config.Name;
        container["EditBtn"].SetButtonOnClick(() =>
        {
            // A key changed in the editor stores the config under the new key, drops the old one
            // and rebuilds the list; the same key only updates the row's name. A new key that
            // already exists is overwritten.
            void Save(string newKey, FunctionConfig newConfig)
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap[newKey] = newConfig;
                if (newKey != key)
                {
                    SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap.Remove(key);
                    UpdateList(false);
                }
                else
                    container["Name"].TextMeshProUGUI.text = newConfig.Name;
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorTriggerConfig, key, config, (System.Action<string, FunctionConfig>)Save);
        });
        container["RemoveBtn"].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap.Remove(key);
            UpdateList(false);
        });
        // The label shows condition, action or event for these three return types; any other
        // return type is shown as a function.
        if (config.ReturnType == "SingleCondition")
        {
            container["Type"].TextMeshProUGUI.text = "条件";
        }
        else if (config.ReturnType == "Null")
        {
            container["Type"].TextMeshProUGUI.text = "动作";
        }
        else if (config.ReturnType == "TriggerEvent")
        {
            container["Type"].TextMeshProUGUI.text = "事件";
        }
        else 
        {
            container["Type"].TextMeshProUGUI.text = "函数";
        }
    }

    private void OnSaveBtn()
    {
        // Rebuilds ReturnValueFunctionMap from scratch. Example: f returning "Int" and g returning
        // "Any" both end up in the "Any" list, and the "Int" list gets f and then g, because
        // functions returning Any are appended to every type list except Any, Null, List,
        // TriggerEvent and SingleCondition.
        SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap = new ();
        string anyReturn = "Any";
        SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap[anyReturn] = new List<string>();
        SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap["List"] = new List<string>();
        List<string> anyArgsList = new List<string>();
        foreach (var kvp in SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap)
        {
            if (kvp.Value.Obsolete)
            {
                // Obsolete configs are moved into the Obsolete catalog when saved.
                kvp.Value.Catalog = "Obsolete";
            }
            string funcName = kvp.Key;
            FunctionConfig funcConfig = kvp.Value;
            if (!SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap.TryGetValue(funcConfig.ReturnType, out var funcList))
            {
                funcList = new List<string>();
                SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap.Add(funcConfig.ReturnType, funcList);
            }
            funcList.Add(funcName);
            if (funcConfig.ReturnType != "Any" && funcConfig.ReturnType != "Null" && funcConfig.ReturnType != "TriggerEvent")
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap[anyReturn].Add(funcName);
            }

            var argConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(funcConfig.ReturnType);
            // Functions whose return type's arg config is a list are also listed under "List".
            if (argConfig.IsList)
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap["List"].Add(funcName);
            }
            if (funcConfig.ReturnType == "Any")
            {
                anyArgsList.Add(funcName);
            }
            // EnumId -1 marks a config with no ID yet; it takes NextEnumId, which is then advanced
            // so no two configs get the same value.
            if (funcConfig.EnumId == -1)
                funcConfig.EnumId = SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.NextEnumId++;
        }
        
        // Re-inserts the entries in the sorted list's order, so the saved map keeps that order;
        // only keys in FunctionNameList are kept.
        FunctionNameList.Sort(SingletonMonoBehaviour<FunctionModel>.Instance.SortConfigList);

        var sortDic = new Dictionary<string, FunctionConfig>();
        foreach (var funcName in FunctionNameList)
        {
            sortDic.Add(funcName, SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap[funcName]);
        }
        SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap = sortDic;
        
        foreach (var kvp in SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.ReturnValueFunctionMap)
        {
            var returnType = kvp.Key;
            var functionList = kvp.Value;
            if (returnType != anyReturn && returnType != "Null" && returnType != "List" && returnType != "TriggerEvent" && returnType != "SingleCondition")
            {
                functionList.AddRange(anyArgsList);
            }
        }
        SingletonMonoBehaviour<FunctionModel>.Instance.SaveGameData();
    }

    private void OnNewBtn()
    {
        // Two steps: the string editor asks for the name, then the config editor opens with a null
        // config and saves under the key it returns, overwriting any entry with the same key.
        void Save(string functionName)
        {
            void SaveConfig(string key, FunctionConfig newConfig)
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap[key] = newConfig;
                UpdateList(false);
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorTriggerConfig, functionName, null, (System.Action<string, FunctionConfig>)SaveConfig);
        }
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(string.Empty, (System.Action<string>)Save, TMP_InputField.LineType.MultiLineSubmit));
    }
}
