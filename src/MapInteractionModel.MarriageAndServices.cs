/*
 * Runs the player leader's interactions with the entity held in
 * MapModel.Instance.InteractingEntity. These cover marriage, breakup, divorce, taking on or
 * dismissing a travel mate, the paid lodging, treatment and face-change services, and opening
 * service panels. Most methods read the interacting entity up front and then either act at once or
 * hand a closure to a prompt, selection or progress panel, so state changes only when that panel
 * calls back. Money is checked inside the confirm callbacks, so it is the balance at confirmation
 * that counts. Results are written as record lines built from localization IDs, and relationship
 * changes broadcast "EntityDetail.UpdateInteractions" afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// Refuses while the target is in mourning, picking one of two dialogue lines by the target's
    /// gender value. Otherwise it opens a progress panel whose onFinish closure does the real work:
    /// it logs the marriage, calls Marry with true and broadcasts the interactions update.
    /// </summary>
    private void Marry()
    {
        MapEntityData targetEntity = MapModel.Instance.InteractingEntity;
        Character targetChr = targetEntity.GetTarget<Character>();
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(targetChr.ID);
        // The mourning time is compared with TotalMinutes strictly. For example, mourning until
        // 5000 with TotalMinutes at 4800 blocks the marriage, while 5000 against 5000 lets it
        // proceed.
        if (socialData.GetTime(SocialTimeEnum.Mourning) > TimeModel.Instance.TotalMinutes)
        {
            if (targetChr.GetGender() == 1)
            {
                string text = Singleton<LocalizationManager>.Instance.GetText("1388");
                string diaText = TextFormater.FormatDialogueText(text, targetChr);
                RecordModel.Instance.AddRecord(CustomColor.Teal, diaText);
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.GetText("1389");
                string diaText = TextFormater.FormatDialogueText(text, targetChr);
                RecordModel.Instance.AddRecord(CustomColor.Teal, diaText);
            }
        }
        else
        {
            // The closure captures the local targetEntity, so the marriage applies to the entity
            // that was interacting when the panel opened, even if InteractingEntity changes before
            // the callback runs.
            System.Action onFinish = () =>
            {
                string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1068", targetEntity.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                // Passes true as the last argument, while StartMarry passes false for the same
                // call on a lover.
                SocialContactModel.Instance.Marry(CharacterModel.Instance.mUserData.LeaderChrID, targetEntity.TargetID, true);
                EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
            };
            using (ListPool<string>.Block(out var progress))
            {
                progress.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1067", targetEntity.GetName()));
                progress.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1256", targetEntity.GetName()));
                PanelInteractionProgress.SetArgs(2, 2, progress, null, onFinish);
                UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }
    }

    /// <summary>
    /// Nothing changes until the player confirms, and a cancel returns straight away. A confirmed
    /// breakup logs the leader's line and then a reaction chosen by the target's nature: Cunning
    /// has its own text, Sinister and Cruel share one that also names the leader, and every other
    /// nature falls to the default.
    /// </summary>
    private void Breakup()
    {
        // Precondition: the interacting entity must be a CharacterEntity, because the as cast
        // gives null otherwise and the GetName call for the prompt would fail.
        CharacterEntity targetEntity = MapModel.Instance.InteractingEntity as CharacterEntity;
        System.Action<bool> action = (bool confirm) =>
        {
            if (!confirm) return;
            Character leader = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.mUserData.LeaderChrID);
            Character target = CharacterModel.Instance.GetChrByID(targetEntity.TargetID);
            SocialContactModel.Instance.Breakup(leader, target);

            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1143", Singleton<LocalizationManager>.Instance.GetText(ConstText.You), targetEntity.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            switch ((ChrNature)target.GetNature())
            {
                case ChrNature.Cunning:
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1145", target.GetName());
                    break;
                case ChrNature.Sinister:
                case ChrNature.Cruel:
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1146", target.GetName(), leader.GetName());
                    break;
                default:
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1144", target.GetName());
                    break;
            }
            RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            // If the former partner is also the current travel mate, the mate slot is cleared and
            // that entity's map item is refreshed. A partner who is not the mate leaves the slot
            // as it is.
            if (MapEntityModel.Instance.mUserData.MateID == targetEntity.ID)
            {
                MapEntityModel.Instance.UnsetMate();
                EventDispatcher.Broadcast<string>("Map.RefreshEntityItem", targetEntity.ID);
            }

            EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
        };
        PromptData data = new PromptData
        {
            Buttons = PromptButton.Cancel | PromptButton.OK,
            Content = Singleton<LocalizationManager>.Instance.FormatTextID("1466", targetEntity.GetName()),
            Callback = action
        };

        UIManager.Instance.OpenUnique(PanelEnum.Prompt, data);
    }

    /// <summary>
    /// Follows the same confirm-then-act shape as Breakup but calls Divorce with true and has only
    /// two reaction texts. Sinister and Cruel share one, and all other natures use the default.
    /// </summary>
    private void Divorce()
    {
        CharacterEntity targetEntity = MapModel.Instance.InteractingEntity as CharacterEntity;
        System.Action<bool> action = (bool confirm) =>
        {
            if (!confirm) return;
            Character leader = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.mUserData.LeaderChrID);
            Character target = CharacterModel.Instance.GetChrByID(targetEntity.TargetID);
            SocialContactModel.Instance.Divorce(leader, target, true);

            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1149", Singleton<LocalizationManager>.Instance.GetText(ConstText.You), targetEntity.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            switch ((ChrNature)target.GetNature())
            {
                case ChrNature.Sinister:
                case ChrNature.Cruel:
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1151", target.GetName());
                    break;
                default:
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1150", target.GetName());
                    break;
            }
            RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            // Clears the mate slot only when the divorced partner is the current mate, the same
            // rule Breakup applies.
            if (MapEntityModel.Instance.mUserData.MateID == targetEntity.ID)
            {
                MapEntityModel.Instance.UnsetMate();
                EventDispatcher.Broadcast<string>("Map.RefreshEntityItem", targetEntity.ID);
            }

            EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
        };
        PromptData data = new PromptData
        {
            Buttons = PromptButton.Cancel | PromptButton.OK,
            Content = Singleton<LocalizationManager>.Instance.FormatTextID("1467", targetEntity.GetName()),
            Callback = action
        };

        UIManager.Instance.OpenUnique(PanelEnum.Prompt, data);
    }

    /// <summary>
    /// Competitors in the martial competition refuse outright. Anyone else accepts only when their
    /// impression of the leader reaches ChaseAgreeImpressionMin and they are also already the
    /// leader's mate or lover, or their rank number is at most the leader's.
    /// </summary>
    private void InviteMate()
    {
        MapEntityData entityData = MapModel.Instance.InteractingEntity;
        if (MartialCompeteModel.Instance.IsCompetitor(entityData.TargetID))
        {
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("715", entityData.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
        }
        else
        {
            Character targetChr = CharacterModel.Instance.GetChrByID(entityData.TargetID);
            Character leader = CharacterModel.Instance.GetLeader();
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1157", targetChr.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
            ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(targetChr.ID);
            int impression = socialData.GetImpression(leader.ID);
            // With a minimum of 60, for example, an impression of 70 and a target rank of 3
            // against the leader's 5 accepts, since 3 <= 5. An impression of 70 with rank 6
            // accepts only for a mate or lover, and an impression of 50 refuses whatever the
            // relationship.
            if (impression >= SocialContactModel.Instance.mGameData.ChaseAgreeImpressionMin &&
                (socialData.IsMate(leader.ID) || socialData.IsLover(leader.ID) || targetChr.GetRank() <= leader.GetRank()))
            {
                // Non-human targets skip the spoken acceptance line, but the accept record and the
                // mate change happen either way.
                if (targetChr.IsHuman())
                {
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1158", targetChr.GetName(),
                        Singleton<LocalizationManager>.Instance.GetRespect(targetChr, leader), Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(targetChr));
                    RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
                }
                msg = Singleton<LocalizationManager>.Instance.FormatTextID("1159", targetChr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Lime, msg);
                // Once the mate is set, the PauseAI temporary value is removed and the entity's
                // behavior tree is restarted, so its AI resumes from the start of the tree.
                MapEntityModel.Instance.SetMate(entityData.ID);
                entityData.RemoveTemporaryValue(EntityTempValue.PauseAI);
                MapEntityAIData entityAIData = MapEntityAIManager.Instance.GetMapEntityAIData(entityData.ID);
                BehaviorManager.instance.RestartBehavior(entityAIData.AITree);

                EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
            }
            else
            {
                // A refusal only picks a human or non-human line, both built with the same respect
                // term, and no state changes.
                if (targetChr.IsHuman())
                {
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1160", targetChr.GetName(),
                        Singleton<LocalizationManager>.Instance.GetRespect(targetChr, leader));
                    RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
                }
                else
                {
                    msg = Singleton<LocalizationManager>.Instance.FormatTextID("1163", targetChr.GetName(),
                        Singleton<LocalizationManager>.Instance.GetRespect(targetChr, leader));
                    RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
                }
            }
        }
    }

    /// <summary>
    /// Confirmation is required. The callback speaks a parting line only for human targets, then
    /// clears the mate slot, refreshes the entity's map item and closes the entity detail panel
    /// instead of broadcasting an interactions update.
    /// </summary>
    private void RemoveMate()
    {
        CharacterEntity targetEntity = MapModel.Instance.InteractingEntity as CharacterEntity;
        System.Action<bool> action = (bool confirm) =>
        {
            if (!confirm) return;
            if (targetEntity.GetTarget<Character>().IsHuman())
            {
                string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1161", targetEntity.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            }

            // UnsetMate takes no ID, so it clears the single mate slot without checking that this
            // entity is the one stored there.
            MapEntityModel.Instance.UnsetMate();
            EventDispatcher.Broadcast<string>("Map.RefreshEntityItem", targetEntity.ID);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        };
        PromptData data = new PromptData
        {
            Buttons = PromptButton.Cancel | PromptButton.OK,
            Content = Singleton<LocalizationManager>.Instance.FormatTextID("1468", targetEntity.GetName()),
            Callback = action
        };

        UIManager.Instance.OpenUnique(PanelEnum.Prompt, data);
    }

    /// <summary>
    /// Opens the repair panel in interaction mode; no cost or state change happens here.
    /// </summary>
    private void Repair()
    {
        UIManager.Instance.OpenUnique(PanelEnum.RepairEquip, PanelRepairEquip.RepairType.Interaction);
    }

    /// <summary>
    /// Only character entities open the shop, and it is keyed by that character's Alliance. Any
    /// other entity type does nothing.
    /// </summary>
    private void AllianceShop()
    {
        MapEntityData entityData = MapModel.Instance.InteractingEntity;
        if (entityData is CharacterEntity chrEntity)
        {
            Character chr = chrEntity.GetTarget<Character>();
            UIManager.Instance.OpenUnique(PanelEnum.AllianceShop, chr.Alliance, false);
        }
    }

    /// <summary>
    /// Lodging costs a fixed 200, and lodgingCost feeds both the prompt text and the later money
    /// check.
    /// </summary>
    private void Lodging()
    {
        int lodgingCost = 200;
        string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1024", ItemModel.Instance.GetMoneyText(lodgingCost), GetGeneralInteractionName((int)GeneralInteractionType.Lodging));
        System.Action<bool> action = (confirm) =>
        {
            if (!confirm) return;
            // With 250 money, for example, the player pays 200, keeps 50 and is moved into the
            // room. With 199 only the failure line is logged.
            if (ItemModel.Instance.GetMoney() >= lodgingCost)
            {
                // Reassigning msg here does not alter the prompt, whose Content already holds the
                // earlier string; it only feeds the record.
                msg = Singleton<LocalizationManager>.Instance.FormatTextID("140", MapModel.Instance.InteractingEntity.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                ItemModel.Instance.AddMoney(-lodgingCost);

                // Builds a hidden dynamic rest room for the current location with one exit that
                // leads back to the region the player stands in now.
                RegionInfo curRegion = MapModel.Instance.GetCurRegionInfo();
                RegionInfo restroom = MapModel.Instance.CreateDynamicRegion(MapModel.Instance.mUserData.LocationID, "RestRoom0");
                restroom.ExitInfoList = new List<ExitInfo>
                {
                    new ExitInfo
                    {
                        LocationID = MapModel.Instance.mUserData.LocationID,
                        RegionID = MapModel.Instance.mUserData.RegionID,
                        Direction = 6
                    }
                };
                // The room sits at the current region's coordinates minus the direction vector at
                // index 6, the same index stored as the exit's Direction. For example, a region at
                // (10, 4) with a vector of (1, 0) places the room at (9, 4).
                Direction direction = MapModel.Instance.mGameData.DirectionArray[6];
                restroom.CoordX = curRegion.CoordX - direction.x;
                restroom.CoordY = curRegion.CoordY - direction.y;
                // The room is registered as the location's dynamic rest room, and the move comes
                // last, after the properties, attributes and map visibility are set.
                MapModel.Instance.SetDynamicRestroom(MapModel.Instance.mUserData.LocationID, restroom.ID);
                // The room gives rest level 3, separate from the 200 paid to enter.
                restroom.PropertyMap = new Dictionary<int, int>() { { (int)RegionProperty.RestLevel, 3 } };
                restroom.Attributes = RegionAttributes.RestRoom | RegionAttributes.CanRest;
                restroom.IsShownOnMap = false;
                MapModel.Instance.MoveTo(MapModel.Instance.mUserData.LocationID, restroom.ID, true, true);
            }
            else
            {
                msg = Singleton<LocalizationManager>.Instance.FormatTextID("139", MapModel.Instance.InteractingEntity.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Content = msg, Buttons = PromptButton.Cancel | PromptButton.OK, Callback = action });
    }

    /// <summary>
    /// Competitors in the martial competition are refused with a record line. Anyone else goes by
    /// entity ID to school enrollment with a false flag.
    /// </summary>
    private void Invite()
    {
        MapEntityData entityData = MapModel.Instance.InteractingEntity;
        if (MartialCompeteModel.Instance.IsCompetitor(entityData.TargetID))
        {
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("715", entityData.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);

        }
        else
            SchoolModel.Instance.EnrollChr(entityData.ID, false);
    }

    /// <summary>
    /// Opens the poisoning panel with a false argument; all further work happens in that panel.
    /// </summary>
    private void Empoison()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Empoison, false);
    }

    /// <summary>
    /// Opens the poison-making panel against the backpack inventory.
    /// </summary>
    private void MakePoison()
    {
        UIManager.Instance.OpenUnique(PanelEnum.MakePoison, InventoryType.Backpack);
    }
    /// <summary>
    /// Runs three nested steps. The player first picks one dispatched character, then confirms the
    /// fixed 10000 cost, then edits the look in the surgery panel. Money is taken before that panel
    /// opens, and the new image is stored only when the panel calls onFinish.
    /// </summary>
    private void PlasticSurgery()
    {
        int cost = 10000;
        System.Action<System.Collections.Generic.List<int>> action = (chrList) =>
        {
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1024", ItemModel.Instance.GetMoneyText(cost), GetGeneralInteractionName((int)GeneralInteractionType.PlasticSurgery));
            System.Action<bool> action2 = (confirm) =>
            {
                if (confirm)
                {
                    // With 12000 money, for example, 2000 remains after paying. With 9999 the
                    // not-enough-money line is logged with the cost and no panel opens.
                    if (ItemModel.Instance.GetMoney() >= cost)
                    {
                        ItemModel.Instance.AddMoney(-cost);
                        // MaxCount is 1, so only the first selected ID is used.
                        Character chr = CharacterModel.Instance.GetChrByID(chrList[0]);
                        System.Action<CharacterImageSet> onFinish = (imageSet) =>
                        {
                            CharacterModel.Instance.SetCustomChrImage(chr.ID, imageSet);
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID("1026", MapModel.Instance.InteractingEntity.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID("1025", MapModel.Instance.InteractingEntity.GetName(), chr.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID("1027", MapModel.Instance.InteractingEntity.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                        };
                        // The panel starts from the character's current image and real age. The
                        // three record lines are written only after SetCustomChrImage stores the
                        // chosen set.
                        UIManager.Instance.OpenUnique(PanelEnum.PlasticSurgery, CharacterModel.Instance.GetChrImage(chr, true), onFinish, chr.GetRealAge());
                        // Tutorial guide 16 is tried each time the surgery panel opens.
                        GuideModel.Instance.TryGuide(16);
                    }
                    else
                    {
                        msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NotEnoughMoneyAtTravel, cost.ToString());
                        RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                    }
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Content = msg, Buttons = PromptButton.Cancel | PromptButton.OK, Callback = action2 });
        };
        // Only characters in the dispatched list are offered, and the selection can be cancelled.
        var args = new SelectCharacterArgs
        {
            SortComparison = CharacterModel.Instance.ComparisonID,
            Callback = action,
            CanCancel = true,
            ChrIDList = MapModel.Instance.mUserData.DispatchedChrIDList,
            MaxCount = 1,
            Title = Singleton<LocalizationManager>.Instance.GetText("1941")
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
    }

    /// <summary>
    /// Collects the dispatched characters for whom NeedTreat is true into a pooled list. If none
    /// qualify, it logs a travel record and returns the list to the pool at once.
    /// </summary>
    private void Treat()
    {
        List<int> chrIDList = ListPool<int>.Get();
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            if (chr.NeedTreat())
            {
                chrIDList.Add(chrID);
            }
        }
        // Treatment costs a fixed 300. The money check happens at confirmation, but the charge is
        // taken only after a patient is picked, and this selection cannot be cancelled.
        if (chrIDList.Count > 0)
        {
            int cost = 300;
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1024", ItemModel.Instance.GetMoneyText(cost), GetGeneralInteractionName((int)GeneralInteractionType.Treat));
            System.Action<bool> action = (confirm) =>
            {
                if (confirm)
                {
                    if (ItemModel.Instance.GetMoney() >= cost)
                    {
                        // The balance is not checked again here, so the deduction relies on the
                        // check done when the prompt was confirmed.
                        System.Action<System.Collections.Generic.List<int>> action2 = (chrList) =>
                        {
                            ItemModel.Instance.AddMoney(-cost);
                            Character chr = CharacterModel.Instance.GetChrByID(chrList[0]);
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID("1028", MapModel.Instance.InteractingEntity.GetName(), chr.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID("1029", MapModel.Instance.InteractingEntity.GetName(), chr.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID("1030", MapModel.Instance.InteractingEntity.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                            // Treatment strength comes from the interacting character's knowledge
                            // level in the medical-care dispatch's required knowledge, paired with
                            // the first MedicineID.
                            DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo((int)DispatchType.MedicalCare);
                            int lv = MapModel.Instance.InteractingEntity.GetTarget<Character>().GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);

                            if (chr.InjuryMap != null)
                            {
                                foreach (var pair in chr.InjuryMap)
                                {
                                    // Only untreated injuries change. Their progress drops by a
                                    // quarter with the fraction truncated, so 90 becomes 67 from
                                    // 67.5, and their status moves to Treating so a repeat
                                    // treatment skips them.
                                    if (pair.Value.Status == (int)InjuryStatus.Untreated)
                                    {
                                        pair.Value.Progress = (int)(pair.Value.Progress * 0.75f);
                                        pair.Value.Status = (int)InjuryStatus.Treating;
                                        pair.Value.TreatEffect = ClinicModel.Instance.CalcTreatEffect(lv, ClinicModel.Instance.mGameData.MedicineID[0]);
                                    }
                                }
                            }
                            // Poisons follow the same rule, and IDs that do not resolve to a
                            // poison are skipped.
                            if (chr.PoisonList != null)
                            {
                                foreach (int poisonID in chr.PoisonList)
                                {
                                    Poison poison = PoisonModel.Instance.GetPoison(poisonID);
                                    if (poison != null && poison.Status == (int)InjuryStatus.Untreated)
                                    {
                                        poison.Progress = (int)(poison.Progress * 0.75f);
                                        poison.Status = (int)InjuryStatus.Treating;
                                        poison.TreatEffect = ClinicModel.Instance.CalcTreatEffect(lv, ClinicModel.Instance.mGameData.MedicineID[0]);
                                    }
                                }
                            }
                        };
                        var args = new SelectCharacterArgs
                        {
                            SortComparison = CharacterModel.Instance.ComparisonID,
                            Callback = action2,
                            CanCancel = false,
                            ChrIDList = chrIDList,
                            MaxCount = 1
                        };
                        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                    }
                    else
                    {
                        msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NotEnoughMoneyAtTravel, cost.ToString());
                        RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                    }
                }
                // The pooled list is returned when the prompt answers, whether or not the player
                // confirmed.
                ListPool<int>.Recycle(chrIDList);
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Content = msg, Buttons = PromptButton.Cancel | PromptButton.OK, Callback = action });
        }
        else
        {
            string msg = Singleton<LocalizationManager>.Instance.GetText("1031");
            RecordModel.Instance.AddRecord(RecordType.Travel, msg);
            ListPool<int>.Recycle(chrIDList);
        }
    }

    /// <summary>
    /// Opens the regional shop for the entity's location, but only when the interacting entity is a
    /// character.
    /// </summary>
    private void RegionShop(SpecialInteractionContext context)
    {
        MapEntityData entityData = MapModel.Instance.InteractingEntity;
        if (entityData is CharacterEntity chrEntity)
        {
            UIManager.Instance.OpenUnique(PanelEnum.RegionShop, entityData.LocationID);
        }
    }

    /// <summary>
    /// Refuses when the leader already has a witnessed mate. Otherwise it offers the mates and
    /// lovers present as character entities in the current region, applies the same mourning check
    /// as Marry to the chosen one, and runs StartMarry as a coroutine.
    /// </summary>
    private void MarryWithWitness(SpecialInteractionContext context)
    {
        MapEntityData entityData = MapModel.Instance.InteractingEntity;
        Character targetChr = entityData.GetTarget<Character>();
        Character leader = CharacterModel.Instance.GetLeader();
        // This is the leader's social data, so the mate and lover checks below are made from the
        // leader's side.
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(leader.ID);
        if (socialData.HasMateWithWitness())
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1257", Singleton<LocalizationManager>.Instance.GetRespect(targetChr, leader));
            RecordModel.Instance.AddRecord(CustomColor.Teal, text);
        }
        else
        {
            using (ListPool<int>.Block(out var chrIDList))
            {
                RegionInfo curRegion = MapModel.Instance.GetCurRegionInfo();
                foreach (string id in curRegion.EntityIDList)
                {
                    MapEntityData tempEntityData = MapEntityModel.Instance.GetEntityData(id);
                    // Entity IDs that no longer resolve, and entities that are not characters, are
                    // skipped.
                    if (tempEntityData is null || tempEntityData.GetEntityType() != MapEntityType.Character) continue;
                    if (socialData.IsMate(tempEntityData.TargetID) || socialData.IsLover(tempEntityData.TargetID))
                    {
                        chrIDList.Add(tempEntityData.TargetID);
                    }
                }
                // With no eligible partner in the region, the method logs a line and ends without
                // opening a selection.
                if (chrIDList.Count == 0)
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1258", Singleton<LocalizationManager>.Instance.GetRespect(targetChr, leader));
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    return;
                }
                System.Action<List<int>> action = (selectedIDList) =>
                {
                    // MaxCount is 1, so only the first selected ID is used.
                    Character loverChr = CharacterModel.Instance.GetChrByID(selectedIDList[0]);
                    ChrSocialData loverSocialData = SocialContactModel.Instance.GetSocialData(loverChr.ID);
                    if (loverSocialData.GetTime(SocialTimeEnum.Mourning) > TimeModel.Instance.TotalMinutes)
                    {
                        if (loverChr.GetGender() == 1)
                        {
                            string text = Singleton<LocalizationManager>.Instance.GetText("1388");
                            string diaText = TextFormater.FormatDialogueText(text, loverChr);
                            RecordModel.Instance.AddRecord(CustomColor.Teal, diaText);
                        }
                        else
                        {
                            string text = Singleton<LocalizationManager>.Instance.GetText("1389");
                            string diaText = TextFormater.FormatDialogueText(text, loverChr);
                            RecordModel.Instance.AddRecord(CustomColor.Teal, diaText);
                        }
                    }
                    else
                        StartCoroutine(StartMarry(loverChr));
                };
                var args = new SelectCharacterArgs
                {
                    SortComparison = CharacterModel.Instance.ComparisonID,
                    ChrIDList = chrIDList,
                    CanCancel = true,
                    MaxCount = 1,
                    Callback = action,
                    Title = "选择成亲对象",
                };
                UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
            }
        }
    }

    /// <summary>
    /// Posts the ceremony lines two seconds apart while the record mask is shown. It then applies
    /// the marriage, gives a contract item named after both partners, and only then hides the mask.
    /// </summary>
    private IEnumerator StartMarry(Character loverChr)
    {
        Character leader = CharacterModel.Instance.GetLeader();
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(leader.ID);
        ChrSocialData loverSocialData = SocialContactModel.Instance.GetSocialData(loverChr.ID);
        EventDispatcher.Broadcast<bool>("Record.ShowMask", true);
        // A single WaitForSeconds instance is reused for every yield.
        WaitForSeconds waitForSeconds = new WaitForSeconds(2);
        // The text list is built from state read before any change. The opener differs when the
        // partner is already the mate, and the last line is added only when no wedding record
        // exists yet. A first wedding with a lover, for example, posts 1304, 1306 to 1311 and
        // 1312: eight lines over about sixteen seconds.
        using (ListPool<string>.Block(out var texts))
        {
            if (socialData.IsMate(loverChr.ID))
            {
                texts.Add("1305");
            }
            else
            {
                texts.Add("1304");
            }
            texts.Add("1306");
            texts.Add("1307");
            texts.Add("1308");
            texts.Add("1309");
            texts.Add("1310");
            texts.Add("1311");
            if (!SocialContactModel.Instance.HaveWeddingRecord(loverChr.ID))
            {
                texts.Add("1312");
            }
            foreach (var text in texts)
            {
                RecordModel.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.FormatTextID(text, loverChr.GetName()));
                yield return waitForSeconds;
            }
        }
        // An existing mate gets only the witness link, set on both sides. A lover is married
        // through Marry with false, unlike the true passed in Marry().
        if (socialData.IsMate(loverChr.ID))
        {
            socialData.MateWithWitness = loverChr.ID;
            loverSocialData.MateWithWitness = leader.ID;
        }
        else
        {
            SocialContactModel.Instance.Marry(leader.ID, loverChr.ID, false);
        }
        using (ListPool<ItemData>.Block(out var items))
        {
            // One contract is generated from MarriageContractID, renamed with the leader's and
            // partner's names, and added to the backpack with a record message.
            ItemModel.Instance.GenerateItemDataFromInfo(SocialContactModel.Instance.mGameData.MarriageContractID, items, 1, 0);
            items[0].SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID("1313", leader.GetName(), loverChr.GetName()));
            ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, items[0], 1, MsgShowType.Record);
        }
        EventDispatcher.Broadcast<bool>("Record.ShowMask", false);
    }
}
