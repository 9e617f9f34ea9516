/*
 * Keeps the table of special map interactions and runs the general interactions the player can use
 * on the map entity currently being interacted with. At init, reflection binds each
 * GeneralInteractionType name to a private parameterless method of the same name. After game data
 * loads, each SpecialInteraction's FunctionName is bound to a method taking a
 * SpecialInteractionContext, which DoSpecialInteraction then looks up by name. The interaction
 * table is filled from one pack file, then extended or trimmed per mod, and saved one file per ID.
 * Several handlers first fire the AnyEntityEvent and SpecificEntityEvent triggers with a pooled
 * context and run their default behaviour only when neither trigger reports it handled the event.
 */
using Custom;
using LitJson;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using System;
using static ItemEntity;
using Debug = UnityEngine.Debug;
using Custom.Distribution;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// Set in InitModel; used to report load failures, which are logged rather than thrown.
    /// </summary>
    private ILogService mLogService;
    /// <summary>
    /// Filled through the out parameter of TryGetGameData in LoadGameData; a failed load is only
    /// logged.
    /// </summary>
    public MapInteractionGameData mGameData;
    /// <summary>
    /// Folder prefix shared by the pack file and the per-interaction files: an interaction with ID
    /// "abc" lives at "MapInteraction/abc".
    /// </summary>
    private const string InteractionPath = "MapInteraction/";
    /// <summary>
    /// Keyed by the int value of a GeneralInteractionType; it has entries only for enum names that
    /// match a private instance method of this class.
    /// </summary>
    private Dictionary<int, Action> GeneralInteractionFunctionMap;
    /// <summary>
    /// Keyed by SpecialInteraction.FunctionName, not by interaction ID; DoSpecialInteraction reads
    /// it, and AfterLoadGameData fills it.
    /// </summary>
    private Dictionary<string, Action<SpecialInteractionContext>> SpecialInteractionFunctionMap;
    /// <summary>
    /// These four delegates are built once in InitModel, so every panel opened by Give, Steal and
    /// Hit receives the same delegate object as its callback.
    /// </summary>
    private Action<ItemData, int, bool> onItemGiven;
    private Action<ItemData, int, bool> onItemWash;
    private Action<Character, string, ItemData, float, bool> onStealConfirm;
    private Action<bool> onHitConfirm;
    /// <summary>
    /// Must run before any interaction is dispatched, because it creates both dispatch maps and the
    /// cached callbacks.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        this.mName = "MapInteraction";

        GeneralInteractionFunctionMap = new Dictionary<int, Action>();
        SpecialInteractionFunctionMap = new Dictionary<string, Action<SpecialInteractionContext>>();
        Type type = typeof(MapInteractionModel);
        var arr = Enum.GetValues(typeof(GeneralInteractionType));
        foreach (GeneralInteractionType entry in arr)
        {
            // Only non-public instance methods whose name exactly matches the enum member are
            // found, so enum member Talk binds to the private Talk below; a public method of that
            // name would be skipped.
            var method = type.GetMethod(entry.ToString(), BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                // The delegate is bound to the singleton instance rather than to this, and
                // CreateDelegate throws if the matched method is not a parameterless void method.
                var newFunc = Delegate.CreateDelegate(typeof(Action), SingletonMonoBehaviour<MapInteractionModel>.Instance, method) as Action;
                // Add throws on a repeated key, so two enum names sharing one numeric value would
                // stop initialisation.
                GeneralInteractionFunctionMap.Add((int)entry, newFunc);
            }
        }

        onItemWash = this.OnItemWash;
        onItemGiven = this.GiveItem;
        onStealConfirm = this.OnStealConfirm;
        onHitConfirm = OnHitConfirm;
        // UnloadModGameData treats modID 0 as "every mod", so this one listener serves both
        // single-mod and full unloads.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    /// <summary>
    /// This model keeps no per-save user data, so the load, unload and save hooks do nothing.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
    }

    void IModel.UnloadUserData()
    {
    }

    void IModel.SaveGame(string path)
    {
    }

    /// <summary>
    /// Rebuilds GlobalInteractionList from scratch on every load; without the Clear, repeated loads
    /// would add duplicate IDs.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        GlobalInteractionList.Clear();
        foreach (var entry in mSpecialInteractionMap)
        {
            // Only interactions with a nonzero AttachType are listed; AttachType 0 entries stay
            // out of the global list.
            if (entry.Value.AttachType != 0)
            {
                this.GlobalInteractionList.Add(entry.Key);
            }
        }
        // Sorting with numericComparer gives a fixed order that does not depend on dictionary
        // enumeration order.
        GlobalInteractionList.Sort(Util.numericComparer);
    }

    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<MapInteractionGameData>(GameDataType.MapInteraction, out this.mGameData))
        {
            mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        // Game info comes from the single pack file; mod entries are added later through
        // LoadModGameData.
        LoadAllInfoFromApplicationPath();
    }

    void LoadAllInfoFromApplicationPath()
    {
        // Reads "MapInteraction/MapInteractionInfo" as a pack whose DataMap holds every base
        // interaction keyed by ID.
        var packData = Singleton<DataManager>.Instance.Load<BuildPackData<SpecialInteraction>>(InteractionPath + "MapInteractionInfo", DataType.Game);
        if (packData == null)
        {
            // On a failed read the previous map is kept unchanged and only an error is logged.
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }
        // The loaded dictionary replaces the map as a whole rather than being merged into it;
        // later per-mod loads write into this same dictionary.
        mSpecialInteractionMap = packData.DataMap;
    }

    void IModel.AfterLoadGameData()
    {
        // Must run after LoadInfo has filled the map, otherwise no FunctionName is bound and
        // DoSpecialInteraction finds nothing.
        Type type = typeof(MapInteractionModel);
        foreach (var info in mSpecialInteractionMap)
        {
            // Entries without a FunctionName are never dispatchable; an empty or unmatched name
            // also binds nothing, because GetMethod returns null.
            if (info.Value.FunctionName != null)
            {
                // The method must be a non-public instance method with one
                // SpecialInteractionContext parameter; CreateDelegate throws for any other
                // signature.
                var method = type.GetMethod(info.Value.FunctionName, BindingFlags.Instance | BindingFlags.NonPublic);
                if (method != null)
                {
                    var newFunc = (Action<SpecialInteractionContext>)Delegate.CreateDelegate(typeof(Action<SpecialInteractionContext>), SingletonMonoBehaviour<MapInteractionModel>.Instance, method);
                    // Several interactions may share a FunctionName and point at the same method.
                    // Running this again rebinds each name to its method.
                    SpecialInteractionFunctionMap[info.Value.FunctionName] = newFunc;
                }
            }
        }

    }

    /// <summary>
    /// Writes the current map back in the same BuildPackData shape that
    /// LoadAllInfoFromApplicationPath reads, so the two stay round-trip compatible.
    /// </summary>
    public override void PackGameData()
    {
        var packData = new BuildPackData<SpecialInteraction>
        {
            DataMap = mSpecialInteractionMap,
        };
        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("MapInteraction"), packData, true);
    }

    /// <summary>
    /// Saves only interactions whose ModID equals modID, one file per interaction.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
        SaveAllSpecialInteracion(modID);
    }

    /// <summary>
    /// Walks the list that modInfo.GetModPaths(mName) returns, which GetModFileCount clears and
    /// fills, treating each entry as an interaction ID under the interaction folder.
    /// </summary>
    public void LoadModGameData(ModInfo modInfo)
    {
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var list = modInfo.GetModPaths(mName);
        for (int i = 0; i < list.Count; i++)
        {
            this.LoadSpecialInteraction(list[i], dataType, modID);
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        // The data type and mod ID decide which storage area GetAllFileName scans.
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var modPaths = modInfo.GetModPaths(mName);
        // The list is cleared before GetAllFileName fills it, so repeated counts do not pile up
        // stale names.
        modPaths.Clear();
        Singleton<DataManager>.Instance.GetAllFileName(ref modPaths, InteractionPath, dataType, modID: modID);
        // The returned count is the number of interaction files found for this mod.
        return modPaths.Count;
    }

    /// <summary>
    /// Collects the keys first and removes them afterwards, because removing from a Dictionary
    /// while enumerating it throws InvalidOperationException; the pooled list is returned when the
    /// using block ends.
    /// </summary>
    void UnloadModGameData(ulong modID)
    {
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var entry in mSpecialInteractionMap)
            {
                var data = entry.Value;
                // Base entries have ModID 0 and are never removed. With modID 0 every mod entry
                // goes; with modID 5, only entries whose ModID is 5 go.
                if (data.ModID > 0 && (modID == 0 || modID == data.ModID))
                {
                    removeList.Add(data.ID);
                }
            }
            for (int i = 0; i < removeList.Count; i++)
            {
                var key = removeList[i];
                mSpecialInteractionMap.Remove(key);
            }
        }
    }

    /// <summary>
    /// Returns null for a null or empty ID or an unknown ID; the guard keeps a null key away from
    /// TryGetValue, which throws on null.
    /// </summary>
    public SpecialInteraction GetSpecialInteraction(string ID)
    {
        if (string.IsNullOrEmpty(ID))
            return null;

        mSpecialInteractionMap.TryGetValue(ID, out var info);

        return info;
    }

    /// <summary>
    /// Loads one interaction file and stores it under the ID it was requested by, overwriting any
    /// entry already held under that ID.
    /// </summary>
    public void LoadSpecialInteraction(string ID, DataType dataType, ulong modID)
    {
        var path = InteractionPath + ID;

        var info = Singleton<DataManager>.Instance.Load<SpecialInteraction>(path, dataType, modID: modID);
        // A file whose stored ModID differs from the requested modID is dropped. For example, a
        // file found for mod 7 whose ModID field says 3 is not added.
        if (info != null && info.ModID == modID)
        {
            mSpecialInteractionMap[ID] = info;
        }
    }

    /// <summary>
    /// Looks up the ID and hands the result to the overload below.
    /// </summary>
    public void SaveSpecialInteracion(string ID)
    {
        var interaction = GetSpecialInteraction(ID);
        SaveSpecialInteracion(interaction);
    }

    /// <summary>
    /// The storage type comes from the interaction's own ModID and the path from its ID, so
    /// changing an interaction's ID saves it to a new file.
    /// </summary>
    public void SaveSpecialInteracion(SpecialInteraction interaction)
    {
        var dataType = ModManager.GetDataTypeByModID(interaction.ModID);
        var path = InteractionPath + interaction.ID;
        Singleton<DataManager>.Instance.Save(path, interaction, dataType, modID: interaction.ModID);
    }

    /// <summary>
    /// Passing 0 saves the base entries, since those have ModID 0.
    /// </summary>
    public void SaveAllSpecialInteracion(ulong modID)
    {
        foreach (var entry in mSpecialInteractionMap)
        {
            if (entry.Value.ModID == modID)
            {
                SaveSpecialInteracion(entry.Value);
            }
        }
    }

    /// <summary>
    /// name is a FunctionName; a name with no bound method is silently ignored.
    /// </summary>
    public void DoSpecialInteraction(string name, SpecialInteractionContext context)
    {
        if (SpecialInteractionFunctionMap.TryGetValue(name, out var specialInteractionFunction))
        {
            specialInteractionFunction.Invoke(context);
        }
    }

    /// <summary>
    /// Creates an entry with empty TriggerID and Name and the Normal available state.
    /// Dictionary.Add throws if the ID already exists, unlike CloneSpecialInteraction, which
    /// returns null.
    /// </summary>
    public SpecialInteraction AddSpecialInteraction(string ID, ulong modID)
    {
        var obj = new SpecialInteraction
        {
            ID = ID,
            ModID = modID,
            TriggerID = string.Empty,
            Name = string.Empty,
            AvailableState = EntityState.Normal,
        };
        mSpecialInteractionMap.Add(obj.ID, obj);
        return obj;
    }

    /// <summary>
    /// Returns null when newID is already taken; otherwise the copy gets the new ID and owning mod
    /// before it is added under newID.
    /// </summary>
    public SpecialInteraction CloneSpecialInteraction(SpecialInteraction origin, string newID, ulong modID)
    {
        if (!mSpecialInteractionMap.ContainsKey(newID))
        {
            var newOne = origin.CloneObject();
            newOne.ModID = modID;
            newOne.ID = newID;
            mSpecialInteractionMap.Add(newOne.ID, newOne);
            return newOne;
        }
        return null;
    }


    /// <summary>
    /// Returns the live dictionary, so callers that add or remove entries change the model
    /// directly.
    /// </summary>
    public Dictionary<string, SpecialInteraction> GetAllSpecialInteractions()
    {
        return mSpecialInteractionMap;
    }

    /// <summary>
    /// Both trigger types are evaluated before either result is checked, so a handled
    /// AnyEntityEvent still fires SpecificEntityEvent.
    /// </summary>
    private void Talk()
    {
        var obj = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Talk);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, obj);
        context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        bool flag = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        bool flag2 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        // The context is returned to the pool once both triggers have run and is not touched
        // afterwards.
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

        // The entity's own OnTalk runs only when neither trigger handled the Talk event.
        if (!flag && !flag2)
        {
            (obj as CharacterEntity).OnTalk(leader);
        }
    }

    private void WakeUp()
    {
        // Uses the same trigger-then-default pattern as Talk, with the WakeUp event.
        CharacterEntity obj = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.WakeUp);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, obj);
        context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        bool flag = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        bool flag2 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

        if (!flag && !flag2)
        {
            // The entity can be woken only when it carries a WakeUpTime temp value; without one,
            // the WakeUpMsg record is shown instead.
            if (obj.TryGetTempValue(EntityTempValue.WakeUpTime, out int time))
            {
                // A missing BeHitCount counts as fewer than two hits. With a count of 1 the entity
                // wakes; with 2 or more it stays down and a message naming it is recorded.
                if (!obj.TryGetTempValue(EntityTempValue.BeHitCount, out int beHitCount) || beHitCount < 2)
                {
                    obj.Awake(true);
                }
                else
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText("1409");
                    text = text.ReplaceParam("ENTITY", obj.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                }
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.WakeUpMsg);
                text = text.ReplaceParam("ENTITY", obj.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
    }

    /// <summary>
    /// A region with the ForbidCompete attribute refuses the contest with a record message.
    /// </summary>
    private void Compete()
    {
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        if (!regionInfo.CheckAttributes(RegionAttributes.ForbidCompete))
        {
            // For the entity with this fixed ID, a selection panel lists the dispatched
            // characters; for any other entity the leader competes.
            if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID == "dummy_0_20190823133345")
            {
                Action<List<int>> callback = delegate (List<int> chrIDs)
                {
                    // MaxCount is 1, so only the first selected character ID is passed on.
                    CompeteAction(chrIDs[0]);
                };
                var args = new SelectCharacterArgs
                {
                    SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonRank,
                    Callback = callback,
                    CanCancel = true,
                    MaxCount = 1,
                    ChrIDList = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
            }
            else
            {
                CompeteAction(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            }
        }
        else
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ForbidCompeteInRegion);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
    }

    /// <summary>
    /// Checks run in this order: region ban, human target under 14, a follower that is not tied up,
    /// then either an immediate hit or a confirmation prompt.
    /// </summary>
    private void Hit()
    {
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        if (!regionInfo.CheckAttributes(RegionAttributes.ForbidFight))
        {
            var target = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.GetTarget<Character>();
            // The age test is strict: a human whose real age is 13 cannot be hit, one aged 14 can.
            if (target != null && target.IsHuman() && target.GetRealAge() < 14)
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ForbidKillChild);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
            else if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID) &&
                !SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.CheckState(EntityState.TiedUp))
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CannotAttackFollower);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
            else
            {
                // A comatose or tied-up target, or a disabled AttackConfirm setting, skips the
                // prompt and goes straight to OnHitConfirm(true).
                if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.CheckState(EntityState.Comatose) ||
                SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.CheckState(EntityState.TiedUp) ||
                !GlobalUserSettingManager.Setting.AttackConfirm)
                {
                    OnHitConfirm(true);
                    return;
                }

                string text;
                // The prompt text depends on the target: civilians first, then members of a family
                // alliance who have not betrayed it, then everyone else.
                if (target.Alliance == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CivilianID)
                {
                    text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ConfirmHitForCivil);
                }
                else
                {
                    AllianceInfo alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(target.Alliance);
                    if (alliance.IsFamily && !target.Betrayed)
                    {
                        text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ConfirmHitForAlliance);
                    }
                    else
                    {
                        text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ConfirmHit);
                    }
                }
                PromptData promptData = new PromptData
                {
                    Content = text,
                    Callback = this.onHitConfirm,
                    Buttons = PromptButton.Ok | PromptButton.Cancel
                };
                // The prompt calls the cached onHitConfirm delegate, and OnHitConfirm acts only
                // when it receives true.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, promptData);
            }

        }
        else
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ForbidAttackInRegion);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
    }

    /// <summary>
    /// Poisoning is blocked by the same ForbidFight attribute as Hit and Steal, though it records
    /// its own message.
    /// </summary>
    void Poison()
    {
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        if (regionInfo.CheckAttributes(RegionAttributes.ForbidFight))
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1582");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Poisoning);
        }

    }

    /// <summary>
    /// Called either straight from Hit or from the prompt; triggers for the Hit event get the first
    /// chance to handle it.
    /// </summary>
    private void OnHitConfirm(bool confirm)
    {
        if (confirm)
        {
            var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            CharacterEntity obj = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;

            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Hit);
            context.SetObjectArg(ContextArgType.TriggerMapEntity, obj);
            context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            bool flag = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
            bool flag2 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

            if (flag || flag2) return;

            var target = obj.GetTarget<Character>();

            AllianceInfo alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(target.Alliance);
            // Hitting a government or civilian member where CrimeInFrontOfPolice returns true ends
            // the action with no further effect here.
            if (alliance.ID == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.GovernmentID ||
                alliance.ID == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CivilianID)
            {
                if (SingletonMonoBehaviour<CriminalModel>.Instance.CrimeInFrontOfPolice(obj.LocationID, obj.RegionID))
                {
                    return;
                }
            }

            // A comatose or tied-up target is killed rather than hit, unless a coagent answers the
            // call or it has the NoDeath property.
            if (obj.CheckState(EntityState.Comatose) || obj.CheckState(EntityState.TiedUp))
            {
                if (obj.CallCoagent(true)) return;
                if (obj.HasProperty(EntityProperty.NoDeath))
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Teal, "1505", obj.GetName());
                    return;
                }
                else
                {
                    // The field is zeroed before Die and read after it, so GainMoralFromTravel
                    // receives only what changed during this Die call.
                    SingletonMonoBehaviour<MapModel>.Instance.MoraGainlFromTravel = 0;
                    obj.Die(true);
                    SingletonMonoBehaviour<SchoolModel>.Instance.GainMoralFromTravel(SingletonMonoBehaviour<MapModel>.Instance.MoraGainlFromTravel);
                }
                // Social and alliance penalties for a kill apply only when HasWitness reports a
                // witness.
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.HasWitness(obj, GeneralInteractionType.Hit))
                {
                    ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(obj.TargetID);
                    socialData?.ChangeRelativeHatred(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 30, 1.0f);//杀死某人导致两个好友翻脸态度转变普通成功率100%

                    if (!target.Betrayed)
                    {
                        SingletonMonoBehaviour<AllianceModel>.Instance.OnMemberKilledByPlayer(target.Alliance, target.Gen);
                    }
                }
            }
            else
            {
                // A conscious target takes a hit: a red record message, then a reply line from the
                // target if it is human.
                string name = target.GetName();
                string str = Singleton<LocalizationManager>.Instance.GetRudeAppellation(target, leader);
                StringBuilder stringBuilder = Util.GetStringBuilder();
                stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.HitMsg));
                stringBuilder.ReplaceParam("ENTITY", name);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Red, stringBuilder.ToString());
                if (target.IsHuman())
                {
                    // The same pooled builder is cleared and reused for the reply, and it is
                    // recycled only after its last use.
                    stringBuilder.Clear();
                    // Random.Range with int bounds excludes the upper bound, so with four replies
                    // num is 0 to 3 and every reply can be picked.
                    int num = UnityEngine.Random.Range(0, ConstText.BeHitReply.Length);
                    stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.BeHitReply[num]));
                    stringBuilder.ReplaceParam("ENTITY", name);
                    stringBuilder.ReplaceParam("RUDE", str);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, stringBuilder.ToString());
                }
                // Hatred rises by the configured HatredForHitting, and the target attacks only if
                // its TargetID is not already a battle enemy.
                obj.IncreaseHatredOfLeader(SingletonMonoBehaviour<MapEntityModel>.Instance.mGameData.HatredForHitting, 0);
                if (!BattleManager.Instance.IsBattleEnemy(obj.TargetID))
                {
                    obj.AttemptToKillPlayer();
                }
                // The alliance reaction to a hit, like the one to a kill, needs a witness and a
                // target that has not betrayed its alliance.
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.HasWitness(obj, GeneralInteractionType.Hit))
                {
                    if (!target.Betrayed)
                    {
                        SingletonMonoBehaviour<AllianceModel>.Instance.OnMemberHitByPlayer(target.Alliance, target.Gen);
                    }
                }
                Util.RecycleStringBuiler(stringBuilder);
            }
        }
    }

    /// <summary>
    /// The backpack selection panel calls back into GiveItem through the cached onItemGiven
    /// delegate.
    /// </summary>
    private void Give()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectBackpack, (object)onItemGiven);
    }

    /// <summary>
    /// Shop data is created or fetched for the interacting entity and its InfoID's shop info.
    /// </summary>
    private void Trade()
    {
        var shopInfo = SingletonMonoBehaviour<ShopModel>.Instance.GetShopInfo(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.InfoID);
        var shopData = SingletonMonoBehaviour<ShopModel>.Instance.AddShopData(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity, shopInfo);
        // The RefreshGoods flag is used once: it is cleared and the goods list is rebuilt, while
        // later opens only update the custom shop items.
        if (shopData.RefreshGoods)
        {
            shopData.RefreshGoods = false;
            SingletonMonoBehaviour<ShopModel>.Instance.RefreshGoodsList(shopData, shopInfo);
        }
        else
        {
            SingletonMonoBehaviour<ShopModel>.Instance.UpdateCustomShopItems(shopData);
        }

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Trade, SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID, InventoryType.Backpack);
    }

    /// <summary>
    /// Store info and store data are both keyed by the entity's InfoID; the point info comes from
    /// the store's AccumulatePointID.
    /// </summary>
    private void PointShop()
    {
        var info = SingletonMonoBehaviour<PointStoreModel>.Instance.GetStoreInfo(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.InfoID);
        var earningsPointInfo = SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePointInfo(info.AccumulatePointID);
        var storeData = SingletonMonoBehaviour<PointStoreModel>.Instance.AddStoreData(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.InfoID);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PointShop, info, storeData, earningsPointInfo);
    }

    /// <summary>
    /// Pick and PackUp act only when the interacting entity is an ItemEntity; for any other entity
    /// they do nothing.
    /// </summary>
    private void Pick()
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity is ItemEntity item)
        {
            item.PickUp();
        }
    }

    private void PackUp()
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity is ItemEntity item)
        {
            item.PackUp(true);
        }
    }

    /// <summary>
    /// Scans every quest in QuestDataMap and opens the quest panel as soon as one qualifies; if
    /// none does, a record message naming the entity is added.
    /// </summary>
    private void Ask()
    {
        bool find = false;
        foreach (var entry in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
        {
            RandomQuestData randomQuestData = entry.Value;
            RandomQuestInfo randomQuestInfo = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestInfo(randomQuestData.InfoID);
            // Quests with no info or without the Ask attribute are skipped, and so are quests
            // whose current stage cannot be found.
            if (randomQuestInfo == null || !randomQuestInfo.CheckAttributes(RandomQuestAttribute.Ask))
            {
                continue;
            }
            RandomQuestStage stage = randomQuestInfo.GetStage(randomQuestData.Stage);
            if (stage == null)
            {
                continue;
            }
            // A quest at Stage 0 with no finished stages qualifies even if that stage is hidden; a
            // quest at Stage 2 qualifies only if stage 2 is not hidden.
            if ((randomQuestData.Stage == 0 && randomQuestData.FinishedStage.Count == 0) || !stage.Hide)
            {
                find = true;
                break;
            }
        }
        if (!find)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Teal, "1488", SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.GetName());
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.RandomQuest, SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
        }
    }

    /// <summary>
    /// Only broadcasts the event; whatever listens for "EntityDetail.ShowInquiryList" shows the
    /// list.
    /// </summary>
    private void Inquiry()
    {
        EventDispatcher.Broadcast("EntityDetail.ShowInquiryList");
    }

    private void Ride()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Location);
    }

    /// <summary>
    /// Region ban first, then the gender test, then the follower test; only a target passing all
    /// three opens the stolen-item panel with onStealConfirm as its callback.
    /// </summary>
    private void Steal()
    {
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        if (!regionInfo.CheckAttributes(RegionAttributes.ForbidFight))
        {
            var target = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.GetTarget<Character>();
            // Targets whose gender is Female or Eunuch are refused with the NonHumanUnableSteal
            // text.
            if (target.GetGender() != (int)GenderType.Female && target.GetGender() != (int)GenderType.Eunuch)
            {
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID))
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CannotStealFollower);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectStolenItem, SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID, onStealConfirm);
                }
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NonHumanUnableSteal);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            } 
        }
        else
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ForbidStealInRegion);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
        
    }

    private void Bet()
    {
        var playerChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // The stamina cost is read from general interaction entry 8 and captured by the callback
        // below.
        int staminaCost = GetGeneralInteraction(8).StaminaCost;
        // Stamina is only checked here. For example, with a cost of 10 and 9 stamina the panel is
        // not opened and a system record is added.
        if (playerChr.GetCurrentValue(CharacterPropertyType.Stamina) < staminaCost)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoStaminaForInteraction, Singleton<LocalizationManager>.Instance.GetText(ConstText.You));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
        }
        else
        {
            Action<int, int> callback = delegate (int betType, int stake)
            {
                // Stamina is deducted only when the gamble panel calls back with a bet, so closing
                // the panel without betting costs nothing.
                playerChr.ChangeStatRawValue(CharacterPropertyType.Stamina, -staminaCost);
                SingletonMonoBehaviour<GambleModel>.Instance.Bet(betType, stake);
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Gamble, callback);
        }
    }

    /// <summary>
    /// When no trigger handles Investigate, the entity's properties decide the outcome: a school
    /// building or obstacle panel, the bounty board, or a description plus a container listing.
    /// </summary>
    private void Investigate()
    {
        var obj = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Investigate);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, obj);
        context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        bool flag = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        bool flag2 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

        if (!flag && !flag2)
        {
            var info = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(obj.InfoID);
            // A building or obstacle opens its own UI and closes EntityDetail; when its data is
            // missing, control falls through to the bounty-board and description steps.
            if (obj.HasProperty(EntityProperty.SchoolBuilding))
            {
                BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(obj.ID);
                if (buildingData != null)
                {
                    SingletonMonoBehaviour<BuildingModel>.Instance.OpenBuildingUI(buildingData.ID);
                    SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.EntityDetail);
                    return;
                }
            }
            else if (obj.HasProperty(EntityProperty.Obstacle))
            {
                ObstacleData obstacleData = SingletonMonoBehaviour<ObstacleModel>.Instance.GetObstacleData(obj.ID);
                if (obstacleData != null)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Obstacle, obj.ID);
                    SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.EntityDetail);
                    return;
                }
            }
            if (obj.HasProperty(EntityProperty.BountyBoard))
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.BountyBoard);
            }
            else
            {
                string desc = obj.GetDesc();
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, desc);
                if (info.HaveFunctionValue(EntityFunctionType.Container) && obj is EnvironmentEntity environmentEntity && environmentEntity.BackPackList.Count > 0)
                {
                    // Invalid items are removed from the entity's own list before counting, so
                    // this step changes the container's contents.
                    environmentEntity.BackPackList.RemoveAll(SingletonMonoBehaviour<ItemModel>.Instance.IsItemInvalid);
                    // Contents are listed only if items remain after that purge, the container
                    // needs no unlocking, and it is either not switchable or switched on.
                    if (environmentEntity.BackPackList.Count > 0 && !environmentEntity.NeedUnLock() &&
                        (!info.HaveFunctionValue(EntityFunctionType.Switchable) || environmentEntity.GetTarget<EnvironmentObjData>().IsOn))
                    {
                        StringBuilder stringBuilder = Util.GetStringBuilder();
                        stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.InvestigateResultDesc), obj.GetName());
                        // flag3 puts a separator before every item but the first, so items A×2 and
                        // B×1 give "A(2)、B(1)。".
                        bool flag3 = false;
                        foreach (var id in environmentEntity.BackPackList)
                        {
                            ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
                            if (flag3)
                            {
                                stringBuilder.Append("、");
                            }
                            else
                            {
                                flag3 = true;
                            }
                            int num = item.Amount;
                            string text2 = Singleton<LocalizationManager>.Instance.Format("{0}({1})", item.GetName(), num.ToString());
                            stringBuilder.Append(text2);
                        }
                        stringBuilder.Append("。");
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, stringBuilder.ToString());
                        Util.RecycleStringBuiler(stringBuilder);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same trigger-then-default pattern as Talk, with the PutInAndTakeOut event; by default it
    /// opens the PutInItem panel.
    /// </summary>
    private void PutInAndTakeOut()
    {
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.PutInAndTakeOut);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
        context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        bool flag = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        bool flag2 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

        if (!flag && !flag2)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PutInItem);
        }
    }

}
