/*
 * Edits a single property comparison made of a character property, a compare type and an integer
 * value, and returns it through a three-part callback. Init fills both dropdowns once, and Show
 * selects entries from its arguments. OnConfirm, also bound to CloseBtn, sends the choice back and
 * closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEditorPropertyRequirement : PanelBase
{
    public Dropdown PropertyDropdown;
    public Dropdown CompareTypeDropdown;
    public InputField ValueInputField;
    public Button CloseBtn;
    private Action<CharacterPropertyType,int,int> Callback;
    /// <summary>
    /// Parallel to PropertyDropdown's options: index i holds the property enum value whose name is
    /// at option i, so Show and OnConfirm translate between the two through this list.
    /// </summary>
    List<int> PropertyValues = new List<int>();
    public override void Init(params object[] args)
    {
        PropertyDropdown.ClearOptions();
        foreach (CharacterPropertyType type in CharacterModel.Instance.SortedPropertyList)
        {
            CharacterProperty propertyInfo = CharacterModel.Instance.GetPropertyInfo(type);
            PropertyDropdown.options.Add(new Dropdown.OptionData(propertyInfo.GetName()));
            PropertyValues.Add((int)type);
        }
        CompareTypeDropdown.ClearOptions();
        var values = Enum.GetValues(typeof(CompareType));
        foreach (CompareType type in values)
        {
            CompareTypeDropdown.options.Add(new Dropdown.OptionData(type.GetString()));
        }
        CloseBtn.onClick.AddListener(OnConfirm);
    }
    public override void Show(params object[] args)
    {
        PropertyDropdown.value = PropertyValues.IndexOf((int)args[0]);
        // The compare type is handled as its dropdown index, which matches its position in
        // Enum.GetValues order; the callback receives that index as its second argument.
        CompareTypeDropdown.value = (int)args[1];
        ValueInputField.text = args[2].ToString();
        Callback = args[3] as Action<CharacterPropertyType,int,int>;
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        Callback = null;
    }

    public override void UnInit()
    {
    }
    public override void OnConfirm()
    {
        // The value field must hold an integer; other text keeps the dialog open for correction.
        int value;
        if (!int.TryParse(ValueInputField.text, out value))
        {
            ValueInputField.ActivateInputField();
            return;
        }
        Callback((CharacterPropertyType)PropertyValues[PropertyDropdown.value], CompareTypeDropdown.value, value);
        UIManager.Instance.Close(this);
    }


}
