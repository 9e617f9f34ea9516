/*
 * A text-editing dialog set up by an EditorStringArgs passed as the first Show argument. It shows
 * a title and a TMP input field and copies finished edits into a preview label. OK passes the
 * field's text to ConfirmAction, and closing calls CancelAction. Update records the caret and
 * selection while the field has focus, so the color button and the format buttons can still insert
 * tags at that spot after a click moves focus to them. The format list holds one button per
 * FormatParamType that is not hidden from the editor, optionally filtered by Usage, and each
 * button inserts the type's name in square brackets.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;
using System.Text;
using System.Linq;

/// <summary>
/// Neither constructor sets ReplaceBattleMsg or Usage. When Usage is non-empty, only format types
/// whose custom flag equals it are listed.
/// </summary>
public class EditorStringArgs
{
    public string Title;
    public string Value;
    public TMP_InputField.LineType LineType;
    public Action<string> ConfirmAction;
    public Action CancelAction;
    public bool ReplaceBattleMsg;
    public string Usage;

    public EditorStringArgs(string title, string value, TMP_InputField.LineType lineType, Action<string> confirmAction, Action cancelAction = null)
    {
        Title = title;
        Value = value;
        LineType = lineType;
        ConfirmAction = confirmAction;
        CancelAction = cancelAction;
    }

    /// <summary>
    /// Short form: empty title, no cancel callback, and multi-line submit unless a line type is
    /// given.
    /// </summary>
    public EditorStringArgs(string value, Action<string> callback, TMP_InputField.LineType lineType = TMP_InputField.LineType.MultiLineSubmit)
    {
        Title = string.Empty;
        Value = value;
        LineType = lineType;
        ConfirmAction = callback;
        CancelAction = null;
    }
}
public class PanelEditorString : PanelBase
{
    EditorStringArgs Arg;

    public TextMeshProUGUI Content;
    public TMP_InputField mInputField;
    public ItemList mFormatList;

    /// <summary>
    /// Snapshot of the caret and selection, refreshed by Update. The anchor can lie before or after
    /// the focus, and OnEditColorBtnClick handles both orders.
    /// </summary>
    int mLastCaretPos = 0;
    int mLastSelectionStartPos = 0;
    int mLastSelectionEndPos = 0;
    public override void Init(params object[] args)
    {
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        mContainer["ColorBtn"].SetButtonOnClick(OnEditColorBtnClick);
        // When the edit ended by cancelling, GameTempValue.CanCancel is cleared; in every case the
        // preview gets the final content.
        mInputField.onEndEdit.AddListener((string content) => 
        {
            StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
            stringBuilder.Append(content);
            
            if (mInputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }

            stringBuilder.Replace("\r", string.Empty);
            Content.text = content;
            Custom.Util.RecycleStringBuiler(stringBuilder);
        });
        mFormatList.Init();
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // args[0] must be an EditorStringArgs, because its members are read straight away.
        Arg = args[0] as EditorStringArgs;
        mContainer["bg/Title/Text"].TextMeshProUGUI.text = Arg.Title;
        mInputField.lineType = Arg.LineType;
        // Loading the value without notifying keeps change listeners from firing; the preview is
        // set directly on the next line.
        mInputField.SetTextWithoutNotify(Arg.Value);
        Content.text = Arg.Value;
        mInputField.gameObject.SetActive(true);
        // Focuses the field so typing can start at once.
        mInputField.ActivateInputField();
        UpdateFormatParamList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        Arg = null;
        mInputField.gameObject.SetActive(false);
    }

    void OnEditColorBtnClick()
    {
        Action<string> callback = (string color) =>
        {
            string text = mInputField.text;
            // Stored positions are clamped because the text may have become shorter since they
            // were recorded. The closing tag goes in at the later index first, so that insert does
            // not shift the earlier one. Example: "abcdefg" with anchor 2 and focus 5 gives
            // "ab<color=X>cde</color>fg". A reversed selection swaps the indices, and an empty
            // selection wraps the whole text.
            mLastSelectionStartPos = Mathf.Clamp(mLastSelectionStartPos, 0, text.Length);
            mLastSelectionEndPos = Mathf.Clamp(mLastSelectionEndPos, 0, text.Length);
            int selectionLength = mLastSelectionEndPos - mLastSelectionStartPos;
            if (selectionLength > 0)
            {
                text = text.Insert(mLastSelectionEndPos, "</color>");
                text = text.Insert(mLastSelectionStartPos, "<color=" + color + ">");
            }
            else if (selectionLength < 0)
            {
                text = text.Insert(mLastSelectionStartPos, "</color>");
                text = text.Insert(mLastSelectionEndPos, "<color=" + color + ">");
            }
            else
            {
                text += "</color>";
                text = text.Insert(0, "<color=" + color + ">");
            }
            mInputField.text = text;
            mInputField.ActivateInputField();
        };
        // The color picker opens in this panel's own layer, with red preselected.
        UIManager.Instance.OpenUniqueInLayer(PanelEnum.SelectColor, RuntimeLayer, "#FF0000", callback);
    }
    public void OnOKBtnClick()
    {     

        Arg.ConfirmAction?.Invoke(mInputField.text);
        UIManager.Instance.Close(this);
    }

    public void OnCloseBtnClick()
    {
        Arg.CancelAction?.Invoke();
        UIManager.Instance.Close(this);
    }

    #region IModel interface
    public override void OnConfirm()
    {
        OnOKBtnClick();
    }
    #endregion IModel interface


    void Update()
    {
        // Runs every frame but records only while the field has focus, so the last focused values
        // survive clicks on other buttons.
        if (isOpen && mInputField.isFocused)
        {
            mLastCaretPos = mInputField.caretPosition;
            mLastSelectionStartPos = mInputField.selectionAnchorPosition;
            mLastSelectionEndPos = mInputField.selectionFocusPosition;
        }
    }
    /// <summary>
    /// Collects the listable format types into a pooled list, which the using declaration returns
    /// when the method exits.
    /// </summary>
    void UpdateFormatParamList()
    {
        using var _ = ListPool<KeyValuePair<string, FormatParamType>>.Block(out var sortedList);

        // Iterates every format type between ENTITY and Count, skipping those hidden from the
        // editor.
        for (FormatParamType formatType = FormatParamType.ENTITY; formatType < FormatParamType.Count; formatType++)
        {
            if (formatType.HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }

            if (!string.IsNullOrEmpty(Arg.Usage))
            {
                string flag = formatType.GetCustomFlag();
                if (flag != Arg.Usage) continue;
            }

            sortedList.Add(new KeyValuePair<string, FormatParamType>(formatType.ToString(), formatType));
        }

        // Buttons are ordered alphabetically by enum name, not by enum value.
        sortedList.Sort((item1, item2) =>
        {
            return item1.Key.CompareTo(item2.Key);
        });

        // Existing items are reused by index and new ones are made only when needed. TrimItem then
        // drops any items past the last one used. For example, 10 existing items and 6 types leave
        // 6 items.
        int index = 0;
        foreach (var kvp in sortedList)
        {
            var format = kvp.Key;
            TransformContainer container;
            if (index < mFormatList.Count)
            {
                container = mContainer[mFormatList.GetItem(index)];
            }
            else
            {
                container = mContainer[mFormatList.InstantiateItem()];
            }
            container["Text"].TextMeshProUGUI.text = format;
            container.SetButtonOnClick(() =>
            {
                var text = mInputField.text;
                // Inserts the bracketed name at the caret that Update recorded.
                mInputField.text = text.Insert(mLastCaretPos, "[" + format + "]");
                mInputField.ActivateInputField();
            });
            container.ToolTip.Init(PanelEnum.ToolTip, kvp.Value.GetCustomTooltip());
            index++;
        }
        mFormatList.TrimItem(index);
    }
}
