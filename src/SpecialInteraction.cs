/*
 * Defines an interaction offered on the map entity being interacted with, and runs it in three
 * stages. Execute picks who or what the interaction is for: a character from the selection panel,
 * an item or money amount from the backpack panel, or the party leader. The DelayExecute methods
 * then check stamina and ConditionTrigger, play the audio, and either open a timed progress panel
 * or go on at once. The DoInteraction methods take the stamina, run TriggerID or a named special
 * function, and then close or refresh the entity detail panel. Trigger contexts come from
 * ContextModel and are recycled after each use.
 */
using System.Collections.Generic;

public class InteractionAchievement
{
    public string AchievementID;
    public bool HasStat;
}

public class SpecialInteraction
{
    public string ID;
    public ulong ModID;
    public string Name;
    public string Tooltip;
    public string Catalog;
    public string ConditionTrigger;
    public string TriggerID;
    public string ShowTrigger;
    public string FunctionName;
    public string AudioName;
    /// <summary>
    /// Picks the candidate pool in Execute: 0 means dispatched characters, 1 means player
    /// characters working in school, and any other value means all player characters.
    /// </summary>
    public int SelectChrFlag;
    public string CharacterFilterTrigger;
    public bool SelectChr;
    public bool SelectBackpack;
    public bool ClosePanel;
    /// <summary>
    /// A positive value sends the interaction through the progress panel; zero or less runs it at
    /// once.
    /// </summary>
    public float Delay;
    /// <summary>
    /// Checked against current stamina before the interaction starts, but subtracted only when it
    /// finishes.
    /// </summary>
    public int StaminaCost;
    /// <summary>
    /// Progress texts, one per step; they may hold PLAYER and ENTITY placeholders, plus ITEM in the
    /// money and item paths.
    /// </summary>
    public List<string> DelayTexts;
    public int AvailableSwitchFlag;
    public InteractionGlobalAttachType AttachType;
    public EntityState AvailableState;

    /// <summary>
    /// With no ShowTrigger the interaction is always shown; otherwise the trigger is checked
    /// against the entity being interacted with.
    /// </summary>
    public bool CanShow()
    {
        if (string.IsNullOrEmpty(ShowTrigger))
        {
            return true;
        }

        var context = ContextModel.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
        bool result = TriggerModel.Instance.CheckCondition(ShowTrigger, false, context);
        ContextModel.Instance.Recycle(context);
        return result;
    }

    /// <summary>
    /// True only when every bit of attachType is set in AttachType; a zero value always passes.
    /// </summary>
    public bool IsAttachType(InteractionGlobalAttachType attachType)
    {
        if ((this.AttachType & attachType) == attachType)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A positive stamina cost needs a tooltip even when the Tooltip text is empty.
    /// </summary>
    public bool HasTooltip()
    {
        return StaminaCost > 0 || !string.IsNullOrEmpty(this.Tooltip);
    }

    /// <summary>
    /// Either opens a panel whose callback later goes on to a DelayExecute method, or calls
    /// DelayExecute for the leader at once. SelectChr is checked before SelectBackpack, so it wins
    /// when both are set.
    /// </summary>
    public void Execute()
    {
        if (this.SelectChr)
        {
            // MaxCount is 1, so only the first selected ID is used.
            System.Action<List<int>> ac = (List<int> chrIDList) =>
            {
                this.DelayExecute(chrIDList[0]);
            };
            var args = new SelectCharacterArgs()
            {
                SortComparison = CharacterModel.Instance.ComparisonID,
                Callback = ac,
                CanCancel = true,
                MaxCount = 1,
            };
            // In each branch, a CharacterFilterTrigger that is found narrows the pool to
            // characters that pass it; otherwise the whole pool is offered.
            if (this.SelectChrFlag == 0)
            {
                var trigger = TriggerModel.Instance.GetTrigger(this.CharacterFilterTrigger);
                if (trigger != null)
                {
                    using (ListPool<int>.Block(out var chrIDList))
                    {
                        var context = ContextModel.Instance.GetContext();
                        context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
                        // One context serves all candidates: EnumCharacter is overwritten for
                        // each, and ClearCache runs after each check so the next candidate is
                        // judged without the last one's cached state.
                        foreach (int cid in MapModel.Instance.mUserData.DispatchedChrIDList)
                        {
                            context.SetIntArg(ContextArgType.EnumCharacter, cid);
                            if (TriggerModel.Instance.CheckCondition(trigger, false, context))
                            {
                                chrIDList.Add(cid);
                            }
                            context.ClearCache();
                        }
                        ContextModel.Instance.Recycle(context);

                        args.ChrIDList = chrIDList;
                        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                    }
                }
                else
                {
                    // With no filter trigger, the dispatched list itself goes to the panel, not a
                    // pooled list.
                    args.ChrIDList = MapModel.Instance.mUserData.DispatchedChrIDList;
                    UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                }
            }
            else if (this.SelectChrFlag == 1)
            {
                var trigger = TriggerModel.Instance.GetTrigger(this.CharacterFilterTrigger);
                if (trigger != null)
                {
                    using (ListPool<int>.Block(out var chrIDList))
                    {
                        var context = ContextModel.Instance.GetContext();
                        context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);

                        foreach (int cid in CharacterModel.Instance.mUserData.PlayerChrIDList)
                        {
                            // Characters with no work data, or not working in school, are left
                            // out.
                            WorkData workData = SchoolModel.Instance.GetWorkData(cid);
                            if (workData == null) continue;
                            if (workData.WorkingInSchool())
                            {
                                context.SetIntArg(ContextArgType.EnumCharacter, cid);
                                if (TriggerModel.Instance.CheckCondition(trigger, false, context))
                                {
                                    chrIDList.Add(cid);
                                }
                                context.ClearCache();
                            }
                        }

                        ContextModel.Instance.Recycle(context);

                        args.ChrIDList = chrIDList;
                        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                    }
                }
                else
                {
                    using (ListPool<int>.Block(out var chrIDList))
                    {
                        foreach (int cid in CharacterModel.Instance.mUserData.PlayerChrIDList)
                        {
                            WorkData workData = SchoolModel.Instance.GetWorkData(cid);
                            if (workData == null) continue;
                            if (workData.WorkingInSchool())
                            {
                                chrIDList.Add(cid);
                            }
                        }

                        args.ChrIDList = chrIDList;
                        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                    }
                }
            }
            else
            {
                var trigger = TriggerModel.Instance.GetTrigger(this.CharacterFilterTrigger);
                if (trigger != null)
                {
                    using (ListPool<int>.Block(out var chrIDList))
                    {
                        var context = ContextModel.Instance.GetContext();
                        context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
                        foreach (int cid in CharacterModel.Instance.mUserData.PlayerChrIDList)
                        {
                            context.SetIntArg(ContextArgType.EnumCharacter, cid);
                            if (TriggerModel.Instance.CheckCondition(trigger, false, context))
                            {
                                chrIDList.Add(cid);
                            }
                            context.ClearCache();
                        }
                        ContextModel.Instance.Recycle(context);

                        args.ChrIDList = chrIDList;
                        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                    }
                }
                else
                {
                    args.ChrIDList = CharacterModel.Instance.mUserData.PlayerChrIDList;
                    UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                }
            }
        }
        else if (this.SelectBackpack)
        {
            // The backpack panel returns either an item with an amount or a money amount; isMoney
            // decides which path runs.
            System.Action<ItemData, int, bool> ac = (ItemData item, int amount, bool isMoney) =>
            {
                if (isMoney)
                {
                    DelayExecuteForMoney(amount);
                }
                else
                {
                    DelayExecuteForItem(item, amount);
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectBackpack, ac);
        }
        else
        {
            // With no selection needed, the leader acts at once and no panel opens.
            this.DelayExecute(CharacterModel.Instance.mUserData.LeaderChrID);
        }
    }

    /// <summary>
    /// Checks whether the chosen character may go ahead. A positive StaminaCost above the
    /// character's current stamina adds a travel record and stops; a failing ConditionTrigger stops
    /// here too. Otherwise the audio plays and the interaction runs now or after the progress
    /// panel. Stamina is only checked here; DoInteraction takes it later.
    /// </summary>
    private void DelayExecute(int chrID)
    {
        if (this.StaminaCost > 0)
        {
            Character character = CharacterModel.Instance.GetChrByID(chrID);
            // For example, StaminaCost 10 with 8 stamina fails, while exactly 10 passes, since
            // only a lower value is refused.
            if (character.GetCurrentValue(CharacterPropertyType.Stamina) < this.StaminaCost)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoStaminaForInteraction, character.GetName());
                RecordModel.Instance.AddRecord(RecordType.Travel, text);
                return;
            }
        }

        bool isValid = true;
        if (!string.IsNullOrEmpty(this.ConditionTrigger))
        {
            var context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
            context.SetIntArg(ContextArgType.TriggerPlayer, chrID);
            if (!TriggerModel.Instance.CheckCondition(this.ConditionTrigger, true, context))
            {
                isValid = false;
            }
            ContextModel.Instance.Recycle(context);
        }

        if (isValid)
        {
            if (!string.IsNullOrEmpty(this.AudioName))
            {
                AudioManager.Instance.PlayAudio(this.AudioName);
            }

            if (this.Delay > 0.0f)
            {
                // The callback holds on to chrID, so the delayed interaction runs for the
                // character chosen now.
                System.Action ac = () => this.DoInteraction(chrID);
                using (ListPool<string>.Block(out var texts))
                {
                    // Without DelayTexts the panel gets one step and an empty text list; with them
                    // it gets one step per text, so three texts give executeCount 3.
                    int executeCount = 1;

                    if (this.DelayTexts != null)
                    {
                        Character character = CharacterModel.Instance.GetChrByID(chrID);

                        executeCount = this.DelayTexts.Count;
                        var builder = Custom.Util.GetStringBuilder();
                        // The builder is cleared after each text, so each entry holds one text
                        // with PLAYER and ENTITY filled in, not all the earlier ones joined
                        // together.
                        foreach (string each in this.DelayTexts)
                        {
                            builder.Append(each);
                            builder.ReplaceParam("PLAYER", character.GetName());
                            builder.ReplaceParam("ENTITY", MapModel.Instance.InteractingEntity.GetName());

                            texts.Add(builder.ToString());
                            builder.Clear();
                        }
                        Custom.Util.RecycleStringBuiler(builder);
                    }

                    PanelInteractionProgress.SetArgs(this.Delay, executeCount, texts, null, ac);
                    UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
                }
            }
            else
            {
                this.DoInteraction(chrID);
            }
        }
    }

    /// <summary>
    /// Money version of DelayExecute: the leader both pays the stamina and is the TriggerPlayer,
    /// and ConditionTrigger sees the chosen amount as ManipulatedMoney.
    /// </summary>
    private void DelayExecuteForMoney(int amount)
    {
        var leader = CharacterModel.Instance.GetLeader();

        if (this.StaminaCost > 0)
        {
            if (leader.GetCurrentValue(CharacterPropertyType.Stamina) < this.StaminaCost)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoStaminaForInteraction, leader.GetName());
                RecordModel.Instance.AddRecord(RecordType.Travel, text);
                return;
            }
        }

        bool isValid = true;
        if (!string.IsNullOrEmpty(this.ConditionTrigger))
        {
            var context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
            context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            context.SetIntArg(ContextArgType.ManipulatedMoney, amount);
            if (!TriggerModel.Instance.CheckCondition(this.ConditionTrigger, true, context))
            {
                isValid = false;
            }
            ContextModel.Instance.Recycle(context);
        }

        if (isValid)
        {
            if (!string.IsNullOrEmpty(this.AudioName))
            {
                AudioManager.Instance.PlayAudio(this.AudioName);
            }

            if (this.Delay > 0.0f)
            {
                System.Action ac = () => this.DoInteractionForMoney(amount);
                using (ListPool<string>.Block(out var texts))
                {
                    int executeCount = 1;

                    if (this.DelayTexts != null)
                    {
                        // ITEM in the progress texts becomes the money name.
                        string itemName = ItemModel.Instance.GetMoneyName();

                        executeCount = this.DelayTexts.Count;
                        var builder = Custom.Util.GetStringBuilder();
                        foreach (string each in this.DelayTexts)
                        {
                            builder.Append(each);
                            builder.ReplaceParam("PLAYER", leader.GetName());
                            builder.ReplaceParam("ENTITY", MapModel.Instance.InteractingEntity.GetName());
                            builder.ReplaceParam("ITEM", itemName);

                            texts.Add(builder.ToString());
                            builder.Clear();
                        }
                        Custom.Util.RecycleStringBuiler(builder);
                    }

                    PanelInteractionProgress.SetArgs(this.Delay, executeCount, texts, null, ac);
                    UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
                }
            }
            else
            {
                this.DoInteractionForMoney(amount);
            }
        }
    }

    /// <summary>
    /// Item version: the leader pays the stamina, and ConditionTrigger sees the item's ID and
    /// amount as ManipulatedItem and ManipulatedItemAmount.
    /// </summary>
    private void DelayExecuteForItem(ItemData itemData, int amount)
    {
        var leader = CharacterModel.Instance.GetLeader();

        if (this.StaminaCost > 0)
        {
            if (leader.GetCurrentValue(CharacterPropertyType.Stamina) < this.StaminaCost)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoStaminaForInteraction, leader.GetName());
                RecordModel.Instance.AddRecord(RecordType.Travel, text);
                return;
            }
        }

        bool isValid = true;
        if (!string.IsNullOrEmpty(this.ConditionTrigger))
        {
            var context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
            context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
            context.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
            if (!TriggerModel.Instance.CheckCondition(this.ConditionTrigger, true, context))
            {
                isValid = false;
            }
            ContextModel.Instance.Recycle(context);
        }

        if (isValid)
        {
            if (!string.IsNullOrEmpty(this.AudioName))
            {
                AudioManager.Instance.PlayAudio(this.AudioName);
            }

            if (this.Delay > 0.0f)
            {
                System.Action ac = () => this.DoInteractionForItem(itemData, amount);
                using (ListPool<string>.Block(out var texts))
                {
                    int executeCount = 1;

                    if (this.DelayTexts != null)
                    {
                        // ITEM becomes the item's name, or an empty string when no item data was
                        // given.
                        string itemName = string.Empty;
                        if(itemData != null)
                        {
                            itemName = itemData.GetName();
                        }

                        executeCount = this.DelayTexts.Count;
                        var builder = Custom.Util.GetStringBuilder();
                        foreach (string each in this.DelayTexts)
                        {
                            builder.Append(each);
                            builder.ReplaceParam("PLAYER", leader.GetName());
                            builder.ReplaceParam("ENTITY", MapModel.Instance.InteractingEntity.GetName());
                            builder.ReplaceParam("ITEM", itemName);

                            texts.Add(builder.ToString());
                            builder.Clear();
                        }
                        Custom.Util.RecycleStringBuiler(builder);
                    }

                    PanelInteractionProgress.SetArgs(this.Delay, executeCount, texts, null, ac);
                    UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
                }
            }
            else
            {
                this.DoInteractionForItem(itemData, amount);
            }
        }
    }

    /// <summary>
    /// Last stage for a character. It takes StaminaCost from the character if found. Then, if
    /// FunctionName is empty, it runs TriggerID through ExecuteIgnoreEvent and records this
    /// interaction's achievement when that returns true; otherwise it runs the special interaction
    /// named by FunctionName with the character as SelectedID.
    /// </summary>
    private void DoInteraction(int chrID)
    {
        if (this.StaminaCost > 0)
        {
            Character character = CharacterModel.Instance.GetChrByID(chrID);
            character?.ChangeStatRawValue(CharacterPropertyType.Stamina, -this.StaminaCost);
        }

        if (string.IsNullOrEmpty(this.FunctionName))
        {
            var context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
            context.SetIntArg(ContextArgType.TriggerPlayer, chrID);
            if (TriggerModel.Instance.ExecuteIgnoreEvent(this.TriggerID, true, context))
            {
                MapInteractionModel.Instance.SetAchievement(this.ID);
            }
            ContextModel.Instance.Recycle(context);
        }
        else
        {
            var args = new SpecialInteractionContext()
            {
                SelectedID = chrID
            };
            MapInteractionModel.Instance.DoSpecialInteraction(this.FunctionName, args);
        }

        // ClosePanel closes the entity detail panel; otherwise the broadcast lets listeners
        // refresh the interactions shown for the entity.
        if (this.ClosePanel)
        {
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
        else
        {
            EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
        }
    }

    /// <summary>
    /// Money version of DoInteraction: the leader pays the stamina, the trigger context carries
    /// ManipulatedMoney, and a named function gets SelectedID -1 with IsMoney set, since no item is
    /// involved.
    /// </summary>
    private void DoInteractionForMoney(int amount)
    {
        var leader = CharacterModel.Instance.GetLeader();

        if (this.StaminaCost > 0)
        {
            leader?.ChangeStatRawValue(CharacterPropertyType.Stamina, -this.StaminaCost);
        }

        if (string.IsNullOrEmpty(this.FunctionName))
        {
            var context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
            context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            context.SetIntArg(ContextArgType.ManipulatedMoney, amount);
            if (TriggerModel.Instance.ExecuteIgnoreEvent(this.TriggerID, true, context))
            {
                MapInteractionModel.Instance.SetAchievement(this.ID);
            }
            ContextModel.Instance.Recycle(context);
        }
        else
        {
            var args = new SpecialInteractionContext()
            {
                SelectedID = -1,
                SelectedAmount = amount,
                IsMoney = true,
            };
            MapInteractionModel.Instance.DoSpecialInteraction(this.FunctionName, args);
        }

        if (this.ClosePanel)
        {
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
        else
        {
            EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
        }
    }

    /// <summary>
    /// Item version: the trigger context carries the item's ID and amount, and a named function
    /// gets the item ID as SelectedID with IsMoney false.
    /// </summary>
    private void DoInteractionForItem(ItemData itemData, int amount)
    {
        var leader = CharacterModel.Instance.GetLeader();

        if (this.StaminaCost > 0)
        {
            leader?.ChangeStatRawValue(CharacterPropertyType.Stamina, -this.StaminaCost);
        }

        if (string.IsNullOrEmpty(this.FunctionName))
        {
            var context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, MapModel.Instance.InteractingEntity);
            context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
            context.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
            if (TriggerModel.Instance.ExecuteIgnoreEvent(this.TriggerID, true, context))
            {
                MapInteractionModel.Instance.SetAchievement(this.ID);
            }
            ContextModel.Instance.Recycle(context);
        }
        else
        {
            var args = new SpecialInteractionContext()
            {
                SelectedID = itemData.ID,
                SelectedAmount = amount,
                IsMoney = false,
            };
            MapInteractionModel.Instance.DoSpecialInteraction(this.FunctionName, args);
        }

        if (this.ClosePanel)
        {
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
        else
        {
            EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
        }
    }
}
