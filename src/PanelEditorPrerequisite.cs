/*
 * Edits a SkillPrerequisite whose DataMap maps martial skill or knowledge IDs to integer values,
 * then hands the result to a callback supplied by the caller. Show picks a working object: the
 * result of CloneObject, or a fresh one of the requested type. Every add, edit, delete or field
 * change mutates that object's DataMap, and key changes then rebuild the rows through
 * UpdateItemList. The prerequisite type decides which picker panel opens and which model supplies
 * row names, and OK or OnConfirm passes the working object to the callback before closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEditorPrerequisite : PanelBase
{
    private ItemList mItemList;
    //编辑的前置条件
    private SkillPrerequisite mPrerequisite;
    /// <summary>
    /// Supplied as the third Show argument and invoked only from OnOKBtn, with the working
    /// prerequisite.
    /// </summary>
    private Action<SkillPrerequisite> mCallback;

    public override void Init(params object[] args)
    {
        mItemList = mContainer["ItemList"].ItemList;
        mItemList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnClocseBtn);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
    }


    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // Expects args as (PrerequisiteType, SkillPrerequisite or null,
        // Action<SkillPrerequisite>); the type argument is used only when no prerequisite is
        // passed, otherwise the copy keeps its own Type.
        PrerequisiteType type = (PrerequisiteType)args[0];
        SkillPrerequisite editedPrerequisite = args[1] as SkillPrerequisite;
        if (editedPrerequisite != null)
        {
            // Edits go to the object CloneObject returns, not to editedPrerequisite itself, and
            // the caller sees them only through the callback.
            mPrerequisite = editedPrerequisite.CloneObject();
        }
        else
        {
            mPrerequisite = new SkillPrerequisite
            {
                Type = (int)type,
                DataMap = new Dictionary<string, int>()
            };
        }
        mCallback = args[2] as Action<SkillPrerequisite>;
        UpdateItemList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mPrerequisite = null;
        mCallback = null;
    }

    void OnOKBtn()
    {
        mCallback(mPrerequisite);
        UIManager.Instance.Close(this);
    }

    void OnClocseBtn()
    {
        UIManager.Instance.Close(this);
    }

    void OnAddBtn()
    {
        PrerequisiteType type = (PrerequisiteType)mPrerequisite.Type;
        switch (type)
        {
            case PrerequisiteType.MartialLimit:
            case PrerequisiteType.MartialLevel:
                {
                    // Offers every martial skill from GetSkillList(-1, ...) in a pooled list; the
                    // picker allows int.MaxValue selections, so several skills can be added at
                    // once.
                    using (ListPool<string>.Block(out List<string> skillIDList))
                    {
                        MartialSkillModel.Instance.GetSkillList(-1, skillIDList);
                        Action<List<string>> callback = (list) =>
                        {
                            foreach (var item in list)
                            {
                                // Skills already present keep their value, and new ones start at
                                // 0; e.g. DataMap {A:5} plus a selection [A, B] gives {A:5, B:0}.
                                if (!mPrerequisite.DataMap.ContainsKey(item))
                                {
                                    mPrerequisite.DataMap[item] = 0;
                                }
                            }
                            UpdateItemList();
                        };
                        PanelSelectMartialSkill.SetArgs(skillIDList, callback, int.MaxValue, -1);
                        UIManager.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
                    }
                }
                break;
            case PrerequisiteType.KnowledgeLimit:
            case PrerequisiteType.KnowledgeLevel:
                {
                    // The knowledge picker allows one selection, so only knowledgeIDList[0] is
                    // read; choosing an ID already in the map changes nothing and skips the
                    // rebuild.
                    Action<List<string>> callback = (knowledgeIDList) =>
                    {
                        if (!mPrerequisite.DataMap.ContainsKey(knowledgeIDList[0]))
                        {
                            mPrerequisite.DataMap[knowledgeIDList[0]] = 0;
                            UpdateItemList();
                        }
                    };
                    SelectKnowledgeArgs args = new SelectKnowledgeArgs
                    {
                        KnowledgeIDList = new List<string>(KnowledgeModel.Instance.GetAllKnowledgeSkillInfos().Keys),
                        MaxCount = 1,
                        Callback = callback,
                        ChrID = -1
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Bound per row by UpdateItemList, with the key taken from that row's DataMap entry.
    /// </summary>
    void OnDeleteBtn(string key)
    {
        mPrerequisite.DataMap.Remove(key);
        UpdateItemList();
    }

    /// <summary>
    /// Rebuilds every row from DataMap, so it must run after any change to the map's keys; value
    /// edits from an input field write straight to the map without a rebuild.
    /// </summary>
    void UpdateItemList()
    {
        mItemList.Clear();
        foreach (var item in mPrerequisite.DataMap)
        {
            TransformContainer instance = mContainer[mItemList.InstantiateItem()];
            // Each lambda captures this iteration's item and instance, so every row's buttons and
            // field act on their own key.
            instance["EditBtn"].SetButtonOnClick(() => { OnEditBtn(item.Key); });
            instance["InputField"].SetInputFieldOnEndEdit((a) => { OnEndEditInputField(instance["InputField"].InputField, item.Key); });
            instance["InputField"].InputField.text = item.Value.ToString();
            instance["InputField"].InputField.interactable = true;
            PrerequisiteType type = (PrerequisiteType)mPrerequisite.Type;
            switch (type)
            {
                case PrerequisiteType.MartialLimit:
                case PrerequisiteType.MartialLevel:
                    // The ?. avoids a null reference when the model returns no info for the ID.
                    instance["Name"].Text.text = MartialSkillModel.Instance.GetSkillInfoByID(item.Key)?.GetName();
                    break;
                case PrerequisiteType.KnowledgeLimit:
                case PrerequisiteType.KnowledgeLevel:
                    instance["Name"].Text.text = KnowledgeModel.Instance.GetKnowledgeInfoByID(item.Key)?.GetName();
                    break;
                default:
                    break;
            }
            instance["DeleteBtn"].SetButtonOnClick(() => { OnDeleteBtn(item.Key); });
        }
    }

    /// <summary>
    /// Swaps a row's key for a newly picked ID. Martial: the old value moves to the new key, so
    /// {A:3} edited to B becomes {B:3}, and picking an ID already in the map, A included, does
    /// nothing. Knowledge: the new key starts at 0 and the old key is removed.
    /// </summary>
    void OnEditBtn(string key)
    {
        PrerequisiteType type = (PrerequisiteType)mPrerequisite.Type;
        switch (type)
        {
            case PrerequisiteType.MartialLimit:
            case PrerequisiteType.MartialLevel:
                {
                    using (ListPool<string>.Block(out List<string> skillIDList))
                    {
                        MartialSkillModel.Instance.GetSkillList(-1, skillIDList);
                        Action<List<string>> callback = (list) =>
                        {
                            string newID = list[0];
                            if (!mPrerequisite.DataMap.ContainsKey(newID))
                            {
                                mPrerequisite.DataMap[newID] = mPrerequisite.DataMap[key];
                                mPrerequisite.DataMap.Remove(key);
                                UpdateItemList();
                            }
                        };
                        PanelSelectMartialSkill.SetArgs(skillIDList, callback, 1, -1);
                        UIManager.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
                    }
                }
                break;
            case PrerequisiteType.KnowledgeLimit:
            case PrerequisiteType.KnowledgeLevel:
                {
                    Action<List<string>> callback = (knowledgeIDList) =>
                    {
                        if (!mPrerequisite.DataMap.ContainsKey(knowledgeIDList[0]))
                        {
                            mPrerequisite.DataMap[knowledgeIDList[0]] = 0;
                            mPrerequisite.DataMap.Remove(key);
                            UpdateItemList();
                        }
                    };
                    SelectKnowledgeArgs args = new SelectKnowledgeArgs
                    {
                        KnowledgeIDList = new List<string>(KnowledgeModel.Instance.GetAllKnowledgeSkillInfos().Keys),
                        MaxCount = 1,
                        Callback = callback,
                        ChrID = -1
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Empty text is rewritten to "0" before parsing, so clearing a field stores 0 for that key.
    /// </summary>
    void OnEndEditInputField(InputField inputField, string key)
    {
        if (inputField.text.Length == 0)
        {
            inputField.text = "0";
        }
        mPrerequisite.DataMap[key] = int.Parse(inputField.text);
    }

    /// <summary>
    /// A field still focused at confirm time may not have fired onEndEdit yet; invoking it here
    /// writes its current text into DataMap before OnOKBtn hands the prerequisite over.
    /// </summary>
    public override void OnConfirm()
    {
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            var selectedInputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
            if (selectedInputField != null)
            {
                selectedInputField.onEndEdit.Invoke(selectedInputField.text);
            }
        }
        OnOKBtn();
    }
}
