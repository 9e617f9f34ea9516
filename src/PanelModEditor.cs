/*
 * Runs the mod editing hub: a menu to create or open a mod, a form for the current mod's title,
 * description, visibility, tags, preview image and encryption, and a list of buttons that open the
 * editors for each kind of mod content. Data flows from ModManager.CurInEditMod into the widgets
 * in UpdateCurMod, which runs on Show, at the end of every SaveMod and whenever the "UpdateCurMod"
 * event is dispatched. Widget handlers write back into that same ModInfo and its MainInfo, then
 * save either at once or through the SaveMod coroutine. UpdateCurMod relies on the tag toggles
 * that Init creates, so Init has to run before Show. Hide reverses Show and returns to the login
 * panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Custom.Distribution;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

public class PanelModEditor : PanelBase
{
    public override void Init(params object[] args)
    {
        // Wires every form widget to its handler once; UpdateCurMod later sets widget values
        // without notification, so refreshing the form does not fire these handlers back into the
        // mod.
        TransformContainer uploadBtn = mContainer["UploadBtn"];
        uploadBtn.SetButtonOnClick(UploadBtn);
        mContainer["DeleteBtn"].SetButtonOnClick(DeleteBtn);
        mContainer["DownloadBtn"].SetButtonOnClick(OnDownloadBtn);
        mContainer["PasswordToggle"].SetToggleOnValueChanged(OnPasswordToggleValueChanged);
        mContainer["EncryptToggle"].SetToggleOnValueChanged(OnEncryptToggleValueChanged);
        mContainer["ChangePasswordBtn"].SetButtonOnClick(OnChangePasswordBtnClick);
        mContainer["NameInputField"].SetInputFieldOnEndEdit(OnNameInputFieldEndEdit);
        // The description field is a TMP input field, so its end-edit listener is added on the
        // component directly.
        mContainer["DescInputField"].GetComponent<TMPro.TMP_InputField>().onEndEdit.AddListener(OnDescInputFieldEndEdit);
        mContainer["SaveModBtn"].SetButtonOnClick(OnSaveModBtn);
        Dropdown dd = mContainer["VisibleTypeDropdown"].Dropdown;
        dd.ClearOptions();
        List<string> options = new List<string>();
        // Adds one option per enum value, starting at Hidden and stopping before the value whose
        // integer is 4. OnVisibleDropdownValueChanged and UpdateCurMod convert between option
        // index and VisibleType with a plain cast, so the option order must match the enum's
        // integer values.
        for (VisibleType visibleType = VisibleType.Hidden; (int)visibleType < 4; visibleType++)
        {
            options.Add(visibleType.ToChinese());
        }
        dd.AddOptions(options);
        mContainer["VisibleTypeDropdown"].SetDropdownOnValueChanged(OnVisibleDropdownValueChanged);
        mContainer["SelectPreviewBtn"].SetButtonOnClick(OnSelectPreviewBtn);


        // Builds one toggle per Tags value, in Enum.GetValues order. UpdateCurMod fetches toggle i
        // for the i-th value of the same array, so these two loops must keep the same order.
        TagList.Init();

        Array tags = Enum.GetValues(typeof(Tags));
        foreach (Tags tag in tags)
        {
            TransformContainer container = mContainer[TagList.InstantiateItem(-1)];
            container["Name"].TextMeshProUGUI.text = tag.ToChinese();
            // Reads ModManager.CurInEditMod at click time rather than at Init, so each toggle
            // always edits whichever mod is open. Turning a toggle on sets that flag bit and
            // turning it off clears only that bit, leaving the other tags intact.
            container.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    ModManager.CurInEditMod.Tags |= tag;
                }
                else
                {
                    ModInfo mod = ModManager.CurInEditMod;
                    mod.Tags = mod.Tags & ~tag;
                }
            });
        }
        // Both the menu and the editor list are built here, once per Init.
        InitMenuPanel();
        InitEditorList();
    }
    public override void Show(params object[] args)
    {
        // ModMode stays true while this panel is shown and is reset in Hide.
        GameTempValue.ModMode = true;
        if (!ModManager.InitOK)
            Debug.Log("Mod Manager Not Init, Using Test Mod With Id {ModConsts.TestModId}");
        // Hides the form until UpdateCurMod finds a mod in edit and shows it again.
        mContainer["ContentRoot"].Active = false;
        // Subscribes so that other code can ask this panel to refresh. Hide removes the same
        // listener, so Show and Hide must stay paired.
        EventDispatcher.AddListener("UpdateCurMod", UpdateCurMod);
        UpdateCurMod();
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        GameTempValue.ModMode = false;
        EventDispatcher.RemoveListener("UpdateCurMod", UpdateCurMod);
        // Passing 0 leaves no mod in edit; OnCancel treats a CurModID of 0 as nothing open.
        ModManager.SwitchEditMod(0ul);
        UIManager.Instance.OpenUnique(PanelEnum.Login);
        AudioManager.Instance.SetBackgroundMusicType(BackgroundMusicType.Login);
    }
    public override void UnInit()
    {
    }

    private void InitMenuPanel()
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("创建模组", OnNewModBtn);
        EditorPanel.CreateButton("打开模组", OnOpenModBtn);
    }

    /// <summary>
    /// With no mod open the panel closes at once. Otherwise a three-button prompt asks whether to
    /// save first: confirm saves and then closes through SaveModAndClose, and a false answer closes
    /// without saving.
    /// </summary>
    public override void OnCancel()
    {
        if (ModManager.CurModID == 0ul)
        {
            UIManager.Instance.Close(this);
        }
        else
        {
            Action<bool> callback = (bool confirm) =>
            {
                if (confirm)
                {
                    StartCoroutine(SaveModAndClose());
                }
                else
                {
                    UIManager.Instance.Close(this);
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = "关闭前是否保存模组？",
                Callback = callback,
                Buttons = PromptButton.ConfirmYes | PromptButton.ConfirmNo | PromptButton.ConfirmCancel
            });
        }

    }
    /// <summary>
    /// mOperationList and mActionList are parallel lists: label i in the editor list runs action i.
    /// Entries must be added in pairs, or the labels and the actions will shift out of line.
    /// </summary>
    private List<string> mOperationList = new List<string>();
    private List<UnityEngine.Events.UnityAction> mActionList = new List<UnityEngine.Events.UnityAction>();
    /// <summary>
    /// Builds the editor button list from the two parallel lists. The button order on screen is the
    /// order of the Add calls below.
    /// </summary>
    private void InitEditorList()
    {
        mEditorItemList = mContainer["EditorItemList"].ItemList;
        mEditorItemList.Init();

        mOperationList.Add("角色");
        mActionList.Add(OnCharacterEditorBtnClick);
        mOperationList.Add("人物设定");
        mActionList.Add(OnCharacterSettingEditorBtnClick);
        mOperationList.Add("角色特性");
        mActionList.Add(OnCharacteristicEditorBtnClick);
        mOperationList.Add("物品");
        mActionList.Add(OnItemEditorBtnClick);
        mOperationList.Add("环境物");
        mActionList.Add(OnEnvironmentObjEditorBtnClick);
        mOperationList.Add("地图实体");
        mActionList.Add(OnMapEntityEditorBtnClick);
        mOperationList.Add("实体交互");
        mActionList.Add(OnMapInteractionBtnClick);
        mOperationList.Add("地区");
        mActionList.Add(OnLocationEditorBtnClick);
        mOperationList.Add("地图");
        mActionList.Add(OnMapEditorBtnClick);
        mOperationList.Add("触发器");
        mActionList.Add(OnTriggerEditorBtnClick);
        mOperationList.Add("公式");
        mActionList.Add(OnEditorFormularBtnClick);
        mOperationList.Add("任务");
        mActionList.Add(OnQuestEditorBtnClick);
        mOperationList.Add("随机任务");
        mActionList.Add(OnRandomQuestEditorBtn);
        mOperationList.Add("阵营");
        mActionList.Add(OnEditorAllianceBtnClick);
        mOperationList.Add("武功");
        mActionList.Add(OnMartialSkillEditorBtnClick);
        mOperationList.Add("知识");
        mActionList.Add(OnKnowledgeEditorBtnClick);
        mOperationList.Add("状态效果");
        mActionList.Add(OnModifierEditorBtnClick);
        mOperationList.Add("毒性");
        mActionList.Add(OnPoisonEffectEditorBtnClick);

        mOperationList.Add("配方");
        mActionList.Add(OnEditorRecipeBtnClick);
        mOperationList.Add("作物");
        mActionList.Add(OnEditorCropBtnClick);
        
        mOperationList.Add("商店");
        mActionList.Add(OnShopEditorBtn);
        mOperationList.Add("兑换商店");
        mActionList.Add(OnPointStoreEditorBtn);
        mOperationList.Add("公共区域");
        mActionList.Add(OnCommonRegionBtnClick);

        mOperationList.Add("动画");
        mActionList.Add(OnAnimBtnClick);
        mOperationList.Add("音效");
        mActionList.Add(OnImportAudioBtn);

        mOperationList.Add("战斗阵型");
        mActionList.Add(OnEditorFormationBtn);

        mOperationList.Add("地面效果");
        mActionList.Add(OnTerrainEffectEditorBtn);

        mOperationList.Add("帮助编辑");
        mActionList.Add(OnHelpEditorBtnClick);
        UpdateOperationList();
    }


    #region Menu
    private void OnNewModBtn()
    {
        NewMod();
    }

    /// <summary>
    /// An empty or null title from the string editor is ignored. A valid title shows the busy panel
    /// and starts creating the mod with a fixed placeholder description.
    /// </summary>
    private void NewMod()
    {
        Action<string> callback = (string title) =>
        {
            if (!string.IsNullOrEmpty(title))
            {
                UIManager.Instance.OpenUnique(PanelEnum.Busy, "正在创建模组");
                ModManager.CreateNewModAsync(title, "描述");
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("模组名称", string.Empty, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
    }

    /// <summary>
    /// The SelectMod panel returns a mod ID; an unknown ID, which gives a null ModInfo, does
    /// nothing.
    /// </summary>
    private void OnOpenModBtn()
    {
        Action<ulong> callback = (ulong ID) =>
        {
            ModInfo mod = ModManager.GetModInfo(ID);
            if (mod != null)
            {
                //检查是否正在同步
                if (mod.SyncFromServer)
                {
                    string text = "该模组正在从服务器同步，请稍后再打开";
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = text,
                        YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes
                    });
                    return;
                }
                // Main info is loaded and checked before the Encrypt and Password fields are read
                // below.
                ModManager.LoadMainInfo(mod);
                ModManager.CheckMainInfo(mod);
                //检查密码
                if (mod.MainInfo.Encrypt && !string.IsNullOrEmpty(mod.MainInfo.Password))
                {
                    Action<string> passwordCallback = (string content) =>
                    {
                        // The input goes through ConvertToPassword before comparing, because
                        // ChangePassword stores the converted form rather than the raw text.
                        string password = ModManager.ConvertToPassword(content);
                        if (password == mod.MainInfo.Password)
                        {
                            ModManager.SwitchEditMod(ID);
                        }
                        else
                        {
                            string text = "密码错误";
                            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                            {
                                Content = text,
                                YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                                Buttons = PromptButton.Yes
                            });
                        }
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("密码", string.Empty, TMPro.TMP_InputField.LineType.MultiLineSubmit, passwordCallback));
                }
                else
                {
                    ModManager.SwitchEditMod(ID);
                }
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectMod, callback);
    }

    #endregion
    #region Modinfo

    private void UploadBtn()
    {
        // The current mod is saved before the upload starts, so the upload uses the latest local
        // data. The change-log editor allows newlines, unlike the single-entry prompts elsewhere.
        Action<string> callback = (string content) =>
        {
            ModManager.SaveMod(ModManager.CurInEditMod);
            UploadBtnAsync(content);
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("更新日志", string.Empty, TMPro.TMP_InputField.LineType.MultiLineNewline, callback));
    }
    private async Task UploadBtnAsync(string changeLog)
    {
        UIManager.Instance.OpenUnique(PanelEnum.Busy, "正在上传至创意工坊");
        await ModManager.UploadLocalModToServerAsync(ModManager.CurInEditMod.Id, changeLog);
    }

    /// <summary>
    /// Deletion runs only after the user types "DELETE" exactly in the confirm panel. The message
    /// includes the mod's ID and title so the user can check which mod is affected.
    /// </summary>
    private void DeleteBtn()
    {
        Action callback = () =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.Busy, "正在尝试删除");
            ModManager.DeleteMod(ModManager.CurInEditMod.Id);
        };
        string content = $"若要删除模组{ModManager.CurInEditMod.Id}[{ModManager.CurInEditMod.Title}]，请输入\"DELETE\"进行确认";
        UIManager.Instance.OpenUnique(PanelEnum.InputConfirm, content, "DELETE", callback);
    }

    /// <summary>
    /// Replaces the local copy with the workshop version, so it needs the typed word "CONFIRM"
    /// first.
    /// </summary>
    private void OnDownloadBtn()
    {
        Action callback = () =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.Busy, "正在同步数据");
            ModManager.DeleteAndDownloadMod(ModManager.CurInEditMod.Id);
        };
        string content = $"此操作会覆盖本地数据，若要从工坊同步模组{ModManager.CurInEditMod.Id}[{ModManager.CurInEditMod.Title}]，请输入\"CONFIRM\"进行确认";
        UIManager.Instance.OpenUnique(PanelEnum.InputConfirm, content, "CONFIRM", callback);
    }

    private void LoadDebugMod()
    {
        // Input that does not parse as a ulong is ignored silently.
        Action<string> callback = (string idStr) =>
        {
            if (ulong.TryParse(idStr, out ulong id))
            {
                ModManager.LoadDebugMod(id);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
    }
    #endregion
    #region Info
    /// <summary>
    /// Turning the toggle on does not set Encrypt itself. ChangePassword sets it only after a
    /// password is entered, and a cancel refreshes the form so the toggle returns to the stored
    /// state. Turning it off clears both Encrypt and Password and then saves.
    /// </summary>
    private void OnPasswordToggleValueChanged(bool isOn)
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod == null)
            return;
        if (isOn)
        {
            ChangePassword();
        }
        else
        {
            mod.MainInfo.Encrypt = false;
            mod.MainInfo.Password = null;
            StartCoroutine(SaveMod());
        }
    }

    /// <summary>
    /// Turning this off makes the mod open source and also drops any encryption and password, so a
    /// stored password never survives on an open-source mod. The save that follows ends in
    /// UpdateCurMod, which shows or hides the password controls accordingly.
    /// </summary>
    private void OnEncryptToggleValueChanged(bool isOn)
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod == null)
            return;
        if (isOn)
        {
            mod.MainInfo.OpenSource = false;
            StartCoroutine(SaveMod());
        }
        else
        {
            mod.MainInfo.OpenSource = true;
            mod.MainInfo.Encrypt = false;
            mod.MainInfo.Password = null;
            StartCoroutine(SaveMod());
        }
    }

    private void OnChangePasswordBtnClick()
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod == null)
            return;
        ChangePassword();
    }
    /// <summary>
    /// The mod is captured when the prompt opens, so the password is written to that mod even if
    /// the mod in edit changes before the user answers.
    /// </summary>
    private void ChangePassword()
    {
        ModInfo mod = ModManager.CurInEditMod;
        Action<string> callback = (string content) =>
        {
            // Stores only the converted password; OnOpenModBtn compares against this same form.
            string password = ModManager.ConvertToPassword(content);
            mod.MainInfo.Encrypt = true;
            mod.MainInfo.Password = password;
            StartCoroutine(SaveMod());
        };
        Action cancelCallback = () =>
        {
            UpdateCurMod();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("输入密码", string.Empty, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback, cancelCallback));
    }
    #endregion
    #region Set Info
    private void OnSaveModBtn()
    {
        StartCoroutine(SaveMod());
    }
    /// <summary>
    /// Shows the auto-save notice, saves the current mod, and waits one frame before running
    /// SaveAllCoroutine to completion. It then refreshes the form from the saved state and closes
    /// the notice.
    /// </summary>
    private IEnumerator SaveMod()
    {
        UIManager.Instance.OpenUnique(PanelEnum.AutoSave, "正在保存模组，请勿关闭游戏");
        ModManager.SaveMod(ModManager.CurInEditMod);
        yield return 0;
        yield return ModManager.SaveAllCoroutine();
        UpdateCurMod();
        UIManager.Instance.CloseUnique(PanelEnum.AutoSave);
    }
    /// <summary>
    /// Same save sequence as SaveMod, but it closes this panel instead of refreshing the form.
    /// OnCancel uses it for the save-then-close answer.
    /// </summary>
    private IEnumerator SaveModAndClose()
    {
        UIManager.Instance.OpenUnique(PanelEnum.AutoSave, "正在保存模组，请勿关闭游戏");
        ModManager.SaveMod(ModManager.CurInEditMod);
        yield return 0;
        yield return ModManager.SaveAllCoroutine();
        UIManager.Instance.CloseUnique(PanelEnum.AutoSave);
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// Writes the title to ModInfo, and to MainInfo when that is loaded, marks it dirty and saves
    /// at once. Ending an edit with unchanged text still saves.
    /// </summary>
    private void OnNameInputFieldEndEdit(string content)
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod != null)
        {
            mod.Title = content;
            mod.TitleDirty = true;
            if (mod.MainInfo != null)
            {
                mod.MainInfo.Title = content;
            }
            ModManager.SaveMod(mod);
        }
    }

    /// <summary>
    /// Works the same way as the title handler, for the description.
    /// </summary>
    private void OnDescInputFieldEndEdit(string content)
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod != null)
        {
            mod.Desc = content;
            mod.DescDirty = true;
            if (mod.MainInfo != null)
            {
                mod.MainInfo.Desc = content;
            }
            ModManager.SaveMod(mod);
        }
    }

    /// <summary>
    /// Only changes the field in memory. The change is written out by the next save, for example
    /// SaveModBtn or a toggle change.
    /// </summary>
    private void OnVisibleDropdownValueChanged(int value)
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod != null)
        {
            mod.VisibleType = (VisibleType)value;
        }
    }
    private void OnSelectPreviewBtn()
    {
        List<string> filePaths = new List<string>();
        // Several files can be picked, but only the first path is used.
        bool isSelected = WindowsUtil.OpenMultiFilePanel("选择图片", Application.persistentDataPath, "*.png", "图片", ref filePaths);
        if (isSelected)
        {
            if (filePaths.Count > 0)
            {
                ModInfo mod = ModManager.CurInEditMod;
                mod.PreviewFile = $"{filePaths[0]}";
                // Clearing the cached texture makes UpdatePreview load the new file instead of
                // showing the old image.
                mod.PreviewTexture = null;
                UpdatePreview();
                mod.PreviewDirty = true;
            }
        }
    }
    #endregion

    /// <summary>
    /// Shows the cached texture at once if there is one, then always loads PreviewFile
    /// asynchronously. The callback replaces the cache and touches the image only if the panel is
    /// still open.
    /// </summary>
    private void UpdatePreview()
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod == null)
            return;
        if (!isOpen)
            return;
        if (mod.PreviewTexture != null)
        {
            mContainer["PreviewImage"].RawImage.texture = mod.PreviewTexture;
        }

        Action<Texture2D> callback = (Texture2D tex) =>
        {
            mod.PreviewTexture = tex;
            if (isOpen)
            {
                mContainer["PreviewImage"].RawImage.texture = mod.PreviewTexture;
            }
        };
        ResourcesManager.Instance.GetTextureAsync(mod.PreviewFile, callback);
    }

    /// <summary>
    /// A null mod leaves the form hidden. Otherwise every widget is set from the mod, the password
    /// group is shown only for mods that are not open source, and the change-password button is
    /// shown only when encryption is on.
    /// </summary>
    private void UpdateCurMod()
    {
        ModInfo mod = ModManager.CurInEditMod;
        if (mod == null)
        {
            mContainer["ContentRoot"].Active = false;
            return;
        }
        mContainer["IDText"].TextMeshProUGUI.SetText(ModManager.CurInEditMod.Id.ToString());
        mContainer["Password"].Active = !mod.MainInfo.OpenSource;
        mContainer["PasswordToggle"].Toggle.SetIsOnWithoutNotify(mod.MainInfo.Encrypt);
        mContainer["ChangePasswordBtn"].Active = mod.MainInfo.Encrypt;
        mContainer["EncryptToggle"].Toggle.SetIsOnWithoutNotify(!mod.MainInfo.OpenSource);
        mContainer["NameInputField"].InputField.text = mod.Title;
        mContainer["DescInputField"].GetComponent<TMPro.TMP_InputField>().SetTextWithoutNotify(mod.Desc);
        mContainer["VisibleTypeDropdown"].Dropdown.SetValueWithoutNotify((int)mod.VisibleType);
        Array tags = Enum.GetValues(typeof(Tags));
        for (int i = 0; i < tags.Length; i++)
        {
            Tags tag = (Tags)tags.GetValue(i);
            // A toggle is on only when every bit of its tag is set in mod.Tags. For example, with
            // Tags = A|B, the toggles for A and B are on and all others are off.
            mContainer[TagList.GetItem(i)].Toggle.SetIsOnWithoutNotify((mod.Tags & tag) == tag);
        }
        // Clears the image first so a previous mod's preview does not stay visible when this mod
        // has no preview file.
        mContainer["PreviewImage"].RawImage.texture = null;
        if (!string.IsNullOrEmpty(mod.PreviewFile))
        {
            UpdatePreview();
        }
        // The form is shown last, after every field has been filled.
        mContainer["ContentRoot"].Active = true;
    }

    private void UpdateOperationList()
    {
        // Clears and rebuilds the list, creating one button per label and action pair.
        mEditorItemList.Clear();
        for (int i = 0; i < mOperationList.Count; i++)
        {
            Transform item = mEditorItemList.InstantiateItem();
            TransformContainer container = mContainer[item];
            container.SetButtonOnClick(mActionList[i]);
            container["Text"].TextMeshProUGUI.SetText(mOperationList[i]);
        }
    }

    /// <summary>
    /// InitMenuPanel uses this directly, so it must be assigned before Init runs.
    /// </summary>
    public EditorPanel EditorPanel;

    private ItemList mEditorItemList;

    /// <summary>
    /// Holds the tag toggles; it must be assigned before Init runs.
    /// </summary>
    public ItemList TagList;

    /// <summary>
    /// Holds the element names as constants; nameof gives the same strings as the literal keys used
    /// in the mContainer lookups.
    /// </summary>
    private static class UIElement
    {
        public const string OnSelect = nameof(OnSelect);
        public const string IDText = nameof(IDText);
        public const string NameInputField = nameof(NameInputField);
        public const string DescInputField = nameof(DescInputField);
        public const string Password = nameof(Password);
        public const string EncryptToggle = nameof(EncryptToggle);
        public const string PasswordToggle = nameof(PasswordToggle);
        public const string ChangePasswordBtn = nameof(ChangePasswordBtn);
        public const string VisibleTypeDropdown = nameof(VisibleTypeDropdown);
        public const string PreviewImage = nameof(PreviewImage);
        public const string SelectPreviewBtn = nameof(SelectPreviewBtn);
        public const string SelectBtn = nameof(SelectBtn);
        public const string UploadBtn = nameof(UploadBtn);
        public const string DeleteBtn = nameof(DeleteBtn);
        public const string ContentRoot = "ContentRoot";
    }

    #region common editors

    /// <summary>
    /// Editors that work on a single mod get CurInEditMod.Id as an argument; the others open with
    /// no arguments.
    /// </summary>
    public void OnCharacterEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCharacter, ModManager.CurInEditMod.Id);
    }

    public void OnItemEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorItem, ModManager.CurInEditMod.Id);
    }

    public void OnEditorRecipeBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorRecipe);
    }

    public void OnEditorCropBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCrop);
    }

    public void OnLocalizationEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization);
    }

    public void OnLocationEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.LocationEditor, ModManager.CurInEditMod.Id);
    }

    public void OnMapEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.MapEditor);
    }

    public void OnMapEntityEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditMapEntity, ModManager.CurInEditMod.Id);
    }

    public void OnShopEditorBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorShop, ModManager.CurInEditMod.Id);
    }

    public void OnPointStoreEditorBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorPointStore);
    }
    #endregion
    #region Editors
    public void OnImportAudioBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.Audio, null, null, true);
    }
    public void OnEnvironmentObjEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EnvironmentObjEditor, ModManager.CurInEditMod.Id);
    }
    public void OnCharacterSettingEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCharacterSetting, ModManager.CurInEditMod.Id);
    }
    public void OnCharacteristicEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCharacteristic, ModManager.CurInEditMod.Id);
    }
    public void OnTriggerEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod.Id, null, null);
    }
    public void OnQuestEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorQuest, ModManager.CurInEditMod.Id);
    }
    public void OnMapInteractionBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditMapInteraction, ModManager.CurInEditMod.Id);
    }
    public void OnRandomQuestEditorBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomQuest, ModManager.CurInEditMod.Id);
    }
    public void OnEditorWeiqiBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorWeiqi);
    }
    public void OnTechModuleEditorClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.TechModuleEditor);
    }
    public void OnTechTreeEditorClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.TechEditor);
    }
    public void OnEditorAllianceBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorAlliance, ModManager.CurInEditMod.Id);
    }
    public void OnEditorChrPropertyBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorChrProperty);
    }
    public void OnForestBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorForest);
    }
    public void OnBountyBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorBounty);
    }
    public void OnMartialSkillEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorMartialSkill, ModManager.CurInEditMod.Id);
    }
    public void OnKnowledgeEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorKnowledge, ModManager.CurInEditMod.Id);
    }

    /// <summary>
    /// These three use Open with two null arguments instead of OpenUnique.
    /// </summary>
    public void OnEditorFormularBtnClick()
    {
        UIManager.Instance.Open(PanelEnum.EditorFormularList, null, null);
    }
    public void OnModifierEditorBtnClick()
    {
        UIManager.Instance.Open(PanelEnum.EditorModifier, null, null);
    }
    public void OnPoisonEffectEditorBtnClick()
    {
        UIManager.Instance.Open(PanelEnum.EditorPoisonEffect, null, null);
    }
    /// <summary>
    /// Opens the animation editor and then hides this panel, rather than leaving it shown beneath.
    /// </summary>
    public void OnAnimBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditableAnimEditor);
        UIManager.Instance.ShowPanel(this, false);
    }
    private void OnCommonRegionBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCommonRegion);
    }

    /// <summary>
    /// Like OnAnimBtnClick, this hides this panel after opening the formation editor.
    /// </summary>
    public void OnEditorFormationBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorFormation);
        UIManager.Instance.ShowPanel(this, false);
    }

    private void OnHelpEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorModHelp);
    }

    private void OnTerrainEffectEditorBtn()
    {
        UIManager.Instance.Open(PanelEnum.TerrainEffectEditor);
    }

    #endregion
}
