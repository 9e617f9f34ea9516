/*
 * Runs map interactions that spend the player's money, stamina or school prestige: a brothel
 * visit, two ways to clear a character's hatred of the leader, and a wedding toast. Each method
 * first builds UI, either a progress panel or a custom dialog, and puts every state change in a
 * callback that runs only when the panel completes or a button is chosen. The callbacks write to
 * the record log, money, stamina, modifiers and the target's social data for the leader's
 * character ID. The hatred dialogs then broadcast EntityDetail update events so open detail views
 * refresh. StartInterrupt is a coroutine that polls a flag set by its dialog's callback.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// Shows three localized progress lines and applies the visit only when the progress panel
    /// calls back. cost and staminaCost are subtracted exactly as passed, so callers must pass
    /// positive amounts for the player to lose money and stamina.
    /// </summary>
    public void StartWhore(Character targetChr, Character playerChr, int cost, int staminaCost, MapEntityData targetEntity)
    {
        using (ListPool<string>.Block(out var list))
        {
            list.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1570", targetChr.GetName()));
            list.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1571", targetChr.GetName()));
            list.Add(Singleton<LocalizationManager>.Instance.GetText("1572"));
            System.Action callback = delegate
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1093", targetChr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, text);
                // Both characters' SexTimes stats go up by one, but only the player gets the two
                // modifiers, with durations 1440 and 720 and a stack count of 1.
                playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("SexInBrothel"), 1440, 1);
                playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Sex"), 720, 1);
                playerChr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);
                targetChr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);
                ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
                // The cast requires MateList to actually be a List<int>; any other collection type
                // throws InvalidCastException inside the callback.
                List<int> mateList = (List<int>)socialData.MateList;
                for (int i = 0; i < mateList.Count; i++)
                {
                    CharacterEntity characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateList[i]) as CharacterEntity;
                    // A mate is penalised only if it has a CharacterEntity on the map and stands
                    // at the player's current location and region; mates elsewhere or without an
                    // entity are skipped.
                    if (characterEntity != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(characterEntity.LocationID, characterEntity.RegionID))
                    {
                        // A fixed drop of 50000 in the mate's impression of the leader, with the
                        // change shown as a record entry.
                        characterEntity.ChangeImpressionOfLeader(-50000, true, MsgShowType.Record);
                        text = Singleton<LocalizationManager>.Instance.FormatTextID("1170", characterEntity.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    }
                }
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-cost, MsgShowType.All);
                playerChr.ChangeStatRawValue(CharacterPropertyType.Stamina, -staminaCost);
                // Location and region names come from targetEntity's position, and both social
                // records below reuse them, one from each side of the exchange.
                MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(targetEntity.LocationID);
                string name = mapInfo.GetName();
                RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID);
                string name2 = regionInfo.GetName();
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(playerChr.ID, ConstText.PlayerWhore, name, name2, targetEntity.GetName());
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(targetChr.ID, ConstText.EntityAcceptWhore, name, name2, playerChr.GetName());
            };
            // The arguments are stored before OpenUnique so they are already in place when the
            // panel opens.
            PanelInteractionProgress.SetArgs(4.5f, 3, list, null, callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Offers to pay off the target's hatred of the leader. The price grows with hatred and Gen:
    /// with hatred 3 and Gen 2 it is 3*400 + 2*2000 = 5200.
    /// </summary>
    public void DissolveHatred(Character targetChr, ChrSocialData targetSocialData, int hatred, MapEntityData targetEntity)
    {
        int money = hatred * 400 + targetChr.Gen * 2000;
        string text = Singleton<LocalizationManager>.Instance.GetText("1352");
        // Including the entity ID makes the dialog ID unique, and the two button broadcasts below
        // use the same ID to attach their buttons to this dialog.
        string text2 = "DissolveHatred_" + targetEntity.ID;
        System.Action<int> value = delegate (int id)
        {
            // Button 1 is the decline button. Any other id, in practice button 0, goes on to the
            // payment path.
            if (id != 1)
            {
                // Money is checked when the button is pressed, not when the dialog opens, so
                // spending in between is taken into account.
                if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < money)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, Singleton<LocalizationManager>.Instance.GetText(ConstText.NotEnoughMoney));
                }
                else
                {
                    string text4 = Singleton<LocalizationManager>.Instance.FormatTextID("1355", targetChr.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text4);
                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-money, MsgShowType.All);
                    // Hatred and impression toward the leader are both set to zero, so paying also
                    // wipes any good impression the target had.
                    targetSocialData.SetHatred(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 0);
                    targetSocialData.SetImpression(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 0);
                    EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
                    EventDispatcher.Broadcast("EntityDetail.UpdateHatred");
                    EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
                }
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
        {
            Content = text,
            DialogID = text2,
            Type = DialogType.Custom,
            ChrID = targetChr.ID,
            Callback = value
        });
        // Buttons are added after the dialog opens. Index 0 shows the computed price and index 1
        // is the plain option that closes the dialog without effect.
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, text2, 0, Singleton<LocalizationManager>.Instance.FormatTextID("1353", money.ToString()));
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, text2, 1, Singleton<LocalizationManager>.Instance.GetText("1354"));
    }

    /// <summary>
    /// Lets the player settle the target's hatred either with prestige (button 0) or with money
    /// (button 1). Any other button id changes nothing.
    /// </summary>
    public void SolveWithPrincipal(Character targetChr, ChrSocialData targetSocialData, float lostRatio)
    {
        // The money option costs 4000 plus 100 per Gen, for example 4300 at Gen 3.
        int money = 4000 + targetChr.Gen * 100;
        // The ratio is shown as a whole-number percentage joined to 100, so lostRatio 0.25 becomes
        // "25,100"; the cast truncates, so 0.257 also gives 25.
        string content = Singleton<LocalizationManager>.Instance.FormatTextID("1499", SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderSurname, targetChr.GetName(), $"{(int)(lostRatio * 100f)},100");
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
        {
            Content = content,
            DialogID = "SolveWithPrincipal_" + targetChr.InfoID,
            Type = DialogType.Custom,
            ChrID = targetChr.ID,
            Callback = delegate (int id)
            {
                if (id == 0)
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1500", targetChr.GetName(), SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderSurname);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    // The same lostRatio passed to the dialog text is what the prestige loss uses,
                    // with 100 as its second argument.
                    SingletonMonoBehaviour<SchoolModel>.Instance.LostPrestigeByPercentage(lostRatio, 100, MsgShowType.Record, -1);
                    targetSocialData.SetHatred(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 0);
                    targetSocialData.SetImpression(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 0);
                    EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
                    EventDispatcher.Broadcast("EntityDetail.UpdateHatred");
                    EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
                }
                else if (id == 1)
                {
                    // As in DissolveHatred, affordability is checked only when the button is
                    // pressed. On failure the player sees a notice and hatred is left unchanged.
                    if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < money)
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, Singleton<LocalizationManager>.Instance.GetText(ConstText.NotEnoughMoney));
                    }
                    else
                    {
                        string text2 = Singleton<LocalizationManager>.Instance.FormatTextID("1501", targetChr.GetName(), SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderSurname, money.ToString());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text2);
                        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-money, MsgShowType.All);
                        targetSocialData.SetHatred(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 0);
                        targetSocialData.SetImpression(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, 0);
                        EventDispatcher.Broadcast("EntityDetail.UpdateInteractions");
                        EventDispatcher.Broadcast("EntityDetail.UpdateHatred");
                        EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
                    }
                }
            }
        });
    }

    /// <summary>
    /// Coroutine for a guest's wedding toast. It blocks its caller until the toast dialog is
    /// answered, then pauses one more second.
    /// </summary>
    private System.Collections.IEnumerator StartInterrupt(CharacterEntity guest, ChrSocialData socialData, ChrSocialData loverSocialData, Character loverChr, Character leader)
    {
        int guestID = guest.TargetID;
        // Text priority: a guest who is the player's own lover gets text 1298 naming "You".
        // Otherwise, a guest who is loverChr's lover gets 1298 naming loverChr. Anyone else gets a
        // random toast text. The null checks keep IsLover from being called on a missing lover
        // list.
        string strID = ((socialData.LoverList != null && socialData.IsLover(guestID)) ? Singleton<LocalizationManager>.Instance.FormatTextID("1298", guest.GetName(), Singleton<LocalizationManager>.Instance.GetText(ConstText.You)) : ((loverSocialData.LoverList != null && loverSocialData.IsLover(guestID)) ? Singleton<LocalizationManager>.Instance.FormatTextID("1298", guest.GetName(), loverChr.GetName()) : Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ToastTexts[Random.Range(0, ConstText.ToastTexts.Length)], guest.GetName())));
        bool finishToast = false;
        // The button id is ignored, so any answer counts as accepting the toast.
        System.Action<int> callback = delegate
        {
            finishToast = true;
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, Singleton<LocalizationManager>.Instance.GetText("1295"));
            string staticModifierID = SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Drunk");
            // The leader, the lover and the guest's character all get the same Drunk modifier with
            // duration 720.
            leader.AddModifier(staticModifierID, 720, 1);
            loverChr.AddModifier(staticModifierID, 720, 1);
            guest.GetTarget<Character>().AddModifier(staticModifierID, 720, 1);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
        {
            Content = strID,
            DialogID = "WeddingToast",
            Type = DialogType.Custom,
            ChrID = guest.TargetID,
            Callback = callback
        });
        // The dialog gets a single button at index 0. That button is the only way to finish the
        // loop below.
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, "WeddingToast", 0, Singleton<LocalizationManager>.Instance.GetText("1294"));
        // Yielding each frame polls finishToast. If the callback never runs, the coroutine never
        // ends.
        while (!finishToast)
        {
            yield return 1;
        }
        yield return new WaitForSeconds(1f);
    }
}
