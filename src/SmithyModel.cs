/*
 * Runs the smithy building. It keeps a stored best-result record per character and recipe, the
 * state of the current forging session, and the operations a player triggers while forging.
 * InitModel creates the operation map, and AfterLoadGameData fills it by binding each configured
 * operation name to a private parameterless method, so InitModel must come first. PerformOperation
 * dispatches to those methods by name. Manual operations change SmithyData and broadcast events,
 * FinishSmithing grades the three part values into a quality and generates equipment, and
 * OverSmithing names that equipment, puts it in the vault and records the result. QuickForge and
 * FinishQuickForge reuse a recorded result instead.
 */
using Custom;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Reached through SingletonMonoBehaviour&lt;SmithyModel&gt;.Instance. The building registration
/// and the reflected handlers are both bound to that singleton, so operations always act on its
/// state.
/// </summary>
public class SmithyModel : ModelBase<SmithyModel>, IBuildingModel, IModel
{
    /// <summary>
    /// Set in InitModel. It is only used here to report a failed game data load.
    /// </summary>
    private ILogService mLogService;

    /// <summary>
    /// Configuration read in LoadGameData: operation stamina costs, tables indexed by knowledge
    /// level divided by 25, coal and temperature limits, and quality thresholds.
    /// </summary>
    public SmithyGameData mGameData;

    /// <summary>
    /// Persisted part, written by SaveGame: a map from character ID to recipe ID to the best
    /// recorded forging result, which QuickForge reuses.
    /// </summary>
    public SmithyUserData mUserData;

    /// <summary>
    /// Live state of the current session. AfterLoadUserData rebuilds it, UnloadUserData clears it
    /// and RestartSmithy resets it. SaveGame does not write it.
    /// </summary>
    public SmithyData SmithyData { get; set; }

    /// <summary>
    /// Maps an operation name from the game data to a delegate bound to the matching private
    /// method. AfterLoadGameData fills it and PerformOperation reads it.
    /// </summary>
    private Dictionary<string, Action> OperationHandlerMap;

    void IModel.SaveGame(string path)
    {
        // Only mUserData is saved, so an unfinished session held in SmithyData is not kept;
        // AfterLoadUserData builds a fresh one.
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Smithy";
        // Registers the singleton with BuildingModel under the smithy building type.
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.Smithy, SingletonMonoBehaviour<SmithyModel>.Instance);
        // Created empty here and filled later by AfterLoadGameData.
        OperationHandlerMap = new Dictionary<string, Action>();
    }

    void IModel.LoadGameData()
    {
        // On failure an error is only logged. AfterLoadGameData and every operation later read
        // mGameData without checking it.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Smithy, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {
        var modelType = typeof(SmithyModel);
        foreach (var pair in mGameData.OperationMap)
        {
            var name = pair.Key;
            // Looks up a non-public instance method whose name equals the operation key, so the
            // key Blast finds the private Blast method. Keys with no such method are skipped, and
            // PerformOperation later ignores them.
            var handler = modelType.GetMethod(name,
                                              BindingFlags.NonPublic |
                                              BindingFlags.Instance);
            if (handler != null)
            {
                // CreateDelegate needs the method to fit Action, so each handler must take no
                // parameters and return void. The delegate is bound to the singleton instance.
                var action = (Action)Delegate.CreateDelegate(typeof(Action),
                                                              SingletonMonoBehaviour<SmithyModel>.Instance,
                                                              handler);
                // Add throws on a repeated key, so running this twice against the same map would
                // fail.
                OperationHandlerMap.Add(name, action);
            }
        }
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // Every branch leaves mUserData with a non-null TemplateMap, which TryGetForgedTemplate
        // and UpdateForgedTemplate index without checks. A null path starts from empty data.
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<SmithyUserData>(mName, DataType.User, path);
            // When Load yields null, empty user data is used instead.
            if (mUserData == null)
            {
                mUserData = new SmithyUserData()
                {
                    TemplateMap = new Dictionary<int, Dictionary<string, SmithyUserData.ForgedTemplate>>()
                };
            }
            else if (mUserData.TemplateMap == null)
            {
                // Loaded data whose map came back null gets an empty one.
                mUserData.TemplateMap = new Dictionary<int, Dictionary<string, SmithyUserData.ForgedTemplate>>();
            }
        }
        else
        {
            mUserData = new SmithyUserData()
            {
                TemplateMap = new Dictionary<int, Dictionary<string, SmithyUserData.ForgedTemplate>>()
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
        // Ties the session to the finished smithy building's ID. AddBuilding can overwrite it
        // later.
        var id = SingletonMonoBehaviour<BuildingModel>.Instance.GetFinishedBuildingID((int)BuildingType.Smithy);
        // ChrID -1 stands for no assigned character until ScheduleChr sets one. PartValues holds
        // one value per part, indexed 0 to 2 by ForgeTop, ForgeMiddle and ForgeBottom.
        SmithyData = new SmithyData()
        {
            ID = id,
            ChrID = -1,
            PartValues = new float[3],
        };
    }

    void IModel.UnloadUserData()
    {
        // After this, any method that reads SmithyData needs AfterLoadUserData to run again.
        SmithyData = null;
    }

    public bool TryGetForgedTemplate(int chrID, string recipeID, out SmithyUserData.ForgedTemplate template)
    {
        // template stays null whenever false is returned.
        template = null;

        // A null or empty recipe ID never matches. This also keeps a null key out of the
        // Dictionary lookup, which would throw.
        if (string.IsNullOrEmpty(recipeID))
        {
            return false;
        }

        // Two-level lookup: first the character's map, then the recipe within it. A miss at either
        // level returns false.
        return mUserData.TemplateMap.TryGetValue(chrID, out var templateMap) &&
               templateMap.TryGetValue(recipeID, out template);
    }

    public void UpdateForgedTemplate()
    {
        // Records the manual session that just finished for the current character and recipe,
        // creating both map levels on first use.
        if (!mUserData.TemplateMap.TryGetValue(SmithyData.ChrID, out var templateMap))
        {
            templateMap = new Dictionary<string, SmithyUserData.ForgedTemplate>();
            mUserData.TemplateMap[SmithyData.ChrID] = templateMap;
        }
        if (!templateMap.TryGetValue(SmithyData.RecipeID, out var template))
        {
            // The first result for this pair is stored as is. SmithyData.StaminaCost is the total
            // that CostStamina added up during the session.
            template = new SmithyUserData.ForgedTemplate();
            templateMap[SmithyData.RecipeID] = template;
            template.BaseQuality = SmithyData.Quality;
            template.CoalCount = SmithyData.CoalCount;
            template.Stamina = SmithyData.StaminaCost;
        }
        else
        {
            //根据配方的品级、耗炭量、消耗体力数值，记录最低配方

            if (template.BaseQuality > SmithyData.Quality)
            {
                // A result with lower quality than the record never replaces it.
                return;
            }
            else if (template.BaseQuality < SmithyData.Quality)
            {
                // A higher quality replaces all three fields, even if it cost more stamina or
                // coal.
                template.BaseQuality = SmithyData.Quality;
                template.CoalCount = SmithyData.CoalCount;
                template.Stamina = SmithyData.StaminaCost;
                return;
            }

            // At equal quality, lower stamina wins and its coal count is taken with it. For
            // example, a record of quality 2, stamina 30 and coal 5, met by a quality 2 result
            // with stamina 25 and coal 7, becomes stamina 25 and coal 7.
            if (template.Stamina < SmithyData.StaminaCost)
            {
                return;
            }
            else if (template.Stamina > SmithyData.StaminaCost)
            {
                template.CoalCount = SmithyData.CoalCount;
                template.Stamina = SmithyData.StaminaCost;
                return;
            }

            // Coal alone decides only when quality and stamina are both equal, and the smaller
            // count is kept.
            if (template.CoalCount > SmithyData.CoalCount)
            {
                template.CoalCount = SmithyData.CoalCount;
            }
        }
    }

    public bool ScheduleChr(int buildingID, int chrID)
    {
        var success = false;

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        // The character must be able to work the smith dispatch type. On success any previous
        // ChrID is replaced.
        if (chrData.CanWork((int)DispatchType.Smith))
        {
            SmithyData.ChrID = chrID;
            success = true;
        }
        else
        {
            // On refusal ChrID is left as it was, and a floating message names the character.
            var tips = LocalizationManager.Instance.FormatTextID(ConstText.NoMatchedSkill, chrData.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(tips);
        }

        return success;
    }

    public void UnScheduleChr(int chrID)
    {
    }

    public void UnScheduleChr(int buildingID, int chrID)
    {
    }

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
    }

    void IBuildingModel.AddBuilding(int buildingID)
    {
        // Overwrites the building ID set in AfterLoadUserData. SmithyData must already exist.
        SmithyData.ID = buildingID;
    }

    private void CostStamina(Character character, int baseValue)
    {
        // Scales a base stamina cost by the character's knowledge bracket and charges it. The
        // charge is added to the session total that UpdateForgedTemplate records.
        var dispatchData = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)DispatchType.Smith);
        // Integer division forms brackets: 0 to 24 gives 0, 25 to 49 gives 1, and so on. The ratio
        // table needs an entry for every bracket reached.
        var level = character.GetKnowledgeLevel(dispatchData.RequiredKnowledge) / 25;
        // With base 10 and ratio 1.25, CeilToInt(12.5) charges 13 stamina.
        var value = Mathf.CeilToInt(baseValue * mGameData.StaminaCostRatioTable[level]);
        character.ChangeStatRawValue(CharacterPropertyType.Stamina, -value);
        SmithyData.StaminaCost += value;

        EventDispatcher.Broadcast(EventName.UpdateSmithyStamina);
    }

    public void PerformOperation(string name)
    {
        // Unknown names do nothing. Valid names are the OperationMap keys that found a method.
        if (OperationHandlerMap.TryGetValue(name, out var action))
        {
            action();
        }
    }

    public void SetCoalAmountAutomatic()
    {
        // Applies the coal amount stored per recipe in ItemModel's user data, but only if the
        // vault can cover it.
        var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
        // With no recipe, null is passed as the item ID, and nothing happens when TryGetItemInfo
        // fails.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID,
                                                                      out var info))
        {
            // A missing entry leaves amount at 0 and is handled like a stored 0.
            SingletonMonoBehaviour<ItemModel>.Instance.mUserData.ForgeCoalAmountMap.TryGetValue(recipeInfo.ID, out var amount);

            //如果为零，沿用上一次的耗炭量
            if (amount == 0)
            {
                return;
            }

            // If the vault holds less coal than the stored amount, the current amount stays. No
            // coal is consumed in this method.
            if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(SingletonMonoBehaviour<StopeModel>.Instance.mGameData.CoalInfoID, false, amount, CompareType.Less))
            {
                return;
            }

            SmithyData.CoalCount = amount;
            // MaxTemperature is recomputed whenever CoalCount changes, both here and in AddCoal's
            // callback.
            SmithyData.MaxTemperature = (int)(SmithyData.BaseTemperature * mGameData.MaxTemperatureRatio);

            EventDispatcher.Broadcast(EventName.UpdateSmithyTemperature);
        }
    }

    // 添加煤炭
    private void AddCoal()
    {
        // Counts coal in the vault only.
        var totalAmount = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetItemAmount(SingletonMonoBehaviour<StopeModel>.Instance.mGameData.CoalInfoID, false);
        if (totalAmount == 0)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyCoalUseUp);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        // Coal is taken from the vault only while the forge is fired. When it is not fired, the
        // slider starts at 0 and the amount is only set.
        var curCoalCount = SmithyData.Fired ? SmithyData.CoalCount : 0;
        if (curCoalCount == mGameData.MaxCoal)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyMaxCoal);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);
            return;
        }

        // Fired with CoalCount 3, vault 10 and MaxCoal 8 gives a range of 3 to 8. Not fired with
        // vault 5 gives 0 to 5.
        var maxValue = SmithyData.Fired ? Mathf.Min(SmithyData.CoalCount + totalAmount, mGameData.MaxCoal) :
                                          Mathf.Min(totalAmount, mGameData.MaxCoal);

        // Receives the amount chosen in the edit panel. Choosing the current amount changes
        // nothing.
        Action<int> callback = (amount) =>
        {
            if (amount == SmithyData.CoalCount)
            {
                return;
            }

            // Only the difference is taken from the vault: going from 3 to 6 while fired consumes
            // 3.
            var costValue = amount - SmithyData.CoalCount;
            SmithyData.CoalCount = amount;
            SmithyData.MaxTemperature = (int)(SmithyData.BaseTemperature * mGameData.MaxTemperatureRatio);
            if (SmithyData.Fired)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault,
                                                                                         SingletonMonoBehaviour<StopeModel>.Instance.mGameData.CoalInfoID,
                                                                                         costValue,
                                                                                         false);
            }
            var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyAddCoal),
                                                                 chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);

            EventDispatcher.Broadcast(EventName.UpdateSmithyTemperature);
        };

        var args = PanelEditAmount.GetArgs();
        args.CurValue = SmithyData.CoalCount;
        // While fired, MinValue is the coal already burning, so the chosen amount is not meant to
        // go below it.
        args.MinValue = curCoalCount;
        args.MaxValue = maxValue;
        args.Title = LocalizationManager.Instance.GetText("40315");
        args.Callback = callback;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
    }

    // 鼓风
    private void Blast()
    {
        // Blast, Cooldown, Forge and RandomForge share the same guards. The forge must be fired,
        // and stamina at or below the cost ends the whole session through RestartSmithy.
        if (!SmithyData.Fired)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyNotFired);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
        var stamina = chrData.GetCurrentValue(CharacterPropertyType.Stamina);
        // Stamina exactly equal to the cost counts as too little.
        if (stamina <= mGameData.OperationMap["Blast"].StaminaCost)
        {
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyLackStamina), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ff0000", text);
            RestartSmithy();
            return;
        }
        // Stamina is charged before the temperature check. A blast at MaxTemperature therefore
        // still costs stamina and only shows a message.
        CostStamina(chrData, mGameData.OperationMap["Blast"].StaminaCost);
        if (SmithyData.CurrentTemperature >= SmithyData.MaxTemperature)
        {
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyBlastFailed), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }
        // Raises by 20 and clamps to the maximum: 95 with a maximum of 100 becomes 100.
        SmithyData.CurrentTemperature += 20;
        if (SmithyData.CurrentTemperature > SmithyData.MaxTemperature)
        {
            SmithyData.CurrentTemperature = SmithyData.MaxTemperature;
        }
        EventDispatcher.Broadcast(EventName.UpdateSmithyTemperature);
        var text2 = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyBlast), chrData.GetName());
        EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ff0000", text2);
    }

    // 灭火
    private void Cooldown()
    {
        if (!SmithyData.Fired)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyNotFired);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
        var stamina = chrData.GetCurrentValue(CharacterPropertyType.Stamina);
        if (stamina <= mGameData.OperationMap["Cooldown"].StaminaCost)
        {
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyLackStamina), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ff0000", text);
            RestartSmithy();
            return;
        }
        // Below 11, cooling is refused and no stamina is charged.
        if (SmithyData.CurrentTemperature < 11)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyNotAllowCooldown);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }
        // Lowers by 20 with a floor of 10, so 25 becomes 10 rather than 5. Stamina is charged
        // after this change.
        SmithyData.CurrentTemperature -= 20;
        if (SmithyData.CurrentTemperature < 10)
        {
            SmithyData.CurrentTemperature = 10;
        }

        CostStamina(chrData, mGameData.OperationMap["Cooldown"].StaminaCost);
        EventDispatcher.Broadcast(EventName.UpdateSmithyTemperature);
        var text2 = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyCooldown), chrData.GetName());
        EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text2);
    }

    // 淬火片
    private void ForgeTop()
    {
        // The three entry points pass part indices 0, 1 and 2, each with its own stamina cost from
        // OperationMap.
        Forge(0, mGameData.OperationMap["ForgeTop"].StaminaCost);
    }

    // 淬火骨
    private void ForgeMiddle()
    {
        Forge(1, mGameData.OperationMap["ForgeMiddle"].StaminaCost);
    }

    // 淬火脊
    private void ForgeBottom()
    {
        Forge(2, mGameData.OperationMap["ForgeBottom"].StaminaCost);
    }

    private void Forge(int index, int staminaCost)
    {
        if (!SmithyData.Fired)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyNotFired);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
        var stamina = chrData.GetCurrentValue(CharacterPropertyType.Stamina);
        if (stamina <= staminaCost)
        {
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyLackStamina), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ff0000", text);
            RestartSmithy();
            return;
        }
        // Uses float division because PartValues holds floats. A part at 45 of a perfect 50 gives
        // 90, so the hit goes ahead. A part at or above perfect is refused without charging
        // stamina.
        var percentage = (int)(SmithyData.PartValues[index] / SmithyData.PerfectForgeValue * 100);
        if (percentage >= 100)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyPartDone);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);
            return;
        }

        // The hit grows with temperature: at temperature 60 and a random factor of 1.0,
        // CeilToInt(2 + 30) gives 32.
        var value = Mathf.CeilToInt(2 + SmithyData.CurrentTemperature * 0.5f * UnityEngine.Random.Range(0.9f, 1.1f));

        // A critical armed by an earlier hit is used up by this one and triples it.
        if (SmithyData.Critical)
        {
            SmithyData.Critical = false;
            value *= 3;
            // The tripled hit is capped so the part lands exactly on the perfect value: part 45,
            // perfect 50 and value 96 gives 5.
            if (SmithyData.PartValues[index] + value > SmithyData.PerfectForgeValue)
            {
                value = SmithyData.PerfectForgeValue - (int)SmithyData.PartValues[index];
            }
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyPerfectForge), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);
            EventDispatcher.Broadcast(EventName.UpdateSmithyCriticalLabel, false);
        }
        else
        {
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyForge), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);

            var dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)DispatchType.Smith);
            var knowledgeLevel = chrData.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
            var knowledgeLevel2 = knowledgeLevel / 25;
            // A normal hit may arm a critical for the next Forge call. The chance is looked up by
            // knowledge bracket.
            if (UnityEngine.Random.value < mGameData.CriticalChance[knowledgeLevel2])
            {
                SmithyData.Critical = true;
                text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyCritical), chrData.GetName());
                EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);

                EventDispatcher.Broadcast(EventName.UpdateSmithyCriticalLabel, true);
            }
        }
        // Stamina is charged on every hit that passes the checks, critical or not.
        CostStamina(chrData, staminaCost);
        // Each hit cools the forge by 5, never below 10.
        SmithyData.CurrentTemperature -= 5;
        if (SmithyData.CurrentTemperature < 10)
        {
            SmithyData.CurrentTemperature = 10;
        }
        EventDispatcher.Broadcast(EventName.UpdateSmithyTemperature);
        // PartValues is not changed here. Only the part index and the increment are broadcast.
        EventDispatcher.Broadcast(EventName.UpdateSmithyPart, index, value);

        SingletonMonoBehaviour<AudioManager>.Instance.PlayForgeAudio(true);
    }

    // 随机淬火
    private void RandomForge()
    {
        if (!SmithyData.Fired)
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyNotFired);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
        var stamina = chrData.GetCurrentValue(CharacterPropertyType.Stamina);
        if (stamina <= mGameData.OperationMap["RandomForge"].StaminaCost)
        {
            var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyLackStamina), chrData.GetName());
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ff0000", text);
            RestartSmithy();
            return;
        }
        var text2 = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyRandomForge), chrData.GetName());
        EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#00ffff", text2);
        // Stamina is charged once for both hits.
        CostStamina(chrData, mGameData.OperationMap["RandomForge"].StaminaCost);

        var dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)DispatchType.Smith);
        var knowledgeLevel = chrData.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
        var knowledgeLevel2 = knowledgeLevel / 25;
        // Hits two neighbouring parts, starting at a random index from 0 to 2 and wrapping, so a
        // start at 2 hits part 2 and then part 0.
        var index = UnityEngine.Random.Range(0, 3);
        for (var i = 0; i < 2; i++)
        {
            // Uses the full temperature instead of half as in Forge. The second hit uses the
            // temperature the first one lowered, so starting at 40 the hits are about 42 and then
            // about 37.
            var value = Mathf.CeilToInt(2 + SmithyData.CurrentTemperature * 1 * UnityEngine.Random.Range(0.9f, 1.1f));
            EventDispatcher.Broadcast(EventName.UpdateSmithyPart, index, value);
            index++;

            SmithyData.CurrentTemperature -= 5;
            if (SmithyData.CurrentTemperature < 10)
            {
                SmithyData.CurrentTemperature = 10;
            }
            if (index == 3)
            {
                index = 0;
            }

            // Only arms a critical. Unlike Forge, it never uses up or triples one that is already
            // armed.
            if (SmithyData.Critical == false)
            {
                if (UnityEngine.Random.value < mGameData.CriticalChance[knowledgeLevel2])
                {
                    SmithyData.Critical = true;
                    var text3 = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyCritical), chrData.GetName());
                    EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text3);
                    EventDispatcher.Broadcast(EventName.UpdateSmithyCriticalLabel, true);
                }
            }
        }

        EventDispatcher.Broadcast(EventName.UpdateSmithyTemperature);
        SingletonMonoBehaviour<AudioManager>.Instance.PlayForgeAudio(false);
    }

    // 迅捷制作
    private void QuickForge()
    {
        // Checks run in order: product, stored template, coal, stamina, materials. The first
        // failure shows a message and nothing is consumed.
        var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
        if (recipeInfo == null || !SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo.ItemInfoID,
                                                                out var info))
        {
            var text = LocalizationManager.Instance.GetText(ConstText.SmithyNoProduct);
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        // The template is looked up under the recipe's own ID for the assigned character.
        if (!TryGetForgedTemplate(SmithyData.ChrID, recipeInfo.ID, out var template))
        {
            var text = LocalizationManager.Instance.GetText("40206");
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(SingletonMonoBehaviour<StopeModel>.Instance.mGameData.CoalInfoID, false, template.CoalCount, CompareType.Less))
        {
            var text = LocalizationManager.Instance.GetText("40291");
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
        // Unlike the manual operations, stamina exactly equal to the template cost is enough here.
        if (chrData.GetCurrentValue(CharacterPropertyType.Stamina) < template.Stamina)
        {
            var text = LocalizationManager.Instance.GetText("40292");
            EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffff00", text);
            return;
        }

        // The using block disposes the pooled list handle on every exit, including the early
        // return below.
        using (ListPool<string>.Block(out var missingMatInfoIDList))
        {
            //校验材料是否足够
            if (!SingletonMonoBehaviour<ItemModel>.Instance.HasEnoughMaterials(recipeInfo, missingMatInfoIDList))
            {
                //收集缺少的材料名字
                var sb = Custom.Util.GetStringBuilder();
                {
                    foreach (var matInfoID in missingMatInfoIDList)
                    {
                        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(matInfoID, out var matInfo))
                        {
                            if (sb.Length > 0)
                            {
                                // Separates the names of missing materials in the message.
                                sb.Append("、");
                            }
                            sb.Append(matInfo.GetText("Name"));
                        }
                    }
                }

                {
                    var text = LocalizationManager.Instance.FormatTextID("1778", sb.ToString());
                    EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#ffffff", text);

                    // The builder is recycled only after its text has been formatted into the
                    // message.
                    Custom.Util.RecycleStringBuiler(sb);
                }

                return;
            }
        }

        // Costs are taken only after every check has passed: first the template's coal, then the
        // recipe through SynthetizeItem, then the template's stamina.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault,
                                                                                 SingletonMonoBehaviour<StopeModel>.Instance.mGameData.CoalInfoID,
                                                                                 template.CoalCount,
                                                                                 false);

        SingletonMonoBehaviour<ItemModel>.Instance.SynthetizeItem(recipeInfo, 1);

        // Stamina is charged directly rather than through CostStamina, so no ratio applies and
        // SmithyData.StaminaCost stays unchanged. No equipment is generated in this method.
        chrData.ChangeStatRawValue(CharacterPropertyType.Stamina, -template.Stamina);
        EventDispatcher.Broadcast(EventName.UpdateSmithyStamina);

        EventDispatcher.Broadcast(EventName.SmithyStartQuickForge);
        SingletonMonoBehaviour<AudioManager>.Instance.PlayForgeAudio(false);
    }

    public void FinishQuickForge()
    {
        // Expects a stored template for the current character and recipe; QuickForge checks for
        // one before starting.
        TryGetForgedTemplate(SmithyData.ChrID, SmithyData.RecipeID, out var template);

        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);

        var recipeData = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
        // IsQuickForge makes OverSmithing skip UpdateForgedTemplate, so a quick result never
        // changes the record it came from.
        SmithyData.IsQuickForge = true;
        SmithyData.Quality = template.BaseQuality;

        var dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)DispatchType.Smith);
        var knowledgeLevel = chrData.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
        // Bracketed by knowledge level divided by 25, like the other tables.
        var extraChance = mGameData.ExtraQualityChance[knowledgeLevel / 25];
        //存在寒劲素材时，额外增加额外品级概率
        if (GlobalUserSettingManager.Setting.AutoUseHanjing &&
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(mGameData.HanjingID, false, 0, CompareType.Greater))
        {
            // With the setting on and at least one such item in the vault, one item is consumed
            // and 0.3 is added whether or not the roll succeeds. A base of 0.1 becomes 0.4.
            extraChance += 0.3f;
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault,
                                                                                     mGameData.HanjingID,
                                                                                     1,
                                                                                     false);
        }
        var quality = SmithyData.Quality;
        // A single roll can raise quality by at most one step.
        if (extraChance > 0 && UnityEngine.Random.value <= extraChance)
        {
            quality++;
        }

        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGenerateEquipmentFromInfo(recipeData.ItemInfoID,
                                                                                     quality,
                                                                                     false,
                                                                                     out var equipmentData))
        {
            SmithyData.WeaponID = equipmentData.ID;

            // Random properties are generated only when the raw knowledge level meets the recipe's
            // requirement. This comparison uses the level itself, not the bracket.
            if (recipeData.RequiredSkillLevel <= knowledgeLevel)
            {
                var excellentChance = 0f;
                // The excellent chance applies only from quality 3 upward; below that it stays 0.
                if (quality >= 3)
                {
                    excellentChance = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ExcellentProbability[knowledgeLevel / 25];
                }
                equipmentData.GenerateRandomProperty(null, excellentChance);
                equipmentData.UpdateDurability();
            }
        }

        EventDispatcher.Broadcast(EventName.SmithyShowEditRoot);
    }

    public void RestartSmithy()
    {
        // Called on lack of stamina, on failed smithing, on missing item info and after
        // OverSmithing, to reset the session state kept in SmithyData.
        SmithyData.Restart();
        EventDispatcher.Broadcast("Smithy.Reset");
    }

    // 完成锻（解谜）
    public void FinishSmithing()
    {
        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SmithyData.ChrID);
        var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(SmithyData.RecipeID);
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo.ItemInfoID,
                                                                       out var itemInfo))
        {
            RestartSmithy();
            return;
        }

        {
            var success = true;
            // The pass mark is 80 percent of the perfect value, truncated, so a perfect value of
            // 50 gives 40. Any single part below the mark fails the whole item.
            var value = (int)(SmithyData.PerfectForgeValue * 0.8f);
            foreach (var deltaValue in SmithyData.PartValues)
            {
                if (deltaValue < value)
                {
                    success = false;
                    break;
                }
            }

            if (success == false)
            {
                var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyFailed), chrData.GetName(), itemInfo.GetText("Name"));
                EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "", text);
                // A failure still calls UpdateSchoolKnowledgeExpByWork, with smaller arguments
                // than OverSmithing uses, before the session resets.
                chrData.UpdateSchoolKnowledgeExpByWork(DispatchType.Smith, 1, 0.05f, 0);
                RestartSmithy();
                return;
            }
        }
        EventDispatcher.Broadcast(EventName.SmithyDisplayMessage, "#00ffff", LocalizationManager.Instance.FormatTextID(ConstText.SmithyFinish, chrData.GetName(), itemInfo.GetText("Name")));

        // Quality starts at 3 and drops one step for each QualityInterval threshold that the worst
        // deviation exceeds.
        SmithyData.Quality = 3;

        {
            //品级判定
            var mostDeltaValue = int.MinValue;
            for (var i = 0; i < 3; i++)
            {
                // Deviation is the percentage distance from perfect in either direction. Parts of
                // 48, 50 and 55 against 50 give 4, 0 and 10, so the worst is 10.
                var deltaValue = (int)Mathf.Abs((SmithyData.PartValues[i] * 100 / SmithyData.PerfectForgeValue) - 100);
                if (mostDeltaValue < deltaValue)
                {
                    mostDeltaValue = deltaValue;
                }
            }
            // Thresholds are walked in order, and the first one not exceeded stops the drop. With
            // thresholds 5, 15 and 30, a worst deviation of 10 passes 5 and stops at 15, leaving
            // quality 2.
            foreach (var deltaValue in mGameData.QualityInterval)
            {
                if (mostDeltaValue <= deltaValue)
                {
                    break;
                }

                SmithyData.Quality--;
            }
        }

        // The extra-chance roll, the equipment generation and the property rules from here on
        // match FinishQuickForge.
        var quality = SmithyData.Quality;
        var dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)DispatchType.Smith);
        var knowledgeLevel = chrData.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
        var extraChance = mGameData.ExtraQualityChance[knowledgeLevel / 25];
        //存在寒劲素材时，额外增加额外品级概率
        if (GlobalUserSettingManager.Setting.AutoUseHanjing &&
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.HanjingID, false, 0, CompareType.Greater))
        {
            extraChance += 0.3f;
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault,
                                                                                     mGameData.HanjingID,
                                                                                     1,
                                                                                     false);
        }
        if (extraChance > 0 && UnityEngine.Random.value <= extraChance)
        {
            quality++;
        }
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGenerateEquipmentFromInfo(recipeInfo.ItemInfoID,
                                                                                     quality,
                                                                                     false,
                                                                                     out var equipmentData))
        {
            SmithyData.WeaponID = equipmentData.ID;

            if (recipeInfo.RequiredSkillLevel <= knowledgeLevel)
            {
                var excellentChance = 0f;
                if (quality >= 3)
                {
                    excellentChance = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ExcellentProbability[knowledgeLevel / 25];
                }
                equipmentData.GenerateRandomProperty(null, excellentChance);
                equipmentData.UpdateDurability();
            }
        }

        EventDispatcher.Broadcast(EventName.SmithyShowEditRoot);
    }

    // 完成器
    public void OverSmithing(Character character, string weaponName, string weaponDesc)
    {
        // WeaponID is the equipment that FinishSmithing or FinishQuickForge generated.
        var equipmentData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SmithyData.WeaponID);
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(equipmentData.InfoID, out var itemInfo))
        {
            RestartSmithy();
            return;
        }

        // Only manual results update the stored template.
        if (!SmithyData.IsQuickForge)
        {
            UpdateForgedTemplate();
        }

        // An empty colour string leaves the name uncoloured.
        var color = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.GradeColor[itemInfo.Grade];
        if (color.Length > 0)
        {
            weaponName = Custom.Util.SetTextColor(color, weaponName);
        }
        equipmentData.SetCustomStringValue(ItemStringValueType.CustomName, weaponName);
        equipmentData.SetCustomStringValue(ItemStringValueType.CustomDesc, weaponDesc);
        // The equipment enters the vault only here, after it has been named.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, equipmentData);
        var text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SmithyOver), character.GetName(), equipmentData.ID.ToString(), equipmentData.GetName());
        EventDispatcher.Broadcast(EventName.SmithyDisplayHyperLinkMessage, "#00ffff", text);

        // The gain passed on scales with the equipment's value property times 44.
        character.UpdateSchoolKnowledgeExpByWork(DispatchType.Smith, 1, 1, equipmentData.GetProperty(ItemProperty.Value, true) * 44);

        // The session is reset after every completed item.
        RestartSmithy();
    }

    public void OnBuildingDestroyed(int buildingID)
    {

    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        // The name comes from the character's current work assignment in SchoolModel, not from
        // smithy state.
        var text = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
        return text;
    }

    public int GetReforgeFavor(int reforgedCount)
    {
        // Counts past the end of the table reuse the last entry: with 3 entries, a count of 5
        // returns the third. The table needs at least one entry.
        if (reforgedCount < mGameData.ReforgeFavorTable.Length)
        {
            return mGameData.ReforgeFavorTable[reforgedCount];
        }
        else
        {
            return mGameData.ReforgeFavorTable[mGameData.ReforgeFavorTable.Length - 1];
        }
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        return 0;
    }
    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }
    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}
