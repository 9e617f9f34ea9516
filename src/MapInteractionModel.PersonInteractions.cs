/*
 * Handles the player's person-to-person interactions on the map, each acting on
 * MapModel.Instance.InteractingEntity. Every handler runs its checks in a fixed order and, on the
 * first failure, writes a record or float text and returns. When the checks pass, it opens a UI
 * panel (interaction progress, dialog, character selection, prompt or container) and hands it a
 * callback; most lasting effects on stamina, items, hatred, impression, prestige, followers and
 * the hostage slot happen inside those callbacks. Dialog buttons are added after the dialog opens,
 * by broadcasting "Dialog.CreateNoTooltipButton" with the same DialogID; each button's index is
 * the result value the callback receives.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// The checks run in this order: target is a martial competitor, player stamina, a rest-room
    /// region (the home map is exempt), target's impression of the player, then target stamina. If
    /// all pass, the method may move both parties to a house on the home map and then opens a
    /// progress panel. Stamina, stats and impressions change only in the panel's callback.
    /// </summary>
    private void SexWithMate()
    {
        MapEntityData targetEntity = MapModel.Instance.InteractingEntity;
        // This check comes first, so a competitor never triggers the stamina or location messages.
        if (MartialCompeteModel.Instance.IsCompetitor(targetEntity.TargetID))
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("716", targetEntity.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            return;
        }

        Character targetChr = targetEntity.GetTarget<Character>();
        Character playerChr = CharacterModel.Instance.GetLeader();

        // The same cost is required of both characters and later deducted from both in the
        // callback.
        int staminaCost = GetGeneralInteraction((int)GeneralInteractionType.SexWithMate).StaminaCost;
        if (playerChr.GetCurrentValue(CharacterPropertyType.Stamina) < staminaCost)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoStaminaForInteraction, Singleton<LocalizationManager>.Instance.GetText(ConstText.You));
            RecordModel.Instance.AddRecord(RecordType.System, text);
            return;
        }

        // On the home map the region attribute is not checked at all, so any region there
        // qualifies.
        if (targetEntity.LocationID != MapModel.Instance.mGameData.HomeMapID)
        {
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID);
            if (!regionInfo.CheckAttributes(RegionAttributes.RestRoom))
            {
                string text2 = Singleton<LocalizationManager>.Instance.GetText("1216");
                RecordModel.Instance.AddRecord(RecordType.System, text2);
                return;
            }
        }

        // This record is written before the impression check, so it appears even when the target
        // then refuses.
        string text3 = Singleton<LocalizationManager>.Instance.FormatTextID("1211", targetChr.GetName());
        RecordModel.Instance.AddRecord(CustomColor.Teal, text3);

        ChrSocialData targetSocialData = SocialContactModel.Instance.GetSocialData(targetChr.ID);
        // The threshold is exclusive below: an impression of 49999 refuses, and 50000 passes.
        if (targetSocialData.GetImpression(playerChr.ID) < 50000)
        {
            string text4 = Singleton<LocalizationManager>.Instance.FormatTextID("1212", targetChr.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Teal, text4);
            return;
        }

        // Gender only selects which of two messages is logged; both branches return.
        if (targetChr.GetCurrentValue(CharacterPropertyType.Stamina) < staminaCost)
        {
            if (targetChr.Gender == (int)GenderType.Male)
            {
                string text5 = Singleton<LocalizationManager>.Instance.FormatTextID("1214", targetChr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, text5);
            }
            else
            {
                string text6 = Singleton<LocalizationManager>.Instance.FormatTextID("1213", targetChr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, text6);
            }
            return;
        }

        // The entity detail panel is closed before any move, so it does not stay open on a region
        // the player may leave.
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);

        bool moveToHouse = false;
        // Only on the home map: a target who has joined the school is removed from the schedule
        // before any move.
        if (targetEntity.LocationID == MapModel.Instance.mGameData.HomeMapID)
        {
            if (targetChr.IsJoinedSchool())
            {
                ScheduleModel.Instance.UnScheduleChr(targetChr.ID);
            }

            // House lookup falls back in order: the player's house, then the target's, then the
            // first entry the HouseDataMap enumeration yields. If every lookup gives null,
            // moveToHouse stays false and nobody moves.
            HouseData houseData = HouseModel.Instance.GetHouseByChrID(playerChr.ID);
            if (houseData == null)
            {
                houseData = HouseModel.Instance.GetHouseByChrID(targetChr.ID);
                if (houseData == null && HouseModel.Instance.mUserData.HouseDataMap != null)
                {
                    foreach (KeyValuePair<int, HouseData> kvp in HouseModel.Instance.mUserData.HouseDataMap)
                    {
                        houseData = kvp.Value;
                        break;
                    }
                }
            }

            if (houseData != null)
            {
                moveToHouse = true;

                // The house ID is used as a building ID. The building's map entity supplies the
                // location and region, and the player moves there first, followed by the target
                // entity.
                BuildingData buildingData = BuildingModel.Instance.GetBuildingDataByID(houseData.ID);
                MapEntityData mapEntityData = MapEntityModel.Instance.GetEntityData(buildingData.EntityID);
                MapModel.Instance.MoveTo(mapEntityData.LocationID, mapEntityData.RegionID);
                MapModel.Instance.MoveEntity(mapEntityData.LocationID, mapEntityData.RegionID, targetEntity);
            }
        }

        // The pooled list only lives inside this using block. The first line depends on whether a
        // move happened and on the target's gender.
        using (ListPool<string>.Block(out var contentList))
        {
            if (moveToHouse)
            {
                if (targetChr.Gender == (int)GenderType.Male)
                {
                    contentList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1219", targetChr.GetName()));
                }
                else
                {
                    contentList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1218", targetChr.GetName()));
                }
            }
            else
            {
                if (targetChr.Gender == (int)GenderType.Male)
                {
                    contentList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1221", targetChr.GetName()));
                }
                else
                {
                    contentList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1220", targetChr.GetName()));
                }
            }

            // For a male target, the localized "You" goes in the left slot and his name in the
            // right; otherwise the order is swapped. Both of the next two lines use this pair.
            string left;
            string right;
            if (targetChr.Gender == (int)GenderType.Male)
            {
                left = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
                right = targetChr.GetName();
            }
            else
            {
                right = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
                left = targetChr.GetName();
            }

            contentList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1222", left, right));
            contentList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1223", left, right));
            contentList.Add(Singleton<LocalizationManager>.Instance.GetText("1224"));
            contentList.Add(Singleton<LocalizationManager>.Instance.GetText("1225"));

            // Runs when the progress panel completes. Each character gets +1 SexTimes and loses
            // staminaCost stamina. Both social records get an entry, and each side's impression of
            // the other rises by 8000. Only the player receives the modifier.
            System.Action callback = () =>
            {
                playerChr.AddModifier(ModifierModel.Instance.GetStaticModifierID("Sex"), 720, 1);

                playerChr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);
                targetChr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);

                playerChr.ChangeStatRawValue(CharacterPropertyType.Stamina, -staminaCost);
                targetChr.ChangeStatRawValue(CharacterPropertyType.Stamina, -staminaCost);

                // Map and region names are read from targetEntity when the callback runs. After a
                // house move, that is the house's region, not the region where the interaction
                // started.
                MapInfo mapInfo = MapModel.Instance.GetMapInfo(targetEntity.LocationID);
                string mapName = mapInfo.GetName();
                RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID);
                string regionName = regionInfo.GetName();
                ChrSocialData playerSocialData = SocialContactModel.Instance.GetSocialData(playerChr.ID);
                playerSocialData.AddRecord(ConstText.EntitySex, mapName, regionName, targetEntity.GetName());
                targetSocialData.AddRecord(ConstText.EntitySex, mapName, regionName, playerChr.GetName());
                playerSocialData.ChangeImpression(targetChr.ID, 8000);
                targetSocialData.ChangeImpression(playerChr.ID, 8000);
            };
            // Arguments are stored on the panel type before it is opened, the same order every
            // progress panel call in this file uses.
            PanelInteractionProgress.SetArgs(7.5f, 5, contentList, null, callback);
            UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Takes one of three routes. For an entity with map AI, hatred at or above RevengeHatred
    /// generates a revenge quest; lower hatred opens the plain dialog. For the leader of the
    /// target's alliance, a priced dialog opens. Anyone else gets the plain dialog.
    /// </summary>
    private void DissolveHatred()
    {
        const string funName = "DissolveHatred";

        MapEntityData targetEntity = MapModel.Instance.InteractingEntity;
        if (MartialCompeteModel.Instance.IsCompetitor(targetEntity.TargetID))
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("715", targetEntity.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            return;
        }

        Character targetChr = targetEntity.GetTarget<Character>();
        ChrSocialData targetSocialData = SocialContactModel.Instance.GetSocialData(targetChr.ID);
        // Hatred toward the leader is read once here, and every later callback uses this captured
        // value.
        int hatred = targetSocialData.GetHatred(CharacterModel.Instance.mUserData.LeaderChrID);
        if (Singleton<MapEntityAIManager>.Instance.HaveAI(targetEntity.ID))
        {
            if (hatred >= MapEntityModel.Instance.mGameData.RevengeHatred)
            {
                using (ListPool<string>.Block(out var entityIdList))
                {
                    // The target's entity ID is the first entry passed to quest generation.
                    entityIdList.Add(targetEntity.ID);

                    // If a quest already references this entity, its slot in that quest's entity
                    // list is blanked before the quest is removed.
                    RandomQuestData questData = RandomQuestModel.Instance.GetQuestDataByEntityID(targetEntity.ID);
                    if (questData != null)
                    {
                        if (questData.EntityIDList != null)
                        {
                            int index = questData.EntityIDList.IndexOf(targetEntity.ID);
                            if (index >= 0 && questData.EntityIDList.Count > index)
                            {
                                questData.EntityIDList[index] = string.Empty;
                            }
                        }

                        RandomQuestModel.Instance.RemoveQuest(questData.ID);
                    }

                    const int index1 = 0;
                    // Always uses the first configured dissolve-hatred quest ID.
                    string questID = MapEntityAIModel.Instance.mGameData.DissolveHatredQuestIDs[index1];
                    if (RandomQuestModel.Instance.TryGenerateQuestData(questID, entityIdList, out questData))
                    {
                        // Reads the generated quest's second entity (index 1) and calls InitKiller
                        // with that character, the target and 9. This assumes the generated list
                        // has at least two entries.
                        Character targetChr1 = MapEntityModel.Instance.GetEntityData(questData.EntityIDList[1]).GetTarget<Character>();
                        CharacterModel.Instance.InitKiller(targetChr1, targetChr, 9);

                        // The first quest item, if it resolves to item data, gets a custom name
                        // formatted with the target's name.
                        ItemData itemData = ItemModel.Instance.GetItemDataByID(questData.QuestItemDataList[index1].ItemDataID);
                        if (itemData != null)
                        {
                            itemData.SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID("1232", targetEntity.GetName()));
                        }
                    }
                }
            }
            else
            {
                OpenDialog();
            }
            return;
        }

        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(targetChr.Alliance);
        // Compares the entity's InfoID, not its character ID, with the alliance's LeaderID.
        if (allianceInfo != null && allianceInfo.LeaderID == targetEntity.InfoID)
        {
            int cost;
            float lostRatio;
            int money;
            // Worked example with hatred 10: at or above RevengeHatred, it costs 5000 prestige,
            // 0.2 ratio and 20000 money; below it, 1000 prestige, 0.1 ratio and 5000 money.
            if (hatred >= MapEntityModel.Instance.mGameData.RevengeHatred)
            {
                cost = 5000;
                lostRatio = 0.2f;
                money = hatred * 2000;
            }
            else
            {
                cost = 1000;
                lostRatio = 0.1f;
                money = hatred * 500;
            }

            string text = Singleton<LocalizationManager>.Instance.GetText("1352");
            // The dialog ID combines the method name and entity ID; the button broadcasts below
            // must use the same ID to attach to this dialog.
            string id = $"{funName}_{targetEntity.ID}";
            // Result 1 pays money and lowers impression by hatred × 1500 (hatred 10 gives -15000).
            // Result 0 pays a flat prestige cost plus a percentage loss. Both reset hatred and
            // impression toward the leader to 0. Result 2 falls through with no effect.
            System.Action<int> callback = (result) =>
            {
                if (result == 1)
                {
                    int value = Mathf.FloorToInt(-hatred * 1500);
                    (targetEntity as CharacterEntity).ChangeImpressionOfLeader(value, true);

                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1354", targetChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);

                    targetSocialData.SetHatred(CharacterModel.Instance.mUserData.LeaderChrID, 0);
                    targetSocialData.SetImpression(CharacterModel.Instance.mUserData.LeaderChrID, 0);

                    ItemModel.Instance.AddMoney(-money, MsgShowType.All);
                }
                else if (result == 0)
                {
                    SchoolModel.Instance.ChangePrestige(-cost, MsgShowType.Record);
                    SchoolModel.Instance.LostPrestigeByPercentage(lostRatio);

                    targetSocialData.SetHatred(CharacterModel.Instance.mUserData.LeaderChrID, 0);
                    targetSocialData.SetImpression(CharacterModel.Instance.mUserData.LeaderChrID, 0);
                }
            };

            DialogData data = new DialogData()
            {
                Content = text,
                DialogID = id,
                Type = DialogType.Custom,
                ChrID = targetChr.ID,
                Callback = callback
            };
            UIManager.Instance.OpenUnique(PanelEnum.Dialog, data);

            // Button 0 (the prestige option) is offered only when current prestige covers the flat
            // cost. Button 1 (money) is always offered, and no money check is made here.
            if (SchoolModel.Instance.GetPrestige() >= cost)
            {
                EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 0, Singleton<LocalizationManager>.Instance.GetText("1498"));
            }

            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 1, Singleton<LocalizationManager>.Instance.FormatTextID("1499", money.ToString()));
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 2, Singleton<LocalizationManager>.Instance.GetText("1354"));

        }
        else
        {
            OpenDialog();
        }

        // A local function shared by the low-hatred AI case and the non-leader case. It captures
        // hatred, targetEntity and targetChr from the enclosing method.
        void OpenDialog()
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1356");
            string id = $"{funName}_{targetEntity.ID}";
            // Result 0 lowers impression by hatred × 1500 and logs a record, but leaves the stored
            // hatred unchanged.
            System.Action<int> callback = (result) =>
            {
                if (result == 0)
                {
                    int value = Mathf.FloorToInt(-hatred * 1500);
                    (targetEntity as CharacterEntity).ChangeImpressionOfLeader(value, true);

                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1354", targetChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                }
                else if (result == 1)
                {
                    SchoolModel.Instance.ChangePrestige(2000, MsgShowType.Record);
                    SchoolModel.Instance.ChangePrestige(-2000);
                }
            };

            // Unlike the alliance-leader dialog, no ChrID is set here.
            DialogData data = new DialogData()
            {
                Content = text,
                DialogID = id,
                Type = DialogType.Custom,
                Callback = callback
            };
            UIManager.Instance.OpenUnique(PanelEnum.Dialog, data);

            // Button 0 appears only when prestige is at least 2000. Button 1 is always added.
            if (SchoolModel.Instance.GetPrestige() >= 2000)
            {
                EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 0, Singleton<LocalizationManager>.Instance.GetText("1353"));
            }

            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 1, Singleton<LocalizationManager>.Instance.GetText("1354"));

        }
    }

    /// <summary>
    /// Collects characters the target holds any hatred toward, lets the player pick one, then opens
    /// a dialog with three options. An option may clear hatred and impression in both directions
    /// between the target and the chosen character.
    /// </summary>
    private void MediateHatred()
    {
        const string funName = "MediateHatred";

        CharacterEntity targetEntity = MapModel.Instance.InteractingEntity as CharacterEntity;
        Character targetChr = targetEntity.GetTarget<Character>();
        ChrSocialData targetSocialData = SocialContactModel.Instance.GetSocialData(targetChr.ID);

        using (ListPool<int>.Block(out var list))
        {
            // The scan starts at index 1, so the first dispatched character ID is never offered.
            const int beginIndex = 1;
            for (int i = beginIndex; i < MapModel.Instance.mUserData.DispatchedChrIDList.Count; i++)
            {
                int chrID = MapModel.Instance.mUserData.DispatchedChrIDList[i];
                if (targetSocialData.GetHatred(chrID) > 0)
                {
                    list.Add(chrID);
                }
            }

            // The mate is added when the target hates them, even if the same ID was already added
            // from the dispatched list.
            MapEntityData mateData = MapEntityModel.Instance.GetEntityData(MapEntityModel.Instance.mUserData.MateID);
            if (mateData != null)
            {
                if (targetSocialData.GetHatred(mateData.TargetID) > 0)
                {
                    list.Add(mateData.TargetID);
                }
            }

            // The selection panel allows at most one pick, so only selectedList[0] is read.
            // Knowledge levels are read from the leader at selection time.
            System.Action<List<int>> callback = (List<int> selectedList) =>
            {
                Character selectedChr = CharacterModel.Instance.GetChrByID(selectedList[0]);
                int hatred = targetSocialData.GetHatred(selectedChr.ID);

                Character leader = CharacterModel.Instance.GetLeader();
                int level_buddhism = leader.GetKnowledgeLevel("buddhism");
                int level_contact = leader.GetKnowledgeLevel("contact");

                string text = Singleton<LocalizationManager>.Instance.GetText("1357");
                string id = $"{funName}_{targetEntity.ID}";
                System.Action<int> callback = (result) =>
                {
                    if (result == 0)
                    {
                        // Buddhism and contact levels shrink the impression penalty. For example,
                        // hatred 10 with buddhism 250 and contact 0 gives a factor of 0.8 and a
                        // value of about -12000.
                        int value = Mathf.FloorToInt(-hatred * 1500 * (1 - level_buddhism * 0.0008f - level_contact * 0.0006f));

                        string text = Singleton<LocalizationManager>.Instance.FormatTextID("1361", targetChr.GetName(), selectedChr.GetName());
                        RecordModel.Instance.AddRecord(CustomColor.Teal, text);

                        // Hatred and impression are zeroed in both directions between the target
                        // and the selected character. The target's impression of the leader is
                        // then lowered by value.
                        targetSocialData.SetHatred(selectedChr.ID, 0);
                        targetSocialData.SetImpression(selectedChr.ID, 0);
                        ChrSocialData selectSocialData = SocialContactModel.Instance.GetSocialData(selectedChr.ID);
                        selectSocialData.SetHatred(targetChr.ID, 0);
                        selectSocialData.SetImpression(targetChr.ID, 0);

                        targetEntity.ChangeImpressionOfLeader(value, true, MsgShowType.Record);

                        EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
                        EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
                    }
                    else if (result == 1)
                    {
                        // Prestige is checked when this result is chosen, not when button 1 is
                        // created, so the button can appear and still fail here.
                        if (SchoolModel.Instance.mUserData.Prestige >= 2000)
                        {
                            const float ratio = 0.1f;
                            // For example, levels 100 and 100 give 0.1 × (1 − 0.05 − 0.05) = 0.09
                            // of prestige lost.
                            float lostRatio = ratio * (1 - level_buddhism * 0.0005f - level_contact * 0.0005f);

                            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1362", targetChr.GetName(), SchoolModel.Instance.mUserData.LeaderSurname, selectedChr.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Teal, text);

                            targetSocialData.SetHatred(selectedChr.ID, 0);
                            targetSocialData.SetImpression(selectedChr.ID, 0);
                            ChrSocialData selectSocialData = SocialContactModel.Instance.GetSocialData(selectedChr.ID);
                            selectSocialData.SetHatred(targetChr.ID, 0);
                            selectSocialData.SetImpression(targetChr.ID, 0);

                            SchoolModel.Instance.LostPrestigeByPercentage(lostRatio);

                            EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
                        }
                        else
                        {
                            string respect = Singleton<LocalizationManager>.Instance.GetRespect(targetChr, leader);
                            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1363", targetChr.GetName(), selectedChr.GetName(), respect);
                            RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                        }
                    }
                };

                DialogData data = new DialogData()
                {
                    Content = text,
                    DialogID = id,
                    Type = DialogType.Custom,
                    ChrID = -1,
                    Callback = callback
                };
                UIManager.Instance.OpenUnique(PanelEnum.Dialog, data);

                // Button 0 needs the target's impression of the leader to be strictly above 60000.
                // Buttons 1 and 2 are always added.
                if (targetSocialData.GetImpression(CharacterModel.Instance.mUserData.LeaderChrID) > 60000)
                {
                    EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 0, Singleton<LocalizationManager>.Instance.GetText("1358"));
                }
                EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 1, Singleton<LocalizationManager>.Instance.FormatTextID("1359", SchoolModel.Instance.mUserData.SchoolName));
                EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, id, 2, Singleton<LocalizationManager>.Instance.GetText(ConstText.LetItGo));
            };

            // The panel opens even when the candidate list is empty, and CanCancel lets the player
            // back out without running the callback.
            SelectCharacterArgs args = new SelectCharacterArgs()
            {
                SortComparison = CharacterModel.Instance.ComparisonID,
                ChrIDList = list,
                CanCancel = true,
                MaxCount = 1,
                Callback = callback,
                Title = "选择调解对象"
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
        }
    }

    /// <summary>
    /// Keeps at most one hostage. A previous hostage who is still tied up and following blocks this
    /// call. If tied up but not following, they are set back to Normal. Whenever HostageID was set
    /// and the method did not stop, the slot is cleared, even if the entity lookup returned null.
    /// </summary>
    private void Kidnap()
    {
        if (!string.IsNullOrEmpty(MapEntityModel.Instance.mUserData.HostageID))
        {
            MapEntityData data = MapEntityModel.Instance.GetEntityData(MapEntityModel.Instance.mUserData.HostageID);
            if (data != null && data.State == EntityState.TiedUp)
            {
                if (MapEntityModel.Instance.IsFollower(data.ID))
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText("1476");
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    return;
                }
                else
                {
                    data.State = EntityState.Normal;
                }
            }
            MapEntityModel.Instance.mUserData.HostageID = null;
        }

        GeneralInteraction interaction = GetGeneralInteraction((int)GeneralInteractionType.Kidnap);

        Character leader = CharacterModel.Instance.GetLeader();
        // Failures from here on are shown as float text, not as records.
        if (leader.GetCurrentValue(CharacterPropertyType.Stamina) < interaction.StaminaCost)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.InteractionNoStamina, interaction.GetName());
            EventDispatcher.Broadcast("Record.AddFloatText", text);
            return;
        }

        // Required item IDs that do not resolve to item info are skipped. A known item with zero
        // or fewer in the backpack stops the kidnap.
        if (interaction.RequireItems != null)
        {
            foreach (string itemID in interaction.RequireItems)
            {
                if (ItemModel.Instance.TryGetItemInfo(itemID, out ItemInfo itemInfo))
                {
                    if (ItemModel.Instance.Inventory[InventoryType.Backpack].CompareItemAmount(itemID, false, 0, CompareType.LessOrEqual))
                    {
                        string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.InteractionNoItem, itemInfo.GetText("Name"), interaction.GetName());
                        EventDispatcher.Broadcast("Record.AddFloatText", text);
                        return;
                    }
                }
            }
        }

        CharacterEntity targetEntity = MapModel.Instance.InteractingEntity as CharacterEntity;
        Character targetChr = targetEntity.GetTarget<Character>();
        // Only targets in the government or civilian alliance trigger the police check. If it
        // reports a crime witnessed by police, the method returns with no message of its own.
        if (targetChr.Alliance == AllianceModel.Instance.mGameData.GovernmentID || targetChr.Alliance == AllianceModel.Instance.mGameData.CivilianID)
        {
            if (CriminalModel.Instance.CrimeInFrontOfPolice(targetEntity.LocationID, targetEntity.RegionID))
            {
                return;
            }
        }

        // If the target calls for help, the kidnap stops before any cost is paid.
        if (targetEntity.CallCoagent())
        {
            return;
        }

        // Stamina and required items are consumed only here, when the progress panel completes.
        // The entity is then tied up, made a follower and stored as the hostage. If a random quest
        // handles the Kidnaped interaction, the witness hatred step is skipped.
        System.Action callback = () =>
        {
            leader.ChangeStatRawValue(CharacterPropertyType.Stamina, -interaction.StaminaCost);

            if (interaction.RequireItems != null)
            {
                foreach (string itemID in interaction.RequireItems)
                {
                    ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, itemID);
                }
            }

            MapModel.Instance.InteractingEntity.State = EntityState.TiedUp;
            MapEntityModel.Instance.SetFollower(MapModel.Instance.InteractingEntity.ID);
            MapEntityModel.Instance.mUserData.HostageID = MapModel.Instance.InteractingEntity.ID;

            if (RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Kidnaped, MapModel.Instance.InteractingEntity.ID))
            {
                return;
            }

            if (MapEntityModel.Instance.HasWitness(targetEntity, GeneralInteractionType.Kidnap))
            {
                ChrSocialData targetSocialData = SocialContactModel.Instance.GetSocialData(targetEntity.TargetID);
                // When there is a witness, the target's relative hatred toward the leader rises by
                // 20. The null-conditional skips this when no social data exists.
                targetSocialData?.ChangeRelativeHatred(CharacterModel.Instance.mUserData.LeaderChrID, 20);
            }
        };

        using (ListPool<string>.Block(out var contentList))
        {
            #region 内容文本

            string text1 = Singleton<LocalizationManager>.Instance.GetText("1463");
            contentList.Add(TextFormater.FormatDialogueText(text1, MapModel.Instance.InteractingEntity.GetTarget<Character>()));

            #endregion

            PanelInteractionProgress.SetArgs(1, 1, contentList, null, callback);
            UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Counts the target's backpack entries plus equipped items, the latter only for character
    /// entities. A total of zero logs a message; otherwise the container panel opens with true as
    /// its argument.
    /// </summary>
    private void Extort()
    {
        int count = 0;
        List<int> bagList = MapModel.Instance.InteractingEntity.GetBackpackList();
        if (bagList != null && bagList.Count > 0)
        {
            count += bagList.Count;
        }

        if (MapModel.Instance.InteractingEntity.GetEntityType() == MapEntityType.Character)
        {
            Character targetChr = MapModel.Instance.InteractingEntity.GetTarget<Character>();
            if (targetChr?.EquipMap != null)
            {
                count += targetChr.EquipMap.Count;
            }
        }

        if (count == 0)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1470", MapModel.Instance.InteractingEntity.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            return;
        }

        UIManager.Instance.OpenUnique(PanelEnum.Container, true);
    }

    private void Wash()
    {
        // Passes onItemWash as the panel argument for the backpack selection panel.
        UIManager.Instance.OpenUnique(PanelEnum.SelectBackpack, onItemWash);
    }

    private void Untie()
    {
        // Runs only on confirm. If a random quest handles the Untied interaction, nothing else
        // happens. Otherwise the entity returns to Normal, stops following, and frees the hostage
        // slot if it held this entity.
        System.Action<bool> callback = (confirm) =>
        {
            if (!confirm)
            {
                return;
            }

            if (RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Untied, MapModel.Instance.InteractingEntity.ID))
            {
                return;
            }

            MapEntityData entityData = MapModel.Instance.InteractingEntity;
            entityData.State = EntityState.Normal;

            if (MapEntityModel.Instance.mUserData.HostageID == entityData.ID)
            {
                MapEntityModel.Instance.mUserData.HostageID = null;
            }

            MapEntityModel.Instance.SetFollower(entityData.ID, false);

            string msg1 = TextFormater.FormatDialogueText(Singleton<LocalizationManager>.Instance.GetText("1475"), entityData.GetTarget<Character>());
            RecordModel.Instance.AddRecord(CustomColor.Normal, msg1);

            string msg2 = Singleton<LocalizationManager>.Instance.FormatTextID("1478", entityData.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Teal, msg2);

            // If the entity cannot move back to its origin, it is sent to a random main city other
            // than its current map, at that map's start region. The leave message is logged only
            // when the return to origin succeeds.
            if (!MapModel.Instance.MoveEntity(entityData.OriginLocationID, entityData.OriginRegionID, entityData))
            {
                using (ListPool<string>.Block(out var mapList))
                {
                    mapList.AddRange(MapModel.Instance.GetMainCityMapList());
                    // The current location is removed from the candidates, so the random pick is
                    // always a different map.
                    mapList.Remove(entityData.LocationID);
                    MapInfo mapInfo = MapModel.Instance.GetMapInfo(Extension.GetRandomValue(mapList));
                    (entityData as CharacterEntity).MoveTo(-1, mapInfo.ID, mapInfo.StartRegionID, false);
                }
            }
            else
            {
                string msg3 = Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityLeaveMsg);
                msg3 = msg3.ReplaceParam("ENTITY", entityData.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, msg3);
            }

            (entityData as CharacterEntity).IncreaseHatredOfLeader(30);
        };

        PromptData data = new PromptData()
        {
            Buttons = PromptButton.OK | PromptButton.Cancel,
            Content = Singleton<LocalizationManager>.Instance.FormatTextID("1477", MapModel.Instance.InteractingEntity.GetName()),
            Callback = callback
        };

        UIManager.Instance.OpenUnique(PanelEnum.Prompt, data);
    }

    /// <summary>
    /// Refusals are checked in order: the leader is in mourning, the leader owes loyalty, then the
    /// target is in mourning. The pursuit attempt itself runs only when the two-stage progress
    /// panel completes.
    /// </summary>
    private void Chase()
    {
        Character leaderChr = CharacterModel.Instance.GetLeader();
        ChrSocialData leaderSocial = SocialContactModel.Instance.GetSocialData(leaderChr.ID);
        // Mourning is stored as an end time in total minutes and counts as active while that time
        // is later than the current TotalMinutes.
        if (leaderSocial.GetTime(SocialTimeEnum.Mourning) > TimeModel.Instance.TotalMinutes)
        {
            string text1 = Singleton<LocalizationManager>.Instance.GetText("1331");
            RecordModel.Instance.AddRecord(CustomColor.Normal, text1);
            return;
        }

        if (SocialContactModel.Instance.DemandLoyalty(leaderChr, leaderSocial))
        {
            string text2 = Singleton<LocalizationManager>.Instance.GetText("1245");
            RecordModel.Instance.AddRecord(CustomColor.Normal, text2);
            return;
        }

        MapEntityData targetEntity = MapModel.Instance.InteractingEntity;
        Character targetChr = targetEntity.GetTarget<Character>();
        ChrSocialData targetSocial = SocialContactModel.Instance.GetSocialData(targetChr.ID);
        if (targetSocial.GetTime(SocialTimeEnum.Mourning) > TimeModel.Instance.TotalMinutes)
        {
            // Gender only selects which dialogue line is recorded; both branches return.
            if (targetChr.GetGender() == (int)GenderType.Male)
            {
                string msg = TextFormater.FormatDialogueText(Singleton<LocalizationManager>.Instance.GetText("1388"), targetChr);
                RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            }
            else
            {
                string msg = TextFormater.FormatDialogueText(Singleton<LocalizationManager>.Instance.GetText("1389"), targetChr);
                RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
            }
            return;
        }

        System.Action action = () =>
        {
            // On success, the interaction list of the entity detail panel is refreshed; on
            // failure, only a record is written.
            if (SocialContactModel.Instance.PlayerTryToPursue(targetEntity.TargetID))
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1065", targetEntity.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1066", targetEntity.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
        };

        using (ListPool<string>.Block(out var content))
        {
            content.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1063", targetEntity.GetName()));
            content.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1064", targetEntity.GetName()));

            PanelInteractionProgress.SetArgs(2, 2, content, null, action);
            UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }
}
