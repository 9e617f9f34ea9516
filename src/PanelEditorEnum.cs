/*
 * Lists enum members as buttons, and clicking one passes its int value to the callback and closes
 * the panel. Show clears the list and picks a source: CharacterPropertyType is listed in the
 * character model's sorted order with its display names, and any other enum through reflection,
 * leaving out hidden members and those displayed as "Count".
 */
using System;
using UnityEngine.Events;

public class PanelEditorEnum : PanelBase
{
    private Action<int> Callback;
    private Type EnumType;
    public ItemList ItemList;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        ItemList.Init(null);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        EnumType = (Type)args[0];
        Callback = (Action<int>)args[1];
        ItemList.Clear(true);
        // The type is matched by its simple name, so any enum named CharacterPropertyType takes
        // this path whatever its namespace.
        if (EnumType.Name == "CharacterPropertyType")
        {
            ShowCharacterPropertyList();
        }
        else
        {
            ShowCommonList();
        }
    }

    private void ShowCommonList()
    {
        var values = Enum.GetValues(EnumType);
        for (int i = 0; i < values.Length; i++)
        {
            var value = (Enum)values.GetValue(i);
            var name = value.ToChinese();
            // The check runs on the display name, so it matches only when ToChinese returns
            // "Count" for that member.
            if (name.Equals("Count"))
            {
                continue;
            }
            if (value.HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }
            // For an int-backed enum, GetHashCode returns the underlying value, which is what the
            // callback receives.
            var intValue = value.GetHashCode();
            var recordContainer = mContainer[ItemList.InstantiateItem(-1, true)];
            recordContainer["Name"].TextMeshProUGUI.text = name;
            // intValue is declared inside the loop, so each button's delegate keeps its own value.
            recordContainer.SetButtonOnClick(delegate() {
                Callback(intValue);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            });
        }
    }

    private void ShowCharacterPropertyList()
    {
        foreach (var type in SingletonMonoBehaviour<CharacterModel>.Instance.SortedPropertyList)
        {
            var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(type);
            // Each entry reports the property's enum value, while its label comes from
            // GetPropertyInfo.
            var intValue = (int)type;
            var recordContainer = mContainer[ItemList.InstantiateItem(-1, true)];
            recordContainer["Name"].TextMeshProUGUI.text = info.GetName();
            recordContainer.SetButtonOnClick(delegate() {
                Callback(intValue);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            });
        }
    }
    
    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Callback = null;
    }
}
