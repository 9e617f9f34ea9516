/*
 * Drives the forging panel: the player picks a recipe and a worker, fires the forge, performs
 * operations that raise three part values, and finally names the finished item. Buttons and
 * `EventDispatcher` events feed in from `Init`, and `SmithyModel` does the game logic and raises
 * events back. Part increases are queued and animated frame by frame in `Update`, as is the timed
 * message sequence of a quick forge. `SmithyData` is the shared forging state, read and written by
 * both this panel and the model. `OperationMask` blocks operations until a worker is dispatched,
 * and again while an animation or quick forge runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class PanelForge : PanelBase
{
    /// <summary>
    /// Its maximum is set to the worker's maximum stamina on dispatch and to 0 on `Show`.
    /// </summary>
    public Slider StaminaSlider;
    public Slider TemperatureSlider;
    /// <summary>
    /// These are indexed 0 to 2 throughout, one per part, in step with `PercentageTexts`,
    /// `AddPartValueTexts`, `ForgeValueTexts` and `MaxForgeValueTexts`.
    /// </summary>
    public Slider[] PartSliders;
    public ItemList MsgList;
    public ScrollRect MessageScrollRect;

    public TextMeshProUGUI TemperatureText;
    public TextMeshProUGUI SkillLevelText;
    public TextMeshProUGUI WeaponText;
    public TextMeshProUGUI StaminaText;
    public TextMeshProUGUI WorkerNameText;
    public TextMeshProUGUI ProbabilityText;
    public TextMeshProUGUI OperationDescText;
    public TextMeshProUGUI QuickForgeQualityText;
    public TextMeshProUGUI[] PercentageTexts;
    public TextMeshProUGUI[] AddPartValueTexts;
    public TextMeshProUGUI[] ForgeValueTexts;
    public TextMeshProUGUI[] MaxForgeValueTexts;
    /// <summary>
    /// These are shown or hidden together by `UpdateCriticalLabel`.
    /// </summary>
    public GameObject[] CritGOs;
    public TextMeshProUGUI EditWeaponText;
    public TextMeshProUGUI TipText;
    public Toggle HanjingToggle;

    /// <summary>
    /// This is set only by a successful dispatch. Several methods read it without a null check, so
    /// they depend on a worker having been dispatched first.
    /// </summary>
    private Character CurrentChr;
    private SmithyData SmithyData;

    /// <summary>
    /// The quick forge sequence counts 0 to 3 here. Steps 0 to 2 each print a message, and step 3
    /// completes the forge.
    /// </summary>
    private int QuickForgeStep = 0;
    /// <summary>
    /// This timer is shared by two uses: it counts up to 1 second per queued part animation, and it
    /// counts down between quick forge messages.
    /// </summary>
    private float ElapsedTime = 0.0f;
    /// <summary>
    /// One instance is reused by every `ScrollMessage` coroutine instead of allocating a new yield
    /// object each time.
    /// </summary>
    readonly WaitForEndOfFrame mWaitForEndOfFrame = new WaitForEndOfFrame();

    /// <summary>
    /// This stays true while `PartQueue` has an entry being animated. `Update` clears it when the
    /// queue empties or a part overflows.
    /// </summary>
    private bool PlayingPartAnim = false;
    private bool QuickForging = false;
    /// <summary>
    /// Part increases are animated one after another, one second each, in arrival order.
    /// </summary>
    private Queue<PartData> PartQueue;
    /// <summary>
    /// Each entry is one part increase. `TargetValue` is the part value at enqueue time plus
    /// `AddValue`, and it caps the animation.
    /// </summary>
    struct PartData
    {
        public int Index;
        public float TargetValue;
        public int AddValue;
    }

    public override void Init(params object[] args)
    {
        // The flags and queue are reset here, so a reused panel starts with no pending animation.
        PlayingPartAnim = false;
        QuickForging = false;
        PartQueue = new Queue<PartData>();
        MsgList.Init();

        mContainer["DispatchChrBtn"].SetButtonOnClick(OnDispatchBtn);
        mContainer["Fire"].SetButtonOnClick(OnFireBtn);
        mContainer["Done"].SetButtonOnClick(OnFinishBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["FinishEditBtn"].SetButtonOnClick(OnFinishEditBtn);
        mContainer["ProductBtn"].SetButtonOnClick(OnProductBtn);

        // Tooltip text is built by a delegate at display time, so the tooltip always shows the
        // current vault amount rather than the amount at `Init`.
        System.Func<string> instantiate = delegate
        {
            ItemModel.Instance.TryGetItemInfo(SmithyModel.Instance.mGameData.HanjingID, out ItemInfo info);
            int num = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(info.ID);
            return Singleton<LocalizationManager>.Instance.FormatTextID("40346", info.GetText("Name"), num.ToString());
        };
        mContainer["Hanjing"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, instantiate);

        // This returns an empty string when the current worker and recipe have no forged template.
        // `UpdateQualityText` also hides this tooltip in that case.
        instantiate = delegate
        {
            if (SmithyModel.Instance.TryGetForgedTemplate(SmithyData.ChrID, SmithyData.RecipeID, out SmithyUserData.ForgedTemplate forgedTemplate))
            {
                return Singleton<LocalizationManager>.Instance.FormatTextID("1777", forgedTemplate.CoalCount.ToString(), forgedTemplate.Stamina.ToString());
            }
            return string.Empty;
        };
        mContainer["QuickForgeTooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, instantiate);

        mContainer["WeaponNameInputField"].SetInputFieldOnEndEdit((string value) =>
        {
            // When the edit ends with empty text, or `ApplyFilter` returns true, the field is
            // reset to the recipe item's colourless name. A fallback literal is used if the recipe
            // or item can't be resolved.
            if (value.Length == 0 || TextFilterManager.ApplyFilter(value, out string filterValue))
            {
                RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
                if (ItemModel.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo info))
                {
                    mContainer["WeaponNameInputField"].InputField.text = info.ColorlessName;
                }
                else
                {
                    mContainer["WeaponNameInputField"].InputField.text = "未命名";
                }
            }
        });
        // This mirrors the name field: empty or filter-matched text is replaced by the item's
        // default description, or by an empty string.
        mContainer["WeaponDescInputField"].SetInputFieldOnEndEdit((string value) =>
        {
            if (value.Length == 0 || TextFilterManager.ApplyFilter(value, out string filterValue))
            {
                RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
                if (ItemModel.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo info))
                {
                    mContainer["WeaponDescInputField"].InputField.text = info.GetText("Desc");
                }
                else
                {
                    mContainer["WeaponDescInputField"].InputField.text = string.Empty;
                }
            }
        });
        HanjingToggle.onValueChanged.AddListener(OnHanjingToggle);

        // Each `OperationMap` key names both a child container in `mContainer` and the operation
        // passed to `PerformOperation`. The foreach variable is captured per iteration, so each
        // button keeps its own key.
        foreach (var item in SmithyModel.Instance.mGameData.OperationMap)
        {
            var operation = item.Value;
            TransformContainer container = mContainer[item.Key];
            container["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(operation.NameID));
            container.SetButtonOnClick(() =>
            {
                OnOperationBtn(item.Key);
            });
            // These are the unscaled base costs. `UpdateOperationCost` rescales them once a worker
            // is known.
            if (operation.StaminaCost > 0)
            {
                container["Cost"].TextMeshProUGUI.SetText("{0}体力", operation.StaminaCost);
            }
            else
            {
                container["Cost"].TextMeshProUGUI.SetText(string.Empty);
            }
            container.SetOnPointerEnter((GameObject gameObject, PointerEventData eventData) =>
            {
                OperationDescText.text = Singleton<LocalizationManager>.Instance.GetText(operation.DescID);
            });
            container.SetOnPointerExit((GameObject gameObject, PointerEventData eventData) =>
            {
                OperationDescText.text = string.Empty;
            });
        }

        // Every listener added here must be removed with the same delegate in `UnInit`, or the
        // dispatcher keeps calling into a closed panel.
        EventDispatcher.AddListener<int, int>("Smithy.UpdatePart", UpdatePart);
        EventDispatcher.AddListener<string, string>("Smithy.DisplayMessage", DisplayMessage);
        EventDispatcher.AddListener<string, string>("Smithy.DisplayHyperLinkMessage", DisplayHyperLinkMessage);
        EventDispatcher.AddListener("Smithy.UpdateStamina", UpdateStamina);
        EventDispatcher.AddListener("Smithy.UpdateTemperature", UpdateTemperature);
        EventDispatcher.AddListener("Smithy.ShowEditRoot", ShowEditRoot);
        EventDispatcher.AddListener("Smithy.Reset", ResetUI);
        EventDispatcher.AddListener("Smithy.StartQuickForge", StartQuickForge);
        EventDispatcher.AddListener<bool>("Smithy.UpdateCriticalLabel", UpdateCriticalLabel);
    }

    public override void UnInit()
    {
        EventDispatcher.RemoveListener<int, int>("Smithy.UpdatePart", UpdatePart);
        EventDispatcher.RemoveListener<string, string>("Smithy.DisplayMessage", DisplayMessage);
        EventDispatcher.RemoveListener<string, string>("Smithy.DisplayHyperLinkMessage", DisplayHyperLinkMessage);
        EventDispatcher.RemoveListener("Smithy.UpdateStamina", UpdateStamina);
        EventDispatcher.RemoveListener("Smithy.UpdateTemperature", UpdateTemperature);
        EventDispatcher.RemoveListener("Smithy.ShowEditRoot", ShowEditRoot);
        EventDispatcher.RemoveListener("Smithy.Reset", ResetUI);
        EventDispatcher.RemoveListener("Smithy.StartQuickForge", StartQuickForge);
        EventDispatcher.RemoveListener<bool>("Smithy.UpdateCriticalLabel", UpdateCriticalLabel);
    }

    public override void Show(params object[] args)
    {
        // The mask stays on until `OnDispatchBtn` schedules a worker, so no operation can run
        // without one.
        Container["OperationMask"].Active = true;
        MsgList.Clear(true);

        SmithyData = SmithyModel.Instance.SmithyData;
        // A value of -1 marks "no worker". `UpdateProbabilityText` and `TryGetForgedTemplate` then
        // find no character.
        SmithyData.ChrID = -1;
        for (int i = 0; i < 3; i++)
        {
            PartSliders[i].maxValue = 0f;
            PartSliders[i].value = 0f;
            PercentageTexts[i].text = 0.ToString();
            ForgeValueTexts[i].text = 0.ToString();
            MaxForgeValueTexts[i].text = 0.ToString();
        }
        TipText.gameObject.SetActive(false);
        StaminaSlider.maxValue = 0.0f;

        WeaponText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
        SkillLevelText.text = string.Empty;
        WorkerNameText.text = string.Empty;
        SkillLevelText.text = string.Empty;
        // The toggle is set without notify so that showing the panel does not run
        // `OnHanjingToggle`, which would re-save the setting.
        HanjingToggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.AutoUseHanjing);

        // The refreshes run after the fields above are cleared, so they reflect the empty state:
        // no recipe gives a maximum of 0 and no worker gives 0 stamina.
        UpdateBaseValue();
        UpdateTemperature();
        UpdateStamina();
        UpdateProbabilityText();
        UpdateQualityText();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Hiding releases the scheduled worker and resets the shared `SmithyData`, so the next `Show`
    /// starts clean.
    /// </summary>
    public override void Hide()
    {
        SmithyModel.Instance.UnScheduleChr(SmithyData.ID, -1);
        SmithyData.Reset();
    }

    /// <summary>
    /// Costs scale by the worker's knowledge level in steps of 25. For example, level 60 gives
    /// index 60/25 = 2. A base cost of 5 with a ratio of 1.3 shows `CeilToInt(6.5)` = 7.
    /// </summary>
    private void UpdateOperationCost()
    {
        DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo(4);
        int quarterIndex = CurrentChr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge) / 25;
        float ratio = SmithyModel.Instance.mGameData.StaminaCostRatioTable[quarterIndex];
        foreach (var item in SmithyModel.Instance.mGameData.OperationMap)
        {
            var operation = item.Value;
            TransformContainer container = mContainer[item.Key];
            if (operation.StaminaCost > 0)
            {
                int cost = Mathf.CeilToInt(operation.StaminaCost * ratio);
                container["Cost"].TextMeshProUGUI.SetText("{0}体力", cost);
            }
            else
            {
                container["Cost"].TextMeshProUGUI.SetText(string.Empty);
            }
        }
    }

    /// <summary>
    /// The slider range and the "current / max" label are refreshed together from `SmithyData`.
    /// </summary>
    private void UpdateTemperature()
    {
        TemperatureSlider.maxValue = SmithyData.MaxTemperature;
        TemperatureSlider.value = SmithyData.CurrentTemperature;
        TemperatureText.SetText("{0} / {1}", SmithyData.CurrentTemperature, SmithyData.MaxTemperature);
    }

    /// <summary>
    /// With no worker, both the slider and the label show 0.
    /// </summary>
    private void UpdateStamina()
    {
        if (CurrentChr != null)
        {
            int value = CurrentChr.GetCurrentValue(CharacterPropertyType.Stamina);
            StaminaSlider.value = value;
            StaminaText.SetText("{0}", value);
        }
        else
        {
            StaminaSlider.value = 0f;
            StaminaText.SetText("0");
        }
    }

    /// <summary>
    /// Chance comes from `ExtraQualityChance`, indexed by knowledge level / 25 as in
    /// `UpdateOperationCost`. A flat 0.3 is added when auto-use is on and the vault holds more than
    /// zero of the `HanjingID` item.
    /// </summary>
    private void UpdateProbabilityText()
    {
        float probability = 0f;
        var chr = CharacterModel.Instance.GetChrByID(SmithyData.ChrID);
        if (chr != null)
        {
            DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo(4);
            int knowledgeLevel = chr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
            probability = SmithyModel.Instance.mGameData.ExtraQualityChance[knowledgeLevel / 25];
        }
        if (GlobalUserSettingManager.Setting.AutoUseHanjing && ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(SmithyModel.Instance.mGameData.HanjingID, false, 0, CompareType.Greater))
        {
            probability += 0.3f;
        }
        // This converts to a percentage rounded up at two decimals. For example, 0.12345 becomes
        // 1234.5, the ceiling is 1235, and 1235 / 100 = 12.35%.
        probability = Mathf.CeilToInt(probability * 10000) / 100f;
        ProbabilityText.SetText("{0}%", probability);
    }

    private void UpdateCriticalLabel(bool isShow)
    {
        foreach (var item in CritGOs)
        {
            item.SetActive(isShow);
        }
    }

    private void OnDispatchBtn()
    {
        // The callback runs only after a worker is picked. All panel updates happen only if
        // `ScheduleChr` accepts the first chosen ID.
        System.Action<List<int>> onDispatch = delegate (List<int> chrIDList)
        {
            if (SmithyModel.Instance.ScheduleChr(SmithyData.ID, chrIDList[0]))
            {
                DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo(4);
                CurrentChr = CharacterModel.Instance.GetChrByID(chrIDList[0]);
                WorkerNameText.text = CurrentChr.GetName();

                // 当前技能等级
                int knowledgeLevel = CurrentChr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);

                // 完成锻造操作所需技能等级不足提示
                if (SmithyData.RecipeID != null)
                {
                    RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
                    TipText.gameObject.SetActive((knowledgeLevel < recipeInfo.RequiredSkillLevel));
                }

                // 当前熟练度
                SkillLevelText.text = knowledgeLevel.ToString();
                StaminaSlider.maxValue = CurrentChr.GetMaxValue(CharacterPropertyType.Stamina);
                UpdateStamina();

                // Removing the mask here is what first enables the operation buttons after `Show`.
                mContainer["OperationMask"].Active = false;
                // The costs, quality and probability depend on the worker, so they are recomputed
                // after `CurrentChr` is set.
                UpdateOperationCost();
                UpdateQualityText();
                UpdateProbabilityText();
            }
        };
        // This opens the dispatch picker with a single slot. The call returns at once, and the
        // work happens in `onDispatch`.
        CharacterModel.Instance.OpenDispatchWorkUI(4, 1, true, true, onDispatch);
    }

    /// <summary>
    /// An empty or null colour leaves the message unstyled. Each call adds a new list item and then
    /// scrolls to the bottom.
    /// </summary>
    private void DisplayMessage(string color, string msg)
    {
        if (!string.IsNullOrEmpty(color))
        {
            msg = Custom.Util.SetTextColor(color, msg);
        }
        var index = MsgList.InstantiateItem();
        var item = mContainer[index];
        item.TextMeshProUGUI.SetText(msg);
        StartCoroutine(ScrollMessage());
    }

    /// <summary>
    /// This works like `DisplayMessage`, but it also turns on raycasts and attaches a
    /// `HandleHyperLink` so links in the text react to the pointer.
    /// </summary>
    private void DisplayHyperLinkMessage(string color, string msg)
    {
        if (!string.IsNullOrEmpty(color))
        {
            msg = Custom.Util.SetTextColor(color, msg);
        }
        var index = MsgList.InstantiateItem();
        var item = mContainer[index];
        item.TextMeshProUGUI.SetText(msg);
        item.TextMeshProUGUI.raycastTarget = true;
        HandleHyperLink handle = item.transform.gameObject.AddComponent<HandleHyperLink>();
        handle.onScroll = OnHyperLinkScroll;
        handle.onEnterLink = OnHyperLinkEnter;
        handle.onExitLink = OnHyperLinkExit;
        StartCoroutine(ScrollMessage());
    }

    /// <summary>
    /// The scroll waits until the end of the frame so the layout includes the new item. A
    /// normalized position of 0 is the bottom.
    /// </summary>
    private IEnumerator ScrollMessage()
    {
        yield return mWaitForEndOfFrame;
        MessageScrollRect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Scrolling over a link is passed on to the item detail panel, but only while that panel is
    /// open and interactable.
    /// </summary>
    private void OnHyperLinkScroll(PointerEventData eventData)
    {
        PanelBase panelBase = UIManager.Instance.GetUniquePanel(PanelEnum.ItemDetail);
        if (panelBase.isOpen && panelBase.Interactable)
        {
            panelBase.TryScroll(eventData);
        }
    }

    /// <summary>
    /// The link ID must be an integer string, because `int.Parse` throws on anything else.
    /// </summary>
    private void OnHyperLinkEnter(string id)
    {
        ItemData item = ItemModel.Instance.GetItemDataByID(int.Parse(id));
        ItemDetailUIArgs arg = ItemDetailUIArgs.Get();
        arg.Item = item;
        UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, arg);
    }

    private void OnHyperLinkExit(string id)
    {
        UIManager.Instance.CloseUnique(PanelEnum.ItemDetail);
    }

    /// <summary>
    /// The first increase on an empty queue starts the animation and sets the "+N" label at full
    /// opacity. Later increases only queue up; `Update` shows each label when its turn comes.
    /// </summary>
    private void UpdatePart(int index, int addValue)
    {
        if (PartQueue.Count == 0)
        {
            var color = AddPartValueTexts[index].color;
            color.a = 1f;
            AddPartValueTexts[index].color = color;
            AddPartValueTexts[index].SetText("+{0}", addValue);
            PlayingPartAnim = true;
            // The mask blocks further operations while the animation plays.
            mContainer["OperationMask"].Active = true;
        }
        PartQueue.Enqueue(new PartData()
        {
            Index = index,
            AddValue = addValue,
            TargetValue = SmithyData.PartValues[index] + addValue,
        });
    }

    private void OnOperationBtn(string name)
    {
        SmithyModel.Instance.PerformOperation(name);
    }

    /// <summary>
    /// Checks run in order: coal, recipe, materials, then worker. The first three print a message,
    /// and a missing worker returns silently.
    /// </summary>
    private void OnFireBtn()
    {
        if (SmithyData.CoalCount == 0)
        {
            var message = Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyNoCoal);
            DisplayMessage("#ffff00", message);
            return;
        }
        if (SmithyData.RecipeID == null)
        {
            var message = Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyNoProduct);
            DisplayMessage("#ffff00", message);
            return;
        }

        RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
        // The pooled list is returned when the using block ends, including on the early return
        // below.
        using (ListPool<string>.Block(out List<string> lackList))
        {
            if (!ItemModel.Instance.HasEnoughMaterials(recipeInfo, lackList))
            {
                StringBuilder message = Custom.Util.GetStringBuilder();
                // Missing material names are joined with a separator, and IDs without item info
                // are skipped.
                foreach (var materialInfoID in lackList)
                {
                    if (ItemModel.Instance.TryGetItemInfo(materialInfoID, out ItemInfo info))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("、");
                        }
                        message.Append(info.GetText("Name"));
                    }
                }
                string displayText = Singleton<LocalizationManager>.Instance.FormatTextID("1778", message.ToString());
                DisplayMessage("#ffffff", displayText);
                Custom.Util.RecycleStringBuiler(message);
                return;
            }
        }

        if (CurrentChr == null)
        {
            return;
        }

        // The coal count is remembered per recipe before firing consumes the coal.
        ItemModel.Instance.mUserData.ForgeCoalAmountMap[recipeInfo.ID] = SmithyData.CoalCount;
        // `Fired` gates `OnFinishBtn` and makes `OnCancel` refuse to leave.
        SmithyData.Fired = true;
        DisplayMessage("#ff0000", Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyFire), CurrentChr.GetName()));
        SmithyData.CurrentTemperature = SmithyData.BaseTemperature;
        UpdateTemperature();
        ItemModel.Instance.SynthetizeItem(SmithyData.RecipeID, 1);
        ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, StopeModel.Instance.mGameData.CoalInfoID, SmithyData.CoalCount, false, MsgShowType.None);
        // Controls stay disabled until `ResetUI` re-enables them.
        SetInteractable(false);
    }

    private void OnFinishBtn()
    {
        if (!SmithyData.Fired)
        {
            var message = Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyNoWorking);
            DisplayMessage("#ffff00", message);
            return;
        }

        // Every part must reach 80% of the perfect value. For example, with a perfect value of
        // 100, all parts need at least 80. An empty `PartValues` counts as ready.
        bool allPartReadyForUse = true;
        int minReadyValue = (int)(SmithyData.PerfectForgeValue * 0.8f);
        foreach (var value in SmithyData.PartValues)
        {
            if (value < minReadyValue)
            {
                allPartReadyForUse = false;
                break;
            }
        }

        // Both branches finish the same way on confirm. Only the prompt text differs.
        if (allPartReadyForUse)
        {
            string confirmText = Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyConfirmMessage);
            System.Action<bool> action = delegate (bool confirm)
            {
                if (confirm)
                {
                    SmithyModel.Instance.FinishSmithing();
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = confirmText,
                Callback = action,
                Buttons = PromptButton.Yes | PromptButton.No,
            });
        }
        else
        {
            string confirmText = Singleton<LocalizationManager>.Instance.GetText("40207");
            System.Action<bool> action = delegate (bool confirm)
            {
                if (confirm)
                {
                    SmithyModel.Instance.FinishSmithing();
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = confirmText,
                Callback = action,
                Buttons = PromptButton.Yes | PromptButton.No,
            });
        }
    }

    /// <summary>
    /// A part may reach 120% of `WorkToMake`. For example, 100 gives a slider maximum of 120.
    /// `Update` treats a target above that maximum as overflow. With no recipe, both values are 0.
    /// </summary>
    private void UpdateBaseValue()
    {
        int made = 0;
        if (SmithyData.RecipeID != null)
        {
            RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
            made = recipeInfo.WorkToMake;
        }
        int max = (int)(made * 1.2f);
        for (int i = 0; i < 3; i++)
        {
            MaxForgeValueTexts[i].SetText("{0}", max);
            PartSliders[i].maxValue = max;
        }
        SmithyData.PerfectForgeValue = made;
    }

    /// <summary>
    /// This runs on the model's reset event. It refreshes everything the last forge changed and
    /// re-enables the controls disabled by firing or quick forge.
    /// </summary>
    private void ResetUI()
    {
        UpdateTemperature();
        UpdateBaseValue();
        for (int i = 0; i < 3; i++)
        {
            PartSliders[i].value = 0f;
            PercentageTexts[i].text = 0.ToString();
            ForgeValueTexts[i].text = 0.ToString();
            MaxForgeValueTexts[i].text = 0.ToString();
        }
        UpdateOperationCost();
        UpdateCriticalLabel(false);
        UpdateProbabilityText();
        SetInteractable(true);
        UpdateQualityText();

        // 锻造操作所需技能等级不足提示
        DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo(4);
        // `CurrentChr` is dereferenced without a check, so a worker must have been dispatched
        // before a reset is raised.
        int knowledgeLevel = CurrentChr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
        if (SmithyData.RecipeID != null)
        {
            RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
            TipText.gameObject.SetActive((knowledgeLevel < recipeInfo.RequiredSkillLevel));
        }
    }

    /// <summary>
    /// The editor is filled from the recipe's item: the default name and description, plus a
    /// tooltip for the forged weapon itself. If the recipe item can't be resolved, fallback text is
    /// used and the tooltip is removed.
    /// </summary>
    private void ShowEditRoot()
    {
        if (ItemModel.Instance.TryGetItemInfo(RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID)?.ItemInfoID, out ItemInfo info))
        {
            ItemData weapon = ItemModel.Instance.GetItemDataByID(SmithyData.WeaponID);
            EditWeaponText.text = weapon.GetName();
            ToolTip toolTip = EditWeaponText.GetComponent<ToolTip>();

            System.Func<PanelBase> callback = delegate
            {
                ItemDetailUIArgs arg = ItemDetailUIArgs.Get();
                arg.Item = weapon;
                var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, arg);
                return panel;
            };
            toolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, callback);

            string name = info.ColorlessName;
            mContainer["WeaponNameInputField"].InputField.text = name;
            mContainer["WeaponDescInputField"].InputField.text = info.GetText("Desc");
        }
        else
        {
            EditWeaponText.text = "未命名";
            EditWeaponText.GetComponent<ToolTip>().UnInit();
            mContainer["WeaponNameInputField"].InputField.text = "未命名";
            mContainer["WeaponDescInputField"].InputField.text = string.Empty;
        }
        mContainer["EditRoot"].Active = true;
    }

    /// <summary>
    /// Line breaks are removed from the name and description before they are passed to
    /// `OverSmithing`, so both are single lines.
    /// </summary>
    private void OnFinishEditBtn()
    {
        string name = mContainer["WeaponNameInputField"].InputField.text
            .Replace("\r", string.Empty)
            .Replace("\n", string.Empty);
        string desc = mContainer["WeaponDescInputField"].InputField.text
            .Replace("\r", string.Empty)
            .Replace("\n", string.Empty);
        SmithyModel.Instance.OverSmithing(CurrentChr, name, desc);
        mContainer["EditRoot"].Active = false;
    }

    private void OnProductBtn()
    {
        // This returns true only when the recipe is accepted: materials are sufficient and the
        // item info resolves.
        System.Func<RecipeInfo, bool> onSeelect = delegate (RecipeInfo recipeInfo)
        {
            if (!ItemModel.Instance.HasEnoughMaterials(recipeInfo))
            {
                RecordModel.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1776"));
                return false;
            }

            if (ItemModel.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo info))
            {
                SmithyData.RecipeID = recipeInfo.ID;
                WeaponText.text = info.GetText("Name");
                System.Func<PanelBase> callback = delegate
                {
                    ItemDetailUIArgs arg = ItemDetailUIArgs.Get();
                    arg.Info = info;
                    var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, arg);
                    return panel;
                };
                WeaponText.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ItemDetail, callback);

                // The maximums, quality and coal amount depend on the recipe, so they are
                // refreshed after `RecipeID` changes.
                UpdateBaseValue();
                UpdateQualityText();
                SmithyModel.Instance.SetCoalAmountAutomatic();

                // 完成锻造操作所需技能等级不足提示
                if (WorkerNameText.text.Length > 0)
                {
                    var chr = CharacterModel.Instance.GetChrByID(SmithyData.ChrID);
                    DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo(4);
                    int knowledgeLevel = chr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
                    TipText.gameObject.SetActive((knowledgeLevel < recipeInfo.RequiredSkillLevel));
                }
                return true;
            }
            return false;
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectRecipe, 5, onSeelect);
    }

    /// <summary>
    /// The quick forge quality and its tooltip are shown only when a forged template exists for the
    /// current worker and recipe.
    /// </summary>
    private void UpdateQualityText()
    {
        if (SmithyModel.Instance.TryGetForgedTemplate(SmithyData.ChrID, SmithyData.RecipeID, out var forgedTemplate))
        {
            var info = ItemModel.Instance.GetQualityInfo(forgedTemplate.BaseQuality);
            QuickForgeQualityText.text = info.GetName();
            mContainer["QuickForgeTooltip"].Active = true;
        }
        else
        {
            QuickForgeQualityText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
            mContainer["QuickForgeTooltip"].Active = false;
        }
    }

    private void Update()
    {
        if (!isOpen)
            return;

        // Each queued increase is animated over about one second, because the value grows by
        // `addValue` per second. The value is clamped to the target so frame timing can't
        // overshoot.
        if (PlayingPartAnim)
        {
            ElapsedTime += Time.deltaTime;
            int index = PartQueue.Peek().Index;
            int addValue = PartQueue.Peek().AddValue;
            float targetValue = PartQueue.Peek().TargetValue;

            SmithyData.PartValues[index] += addValue * Time.deltaTime;
            if (SmithyData.PartValues[index] > targetValue)
            {
                SmithyData.PartValues[index] = targetValue;
            }

            ForgeValueTexts[index].SetText("{0:0}", SmithyData.PartValues[index]);
            // This is shown relative to the perfect value, not the slider maximum. For example, 90
            // out of 100 shows 90 even though the bar runs to 120.
            int percentage = (int)(SmithyData.PartValues[index] / SmithyData.PerfectForgeValue * 100f);
            PercentageTexts[index].SetText("{0}", percentage);
            // The slider chases the part value at the same rate and is clamped to it, so it never
            // moves ahead of the number.
            if (PartSliders[index].value < SmithyData.PartValues[index])
            {
                PartSliders[index].value += addValue * Time.deltaTime;
                if (PartSliders[index].value > SmithyData.PartValues[index])
                {
                    PartSliders[index].value = SmithyData.PartValues[index];
                }
            }

            var color = AddPartValueTexts[index].color;
            // The alpha drops by 1 per second, so the "+N" label fades out over the same second.
            color.a -= Time.deltaTime;
            AddPartValueTexts[index].color = color;

            if (ElapsedTime >= 1f)
            {
                ElapsedTime = 0f;
                // A target above the slider maximum counts as overflow. The rest of the queue is
                // dropped and the model restarts the forge.
                if (targetValue > PartSliders[index].maxValue)
                {
                    // 超标
                    PartQueue.Clear();
                    PlayingPartAnim = false;
                    mContainer["OperationMask"].Active = false;
                    SmithyModel.Instance.RestartSmithy();
                    string message = Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyOverFlow), CurrentChr.GetName());
                    DisplayMessage("#ff0000", message);
                    return;
                }
                // The finished entry is removed only after its full second. The next entry's label
                // is then shown at full opacity.
                PartQueue.Dequeue();
                if (PartQueue.Count > 0)
                {
                    var data = PartQueue.Peek();
                    var alphaColor = AddPartValueTexts[data.Index].color;
                    alphaColor.a = 1f;
                    AddPartValueTexts[data.Index].color = alphaColor;
                    AddPartValueTexts[data.Index].SetText("+{0}", data.AddValue);
                }
                else
                {
                    PlayingPartAnim = false;
                    mContainer["OperationMask"].Active = false;
                }
            }
        }

        if (QuickForging)
        {
            // This countdown starts at 0, so step 0 fires on the next frame. Steps 0 to 2 each
            // wait 0.6 seconds. Step 3 falls through the default case and completes about 1.8
            // seconds after the start.
            ElapsedTime -= Time.deltaTime;
            if (ElapsedTime <= 0f)
            {
                switch (QuickForgeStep)
                {
                    case 0:
                        var str1 = Singleton<LocalizationManager>.Instance.FormatTextID("40211", CurrentChr.GetName());
                        DisplayMessage("#ff0000", str1);
                        ElapsedTime = 0.6f;
                        break;
                    case 1:
                        var str2 = Singleton<LocalizationManager>.Instance.FormatTextID("40229", CurrentChr.GetName());
                        DisplayMessage("#00ffff", str2);
                        ElapsedTime = 0.6f;
                        break;
                    case 2:
                        var recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
                        ItemModel.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out var itemInfo);
                        var str3 = Singleton<LocalizationManager>.Instance.FormatTextID("40234", CurrentChr.GetName(), itemInfo.GetText("Name"));
                        DisplayMessage("#00ffff", str3);
                        ElapsedTime = 0.6f;
                        break;
                    default:
                        break;
                }

                if (QuickForgeStep < 3)
                {
                    QuickForgeStep += 1;
                }
                else
                {
                    QuickForgeStep = 0;
                    QuickForging = false;
                    SmithyModel.Instance.FinishQuickForge();
                    mContainer["OperationMask"].Active = false;
                }
            }
        }
    }

    /// <summary>
    /// This does nothing while the name editor is open. While fired, it only shows a notice. During
    /// a quick forge it is ignored. Otherwise it asks before closing.
    /// </summary>
    public override void OnCancel()
    {
        if (!mContainer["EditRoot"].Active)
        {
            if (SmithyData.Fired)
            {
                var content = Singleton<LocalizationManager>.Instance.GetText(ConstText.SmithyNotAllowLeave);
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = content,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes,
                });
            }
            else
            {
                if (QuickForging)
                    return;

                System.Action<bool> confirmCallback = delegate (bool confirm)
                {
                    if (confirm)
                    {
                        UIManager.Instance.Close(this);
                    }
                };
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Buttons = PromptButton.Yes | PromptButton.No,
                    Content = "是否退出锻造？",
                    Callback = confirmCallback,
                });
            }
        }
    }

    /// <summary>
    /// Confirming while the editor is open submits the edit. At any other time it does nothing.
    /// </summary>
    public override void OnConfirm()
    {
        if (mContainer["EditRoot"].Active)
        {
            OnFinishEditBtn();
        }
    }

    /// <summary>
    /// The setting is saved immediately, and the displayed chance is updated because the 0.3 bonus
    /// depends on it.
    /// </summary>
    private void OnHanjingToggle(bool isOn)
    {
        GlobalUserSettingManager.Setting.AutoUseHanjing = isOn;
        GlobalUserSettingManager.Save();
        UpdateProbabilityText();
    }

    /// <summary>
    /// These five controls are toggled together. They are disabled by firing and by quick forge,
    /// and re-enabled by `ResetUI`.
    /// </summary>
    private void SetInteractable(bool interactable)
    {
        HanjingToggle.interactable = interactable;
        mContainer["ProductBtn"].Button.interactable = interactable;
        mContainer["DispatchChrBtn"].Button.interactable = interactable;
        mContainer["Fire"].Button.interactable = interactable;
        mContainer["QuickForge"].Button.interactable = interactable;
    }

    /// <summary>
    /// The step and the shared timer are reset so `Update` starts the message sequence on the next
    /// frame. The mask and disabled controls block input until it finishes.
    /// </summary>
    private void StartQuickForge()
    {
        QuickForging = true;
        QuickForgeStep = 0;
        ElapsedTime = 0.0f;
        mContainer["OperationMask"].Active = true;
        SetInteractable(false);
    }
}
