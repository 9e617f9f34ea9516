/*
 * Shows and edits the user's game settings: sound and music volume, auto-save and its interval,
 * display mode and resolution, gameplay toggles, prompt switches and hotkey bindings. Init wires
 * each control once to a handler that writes straight into GlobalUserSettingManager.Setting, and
 * Show loads the stored values back into the controls without firing those handlers. Show also
 * builds one row per HotkeyType into a pooled map that Hide returns to the pool. Hotkey capture
 * runs across an edit button, a full-area blocker and Update, which records the next key pressed.
 * Changes are saved to disk only in Hide.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelSetting : PanelBase
{
    /// <summary>
    /// Both sliders work on a 0–100 scale, while the stored volumes are 0–1.
    /// </summary>
    public Slider SoundSlider;
    public Slider MusicSlider;
    public TextMeshProUGUI SoundText;
    public TextMeshProUGUI MusicText;

    /// <summary>
    /// Holds the save-interval controls, which are hidden and made unclickable whenever auto-save
    /// is off.
    /// </summary>
    public CanvasGroup AutoSaveCanvasGroup;

    public ItemList mKeyItemlsit;
    /// <summary>
    /// Maps a HotkeyType name to its row's UI. It is taken from the pool in Show and recycled in
    /// Hide, so it is valid only while the panel is shown.
    /// </summary>
    private Dictionary<string, TransformContainer> mKeyUIMap;

    /// <summary>
    /// While true, Update treats the next key press as the new binding for mCurKey, and OnCancel
    /// refuses to close.
    /// </summary>
    private bool mEditing = false;
    private string mCurKey;

    /// <summary>
    /// 初始化,在面板加载后调用，只会调用一次
    /// </summary>
    /// <param name="args"></param>
    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["OpenSaveBtn"].SetButtonOnClick(OnOpenSave);
        mContainer["ResetResolutionBtn"].SetButtonOnClick(OnResetResolutionBtn);
        mContainer["AutoSaveToggle"].SetToggleOnValueChanged(OnAutoSaveToggle);

        // The Common toggle switches tabs: on shows the common settings, off shows the hotkey
        // page.
        mContainer["root/Content/Toggles/CommonToggle"].SetToggleOnValueChanged((isOn) =>
        {
            mContainer["root/Content/CommonRoot"].Active = isOn;
            mContainer["root/Content/HotkeyRoot"].Active = !isOn;
        });

        //常用
        //头像
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/CharacterImageToggle"].SetToggleOnValueChanged(OnCharacterImageToggle);
        //物品整理
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/InventoryToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.AutoPutInStorage = isOn;
        });
        //自动捡拾物品
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/AutoPickItemToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.AutoPickItem = isOn;
        });
        //摄像机居中跟随
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/CameraFollowToggle"].SetToggleOnValueChanged((isOn) =>
        {
            // The toggle means "camera follows", so it is stored inverted. Show inverts it back
            // when loading.
            GlobalUserSettingManager.Setting.DisableCameraFollow = !isOn;
        });
        //攻击确认框
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/AttackConfirmToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.AttackConfirm = isOn;
        });
        //设置寿命
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/LifeSpanToggle"].SetToggleOnValueChanged((isOn) =>
        {
            // The toggle means "lifespan applies", stored inverted as IgnoreLifeSpan.
            GlobalUserSettingManager.Setting.IgnoreLifeSpan = !isOn;
        });
        //安鸾交易额
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PromptStableToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.SetPromptSwtich(PromptType.Stable, isOn);
        });
        //镖行交易额
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PromptEscortToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.SetPromptSwtich(PromptType.EscortAgency, isOn);
        });
        //节日提醒
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PromptFestivalToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.SetPromptSwtich(PromptType.Festival, isOn);
        });
        //战斗面板自动隐藏
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PanelBattleOverToggle"].SetToggleOnValueChanged((isOn) =>
        {
            GlobalUserSettingManager.Setting.AutoHidePanelBattleOver = isOn;
        });

        // This listener is added once here, unlike the volume listeners, which Show adds.
        mContainer["SavaIntervalSlider"].Slider.onValueChanged.AddListener(OnSaveInterval);

        // Clicking the blocker ends a capture without changing any binding. UpdateKeyList then
        // hides every Editing marker and shows every EditBtn again.
        mContainer["root/Content/EditingBlocker"].SetButtonOnClick(() =>
        {
            mEditing = false;
            mContainer["root/Content/EditingBlocker"].Active = false;

            UpdateKeyList();
        });
    }

    /// <summary>
    /// 显示时调用
    /// </summary>
    /// <param name="args"></param>
    public override void Show(params object[] args)
    {
        mKeyUIMap = DictionaryPool<string, TransformContainer>.Get();

        // Setting without notify and then invoking by hand makes the tab handler run even when the
        // toggle was already on, which would not raise onValueChanged.
        mContainer["root/Content/Toggles/CommonToggle"].Toggle.SetIsOnWithoutNotify(true);
        mContainer["root/Content/Toggles/CommonToggle"].Toggle.onValueChanged.Invoke(true);

        // Stored volumes are scaled to the slider range, for example 0.75 becomes 75.
        SoundSlider.value = GlobalUserSettingManager.Setting.SoundVolume * 100;
        MusicSlider.value = GlobalUserSettingManager.Setting.MusicVolume * 100;

        SoundSlider.onValueChanged.AddListener(OnSoundChanged);
        MusicSlider.onValueChanged.AddListener(OnMusicChanged);

        // Invoking once with the current values fills the percentage labels and pushes the volumes
        // to AudioManager.
        SoundSlider.onValueChanged.Invoke(SoundSlider.value);
        MusicSlider.onValueChanged.Invoke(MusicSlider.value);

        var toggle = mContainer["AutoSaveToggle"];
        toggle.Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.AutoSave);
        mContainer["SavaIntervalSlider"].Slider.SetValueWithoutNotify(GlobalUserSettingManager.Setting.ArchiveInterval);
        AutoSaveCanvasGroup.alpha = GlobalUserSettingManager.Setting.AutoSave ? 1 : 0;
        AutoSaveCanvasGroup.blocksRaycasts = GlobalUserSettingManager.Setting.AutoSave;

        // Needed because the interval slider was set without notify, so OnSaveInterval did not
        // write the label.
        mContainer["IntervalLabel"].TextMeshProUGUI.SetText(GlobalUserSettingManager.Setting.ArchiveInterval + "分钟");

        //常用
        //头像
        var charToggle = mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/CharacterImageToggle"];
        charToggle.Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.HideCharacterImage);

        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/InventoryToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.AutoPutInStorage);
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/AutoPickItemToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.AutoPickItem);
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/CameraFollowToggle"].Toggle.SetIsOnWithoutNotify(!GlobalUserSettingManager.Setting.DisableCameraFollow);
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/AttackConfirmToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.AttackConfirm);
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/LifeSpanToggle"].Toggle.SetIsOnWithoutNotify(!GlobalUserSettingManager.Setting.IgnoreLifeSpan);
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PanelBattleOverToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.AutoHidePanelBattleOver);
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PromptStableToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Stable));
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PromptEscortToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.IsPromptOn(PromptType.EscortAgency));
        mContainer["root/Content/CommonRoot/ScrollView/Viewport/Content/OtherRoot/PromptFestivalToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival));



        //全屏
        var fulltoggle = mContainer["FullscreenDropdown"].TMP_Dropdown;
        // Listeners are removed before options and value are set, so loading the stored index does
        // not call OnFullscreen and reapply the screen mode. The handler is attached again
        // afterwards.
        fulltoggle.onValueChanged.RemoveAllListeners();
        fulltoggle.ClearOptions();
        fulltoggle.options.Add(new TMP_Dropdown.OptionData() { text = "全屏" });
        fulltoggle.options.Add(new TMP_Dropdown.OptionData() { text = "窗口" });
        // The stored index selects between the two options, full screen (0) and windowed (1). Any
        // other value makes the caption lookup below throw.
        fulltoggle.value = GlobalUserSettingManager.Setting.FullscreenMode;
        fulltoggle.captionText.SetText(fulltoggle.options[GlobalUserSettingManager.Setting.FullscreenMode].text);
        fulltoggle.onValueChanged.AddListener(OnFullscreen);
        //分辨率
        var resoulotionDropdown = mContainer["Resolution"];
        // Same pattern as the full-screen dropdown: detach, rebuild the options from
        // ResolutionList, select the stored index, then reattach OnResolution.
        var GraphicsResolutionToggle = resoulotionDropdown.GetComponent<TMP_Dropdown>();
        GraphicsResolutionToggle.onValueChanged.RemoveAllListeners();
        GraphicsResolutionToggle.ClearOptions();
        List<Resolution> resolutionList = GlobalUserSettingManager.ResolutionList;
        for (var i = 0; i < resolutionList.Count; i++)
        {
            Resolution resolution = resolutionList[i];
            GraphicsResolutionToggle.options.Add(new TMP_Dropdown.OptionData() { text = string.Format(resolution.ToString(), Array.Empty<object>()) });
        }
        // The stored Resolution is an index into ResolutionList and must be within its range.
        GraphicsResolutionToggle.value = GlobalUserSettingManager.Setting.Resolution;
        GraphicsResolutionToggle.captionText.SetText(GlobalUserSettingManager.ResolutionList[GlobalUserSettingManager.Setting.Resolution].ToString());
        GraphicsResolutionToggle.onValueChanged.AddListener(new UnityAction<int>(OnResolution));


        //按键设置
        mKeyItemlsit.Init();

        mEditing = false;
        mCurKey = string.Empty;

        // Builds one row per HotkeyType value, keyed by the value's name, which is also the key
        // used in HotkeyMap.
        Array keyArray = System.Enum.GetValues(typeof(HotkeyType));
        foreach (HotkeyType type in keyArray)
        {
            var hotkeyString = type.ToString();
            var keyItemTs = mKeyItemlsit.InstantiateItem();
            TransformContainer keyUI = mContainer[keyItemTs];
            mKeyUIMap[hotkeyString] = keyUI;
            keyUI["FuncText"].TextMeshProUGUI.SetText(type.ToChinese());

            // Each click handler captures its own hotkeyString and keyUI from this iteration.
            keyUI["EditBtn"].SetButtonOnClick(() =>
            {
                if (mEditing)
                {
                    if (mCurKey != hotkeyString)
                    {
                        TransformContainer lastkeyUI = GetKeyUI(hotkeyString);
                        keyUI["EditBtn"].Active = true;
                        keyUI["Editing"].Active = false;
                    }
                }

                // Enters capture mode for this row: the button is swapped for the Editing marker,
                // the key is remembered, and the blocker covers the rest of the content.
                keyUI["EditBtn"].Active = false;
                keyUI["Editing"].Active = true;
                mEditing = true;
                mCurKey = hotkeyString;
                mContainer["root/Content/EditingBlocker"].Active = true;
            });
        }

        mContainer["root/Content/HotkeyRoot/ResetBtn"].SetButtonOnClick(OnResetBtn);

        // Fills each row's key text from the stored bindings and sets the direction toggles.
        UpdateKeyList();
        UpdateRightClickSetting();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// 界面隐藏时调用
    /// </summary>
    public override void Hide()
    {
        // The eight-direction choice has no handler and is read from its toggle only here. Save
        // then writes every setting changed while the panel was open.
        GlobalUserSettingManager.Setting.EightDirection = mContainer["root/Content/HotkeyRoot/Direction/EightToggle"].Toggle.isOn;
        GlobalUserSettingManager.Save();
        // Returns the row map to the pool. It must not be used again until the next Show takes a
        // new one.
        DictionaryPool<string, TransformContainer>.Recycle(mKeyUIMap);
    }

    /// <summary>
    /// 界面关闭时调用
    /// </summary>
    public override void UnInit()
    {
    }

    void OnSoundChanged(float value)
    {
        // Converts back to the 0–1 range, for example 40 becomes 0.4. The label shows the whole
        // number.
        GlobalUserSettingManager.Setting.SoundVolume = value / 100;
        SoundText.SetText("{0}", (int)value);

        // AudioManager rereads the settings so the new volume applies at once.
        SingletonMonoBehaviour<AudioManager>.Instance.LoadAudioSetting();
    }

    void OnMusicChanged(float value)
    {
        GlobalUserSettingManager.Setting.MusicVolume = value / 100;
        MusicText.SetText("{0}", (int)value);

        SingletonMonoBehaviour<AudioManager>.Instance.LoadAudioSetting();
    }

    void OnAutoSaveToggle(bool b)
    {
        GlobalUserSettingManager.Setting.AutoSave = b;

        // Hiding through alpha and blocksRaycasts keeps the interval controls in the layout but
        // invisible and unclickable.
        AutoSaveCanvasGroup.alpha = b ? 1 : 0;
        AutoSaveCanvasGroup.blocksRaycasts = b;
    }

    void OnCharacterImageToggle(bool isOn)
    {
        GlobalUserSettingManager.Setting.HideCharacterImage = isOn;
    }

    void OnSaveInterval(float f)
    {
        // The slider value is rounded to whole minutes, for example 4.6 becomes 5 and is shown as
        // "5分钟".
        int i = Mathf.RoundToInt(f);
        GlobalUserSettingManager.Setting.ArchiveInterval = i;

        var label = mContainer["IntervalLabel"];
        label.TextMeshProUGUI.SetText("{0}分钟", i);
    }

    void OnFullscreen(int i)
    {
        // The dropdown index selects a mode from FullScreenList, so the option order must match
        // that list.
        Screen.fullScreenMode = GlobalUserSettingManager.FullScreenList[i];
        GlobalUserSettingManager.Setting.FullscreenMode = i;
    }

    void OnResolution(int i)
    {
        var r = GlobalUserSettingManager.ResolutionList[i];
        // Applies the chosen size while keeping the current full-screen mode, and caps the frame
        // rate at the resolution's refresh rate.
        Screen.SetResolution(r.width, r.height, Screen.fullScreenMode, r.refreshRate);
        GlobalUserSettingManager.Setting.Resolution = i;
        Application.targetFrameRate = r.refreshRate;
    }

    void OnResetResolutionBtn()
    {
        // Reapplies the stored resolution without changing the stored index.
        var r = GlobalUserSettingManager.ResolutionList[GlobalUserSettingManager.Setting.Resolution];
        Screen.SetResolution(r.width, r.height, Screen.fullScreenMode, r.refreshRate);
        Application.targetFrameRate = r.refreshRate;
    }

    void OnOpenSave()
    {
        var dir = FileUtil.UserDataDir;
        // Converts to backslash separators before asking the OS shell to open the folder, for
        // example "C:/Data/Save" becomes "C:\Data\Save".
        dir = dir.Replace(@"/", @"\");
        
        System.Diagnostics.Process.Start(dir); 
    }

    void UpdateKeyItem(string key)
    {
        // Keys with no row in the map are skipped without error.
        TransformContainer ui = GetKeyUI(key);
        if (ui != null)
        {
            ui["Editing"].Active = false;
            ui["EditBtn"].Active = true;

            var keyCode = GlobalUserSettingManager.GetHotKeyCode(key);
            // Digit-row keys are shown as the bare digit: Unity's Alpha0 is 48, so Alpha7 (55)
            // minus 48 shows "7".
            if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
            {
                var id = (int)keyCode - 48;
                ui["KeyCodeText"].TextMeshProUGUI.SetText("{0}", id);
            }
            else
            {
                // An unbound key (None) shows an empty label.
                if (keyCode == KeyCode.None)
                {
                    ui["KeyCodeText"].TextMeshProUGUI.SetText(string.Empty);
                    return;
                }
                ui["KeyCodeText"].TextMeshProUGUI.SetText(keyCode.ToString());
            }
        }
    }

    void UpdateKeyList()
    {
        // Clears capture mode, then redraws every row, which also resets each row's EditBtn and
        // Editing visibility.
        mEditing = false;

        Array keyArray = System.Enum.GetValues(typeof(HotkeyType));
        foreach (HotkeyType type in keyArray)
        {
            var hotkeyString = type.ToString();
            UpdateKeyItem(hotkeyString);
        }
    }

    TransformContainer GetKeyUI(string key)
    {
        mKeyUIMap.TryGetValue(key, out TransformContainer ui);
        return ui;
    }

    /// <summary>
    /// Polls for the captured key only while the panel is open and a row is in capture mode.
    /// </summary>
    void Update()
    {
        if (isOpen)
        {
            if (mEditing)
            {
                // Scans every KeyCode each frame and takes the first one, in enum order, pressed
                // this frame.
                foreach (KeyCode item in Enum.GetValues(typeof(KeyCode)))
                {
                    // Only codes up to Break are accepted. Later Unity KeyCode values include the
                    // mouse and joystick buttons, so clicks cannot become bindings.
                    if (item <= KeyCode.Break)
                    {
                        if (Input.GetKeyDown(item))
                        {
                            // Backspace clears the binding to None instead of binding Backspace
                            // itself.
                            if (item == KeyCode.Backspace)
                            {
                                GlobalUserSettingManager.Setting.HotkeyMap[mCurKey] = KeyCode.None;
                            }
                            else
                            {
                                GlobalUserSettingManager.Setting.HotkeyMap[mCurKey] = item;
                            }

                            // Leaves capture mode, removes the blocker and redraws all rows. The
                            // break stops further keys pressed in the same frame from overwriting
                            // the binding.
                            mEditing = false;
                            mContainer["root/Content/EditingBlocker"].Active = false;
                            UpdateKeyList();
                            break;
                        }
                    }
                }
            }

            return;
        }
    }

    public override void OnCancel()
    {
        // Closing is ignored while a key is being captured.
        if (mEditing)
        {
            return;
        }

        base.OnCancel();
    }

    void UpdateRightClickSetting()
    {
        // The four- and eight-direction toggles are always set to opposite values from the one
        // stored flag.
        mContainer["root/Content/HotkeyRoot/Direction/FourToggle"].Toggle.isOn = !GlobalUserSettingManager.Setting.EightDirection;
        mContainer["root/Content/HotkeyRoot/Direction/EightToggle"].Toggle.isOn = GlobalUserSettingManager.Setting.EightDirection;
    }

    void OnResetBtn()
    {
        // Restores the default bindings, then redraws the rows and the direction toggles from the
        // reset settings.
        GlobalUserSettingManager.ResetHotKey();
        mEditing = false;
        UpdateKeyList();
        UpdateRightClickSetting();
    }
}
