/*
 * Edits the member presets of an AllianceInfo in place. Show takes the alliance and a completion
 * Action and lists one toggle per preset. Selecting a toggle makes ShowInfo bind the title,
 * active-attack, template, count and dialogue widgets to that preset. Each ShowInfo call replaces
 * the listeners of the shared widgets, so edits go only to the selected preset. UpdateTextList
 * rebuilds the dialogue rows after every add or delete. Changes are written straight into the
 * alliance's objects, so they are already applied when the OK button, confirm or cancel runs the
 * callback and closes the panel.
 */
using System;
using System.Collections.Generic;
using Custom;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorAllianceEntityInfo : PanelBase
{
    private AllianceInfo mAllianceInfo;
    /// <summary>
    /// Takes no arguments, so the caller reads the results from the AllianceInfo it passed to Show.
    /// </summary>
    private Action Callback;
    public Toggle ActiveAttackToggle;
    public ItemList mPresetItemList;
    public ItemList TextList;
    public InputField TitleInput;
    public InputField CountInput;
    public CustomToggleGroup ToggleGroup;
    
    public override void Init(params object[] args)
    {
        mPresetItemList.Init();
        TextList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
    }
    public override void Show(params object[] args)
    {
        // args[0] must be the AllianceInfo and args[1] the Action; the as casts give null for a
        // wrong type rather than throwing.
        this.mAllianceInfo = args[0] as AllianceInfo;
        this.Callback = args[1] as Action;
        
        UpdatePresetList();
    }
    
    private void UpdatePresetList()
    {
        mPresetItemList.Clear();
        if (this.mAllianceInfo.MemberPrestList != null)
        {
            // Switch-off is allowed while the rows are built so that every toggle can start off.
            // It is disabled again after the first row is turned on, so one preset stays selected.
            ToggleGroup.allowSwitchOff = true;
            
            for (int i = 0; i < this.mAllianceInfo.MemberPrestList.Count; i++)
            {
                // A per-iteration copy, so each toggle's handler shows its own preset rather than
                // the final loop value.
                var index = i;
                var color = AllianceModel.Instance.GetTitleColor(i);
                var container = mContainer[mPresetItemList.InstantiateItem()];
                // The label is colored by the title color for the row's position and shows the
                // fixed prefix followed by the index; row 2, for example, ends in "2".
                container["ID"].Text.text = Util.SetTextColor(color, "地位" + index);
                container["Name"].Text.text = this.mAllianceInfo.GetPresetTitle(i);
                container.SetCustomToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        ShowInfo(index);
                    }
                });
                // Resetting without notification keeps row building from calling ShowInfo.
                container.CustomToggle.SetIsOnWithoutNotify(false);
            }

            if (mPresetItemList.Count > 0)
            {
                // This goes through the listener on purpose, so ShowInfo(0) fills the detail
                // widgets.
                mContainer[mPresetItemList.GetItem(0)].CustomToggle.isOn = true;
            }
            
            ToggleGroup.allowSwitchOff = false;
        }
    }

    private void ShowInfo(int index)
    {
        // Every handler bound below captures this preset object and writes into it directly.
        var preset = this.mAllianceInfo.MemberPrestList[index];
        this.TitleInput.text = this.mAllianceInfo.GetPresetTitle(index);
        this.ActiveAttackToggle.SetIsOnWithoutNotify(preset.ActiveAttack);

        var characterInfo = CharacterModel.Instance.GetChrInfoByID(preset.TemplateID);

        mContainer["TemplateBtn"]["Text"].Text.text = characterInfo?.GetName();
        mContainer["TemplateBtn"].SetButtonOnClick((() =>
        {
            Action<List<string>> SelectCallback = (list) =>
            {
                // A template already used by another preset is rejected. If preset 1 holds
                // template X and preset 0 picks X, a prompt appears and preset 0 keeps its old
                // template. Only the first picked ID is read.
                for (int i = 0; i < mAllianceInfo.MemberPrestList.Count; i++)
                {
                    if (i == index)
                    {
                        continue;
                    }

                    if (mAllianceInfo.MemberPrestList[i].TemplateID == list[0])
                    {
                        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                        {
                            Buttons = PromptButton.Yes,
                            Content = "选择的角色模板已经设置在其他地位中，请重新选择",
                            YesText = "确定"
                        });
                        return;
                    }
                }
                preset.TemplateID = list[0];
                var chrInfo = CharacterModel.Instance.GetChrInfoByID(preset.TemplateID);
                mContainer["TemplateBtn"]["Text"].Text.text = chrInfo?.GetName();
            };
            // The picker is opened with 1, and the callback reads only list[0].
            UIManager.Instance.OpenUnique(PanelEnum.SelectCharacterInfo, SelectCallback, 1);
        }));
        mContainer["ClearBtn"].SetButtonOnClick((() =>
        {
            // Clearing leaves the preset with no template and blanks the button label.
            preset.TemplateID = null;
            mContainer["TemplateBtn"]["Text"].Text.text = string.Empty;
        }));
        
        // 地位名
        TitleInput.onEndEdit.RemoveAllListeners();
        // Listeners from the previously shown preset are removed first, so a title is saved only
        // under the current index. A non-empty title is stored in ChildMap["PresetTitle"].Map
        // under the index as text, and both maps are created on demand; naming preset 3 sets
        // Map["3"].
        TitleInput.onEndEdit.AddListener(value =>
        {
            var languageData = this.mAllianceInfo.GetLanguageData();
            if (value.Length > 0)
            {
                if (languageData.ChildMap == null)
                {
                    languageData.ChildMap = new Dictionary<string, LanguageData>();
                }

                if (!languageData.ChildMap.TryGetValue("PresetTitle", out var titleLanguageData))
                {
                    titleLanguageData = new LanguageData()
                    {
                        ID = "PresetTitle",
                        Map = new Dictionary<string, string>()
                    };
                    languageData.ChildMap["PresetTitle"] = titleLanguageData;
                }
                
                titleLanguageData.Map[index.ToString()] = value;
            }
            else
            {
                // An empty title deletes the entry. The PresetTitle entry and then ChildMap are
                // removed once they become empty, which leaves null instead of empty containers.
                if (languageData.ChildMap != null && languageData.ChildMap.TryGetValue("PresetTitle", out var titleLanguageData))
                {
                    titleLanguageData.Map.Remove(index.ToString());

                    if (titleLanguageData.Map.Count == 0)
                    {
                        languageData.ChildMap.Remove("PresetTitle");
                        
                        if (languageData.ChildMap.Count == 0)
                        {
                            languageData.ChildMap = null;
                        }
                    }
                }
            }

            // Only the selected row's label is refreshed, using GetPresetTitle so the row shows
            // whatever that method now resolves for the index.
            var enumerable = ToggleGroup.ActiveToggles();
            foreach (var customToggle in enumerable)
            {
                mContainer[customToggle.transform]["Name"].Text.text = this.mAllianceInfo.GetPresetTitle(index);
            }
        });
        
        // 主动攻击
        ActiveAttackToggle.onValueChanged.RemoveAllListeners();
        ActiveAttackToggle.onValueChanged.AddListener(isOn =>
        {
            preset.ActiveAttack = isOn;
        });

        // The generate count applies only to alliances that are not IsJiazu. Otherwise the count
        // row is hidden and GenerateCount is left untouched.
        if (!mAllianceInfo.IsJiazu)
        {
            CountInput.text = preset.GenerateCount.ToString();
            CountInput.onEndEdit.RemoveAllListeners();
            CountInput.onEndEdit.AddListener(value =>
            {
                // Unparsable text leaves the count at 0. The value is clamped to 0–100 and written
                // back, so "250" becomes 100 and "abc" becomes 0.
                int.TryParse(value, out var count);
                count = Mathf.Clamp(count, 0, 100);
                preset.GenerateCount = count;
                CountInput.text = count.ToString();
            });
            mContainer["CountRoot"].Active = true;
        }
        else
        {
            mContainer["CountRoot"].Active = false;
        }
        
        // 台词
        UpdateTextList(index);
        
        // TalkTexts is created lazily. A new empty line is appended and the rows are rebuilt so
        // that it appears.
        mContainer["AddDialogueBtn"].SetButtonOnClick((() => 
        {
            if (preset.TalkTexts == null)
            {
                preset.TalkTexts = new List<string>();
            }
            preset.TalkTexts.Add(string.Empty);
            UpdateTextList(index);
        }));
    }
    
    /// <summary>
    /// 更新某个预设中的对话列表
    /// </summary>
    private void UpdateTextList(int index)
    {
        TextList.Clear();
        var preset = this.mAllianceInfo.MemberPrestList[index];
        if (preset.TalkTexts != null)
        {
            for (int i = 0; i < preset.TalkTexts.Count; i++)
            {
                int textIndext = i;
                var textUI = mContainer[TextList.InstantiateItem()];
                textUI["Content"].TextMeshProUGUI.text = preset.TalkTexts[i];
            
                textUI["EditBtn"].SetButtonOnClick((() =>
                {
                    Action<string> EditCallback = text =>
                    {
                        // Writes into the slot index captured when the row was built, then updates
                        // only that row's text.
                        preset.TalkTexts[textIndext] = text;
                        textUI["Content"].TextMeshProUGUI.text = text;
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(preset.TalkTexts[textIndext], EditCallback, TMP_InputField.LineType.MultiLineSubmit));
                }));
            
                textUI["DeleteBtn"].SetButtonOnClick((() =>
                {
                    // Deleting shifts later lines down, so the rows are rebuilt to recapture the
                    // indices. An emptied list goes back to null, matching the lazy creation in
                    // the add button.
                    preset.TalkTexts.RemoveAt(textIndext);

                    if (preset.TalkTexts.Count == 0)
                    {
                        preset.TalkTexts = null;
                    }
                    UpdateTextList(index);
                }));
            }
        }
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
    
    private void OnOKBtn()
    {
        // The callback is optional here.
        Callback?.Invoke();
        UIManager.Instance.Close(this);
    }
    
    public override void OnConfirm() { OnOKBtn(); }
    
    /// <summary>
    /// Cancel does exactly what OK does, because edits have already been applied.
    /// </summary>
    public override void OnCancel() { OnOKBtn(); }
}
