/*
 * Edits knowledge skills for the base game or a mod. A catalog tree is built from the
 * KnowledgeModel catalog map. Its top-level nodes hold EditorKnowledgeRoot catalogs, and each
 * catalog's children hold KnowledgeSkillInfo entries in the order of that catalog's sorted
 * KnowledgeIDList. Clicking a skill node makes it the shared mKnowledgeInfo and copies all of its
 * fields into the widgets. Every later edit writes straight into that object through handlers
 * wired once in Init, and CanEdit guards each one. Book rows tie item infos to a skill through
 * each item's ContainKnowledge string field. Saving is a separate step handed to KnowledgeModel.
 */
using Custom;
using Custom.Distribution;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelEditorKnowledge : PanelBase
{
    /// <summary>
    /// Init gives it the cancel handler and adds the toolbar buttons for new, clone, save current,
    /// save all and delete.
    /// </summary>
    public EditorPanel EditorPanel;

    /// <summary>
    /// Two levels deep: catalog roots at the top and skill entries under them. The handlers rely on
    /// child slot j matching the catalog's KnowledgeIDList[j].
    /// </summary>
    public TreeView CatalogTree;
    /// <summary>
    /// Init sets texts on indices 0, 1 and 2, so the array needs at least three entries.
    /// </summary>
    public ToolTip[] Tooltips;
    /// <summary>
    /// Rows are rebuilt from scratch by UpdatePrerequisiteList, one per prerequisite type that
    /// applies to knowledge skills.
    /// </summary>
    public ItemList mPrerequisiteList;
    /// <summary>
    /// Holds one row per KnowledgeBook of the current skill, rebuilt by UpdateBookList.
    /// </summary>
    public ItemList BookList;
    public InputField TeachLevelInput;
    public InputField BaseFavorInput;
    public InputField FavorFactorInput;
    /// <summary>
    /// The skill being edited. It stays null until a skill node is clicked, and most handlers
    /// dereference it.
    /// </summary>
    private KnowledgeSkillInfo mKnowledgeInfo;
    /// <summary>
    /// Taken from Show's first argument, or 0 when none is given. It feeds ID normalisation, add
    /// and clone, save all, and the book item queries.
    /// </summary>
    private ulong mModID;

    /// <summary>
    /// One-time wiring of buttons and field listeners. It must run before Show, because Show only
    /// rebuilds the tree.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("新建", OnAddSkillBtnClick);
        EditorPanel.CreateButton("复制", OnCloneSkillBtn);
        EditorPanel.CreateButton("保存当前", OnSaveKnowledgeBtn);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtnClick);
        EditorPanel.CreateButton("删除", OnDeleteBtn);

        mPrerequisiteList.Init();
        BookList.Init();
        Tooltips[0].Init(PanelEnum.ToolTip, "请教到100级需要的最低好感");
        Tooltips[1].Init(PanelEnum.ToolTip, "请教的等级每多50级需要的额外好感");
        Tooltips[2].Init(PanelEnum.ToolTip, "·<indent=1em>知识技能可添加学习需要的书籍，设置了书籍列表的技能在游戏中可通过读书提升</indent>\n·<indent=1em>每本书籍必须设置对应的书籍物品、学习等级范围及学习系数，其中学习系数表示学习的效率，数值越大效率越高</indent>\n·<indent=1em>书籍可设置书籍的文本内容，读书时会随机显示</indent>");
        // The ID can't be typed here; new IDs come only through the new and clone dialogs.
        mContainer["IDInputField"].InputField.interactable = false;
        // Moves the selected skill to the catalog named in the field. It creates that catalog when
        // no top-level node has the same text.
        mContainer["CatalogInputField"].SetInputFieldOnEndEdit(value =>
        {
            // A refused edit puts the stored catalog name back into the field.
            if (!CanEdit())
            {
                mContainer["CatalogInputField"].InputField.text = mKnowledgeInfo.Catalog;
                return;
            }
            // An edit that ended by cancel clears the global CanCancel flag. The typed value is
            // still applied below if it differs.
            if (mContainer["CatalogInputField"].InputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            // Empty input or the same catalog name changes nothing in the data.
            if (value.Length > 0 && mKnowledgeInfo.Catalog != value)
            {
                string skillID = mKnowledgeInfo.ID;
                mKnowledgeInfo.Catalog = value;

                // The node's data and its parent root are captured before the node is removed. The
                // selected node must be a skill whose parent is a catalog. The old catalog stays
                // in the tree even if its ID list becomes empty.
                TreeViewData responderData = CatalogTree.GetSelectedNode().Data;
                TreeViewNode parentNode = CatalogTree.GetSelectedNode().Parent;
                EditorKnowledgeRoot oldRoot = parentNode.Data.mContent as EditorKnowledgeRoot;
                oldRoot.KnowledgeIDList.Remove(skillID);
                CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());

                bool sameCatalog = false;
                // The pooled list is filled with the tree's nodes and goes back to the pool when
                // the using block ends.
                using (ListPool<TreeViewNode>.Block(out List<TreeViewNode> _nodeList))
                {
                    CatalogTree.GetChildNodes(_nodeList);
                    foreach (TreeViewNode item in _nodeList)
                    {
                        if (item.Data.mContent.GetText() == value)
                        {
                            sameCatalog = true;

                            EditorKnowledgeRoot newRoot = item.Data.mContent as EditorKnowledgeRoot;
                            newRoot.KnowledgeIDList.Add(skillID);
                            // The data is appended as the last child, then every child slot is
                            // refilled in sorted ID order. For example, a list [a, c] plus b sorts
                            // to [a, b, c], so slots 0, 1 and 2 get a, b and c even though b's
                            // data went in last.
                            responderData.SetParent(item.Data, -1);
                            newRoot.KnowledgeIDList.Sort();
                            for (int j = 0; j < newRoot.KnowledgeIDList.Count; j++)
                            {
                                item.Data.mChildren[j].mContent = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(newRoot.KnowledgeIDList[j]);
                            }
                            CatalogTree.RefreshNode(item);
                            break;
                        }
                    }
                }

                // No catalog matched, so a new root holding only this skill is added at the top
                // level without selecting it.
                if (!sameCatalog)
                {
                    EditorKnowledgeRoot newRoot = new EditorKnowledgeRoot
                    {
                        KnowledgeIDList = new List<string>(),
                        Name = value
                    };
                    newRoot.KnowledgeIDList.Add(skillID);
                    CatalogTree.AddNode(newRoot.Convert(), null, false);
                }
            }
        });
        // Opens the trigger editor with the current mod's Id, or 0 when no mod is in edit. The
        // callback stores the chosen trigger ID and shows its name, which is empty when no trigger
        // is found.
        mContainer["ConditionTriggerBtn"].SetButtonOnClick(() =>
        {
            if (!CanEdit()) return;
            Action<string> _action = triggerID =>
            {
                mKnowledgeInfo.TriggerID = triggerID;
                mContainer["ConditionTriggerBtn"]["Text"].TextMeshProUGUI.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(triggerID)?.TriggerName;
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod != null ? (ulong)ModManager.CurInEditMod.Id : 0, mKnowledgeInfo.TriggerID, _action);
        });
        // Removes the condition trigger and blanks its label.
        mContainer["ClearConditionTriggerBtn"].SetButtonOnClick(() =>
        {
            if (!CanEdit()) return;
            mKnowledgeInfo.TriggerID = null;
            mContainer["ConditionTriggerBtn"]["Text"].TextMeshProUGUI.text = string.Empty;
        });
        mContainer["SkillNameBtn"].SetButtonOnClick(OnSkillNameBtnClick);
        mContainer["SkillDescBtn"].SetButtonOnClick(OnSkillDescBtnClick);
        mContainer["AddBookBtn"].SetButtonOnClick(OnAddBookBtn);
        mPrerequisiteList.Init();
        // Text that doesn't parse becomes 0, and the value is clamped to 0..500. For example,
        // "abc" gives 0 and "800" gives 500. The normalised number is written back into the field.
        TeachLevelInput.onEndEdit.AddListener(value =>
        {
            if (!CanEdit())
            {
                TeachLevelInput.text = mKnowledgeInfo.MaxTeachLevel.ToString();
                return;
            }
            int.TryParse(value, out int num);
            num = Mathf.Clamp(num, 0, 500);
            mKnowledgeInfo.MaxTeachLevel = num;
            TeachLevelInput.text = num.ToString();
        });
        // Same parse-and-clamp pattern as the teach level, with a range of 0..100000.
        BaseFavorInput.onEndEdit.AddListener(value =>
        {
            if (!CanEdit())
            {
                BaseFavorInput.text = mKnowledgeInfo.RequiredFavor.ToString();
                return;
            }
            int.TryParse(value, out int num);
            num = Mathf.Clamp(num, 0, 100000);
            mKnowledgeInfo.RequiredFavor = num;
            BaseFavorInput.text = num.ToString();
        });
        // Same parse-and-clamp pattern, range 0..100000, stored as FavorFactor.
        FavorFactorInput.onEndEdit.AddListener(value =>
        {
            if (!CanEdit())
            {
                FavorFactorInput.text = mKnowledgeInfo.FavorFactor.ToString();
                return;
            }
            int.TryParse(value, out int num);
            num = Mathf.Clamp(num, 0, 100000);
            mKnowledgeInfo.FavorFactor = num;
            FavorFactorInput.text = num.ToString();
        });
        // Clicking a catalog node hides the detail area. Clicking a skill node makes it current
        // and refills every widget from it.
        CatalogTree.onClick.AddListener(treeViewData =>
        {
            if (treeViewData.mContent is EditorKnowledgeRoot)
            {
                mContainer["KnowledgeInfoRoot"].Active = false;
            }
            else if (treeViewData.mContent is KnowledgeSkillInfo martialInfo)
            {
                mContainer["KnowledgeInfoRoot"].Active = true;
                mKnowledgeInfo = martialInfo;
                UpdateMartialInfo();
            }
        });
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// args[0] has to be a boxed ulong, because unboxing any other type throws. The tree is rebuilt
    /// on each Show.
    /// </summary>
    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        UpdateCatalogList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    /// <summary>
    /// Clears the tree and rebuilds it from the catalog map. Because the map is a SortedDictionary,
    /// catalogs appear in key order.
    /// </summary>
    private void UpdateCatalogList()
    {
        CatalogTree.ResetTree();
        using (ListPool<TreeViewData>.Block(out List<TreeViewData> _treeViewDataList))
        {
            SortedDictionary<string, EditorKnowledgeRoot> _catalogMap = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetCatalogMap();
            foreach (KeyValuePair<string, EditorKnowledgeRoot> item in _catalogMap)
            {
                TreeViewData _data = item.Value.Convert();
                _treeViewDataList.Add(_data);
            }

            CatalogTree.Show(_treeViewDataList, true);
        }
    }

    /// <summary>
    /// Copies every field of mKnowledgeInfo into the widgets and rebuilds both lists.
    /// mKnowledgeInfo must not be null, since the first line dereferences it.
    /// </summary>
    public void UpdateMartialInfo()
    {
        mContainer["IDInputField"].InputField.text = mKnowledgeInfo.ID;
        mContainer["CatalogInputField"].InputField.text = mKnowledgeInfo.Catalog;
        mContainer["SkillNameBtn"]["Text"].Text.text = mKnowledgeInfo.GetName();
        mContainer["SkillDescBtn"]["Text"].Text.text = mKnowledgeInfo.GetDesc();
        mContainer["ConditionTriggerBtn"]["Text"].TextMeshProUGUI.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(mKnowledgeInfo?.TriggerID)?.TriggerName;
        TeachLevelInput.text = mKnowledgeInfo.MaxTeachLevel.ToString();
        FavorFactorInput.text = mKnowledgeInfo.FavorFactor.ToString();
        BaseFavorInput.text = mKnowledgeInfo.RequiredFavor.ToString();
        UpdatePrerequisiteList();
        UpdateBookList();
    }

    /// <summary>
    /// Rebuilds the prerequisite rows. Each row shows whether the current skill has an entry for
    /// that type and offers edit and remove buttons.
    /// </summary>
    private void UpdatePrerequisiteList()
    {
        mPrerequisiteList.Clear();

        // This loop walks every enum value from KnowledgeLimit to KnowledgeLevel, so it relies on those
        // values being contiguous. Only values flagged "knowledge" or "all" get a row.
        for (PrerequisiteType i = PrerequisiteType.KnowledgeLimit; i <= PrerequisiteType.KnowledgeLevel; i++)
        {
            string custom = i.GetCustomFlag();
            if (custom == "knowledge" || custom == "all")
            {
                // The for-loop variable is shared across iterations, so copies are taken for the
                // lambdas below. If they captured i, every row would see the value it has after
                // the loop ends.
                PrerequisiteType prerequisiteType = i;
                string key = i.ToString();
                TransformContainer prerequisiteContainer = mContainer[mPrerequisiteList.InstantiateItem()];
                prerequisiteContainer["Type"].Text.text = i.ToChinese();
                prerequisiteContainer["tooltip"].ToolTip.Init(PanelEnum.ToolTip, i.GetCustomTooltip());

                // Holds the prerequisite found when the row is built. The edit button passes this
                // value to the prerequisite editor.
                SkillPrerequisite _prerequisite = null;
                if (mKnowledgeInfo.PrerequisiteMap != null && mKnowledgeInfo.PrerequisiteMap.TryGetValue(key, out _prerequisite))
                {
                    prerequisiteContainer["Name"].Text.text = "已设置";
                }
                else
                {
                    prerequisiteContainer["Name"].Text.text = "未设置";
                }

                // Removes this type's prerequisite and rebuilds the rows so the status text
                // updates.
                prerequisiteContainer["RemoveBtn"].SetButtonOnClick(() =>
                {
                    if (!CanEdit()) return;
                    mKnowledgeInfo.RemovePrerequisite(key);
                    UpdatePrerequisiteList();
                });

                prerequisiteContainer["Button"].SetButtonOnClick(() =>
                {
                    if (!CanEdit()) return;
                    // An empty DataMap from the editor removes the entry instead of storing it.
                    // The map is created only when the first entry is stored.
                    Action<SkillPrerequisite> _prerequisiteCallback = prerequisite =>
                    {
                        if (prerequisite.DataMap.Count > 0)
                        {
                            if (mKnowledgeInfo.PrerequisiteMap == null)
                            {
                                mKnowledgeInfo.PrerequisiteMap = new Dictionary<string, SkillPrerequisite>();
                            }
                            mKnowledgeInfo.PrerequisiteMap[key] = prerequisite;
                        }
                        else
                        {
                            mKnowledgeInfo.RemovePrerequisite(key);
                        }
                        UpdatePrerequisiteList();
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorPrerequisite, prerequisiteType, _prerequisite, _prerequisiteCallback);
                });
            }
        }
    }

    /// <summary>
    /// Works only with a node selected. It asks for an ID, normalises it with the mod ID, and
    /// refuses with a prompt when a skill with that ID already exists.
    /// </summary>
    public void OnAddSkillBtnClick()
    {
        TreeViewNode _treeViewNode = CatalogTree.GetSelectedNode();
        if (_treeViewNode != null)
        {
            Action<string> _valueCallback = newID =>
            {
                newID = Util.CheckInfoID(newID, mModID);
                KnowledgeSkillInfo _result = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(newID);
                if (_result == null)
                {
                    KnowledgeSkillInfo martialInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.AddKnowledgeInfo(newID, mModID);
                    TreeViewNode parent;
                    // A selected catalog node is used as the parent. A selected skill node
                    // contributes its own catalog.
                    if (_treeViewNode.Parent == null)
                    {
                        parent = _treeViewNode;
                    }
                    else
                    {
                        parent = _treeViewNode.Parent;
                    }
                    // When the parent holds a catalog root, the new ID joins its sorted list and
                    // the skill takes the catalog's name.
                    if (parent.Data.mContent is EditorKnowledgeRoot catalogNode)
                    {
                        catalogNode.KnowledgeIDList.Add(newID);
                        catalogNode.KnowledgeIDList.Sort();
                        martialInfo.Catalog = catalogNode.Name;
                    }
                    // The new node is added under the parent and selected, so it becomes the
                    // current skill.
                    CatalogTree.AddNode(martialInfo.Convert(), parent, true);
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = "已存在相同ID的知识技能",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes
                    });
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, _valueCallback));
        }
    }

    /// <summary>
    /// Copies the current skill under a new ID, suggesting the current ID as a starting point. The
    /// copy goes into the catalog at its sorted position and is selected afterwards.
    /// </summary>
    public void OnCloneSkillBtn()
    {
        if (mKnowledgeInfo != null)
        {
            Action<string> _valueCallback = newID =>
            {
                newID = Util.CheckInfoID(newID, mModID);
                KnowledgeSkillInfo _result = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(newID);
                if (_result == null)
                {
                    KnowledgeSkillInfo martialInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.CloneKnowledgeInfo(mKnowledgeInfo, newID, mModID);
                    // With a skill node selected its parent is used as the catalog; a selected
                    // catalog node is used directly.
                    TreeViewNode catalogNode = CatalogTree.GetSelectedNode().Parent;
                    if (catalogNode == null)
                    {
                        catalogNode = CatalogTree.GetSelectedNode();
                    }

                    // idx is the copy's slot after sorting. For example, cloning into [k1, k3] as
                    // k2 gives idx 1. The toggle at that child index then selects the copy. If the
                    // node holds no catalog root, idx stays 0.
                    int idx = 0;
                    if (catalogNode.Data.mContent is EditorKnowledgeRoot root)
                    {
                        root.KnowledgeIDList.Add(newID);
                        root.KnowledgeIDList.Sort();
                        // Same append-then-refill step as the catalog move, so child slots follow
                        // the sorted ID list.
                        martialInfo.Convert().SetParent(catalogNode.Data, -1);
                        for (int j = 0; j < root.KnowledgeIDList.Count; j++)
                        {
                            catalogNode.Data.mChildren[j].mContent = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(root.KnowledgeIDList[j]);
                        }
                        martialInfo.Catalog = root.Name;
                        idx = root.KnowledgeIDList.IndexOf(martialInfo.ID);
                    }
                    CatalogTree.RefreshNode(catalogNode);
                    TreeViewNode martialNode = CatalogTree.GetChildNode(catalogNode.transform, idx);
                    martialNode.mContentToggle.isOn = true;
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = "已存在相同ID的知识技能",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes
                    });
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mKnowledgeInfo.ID, TMP_InputField.LineType.MultiLineSubmit, _valueCallback));
        }
    }

    /// <summary>
    /// Writes the name into the skill's language data under "Name". It then updates the button and
    /// the tree label of the selected node.
    /// </summary>
    public void OnSkillNameBtnClick()
    {
        if (!CanEdit()) return;
        if (mKnowledgeInfo != null)
        {
            Action<string> _valueCallback = value =>
            {
                mKnowledgeInfo.GetLanguageData().SetText("Name", value);
                mContainer["SkillNameBtn"]["Text"].Text.text = mKnowledgeInfo.GetName();
                CatalogTree.UpdateSelectedNodeText();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mKnowledgeInfo.GetName(), _valueCallback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Writes the description under "Desc" in the language data and refreshes the button text.
    /// </summary>
    public void OnSkillDescBtnClick()
    {
        if (!CanEdit()) return;
        if (mKnowledgeInfo != null)
        {
            Action<string> _valueCallback = value =>
            {
                mKnowledgeInfo.GetLanguageData().SetText("Desc", value);
                mContainer["SkillDescBtn"]["Text"].Text.text = mKnowledgeInfo.GetDesc();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mKnowledgeInfo.GetDesc(), _valueCallback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Saves only the current skill. It doesn't go through CanEdit.
    /// </summary>
    private void OnSaveKnowledgeBtn()
    {
        SingletonMonoBehaviour<KnowledgeModel>.Instance.SaveKnowledgeInfo(mKnowledgeInfo);
    }

    /// <summary>
    /// Saves every knowledge skill for the current mod ID.
    /// </summary>
    public void OnSaveAllBtnClick()
    {
        SingletonMonoBehaviour<KnowledgeModel>.Instance.SaveAllKnowledgeInfo(mModID);
    }

    /// <summary>
    /// Deletes only a selected skill node, since a catalog node has no parent. When a mod is open
    /// (mModID &gt; 0), base-game skills are silently ignored.
    /// </summary>
    private void OnDeleteBtn()
    {
        if (!CanEdit()) return;
        if (mKnowledgeInfo != null && CatalogTree.GetSelectedNode().Parent != null)
        {
            if (mModID > 0 && mKnowledgeInfo.ModID == 0)
            {
                return;
            }
            // Runs after confirmation and reads the selected node at that moment. It clears the
            // model entry, removes the ID from the catalog list and drops the tree node.
            Action<bool> _action = confirm =>
            {
                if (confirm)
                {
                    SingletonMonoBehaviour<KnowledgeModel>.Instance.SetKnowledgeID(mKnowledgeInfo.ID, null);
                    (CatalogTree.GetSelectedNode().Parent.Data.mContent as EditorKnowledgeRoot).KnowledgeIDList.Remove(mKnowledgeInfo.ID);
                    CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());
                }
            };
            string content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mKnowledgeInfo.ID);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = content,
                Callback = _action,
                Buttons = PromptButton.Ok | PromptButton.Cancel
            });
        }
    }

    /// <summary>
    /// With no current mod every edit is allowed. Otherwise a skill whose ModID is 0 is refused
    /// with a prompt. It returns true when no skill is selected.
    /// </summary>
    private bool CanEdit()
    {
        if (ModManager.CurModID == 0)
        {
            return true;
        }
        if (mKnowledgeInfo != null && mKnowledgeInfo.ModID == 0)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Buttons = PromptButton.Yes,
                Content = "无法编辑游戏自带数据",
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Lets the user pick up to 10 knowledge-book items of the current mod and adds each one to the
    /// current skill as a book. The default level range is 0..50 with factor 1.
    /// </summary>
    private void OnAddBookBtn()
    {
        if (!CanEdit()) return;
        Action<List<string>> _itemCallback = itemInfoIDs =>
        {
            StringBuilder _sb = Util.GetStringBuilder();

            foreach (string itemInfoID in itemInfoIDs)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
                {
                    // The item's ContainKnowledge field names the skill that claims it. The item
                    // is taken unless that skill still lists it. Choosing a book the current skill
                    // already has is rejected the same way, and the message names the current
                    // skill.
                    itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string skillID);
                    KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(skillID);

                    if (knowledgeInfo == null || !knowledgeInfo.ContainBookInfoID(itemInfoID))
                    {
                        // The item is marked as belonging to this skill. The books list is created
                        // on the first add.
                        itemInfo.SetStringField(ItemInfoStringField.ContainKnowledge, mKnowledgeInfo.ID);
                        if (mKnowledgeInfo.KnowledgeBooks == null)
                        {
                            mKnowledgeInfo.KnowledgeBooks = new List<KnowledgeBook>();
                        }
                        mKnowledgeInfo.KnowledgeBooks.Add(new KnowledgeBook
                        {
                            InfoID = itemInfoID,
                            MinLvl = 0,
                            MaxLvl = 50,
                            Factor = 1
                        });
                    }
                    else
                    {
                        // Refused items are collected into one message shown after all items are
                        // handled, instead of one prompt each.
                        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo bookInfo);
                        _sb.AppendLine(Singleton<LocalizationManager>.Instance.Format("{0}已在<color=#ffff00>{1}</color>的书籍列表中", bookInfo.GetText("Name"), knowledgeInfo.GetName()));
                    }
                }
            }
            UpdateBookList();
            if (_sb.Length > 0)
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Message, "提示", _sb.ToString());
            }
            // The pooled StringBuilder is returned to the pool once the message has been read.
            Util.RecycleStringBuiler(_sb);
        };
        using (ListPool<ItemInfo>.Block(out List<ItemInfo> _itemInfoList))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListBySubType((int)ItemSubType.KnowledgeBook, _itemInfoList, mModID);
            // With no knowledge-book items for the mod, a prompt appears and no selector opens.
            if (_itemInfoList.Count == 0)
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = "没有可添加的书籍，请先去添加书籍物品。",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                });
                return;
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, _itemInfoList, 10, _itemCallback);
        }
    }

    /// <summary>
    /// Rebuilds one row per book. Each row's handlers capture that row's bookInfo and container,
    /// and C# gives foreach a fresh variable per iteration.
    /// </summary>
    private void UpdateBookList()
    {
        BookList.Clear();
        if (mKnowledgeInfo.KnowledgeBooks != null)
        {
            foreach (KnowledgeBook bookInfo in mKnowledgeInfo.KnowledgeBooks)
            {
                TransformContainer _container = mContainer[BookList.InstantiateItem()];
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(bookInfo.InfoID, out ItemInfo itemInfo))
                {
                    _container["BookInfoIDBtn"]["Text"].Text.text = itemInfo.GetText("Name");
                }
                else
                {
                    _container["BookInfoIDBtn"]["Text"].Text.text = string.Empty;
                }
                _container["MinLevelInput"].InputField.text = bookInfo.MinLvl.ToString();
                _container["MaxLevelInput"].InputField.text = bookInfo.MaxLvl.ToString();
                _container["FactorInput"].InputField.text = bookInfo.Factor.ToString();
                _container["RemoveBookBtn"].SetButtonOnClick(() =>
                {
                    if (!CanEdit()) return;
                    // Removing the last book sets the list to null rather than leaving it empty,
                    // which matches the null checks in the add path and in this method.
                    if (mKnowledgeInfo.KnowledgeBooks.Count == 1)
                    {
                        mKnowledgeInfo.KnowledgeBooks = null;
                    }
                    else
                    {
                        mKnowledgeInfo.KnowledgeBooks.Remove(bookInfo);
                    }

                    // The language data keeps an entry keyed by the book's item ID. It is dropped
                    // here, and the map is set to null once it is empty.
                    if (mKnowledgeInfo.GetLanguageData().ChildMap != null)
                    {
                        mKnowledgeInfo.GetLanguageData().ChildMap.Remove(bookInfo.InfoID);
                        if (mKnowledgeInfo.GetLanguageData().ChildMap.Count == 0)
                        {
                            mKnowledgeInfo.GetLanguageData().ChildMap = null;
                        }
                    }

                    // The item no longer names this skill in its ContainKnowledge field.
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(bookInfo.InfoID, out ItemInfo itemInfo))
                    {
                        itemInfo.RemoveStringField(ItemInfoStringField.ContainKnowledge);
                    }
                    UpdateBookList();
                });
                // Opens an empty text editor. The new text is stored through AddBookContent, and
                // only this row's text list is refreshed.
                _container["AddBookTextBtn"].SetButtonOnClick(() =>
                {
                    if (!CanEdit()) return;
                    Action<string> _valueCallback = value =>
                    {
                        mKnowledgeInfo.AddBookContent(bookInfo, value);
                        UpdateBookTextList(_container, bookInfo);
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(null, _valueCallback, TMP_InputField.LineType.MultiLineSubmit));
                });
                // Replaces this row's book item with a single picked item. The same ownership
                // check as in OnAddBookBtn applies, and a refused item leaves bookInfo unchanged.
                _container["BookInfoIDBtn"].SetButtonOnClick(() =>
                {
                    if (!CanEdit()) return;
                    Action<List<string>> _itemCallback = itemInfoIDs =>
                    {
                        string itemInfoID = itemInfoIDs[0];
                        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
                        {
                            itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string skillID);
                            KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(skillID);

                            if (knowledgeInfo == null || !knowledgeInfo.ContainBookInfoID(itemInfoID))
                            {
                                bookInfo.InfoID = itemInfoID;
                                itemInfo.SetStringField(ItemInfoStringField.ContainKnowledge, mKnowledgeInfo.ID);
                                _container["BookInfoIDBtn"]["Text"].Text.text = itemInfo.GetText("Name");
                            }
                            else
                            {
                                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                                {
                                    Content = Singleton<LocalizationManager>.Instance.Format("此书籍已在<color=#ffff00>{0}</color>的书籍列表中，无法设置，若要设置，请先前去删除。", knowledgeInfo.GetName()),
                                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                                    Buttons = PromptButton.Yes
                                });
                            }
                        }
                        else
                        {
                            // The picked ID matches no item info, so the label is blanked and the
                            // book is left alone.
                            _container["BookInfoIDBtn"]["Text"].Text.text = string.Empty;
                        }
                    };
                    using (ListPool<ItemInfo>.Block(out List<ItemInfo> _itemInfoList))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListBySubType((int)ItemSubType.KnowledgeBook, _itemInfoList, mModID);
                        if (_itemInfoList.Count == 0)
                        {
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                            {
                                Content = "没有可添加的书籍，请先去添加书籍物品。",
                                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                                Buttons = PromptButton.Yes
                            });
                            return;
                        }
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, _itemInfoList, 1, _itemCallback);
                    }
                });
                // Clamps to 0..500 and keeps min at or below max by raising max when needed. For
                // example, with 0..50, entering 80 makes both 80.
                _container["MinLevelInput"].SetInputFieldOnEndEdit(value =>
                {
                    if (!CanEdit())
                    {
                        _container["MinLevelInput"].InputField.text = bookInfo.MinLvl.ToString();
                        return;
                    }
                    int.TryParse(value, out int num);
                    num = Mathf.Clamp(num, 0, 500);
                    if (bookInfo.MaxLvl < num)
                    {
                        bookInfo.MaxLvl = num;
                        _container["MaxLevelInput"].InputField.text = bookInfo.MaxLvl.ToString();
                    }
                    bookInfo.MinLvl = num;
                    _container["MinLevelInput"].InputField.text = num.ToString();
                });
                // Clamps to 0..500 and lowers min when needed. For example, with 30..50, entering
                // 10 makes both 10.
                _container["MaxLevelInput"].SetInputFieldOnEndEdit(value =>
                {
                    if (!CanEdit())
                    {
                        _container["MaxLevelInput"].InputField.text = bookInfo.MaxLvl.ToString();
                        return;
                    }
                    int.TryParse(value, out int num);
                    num = Mathf.Clamp(num, 0, 500);
                    if (bookInfo.MinLvl > num)
                    {
                        bookInfo.MinLvl = num;
                        _container["MinLevelInput"].InputField.text = bookInfo.MinLvl.ToString();
                    }
                    bookInfo.MaxLvl = num;
                    _container["MaxLevelInput"].InputField.text = num.ToString();
                });
                // Text that doesn't parse becomes 0, which the clamp turns into 0.001. The factor
                // never leaves 0.001..10, and float.TryParse reads the text with the current
                // culture.
                _container["FactorInput"].SetInputFieldOnEndEdit(value =>
                {
                    if (!CanEdit())
                    {
                        _container["FactorInput"].InputField.text = bookInfo.Factor.ToString();
                        return;
                    }
                    float.TryParse(value, out float num);
                    num = Mathf.Clamp(num, 0.001f, 10);
                    bookInfo.Factor = num;
                    _container["FactorInput"].InputField.text = num.ToString();
                });
                // The first build of a row registers the item renderer for its text list.
                UpdateBookTextList(_container, bookInfo, true);
            }
        }
    }

    /// <summary>
    /// With init true, the renderer callback is registered. Otherwise the list is cleared and then
    /// repopulated through the callback already registered. The row count is the number of
    /// ContentTexts, or 0 when the list is null.
    /// </summary>
    private void UpdateBookTextList(TransformContainer container, KnowledgeBook bookInfo, bool init = false)
    {
        ItemList _itemList = container["ItemList"].ItemList;
        if (init)
        {
            _itemList.Init((transform, index) =>
            {
                UpdateBookTextItem(container, container[transform], index, bookInfo);
            });
        }
        else
        {
            _itemList.Clear();
        }
        _itemList.SetDynamicTotalCount(bookInfo.ContentTexts != null ? bookInfo.ContentTexts.Count : 0);
    }

    /// <summary>
    /// Fills one text row. ContentTexts[index] is a key that GetBookContent resolves against the
    /// book's item ID. Removing by index refreshes the whole text list, while editing writes
    /// through SetBookContent and updates only this label.
    /// </summary>
    private void UpdateBookTextItem(TransformContainer bookItemContainer, TransformContainer textContainer, int index, KnowledgeBook bookInfo)
    {
        textContainer["TextBtn"]["Text"].Text.text = mKnowledgeInfo.GetBookContent(bookInfo.InfoID, bookInfo.ContentTexts[index]);
        textContainer["RemoveBtn"].SetButtonOnClick(() =>
        {
            if (!CanEdit()) return;
            mKnowledgeInfo.RemoveBookContent(bookInfo, index);
            UpdateBookTextList(bookItemContainer, bookInfo);
        });
        textContainer["TextBtn"].SetButtonOnClick(() =>
        {
            if (!CanEdit()) return;
            Action<string> _valueCallback = value =>
            {
                mKnowledgeInfo.SetBookContent(bookInfo.InfoID, bookInfo.ContentTexts[index], value);
                textContainer["TextBtn"]["Text"].Text.text = value;
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mKnowledgeInfo.GetBookContent(bookInfo.InfoID, bookInfo.ContentTexts[index]), _valueCallback, TMP_InputField.LineType.MultiLineSubmit));
        });
    }
}
