/*
 * Edits poison effects. A tree lists them grouped by catalog, the selected effect is loaded into
 * the input fields, and each edit is written straight back to that PoisonEffect object, which
 * comes from the PoisonModel singleton. Init wires every listener once. Show then takes an
 * optional confirm callback and an ID to preselect, and rebuilds the tree. The shared field
 * mPoisonEffect is set by tree clicks, and the listeners act on it. Tree edits (catalog change, ID
 * change, add, duplicate) keep each catalog root's EffectIDList sorted and reassign that root's
 * child contents in list order. Icons are drawn by a separate prefab camera and saved as PNG
 * files.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Custom;
using Custom.Distribution;
using TMPro;
using System.Collections;

public class PanelEditorPoisonEffect : PanelBase
{
    /// <summary>
    /// Filled in Init in enum order, in step with the dropdown options, so option i means
    /// PoisonTriggerTypes[i]. IndexOf maps an enum value back to its dropdown index.
    /// </summary>
    List<PoisonTriggerType> PoisonTriggerTypes = new List<PoisonTriggerType>();
    /// <summary>
    /// Same index mapping as PoisonTriggerTypes, but for EffectDropdown and PoisonEffectType.
    /// </summary>
    List<PoisonEffectType> PoisonEffectTypes = new List<PoisonEffectType>();

    //基础
    public EditorPanel          EditorPanel;
    public TreeView             CatalogTree;
    public InputField           IDInput, NameInput, CatalogInput, ValueInput, AddProgressInput;
    public InputField           EffectValueInput, PropertyValueInput;//效果数值输入
    public Text                 EffectDescText, DeadDescText;
    public TMP_InputField       IconNameInputField, TextureNameInputField;
    public Image                CurrentImage;

    public Dropdown             TriggerDropdown, EffectDropdown;
    
    public Toggle               DeadlyToggle, SkillEffectToggle, ProgressEffectToggle;
    
    /// <summary>
    /// The icon prefab camera's target texture. OnCreateIconBtn reads its pixels to build the PNG.
    /// </summary>
    RenderTexture               mRenderTex;
    /// <summary>
    /// The instantiated icon prefab. Its children "Camera", "Name" and "Image" are looked up by
    /// name; it is shown in Show and hidden in Hide.
    /// </summary>
    TransformContainer          IconContainer;
    /// <summary>
    /// The effect picked in the tree, or null when a catalog node is picked. The input listeners
    /// write into this object.
    /// </summary>
    PoisonEffect                mPoisonEffect = null;
    /// <summary>
    /// Target folder for icons saved while no mod is being edited (CurModID == 0).
    /// </summary>
    string                      PngPath;
    /// <summary>
    /// Set from Show's first argument. When it is non-null the OK button is shown and OnConfirm
    /// hands it the selected effect's ID.
    /// </summary>
    System.Action<string>       mCallback = null;

    /// <summary>
    /// Runs once to wire buttons, input listeners and dropdown options. Show and Hide only swap the
    /// callback and reload the tree.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);

        EditorPanel.CreateButton("添加", OnAddEffectBtnClick);
        EditorPanel.CreateButton("复制", OnDuplicateBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteEffectBtn);

        // Built under Application.dataPath, so icons created for the base game are written into
        // the project's Resources tree.
        PngPath = Application.dataPath + "/Resources/ForAssetBundles/Game/Modifiers/ModifierPNG/";

        // The prefab is rendered by its own camera. Keeping its targetTexture lets OnCreateIconBtn
        // read whatever that camera draws: the label and background set by the buttons below.
        GameObject go = ResourcesManager.Instance.GetInstance("ModifierIconRoot.prefab", string.Empty) as GameObject;
        IconContainer = new TransformContainer(go.transform);
        mRenderTex = IconContainer["Camera"].GetComponent<Camera>().targetTexture;

        // The name always gets a ".png" suffix and passes through CheckInfoID with the current mod
        // ID before being echoed back, so "skull" becomes "skull.png" first. The effect's
        // TextureName is only set here when CurModID is 0; in a mod it is set through
        // OnSelectIconBtn.
        TextureNameInputField.onEndEdit.AddListener((string fileName) =>
        {
            // A canceled edit clears GameTempValue.CanCancel. Every input listener in this panel
            // repeats this step.
            if (TextureNameInputField.wasCanceled) GameTempValue.CanCancel = false;
            if (fileName.EndsWith(".png") == false)
            {
                fileName += ".png";
            }
            fileName = fileName.CheckInfoID(ModManager.CurModID);
            TextureNameInputField.text = fileName;
            if (ModManager.CurModID == 0)
            {
                if (mPoisonEffect != null)
                {
                    mPoisonEffect.TextureName = fileName;
                    UpdateTexture();
                }
            }
        });
        IconNameInputField.onEndEdit.AddListener((string value) =>
        {
            if (IconNameInputField.wasCanceled) GameTempValue.CanCancel = false;
            // Changes the label on the icon prefab, which the icon camera renders into mRenderTex.
            IconContainer["Name"].TextMeshProUGUI.text = value;
        });

        mContainer["CraeteIconBtn"].SetButtonOnClick(OnCreateIconBtn);
        mContainer["SelectIconBtn"].SetButtonOnClick(OnSelectIconBtn);
        // Opens the color picker starting at red. The returned HTML color string tints the icon
        // background; the next button does the same for the label text.
        mContainer["BgColorBtn"].SetButtonOnClick(() =>
        {
            System.Action<string> selectCallback = (htmlString) =>
            {
                Color color;
                ColorUtility.TryParseHtmlString(htmlString, out color);
                IconContainer["Image"].Image.color = color;
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectColor, "#FF0000", selectCallback);
        });
        mContainer["TextColorBtn"].SetButtonOnClick(() =>
        {
            System.Action<string> selectCallback = (htmlString) =>
            {
                Color color;
                ColorUtility.TryParseHtmlString(htmlString, out color);
                IconContainer["Name"].TextMeshProUGUI.color = color;
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectColor, "#FF0000", selectCallback);
        });

        // Only effect nodes show the info and effect sections and become mPoisonEffect. Catalog
        // nodes clear the selection and hide both sections.
        CatalogTree.onClick.AddListener((TreeViewData treeViewData) =>
        {
            if (treeViewData.mContent is PoisonEffect poisonEffect)
            {
                mContainer["BaiscInfoRoot"].Active = true;
                mContainer["EffectRoot"].Active = true;
                mPoisonEffect = poisonEffect;
                ShowPoisonEffectInfo();
            }
            else
            {
                mPoisonEffect = null;
                mContainer["BaiscInfoRoot"].Active = false;
                mContainer["EffectRoot"].Active = false;
            }
        });
        //基础
        IDInput.interactable = false;
        IDInput.onEndEdit.AddListener(OnIDInputFieldEndEdit);
        // Empty or unchanged input restores the stored name. A new name is stored and the selected
        // tree label is refreshed.
        NameInput.onEndEdit.AddListener((string value) =>
        {
            if (NameInput.wasCanceled) GameTempValue.CanCancel = false;
            if (value.Length > 0 && mPoisonEffect.GetText("Name") != value)
            {
                mPoisonEffect.SetText("Name", value);
                CatalogTree.UpdateSelectedNodeText();
            }
            else
                NameInput.text = mPoisonEffect.GetText("Name");
        });
        // Changing the catalog moves the effect. It is taken out of its old root's EffectIDList
        // and the tree, then added to the top-level root whose text matches the new name, or to a
        // new root holding only this ID.
        CatalogInput.onEndEdit.AddListener((string value) =>
        {
            if (CatalogInput.wasCanceled) GameTempValue.CanCancel = false;
            if (value.Length > 0 && mPoisonEffect.GetText("Catalog") != value)
            {
                // The ID and the node's TreeViewData are captured before the node is removed, so
                // the same data object can be reparented below.
                string id = mPoisonEffect.ID;
                mPoisonEffect.SetText("Catalog", value);

                TreeViewData data = CatalogTree.GetSelectedNode().Data;
                TreeViewNode parent = CatalogTree.GetSelectedNode().Parent;
                EditorPoisonEffectRoot root = parent.Data.mContent as EditorPoisonEffectRoot;
                root.EffectIDList.Remove(id);
                CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());

                bool isAdd = false;
                // GetChildNodes without a parent argument gives the top-level catalog nodes to
                // match the name against.
                using (ListPool<TreeViewNode>.Block(out var nodeList))
                {
                    CatalogTree.GetChildNodes(nodeList);
                    foreach (TreeViewNode node in nodeList)
                    {
                        if (node.Data.mContent.GetText() == value)
                        {
                            isAdd = true;

                            root = node.Data.mContent as EditorPoisonEffectRoot;
                            root.EffectIDList.Add(id);

                            data.SetParent(node.Data);

                            // After sorting, child i of the catalog is given the effect for
                            // EffectIDList[i], so tree order follows the sort. This relies on the
                            // child count equaling the list count.
                            root.EffectIDList.Sort(SingletonMonoBehaviour<PoisonModel>.Instance.SortEffectList);
                            for (int i = 0; i < root.EffectIDList.Count; i++)
                            {
                                node.Data.mChildren[i].mContent = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(root.EffectIDList[i]);
                            }

                            CatalogTree.RefreshNode(node);
                            break;
                        }
                    }
                }

                // No catalog with that name exists: a new root is created holding only this ID and
                // added to the tree.
                if (!isAdd)
                {
                    EditorPoisonEffectRoot poisonEffectRoot = new EditorPoisonEffectRoot();
                    poisonEffectRoot.EffectIDList = new List<string>();
                    poisonEffectRoot.Name = value;
                    poisonEffectRoot.EffectIDList.Add(id);
                    CatalogTree.AddNode(poisonEffectRoot.Convert());
                }
            }
            else
            {
                CatalogInput.text = mPoisonEffect.GetText("Catalog");
            }
        });
        // Text that does not parse gives 0, and the clamp turns it into 1. For example, "0"
        // becomes 1 and "250000" becomes 100000; the clamped value is echoed back.
        ValueInput.onEndEdit.AddListener((string text) =>
        {
            if (ValueInput.wasCanceled) GameTempValue.CanCancel = false;
            if (mPoisonEffect != null)
            {
                int value;
                int.TryParse(text, out value);
                value = Mathf.Clamp(value, 1, 100000);
                ValueInput.text = value.ToString();
                mPoisonEffect.Value = value;
            }
        });
        // AddProgress uses the same parse and clamp range as Value: 1 to 100000.
        AddProgressInput.onEndEdit.AddListener((string value) =>
        {
            if (AddProgressInput.wasCanceled) GameTempValue.CanCancel = false;
            if (mPoisonEffect != null)
            {
                int result;
                int.TryParse(value, out result);
                result = Mathf.Clamp(result, 1, 100000);
                AddProgressInput.text = result.ToString();
                mPoisonEffect.AddProgress = result;
            }
        });
        // The sign is forced by ValidatePropertyValue, then the value is stored as a string in the
        // VariableValue. For example, "5" on a property without the Negative flag becomes "-1".
        PropertyValueInput.onEndEdit.AddListener((string value) =>
        {
            if (PropertyValueInput.wasCanceled) GameTempValue.CanCancel = false;
            int amount;
            int.TryParse(value, out amount);
            amount = ValidatePropertyValue(amount);
            mPoisonEffect.EffectProperty.Value.value = amount.ToString();
            PropertyValueInput.text = mPoisonEffect.EffectProperty.Value.value;
        });
        // Minimum 1 with no upper bound: "-3" and unparsable text both become 1.
        EffectValueInput.onEndEdit.AddListener((string value) =>
        {
            if (EffectValueInput.wasCanceled) GameTempValue.CanCancel = false;
            int result;
            int.TryParse(value, out result);
            result = Mathf.Clamp(result, 1, int.MaxValue);
            mPoisonEffect.BaseEffectValue = result;
            EffectValueInput.text = result.ToString();
        });

        // The OK button is only active when Show received a callback.
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        //毒性文本
        mContainer["EffectDescRoot"]["DescBtn"].SetButtonOnClick(() =>
        {
            if (mPoisonEffect != null)
            {
                System.Action<string> clickCallback = (string value) =>
                {
                    mPoisonEffect.SetText("EffectDesc", value);
                    EffectDescText.text = value;
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mPoisonEffect.GetText("EffectDesc"), clickCallback, TMP_InputField.LineType.MultiLineSubmit));
            }
        });
        mContainer["DeadDescRoot"]["DescBtn"].SetButtonOnClick(() =>
        {
            if (mPoisonEffect != null)
            {
                System.Action<string> clickCallback = (string value) =>
                {
                    mPoisonEffect.SetText("DeadDesc", value);
                    DeadDescText.text = value;
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mPoisonEffect.GetText("DeadDesc"), clickCallback, TMP_InputField.LineType.MultiLineSubmit));
            }
        });
        // The enum editor returns an int, which is cast back to CharacterPropertyType.
        // UpdateEffectRoot then re-validates the value's sign for the new property.
        mContainer["PropertyBtn"].SetButtonOnClick(() =>
        {
            //属性
            System.Action<int> clickCallback = (int value) =>
            {
                mPoisonEffect.EffectProperty.property = (CharacterPropertyType)value;
                UpdateEffectRoot();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(CharacterPropertyType), clickCallback);
        });

        //触发条件
        TriggerDropdown.options.Clear();
        System.Array values = System.Enum.GetValues(typeof(PoisonTriggerType));
        var sb = Util.GetStringBuilder();
        sb.AppendLine("所有毒性在战斗外每一个时辰都会发作一次。");
        foreach (PoisonTriggerType trigger in values)
        {
            PoisonTriggerTypes.Add(trigger);
            TriggerDropdown.options.Add(new Dropdown.OptionData(trigger.ToChinese()));
            sb.AppendLine(Singleton<LocalizationManager>.Instance.Format("·<indent=1em><color=#ffff00>{0}</color>：{1}</indent>", trigger.ToChinese(), trigger.GetCustomTooltip()));
        }
        mContainer["TriggerType"]["tooltip"].ToolTip.Init(PanelEnum.ToolTip, sb.ToString());
        // The pooled builder is handed back only after its text has been passed to the tooltip.
        Util.RecycleStringBuiler(sb);

        // Trigger None forces effect type None and locks the effect dropdown. OnCostMP does not
        // allow ReduceMP, so that pair is reset to None. Setting EffectDropdown.value to a
        // different index fires its listener, which runs UpdateEffectRoot.
        TriggerDropdown.onValueChanged.AddListener((value) =>
        {
            if (mPoisonEffect != null)
            {
                mPoisonEffect.TriggerType = PoisonTriggerTypes[value];
                if (mPoisonEffect.TriggerType == PoisonTriggerType.None)
                {
                    if (mPoisonEffect.Type != PoisonEffectType.None)
                    {
                        mPoisonEffect.Type = PoisonEffectType.None;
                        EffectDropdown.value = PoisonEffectTypes.IndexOf(PoisonEffectType.None);
                    }
                    EffectDropdown.interactable = false;
                }
                else
                {
                    EffectDropdown.interactable = true;
                    if (mPoisonEffect.TriggerType == PoisonTriggerType.OnCostMP && mPoisonEffect.Type == PoisonEffectType.ReduceMP)
                    {
                        mPoisonEffect.Type = PoisonEffectType.None;
                        EffectDropdown.value = PoisonEffectTypes.IndexOf(PoisonEffectType.None);
                    }
                }
            }
        });
        //效果类型
        EffectDropdown.ClearOptions();
        values = System.Enum.GetValues(typeof(PoisonEffectType));
        foreach (PoisonEffectType effectType in values)
        {
            PoisonEffectTypes.Add(effectType);
            EffectDropdown.options.Add(new Dropdown.OptionData(effectType.ToChinese()));
        }
        // Choosing ReduceMP under OnCostMP is rejected by snapping the dropdown to None. That
        // assignment re-enters this listener with the None index, which stores None.
        // UpdateEffectRoot then runs on both passes.
        EffectDropdown.onValueChanged.AddListener((value) =>
        {
            if (mPoisonEffect != null)
            {
                if (mPoisonEffect.TriggerType == PoisonTriggerType.OnCostMP && PoisonEffectTypes[value] == PoisonEffectType.ReduceMP)
                {
                    EffectDropdown.value = PoisonEffectTypes.IndexOf(PoisonEffectType.None);
                }
                else
                {
                    mPoisonEffect.Type = PoisonEffectTypes[value];
                }
                UpdateEffectRoot();
            }
        });

        DeadlyToggle.onValueChanged.AddListener((isOn) =>
        {
            if (mPoisonEffect != null)
            {
                mPoisonEffect.Deadly = isOn;
            }
        });
        SkillEffectToggle.onValueChanged.AddListener((isOn) =>
        {
            if (mPoisonEffect != null)
            {
                mPoisonEffect.SkillEffectValue = isOn;
            }
        });
        ProgressEffectToggle.onValueChanged.AddListener((isOn) =>
        {
            if (mPoisonEffect != null)
            {
                mPoisonEffect.ProgressEffectValue = isOn;
            }
        });
        // EffectProperty only exists while the effect type is None, hence the null check before
        // storing the factor flag.
        mContainer["FactorToggle"].Toggle.onValueChanged.AddListener((isOn) =>
        {
            if (mPoisonEffect?.EffectProperty != null)
            {
                mPoisonEffect.EffectProperty.IsFactor = isOn;
            }
        });
    }

    /// <summary>
    /// args[0] is the confirm callback, which may be null; args[1] is the ID of the effect to
    /// preselect.
    /// </summary>
    public override void Show(params object[] args)
    {
        mCallback = (System.Action<string>)args[0];
        if (mCallback == null)
        {
            mContainer["OKBtn"].Active = false;
        }
        else
        {
            mContainer["OKBtn"].Active = true;
        }

        // Rebuilds the tree. An empty or unknown ID leaves nothing selected.
        UpdateCatalogList(args[1] as string);

        IconContainer.Active = true;
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Drops the callback so a later OnConfirm does nothing until Show is called again, and hides
    /// the icon prefab.
    /// </summary>
    public override void Hide()
    {
        mCallback = null;
        IconContainer.Active = false;
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Needs both a callback and a selected effect. It passes that effect's ID and closes the
    /// panel.
    /// </summary>
    public override void OnConfirm()
    {
        if (mCallback == null || mPoisonEffect == null)
        {
            return;
        }
        mCallback.Invoke(mPoisonEffect.ID);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// 更新目录列表
    /// </summary>
    private void UpdateCatalogList(string selectID)
    {
        // Builds one root per catalog map entry. With a known selectID it expands the matching
        // catalog, selects the effect and scrolls to it.
        CatalogTree.ResetTree();

        List<TreeViewData> list = ListPool<TreeViewData>.Get();
        var map = SingletonMonoBehaviour<PoisonModel>.Instance.GetCatalogMap();
        foreach (KeyValuePair<string, EditorPoisonEffectRoot> pair in map)
        {
            TreeViewData data = pair.Value.Convert();
            list.Add(data);
        }

        if (string.IsNullOrEmpty(selectID) || SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(selectID) == null)
        {
            CatalogTree.Show(list, true);
        }
        else
        {
            PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(selectID);
            CatalogTree.Show(list, false);

            using (ListPool<TreeViewNode>.Block(out var nodeList))
            {
                Transform parent = null;
                CatalogTree.GetChildNodes(nodeList);
                int index = 0;
                foreach (TreeViewNode node in nodeList)
                {
                    // index counts the catalogs before the match, then the children before the
                    // effect inside it. For an effect third in the second catalog, index is 1 + 2
                    // = 3.
                    if ((node.Data.mContent as EditorPoisonEffectRoot).Name.Equals(poisonEffect.GetText("Catalog")))
                    {
                        node.mCollapseToggle.isOn = true;
                        parent = node.transform;
                        break;
                    }
                    index += 1;
                }

                if (parent != null)
                {
                    nodeList.Clear();
                    CatalogTree.GetChildNodes(nodeList, parent);
                    foreach (TreeViewNode node in nodeList)
                    {
                        if ((node.Data.mContent as PoisonEffect).ID.Equals(poisonEffect.ID))
                        {
                            node.mContentToggle.isOn = true;
                            StartCoroutine(ScrollTo(index));
                            break;
                        }
                        index += 1;
                    }
                }
            }
        }
        // The pooled list is returned once the tree has been shown from it.
        ListPool<TreeViewData>.Recycle(list);
    }


    /// <summary>
    /// Waits for the end of the frame, then moves the scroll content so the selected row is shown.
    /// </summary>
    IEnumerator ScrollTo(int index)
    {
        yield return new WaitForEndOfFrame();

        RectTransform contentRectTransform = CatalogTree.transform.parent as RectTransform;
        // The tree's parent is the scrolled content. Its y offset is index * ItemHeight, so index
        // 3 with a height of 40 gives 120.
        contentRectTransform.anchoredPosition = new Vector2(0, index * CatalogTree.ItemHeight);
    }

    /// <summary>
    /// 创建图标
    /// </summary>
    void OnCreateIconBtn()
    {
        string fileName = TextureNameInputField.text;
        if (string.IsNullOrEmpty(fileName))
        {
            return;
        }

        // ReadPixels reads from RenderTexture.active, so mRenderTex is made active for the read
        // and the previous target is restored afterwards.
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = mRenderTex;

        int width = mRenderTex.width;
        int height = mRenderTex.height;
        Texture2D texture2D = new Texture2D(width, height, TextureFormat.ARGB32, false);

        texture2D.ReadPixels(new Rect(0f, 0f, (float)mRenderTex.width, (float)mRenderTex.height), 0, 0);

        byte[] bytes = texture2D.EncodeToPNG();
        string path;
        // Base game icons go to PngPath. Mod icons go to the mod's EditorFolder/Pic/, which is
        // created if missing. FileMode.Create overwrites a file with the same name.
        if (ModManager.CurModID == 0)
        {
            path = PngPath + fileName;
        }
        else
        {
            ModInfo modInfo = ModManager.GetModInfo(ModManager.CurModID);
            path = modInfo.EditorFolder + "/Pic/";
            if (System.IO.Directory.Exists(path) == false)
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path += fileName;
        }

        System.IO.FileStream stream = System.IO.File.Open(path, System.IO.FileMode.Create);

        var writer = new System.IO.BinaryWriter(stream);
        writer.Write(bytes);

        stream.Close();
        Object.DestroyImmediate(texture2D);
        RenderTexture.active = currentActiveRT;

        writer.Close();

        // The saved file is imported as a sprite into the mod being edited and loaded, so the
        // image picker can offer it. The effect's TextureName is not changed here.
        if (ModManager.CurModID != 0)
        {
            //编辑状态的素材，是编辑文件夹下的png文件，上传的时候，再处理图集
            using (ListPool<string>.Block(out var value))
            {
                value.Add(path);
                List<FilePath> list = ModManager.ImportAssetsIntoCurEditMod(value, EditableAssetType.Sprite);
                EditableAssetsManager.LoadSprite(list[0], ModManager.CurInEditMod);
            }
        }
    }

    /// <summary>
    /// Only acts while a mod is being edited and an effect is selected. The picked sprite's
    /// LongName is stored with ".png" appended if it is missing, then the preview is refreshed.
    /// </summary>
    void OnSelectIconBtn()
    {
        if (mPoisonEffect != null)
        {
            if (ModManager.CurModID != 0)
            {
                PanelImagePicker panelImagePicker = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;

                panelImagePicker.OnSelect = (sprite) =>
                {
                    if (sprite.LongName.EndsWith(".png"))
                    {
                        mPoisonEffect.TextureName = sprite.LongName;
                    }
                    else
                    {
                        mPoisonEffect.TextureName = sprite.LongName + ".png";
                    }
                    UpdateTexture();
                };
            }
        }
    }

    /// <summary>
    ///  显示 毒性 信息
    /// </summary>
    private void ShowPoisonEffectInfo()
    {
        if (mPoisonEffect != null)
        {
            IDInput.text = mPoisonEffect.ID;
            NameInput.text = mPoisonEffect.GetText("Name");
            CatalogInput.text = mPoisonEffect.GetText("Catalog");
            EffectDescText.text = mPoisonEffect.GetText("EffectDesc");
            DeadDescText.text = mPoisonEffect.GetText("DeadDesc");
            ValueInput.text = mPoisonEffect.Value.ToString();
            AddProgressInput.text = mPoisonEffect.AddProgress.ToString();
            //触发条件
            TriggerDropdown.SetValueWithoutNotify(PoisonTriggerTypes.IndexOf(mPoisonEffect.TriggerType));
            TriggerDropdown.onValueChanged.Invoke(TriggerDropdown.value);

            // The toggles are set without notify, so loading an effect does not write the same
            // values back into it.
            DeadlyToggle.SetIsOnWithoutNotify(mPoisonEffect.Deadly);
            SkillEffectToggle.SetIsOnWithoutNotify(mPoisonEffect.SkillEffectValue);
            ProgressEffectToggle.SetIsOnWithoutNotify(mPoisonEffect.ProgressEffectValue);
            EffectDropdown.SetValueWithoutNotify(PoisonEffectTypes.IndexOf(mPoisonEffect.Type));
            EffectDropdown.onValueChanged.Invoke(EffectDropdown.value);
            UpdateTexture();
        }
    }

    /// <summary>
    /// 更新 效果 界面
    /// </summary>
    private void UpdateEffectRoot()
    {
        if (mPoisonEffect.Type == PoisonEffectType.None)
        {
            mContainer["PropertyItem"].Active = true;
            mContainer["EffectValueInput"].Active = false;
            mContainer["EffectTooltip"].Active = false;
            if (mPoisonEffect.EffectProperty == null)
            {
                mPoisonEffect.EffectProperty = new AdditionalProperty()
                {
                    effectType = PropertyEffectType.Add,
                    IsFactor = false,
                    property = CharacterPropertyType.Atk,
                    Value = new VariableValue()
                    {
                        Type = VariableValueType.Value,
                        value = "-1"
                    }
                };
            }
            // Re-validates the stored value against the current property. For example, "-1"
            // becomes "1" once a property with the Negative flag is chosen.
            mPoisonEffect.EffectProperty.Value.value = ValidatePropertyValue(mPoisonEffect.EffectProperty.Value.GetValue()).ToString();
            var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(mPoisonEffect.EffectProperty.property);
            mContainer["PropertyBtn"]["Name"].Text.text = mPoisonEffect.EffectProperty.GetName();
            string tooltip = property.GetTooltip();
            // The tooltip icon is hidden when the property has no tooltip text.
            if (tooltip.Length > 0)
            {
                mContainer["PropertyItem"]["tooltip"].Active = true;
                mContainer["PropertyItem"]["tooltip"].ToolTip.Init(PanelEnum.ToolTip, tooltip);
            }
            else
            {
                mContainer["PropertyItem"]["tooltip"].Active = false;
            }
            PropertyValueInput.text = mPoisonEffect.EffectProperty.Value.value;
            mContainer["FactorToggle"].Toggle.SetIsOnWithoutNotify(mPoisonEffect.EffectProperty.IsFactor);
        }
        else
        {
            mContainer["PropertyItem"].Active = false;
            mContainer["EffectValueInput"].Active = true;
            mContainer["EffectTooltip"].Active = true;
            mContainer["EffectTooltip"].ToolTip.Init(PanelEnum.ToolTip, mPoisonEffect.Type.GetCustomTooltip());
            mPoisonEffect.EffectProperty = null;

            EffectValueInput.text = mPoisonEffect.BaseEffectValue.ToString();
        }
    }

    /// <summary>
    /// 更新 纹理
    /// </summary>
    private void UpdateTexture()
    {
        mContainer["TextureNameText"].TextMeshProUGUI.text = mPoisonEffect.TextureName;
        if (!string.IsNullOrEmpty(mPoisonEffect.TextureName))
        {
            Sprite sprite = Util.GetSprite(mPoisonEffect.TextureName);
            if (sprite != null)
                CurrentImage.sprite = sprite;
            else
                CurrentImage.sprite = null;
        }
        else
        {
            CurrentImage.sprite = null;
        }
    }

    /// <summary>
    /// id输入框 改变后响应
    /// </summary>
    /// <param name="newID"></param>
    private void OnIDInputFieldEndEdit(string newID)
    {
        if (IDInput.wasCanceled) GameTempValue.CanCancel = false;
        if (string.IsNullOrEmpty(newID) == false)
        {
            newID = newID.CheckInfoID(ModManager.CurModID);
            string id = mPoisonEffect.ID;
            if (SingletonMonoBehaviour<PoisonModel>.Instance.SetPoisonEffectID(id, newID))
            {
                TreeViewNode poisonRoot = CatalogTree.GetSelectedNode().Parent;
                EditorPoisonEffectRoot root;
                if ((root = poisonRoot.Data.mContent as EditorPoisonEffectRoot) != null)
                {
                    root.EffectIDList.Remove(id);
                    root.EffectIDList.Add(newID);
                    root.EffectIDList.Sort(SingletonMonoBehaviour<PoisonModel>.Instance.SortEffectList);
                    for (int i = 0; i < root.EffectIDList.Count; i++)
                    {
                        poisonRoot.Data.mChildren[i].mContent = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(root.EffectIDList[i]);
                    }
                }
                CatalogTree.RefreshNode(poisonRoot);
                // After the refresh, the node in the selected slot is re-toggled on to keep a
                // selection.
                CatalogTree.GetSelectedNode().mContentToggle.isOn = true;
            }
            else
            {
                IDInput.text = id;
            }
        }
    }

    /// <summary>
    /// Properties flagged Negative are forced to 1 or more, and all others to -1 or less, so 0 is
    /// never kept. For example, 0 becomes 1 in the first case and -1 in the second.
    /// </summary>
    private int ValidatePropertyValue(int amount)
    {
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(mPoisonEffect.EffectProperty.property);
        if (property.HasFlag(ChrPropertyFlags.Negative))
        {
            amount = Mathf.Clamp(amount, 1, int.MaxValue);
        }
        else
        {
            amount = Mathf.Clamp(amount, int.MinValue, -1);
        }
        return amount;
    }

    #region 左下角按钮
    /// <summary>
    /// 添加 毒性 按钮 响应
    /// </summary>
    private void OnAddEffectBtnClick()
    {
        TreeViewNode mSelectedNode = CatalogTree.GetSelectedNode();
        if (mSelectedNode != null)
        {
            System.Action<string> callback = (newID) =>
            {
                newID = newID.CheckInfoID(ModManager.CurModID);
                if (SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(newID) == null)
                {
                    PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.AddEffect(newID, ModManager.CurModID);

                    TreeViewNode node;
                    // A top-level selection is the catalog itself; otherwise the selected effect's
                    // parent catalog receives the new effect.
                    if (mSelectedNode.Parent == null)
                    {
                        node = mSelectedNode;
                    }
                    else
                    {
                        node = mSelectedNode.Parent;
                    }
                    int index = 0;
                    EditorPoisonEffectRoot root;
                    if ((root = node.Data.mContent as EditorPoisonEffectRoot) != null)
                    {
                        root.EffectIDList.Add(newID);
                        root.EffectIDList.Sort(SingletonMonoBehaviour<PoisonModel>.Instance.SortEffectList);
                        poisonEffect.SetText("Catalog", root.Name);
                        poisonEffect.Convert().SetParent(node.Data);
                        for (int i = 0; i < root.EffectIDList.Count; i++)
                        {
                            node.Data.mChildren[i].mContent = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(root.EffectIDList[i]);
                        }
                        // The new ID's position in the sorted list is also its child index, so
                        // that child is the one selected after the refresh.
                        index = root.EffectIDList.IndexOf(poisonEffect.ID);
                    }
                    CatalogTree.RefreshNode(node);
                    TreeViewNode target = CatalogTree.GetChildNode(node.transform, index);
                    target.mContentToggle.isOn = true;
                }
                else
                {
                    PromptData pd = new PromptData()
                    {
                        Content = "此ID已存在，请重新设置ID",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, pd);
                }
            };

            var editArgs = new EditorStringArgs("ID",
                                                string.Empty,
                                                TMP_InputField.LineType.MultiLineSubmit,
                                                callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, editArgs);
        }
    }

    /// <summary>
    /// 复制 按钮响应
    /// </summary>
    private void OnDuplicateBtn()
    {
        if (mPoisonEffect != null)
        {
            System.Action<string> callback = (newID) =>
            {
                newID = newID.CheckInfoID(ModManager.CurModID);
                PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.CloneEffect(mPoisonEffect,
                                                                                                    newID,
                                                                                                    ModManager.CurModID);
                if (poisonEffect != null)
                {
                    TreeViewNode node = CatalogTree.GetSelectedNode().Parent;
                    int index = 0;
                    EditorPoisonEffectRoot root;
                    if ((root = node.Data.mContent as EditorPoisonEffectRoot) != null)
                    {
                        root.EffectIDList.Add(newID);
                        root.EffectIDList.Sort(SingletonMonoBehaviour<PoisonModel>.Instance.SortEffectList);
                        poisonEffect.Convert().SetParent(node.Data);
                        for (int i = 0; i < root.EffectIDList.Count; i++)
                        {
                            node.Data.mChildren[i].mContent = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(root.EffectIDList[i]);
                        }
                        poisonEffect.SetText("Catalog", root.Name);
                        index = root.EffectIDList.IndexOf(poisonEffect.ID);
                    }
                    CatalogTree.RefreshNode(node);
                    TreeViewNode target = CatalogTree.GetChildNode(node.transform, index);
                    target.mContentToggle.isOn = true;
                }
                else
                {
                    var pd = new PromptData()
                    {
                        Content = "已存在相同ID的毒性",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, pd);
                }
            };

            var editArgs = new EditorStringArgs("ID",
                                                mPoisonEffect.ID,
                                                TMP_InputField.LineType.MultiLineSubmit,
                                                callback);

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, editArgs);
        }
    }

    /// <summary>
    /// Saves the whole effect map for the current mod ID.
    /// </summary>
    private void OnSaveBtn()
    {
        SingletonMonoBehaviour<PoisonModel>.Instance.SavePoisonEffectMap(ModManager.CurModID);
    }

    /// <summary>
    /// 删除 按钮 响应
    /// </summary>
    private void OnDeleteEffectBtn()
    {
        // Deletion is allowed when no mod is being edited (CurModID <= 0) or when the effect's
        // ModID is non-zero, so base game effects cannot be deleted from inside a mod.
        if (mPoisonEffect != null && (ModManager.CurModID <= 0 || mPoisonEffect.ModID != 0))
        {
            System.Action<bool> clickCallback = (confirm) =>
            {
                if (confirm)
                {
                    // On confirm the effect is removed from PoisonModel, from its catalog's
                    // EffectIDList and from the tree.
                    SingletonMonoBehaviour<PoisonModel>.Instance.DeleteEffect(mPoisonEffect.ID);
                    (CatalogTree.GetSelectedNode().Parent.Data.mContent as EditorPoisonEffectRoot).EffectIDList.Remove(mPoisonEffect.ID);
                    CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());
                }
            };
            string warning = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mPoisonEffect.ID);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = warning,
                Callback = clickCallback,
                Buttons = PromptButton.Yes | PromptButton.No
            });
        }
    }
    #endregion
}
