/*
 * Shows the details and interactions of the map entity the player is currently interacting with,
 * which ShowInfo reads from MapModel.InteractingEntity. The basic tab shows the description plus
 * either character details (age, health, rank, equipment, portrait) or an environment sprite, next
 * to a row list of quest, general and special interactions. Events that Show subscribes and Hide
 * unsubscribes can redraw that same row list as inquiries, or as a custom choice list prepared
 * through the static SetArgs. Clicks and tooltips resolve each row through UIInteractionMap, which
 * is keyed by the row's transform instance id, and OnInteraction dispatches on the row's type.
 * Init must run before Show, because it creates the map and the portrait item that the rest of the
 * code uses.
 */
using Custom;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEntityDetail : PanelBase
{
	/// <summary>
	/// Cached instance that ScrollToBottom yields on, so a scroll does not allocate a new wait
	/// object.
	/// </summary>
	WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();

	[HideInInspector]
	public ItemList mEquipList;
	[HideInInspector]
	public ItemList mInteractionList;
	[HideInInspector]
	public TextMeshProUGUI FavorDegreeText;
	[HideInInspector]
	public TextMeshProUGUI HatredText;
	[HideInInspector]
	public TextMeshProUGUI TitleText;
	[HideInInspector]
	public TextMeshProUGUI RankText;
	[HideInInspector]
	public TextMeshProUGUI InteractionText;
	[HideInInspector]
	public Transform BackBtnTrans;
	[HideInInspector]
	public ItemList mExperiencetemList;
	[HideInInspector]
	public ScrollRect InteractionScrollRect;
	[HideInInspector]
	public ScrollRect mExperienceScrollRect;

	[HideInInspector]
	public Image CustomImage;

	/// <summary>
	/// Static info looked up through mEntityData.InfoID in ShowInfo; Hide clears it together with
	/// mEntityData.
	/// </summary>
	private MapEntityInfo mEntityInfo;
	private MapEntityData mEntityData;
	/// <summary>
	/// Maps the transform instance id of a row to that row's UIInteraction component. Rows are
	/// reused between rebuilds, so an entry stays valid while its fields are rewritten for whatever
	/// the row shows now.
	/// </summary>
	private Dictionary<int, UIInteraction> UIInteractionMap;
	private CharacterImageItem mCharacterImageItem;
	/// <summary>
	/// True while the row list shows the entity's standard interactions. ShowInquiryList and
	/// ShowCustomInteractionList set it to false, so an UpdateInteractions event then leaves their
	/// list in place.
	/// </summary>
	private bool ShowingInteractions;
	/// <summary>
	/// Assigned in ShowInfo only when the entity is a character; ShowExperienceList adds no rows
	/// while it is null.
	/// </summary>
	private ChrSocialData mSocialData;

	/// <summary>
	/// Set while a ScrollToBottom coroutine is pending, so several records added in one frame start
	/// only one scroll.
	/// </summary>
	private bool Scrolled;

	/// <summary>
	/// Static, so it is shared by every instance; SetArgs reuses one UIArgs object and its list on
	/// each call.
	/// </summary>
	private static UIArgs Args;

	/// <summary>
	/// A custom choice list: optional prompt text, the items, a function that labels each item, and
	/// the callback that receives the item the player clicks.
	/// </summary>
	public class UIArgs
	{
		public string Content;
		public List<object> ItemList;
		public Func<object, string> DisplayFunc;
		public Action<object> Callback;

		/// <summary>
		/// Clears ItemList in place rather than replacing it, so the same list is kept; this needs
		/// ItemList to be non-null, which SetArgs ensures when it creates the object.
		/// </summary>
		public void Reset()
		{
			Content = null;
			ItemList.Clear();
			DisplayFunc = null;
			Callback = null;
		}
	}

	/// <summary>
	/// Stores a custom choice list and broadcasts ShowCustomList. The panel reacts only while
	/// shown, because Show adds that listener and Hide removes it. AddRange copies the item
	/// references, so later changes to the caller's list do not change the stored items.
	/// </summary>
	public static void SetArgs(string content, List<object> itemList, Func<object, string> displayFunc, Action<object> callback)
	{
		// The shared object is created on the first call, with its list ready for Reset and
		// AddRange.
		if (Args == null)
		{
			Args = new UIArgs()
			{
				ItemList = new List<object>(),
			};
		}

		// Reset runs before filling, so items from an earlier call are not left in the list.
		Args.Reset();
		Args.Content = content;
		Args.ItemList.AddRange(itemList);
		Args.DisplayFunc = displayFunc;
		Args.Callback = callback;

		EventDispatcher.Broadcast(Events.EntityDetail.ShowCustomList);
	}
	public override void Init(params object[] args)
	{
		// Taken from a pool here and handed back in UnInit.
		UIInteractionMap = DictionaryPool<int, UIInteraction>.Get();

		mEquipList.Init();
		mInteractionList.Init();
		mExperiencetemList.Init();

		mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
		mContainer["BackBtn"].SetButtonOnClick(OnBackBtn);

		mContainer["BasicInfoToggle"].SetToggleOnValueChanged(OnBasicInfoToggleValueChagned);
		mContainer["SocialToggle"].SetToggleOnValueChanged(OnSocialToggleValueChanged);

		// Clicking the portrait opens the character detail panel with a list holding only this
		// character. During the overture it opens read-only.
		var ClickCallback = new Action(() =>
		{
			using (ListPool<int>.Block(out var list))
			{
				list.Add(mEntityData.TargetID);

				if (!GameTempValue.IsOverture)
				{
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, list, mEntityData.TargetID, UIAccess.Normal);
				}
				else
				{
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, list, mEntityData.TargetID, UIAccess.ReadOnly);
				}
			}
		});
		mCharacterImageItem = CharacterImageItem.Get(transform.Find("InfoRoot/CharacterInfo"), 1, ClickCallback);
	}

	public override void UnInit()
	{
		DictionaryPool<int, UIInteraction>.Recycle(UIInteractionMap);
		mCharacterImageItem.Dispose();
	}

	public override void Refresh(params object[] args)
	{
		ShowInfo();
	}

	/// <summary>
	/// Drops the entity references and removes the nine listeners that Show adds. Stopping the
	/// coroutines keeps a pending ScrollToBottom from running after the panel is hidden.
	/// </summary>
	public override void Hide()
	{
		mEntityInfo = null;
		mEntityData = null;

		EventDispatcher.RemoveListener(Events.EntityDetail.UpdateInteractions, UpdateInteractions);
		EventDispatcher.RemoveListener(Events.EntityDetail.UpdateFavor, OnUpdateFavor);
		EventDispatcher.RemoveListener(Events.EntityDetail.UpdateHatred, OnUpdateHatred);
		EventDispatcher.RemoveListener(Events.EntityDetail.ShowInquiryList, ShowInquiryList);
		EventDispatcher.RemoveListener(Events.EntityDetail.ShowCustomList, ShowCustomInteractionList);
		EventDispatcher.RemoveListener<string>(Events.EntityDetail.RefreshDesc, RefreshDesc);
		EventDispatcher.RemoveListener<int>(Events.EntityDetail.OnInteraction, OnInteraction);
		EventDispatcher.RemoveListener<int, SocialRecord>(Events.Character.AddContactRecord, AddExperience);
		EventDispatcher.RemoveListener<int>(Events.Character.RemoveFirstContactRecord, RemoveFirstExperience);

		base.StopAllCoroutines();
	}

	public override void Show(params object[] args)
	{
		// ShowInfo runs before the listeners are added, so no event handler sees the panel before
		// mEntityData is set.
		ShowInfo();

		EventDispatcher.AddListener(Events.EntityDetail.UpdateInteractions, UpdateInteractions);
		EventDispatcher.AddListener(Events.EntityDetail.UpdateFavor, OnUpdateFavor);
		EventDispatcher.AddListener(Events.EntityDetail.UpdateHatred, OnUpdateHatred);
		EventDispatcher.AddListener(Events.EntityDetail.ShowInquiryList, ShowInquiryList);
		EventDispatcher.AddListener(Events.EntityDetail.ShowCustomList, ShowCustomInteractionList);
		EventDispatcher.AddListener<string>(Events.EntityDetail.RefreshDesc, RefreshDesc);
		// The int overload receives a 1-based number among the non-quest rows; see
		// OnInteraction(int) for how it maps to a row.
		EventDispatcher.AddListener<int>(Events.EntityDetail.OnInteraction, OnInteraction);
		EventDispatcher.AddListener<int, SocialRecord>(Events.Character.AddContactRecord, AddExperience);
		EventDispatcher.AddListener<int>(Events.Character.RemoveFirstContactRecord, RemoveFirstExperience);
	}

	public void OnCloseBtn()
	{
		SingletonMonoBehaviour<UIManager>.Instance.Close(this);
	}

	private void OnBackBtn()
	{
		ShowInteractions(true);
	}

	/// <summary>
	/// Redraws only when the event names this entity's ID; events for other entities are ignored.
	/// </summary>
	private void RefreshDesc(string entityID)
	{
		if (mEntityData.ID == entityID)
		{
			ShowDesc();
		}
	}

	private void ShowInfo()
	{
		mEntityData = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
		mEntityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(mEntityData.InfoID);

		// Each time the panel is shown it returns to the basic info tab.
		mContainer["BasicInfoToggle"].Toggle.isOn = true;

		// The social tab and the favor and hatred readouts exist only for characters, so they are
		// hidden for any other entity type.
		if (mEntityData.GetEntityType() == MapEntityType.Character)
		{
			mSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(mEntityData.TargetID);

			mContainer["SocialToggle"].Active = true;
			mContainer["FavorAndHatredRoot"].Active = true;
			UpdateFavor();
			UpdateHatred();
		}
		else
		{
			mContainer["FavorAndHatredRoot"].Active = false;
			mContainer["SocialToggle"].Active = false;
		}

		// Passing true scrolls the interaction list back to the top.
		ShowInteractions(true);
		TitleText.text = mEntityData.GetFullName();
		ShowDesc();
	}

	private void ShowDesc()
	{
		var desc = mEntityData.GetDesc();
		mContainer["Introduction"].TextMeshProUGUI.text = desc;

		if (mEntityInfo.Type == MapEntityType.Character)
		{
			var chr = mEntityData.GetTarget<Character>();
			var genderInfo = chr.GetGenderInfo();
			mContainer["Age"].SetActive(true);
			mContainer["Satus"].SetActive(true);

			var age = chr.GetRealAge();

			CustomImage.enabled = false;
			mContainer["CharacterInfo"].Active = true;
			mCharacterImageItem.SetCharacterImageSet(chr);

			// Subject text put in front of the age, health, rank and clothing lines. It comes from
			// the gender info, or it is the "You" text when the character is the player's leader.
			var personType = string.Empty;
			if (chr.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
			{
				personType = Singleton<LocalizationManager>.Instance.GetText(genderInfo.PersonID);
			}
			else
			{
				personType = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
			}

			var ageDesc = Singleton<LocalizationManager>.Instance.GetAgeDesc(age);
			mContainer["Age"].TextMeshProUGUI.SetText(personType + ageDesc);
			mContainer["Satus"].TextMeshProUGUI.SetText(personType + chr.GetHealthDesc());

			// The rank line is shown unless the gender info ID is 2 or 4.
			if (genderInfo.ID != 2 && genderInfo.ID != 4)
			{
				RankText.gameObject.SetActive(true);
				var rankName = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(chr.GetRank());
				RankText.SetText(Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.RankDesc), personType, rankName));
			}
			else
			{
				RankText.gameObject.SetActive(false);
			}

			var equpmentList = chr.EquipMap;
			// The mask shows for a human whose equipment map is null or has no entry for key 1.
			if (chr.IsHuman() && (equpmentList == null || !equpmentList.ContainsKey(1)))
			{
				mContainer["NoClothMask"].Active = true;
				mContainer["NoClothMask"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoClothText, personType);
			}
			else
			{
				mContainer["NoClothMask"].Active = false;
			}

			// The list is rebuilt from empty. Because the loop walks the game data's position
			// infos, rows follow that order and not the dictionary's. Positions with no equipped
			// item, and items whose info lookup fails, add no row.
			if (equpmentList != null && equpmentList.Count > 0)
			{
				mEquipList.Clear(true);

				mContainer["EquipList"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format(
					Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityEuqipText), personType));
				mEquipList.gameObject.SetActive(true);
				foreach (var type in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.equipmentPositionInfos)
				{
					if (equpmentList.TryGetValue(type.ID, out var itemID))
					{
						var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID); ;
						if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo))
						{
							var equipType = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
							var quality = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(item.GetProperty(ItemProperty.Quality));
							var ts = mContainer[mEquipList.InstantiateItem(-1, true)];
							ts.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(equipType.ShowFormatTextID,
								item.GetName(), quality.GetName());
						}
					}
				}
			}
			else
			{
				mEquipList.gameObject.SetActive(false);
			}
		}
		else
		{
			mContainer["Age"].SetActive(false);
			mContainer["Satus"].SetActive(false);
			RankText.gameObject.SetActive(false);
			mEquipList.gameObject.SetActive(false);
			mContainer["NoClothMask"].Active = false;
			mContainer["CharacterInfo"].Active = false;
			// Only entities whose Type is 2 are read as EnvironmentObjData; any other
			// non-character entity gets no image.
			if (mEntityData.Type == 2)
			{
				var env = mEntityData.GetTarget<EnvironmentObjData>();
				if (env.TryGetSprite(out var sprite))
				{
					CustomImage.enabled = true;
					CustomImage.sprite = sprite;

					// The longer side is capped at 512 and the aspect ratio is kept. For example,
					// a 1024x256 sprite gives ratio 2 and is shown at 512x128. Smaller sprites
					// keep their native size.
					var maxSize = Mathf.Max(sprite.rect.size.x, sprite.rect.size.y);
					if (maxSize > 512)
					{
						var ratio = maxSize / 512;
						CustomImage.rectTransform.sizeDelta = new Vector2(sprite.rect.size.x / ratio, sprite.rect.size.y / ratio);							
					}
					else
					{
						CustomImage.rectTransform.sizeDelta = sprite.rect.size;
					}
				}
				else
				{
					CustomImage.enabled = false;
				}
			}
			else
			{
				CustomImage.enabled = false;
			}
		}
	}

	/// <summary>
	/// Rebuilds only while the standard list is shown, so an inquiry or custom list stays on
	/// screen.
	/// </summary>
	private void UpdateInteractions()
	{
		if (ShowingInteractions)
		{
			ShowInteractions(false);
		}
	}

	/// <summary>
	/// Reuses the row at this index if one exists and otherwise appends a new one. Callers ask for
	/// indices in order from 0, so a new row always lands at the requested position. TrimItem later
	/// removes any rows past the last one used.
	/// </summary>
	private TransformContainer GetInteractionItem(int index)
	{
		if (mInteractionList.Count > index)
		{
			return mContainer[mInteractionList.GetItem(index)];
		}

		return mContainer[mInteractionList.InstantiateItem(-1, true)];
	}

	/// <summary>
	/// Rows are filled in order: quest rows, then general, then special. index counts every row so
	/// rows can be reused and the surplus trimmed. Quest rows appear only when the entity's State
	/// is Normal and the entity is not a character for whom IsCompetitor returns true.
	/// </summary>
	private void ShowInteractions(bool resetPos)
	{
		InteractionText.gameObject.SetActive(false);
		if (resetPos)
		{
			InteractionScrollRect.verticalNormalizedPosition = 1;
		}

		var index = 0;
		if (mEntityData.State == EntityState.Normal)
		{
			var ShowQuest = true;
			if (mEntityData.GetEntityType() == MapEntityType.Character)
			{
				var chr = mEntityData.GetTarget<Character>();
				if (SingletonMonoBehaviour<WulinCompetitionModel>.Instance.IsCompetitor(chr))
				{
					ShowQuest = false;
				}
			}

			if (ShowQuest)
			{
				// For each (quest ID, stage) pair whose stage exists, a non-empty ConditionTrigger
				// is checked with a context naming this entity and the leader; the context is
				// recycled afterward. A stage without a condition always shows.
				using (ListPool<KeyValuePair<string, int>>.Block(out var list))
				{
					SingletonMonoBehaviour<QuestModel>.Instance.GetEntityQuestList(mEntityData.ID, list);
					foreach (var pair in list)
					{
						var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(pair.Key);
						var stage = questInfo.GetStage(pair.Value);
						if (stage != null)
						{
							var triggerOk = true;
							if (!string.IsNullOrEmpty(stage.ConditionTrigger))
							{
								var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
								context.SetObjectArg(ContextArgType.TriggerMapEntity, mEntityData);
								context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
								triggerOk = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(stage.ConditionTrigger, false, context);
								SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
							}

							if (triggerOk)
							{
								var ts = GetInteractionItem(index++);
								// Uses the stage's trigger text when there is one and falls back
								// to the quest name; either is then wrapped by the "1836" text
								// format.
								var name = questInfo.GetStageText(pair.Value, nameof(QuestStageText.TriggerEntityText));
								if (string.IsNullOrEmpty(name))
								{
									name = questInfo.GetName();
									ts["Name"].TextMeshProUGUI.text = name;

								}

								name = Singleton<LocalizationManager>.Instance.FormatTextID("1836", name);
								ts["Name"].TextMeshProUGUI.text = name;

								var interaction = GetUIInteraction(ts);
								interaction.Type = UIInteractionType.Quest;
								interaction.QuestID = pair.Key;
								interaction.QuestStage = pair.Value;

								ts["Tips"].Active = false;
								ts["icon1"].Active = false;
								ts["icon2"].Active = true;
							}
						}
					}
				}
			}
		}

		ShowingInteractions = true;
		// Starts at 1 and keeps counting across general and special rows, so quest rows get no
		// number. For example, with 2 quest rows and 3 general rows, the general rows are numbered
		// [1] to [3] at positions 2 to 4. OnInteraction(int) depends on this.
		var generalIndex = 1;
		using (ListPool<GeneralInteraction>.Block(out var list))
		{
			mEntityData.GetGeneralInteractions(list);
			foreach (var interaction in list)
			{
				var ts = GetInteractionItem(index++);
				// The interaction type cast to int selects the name in the entity info and is also
				// stored as GeneralInteractionID for dispatch and tooltips.
				ts["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("[{0}].{1}", generalIndex.ToString(), mEntityInfo.GetGeneralInteractionName((int)interaction.Type)));
				var uiInteraction = GetUIInteraction(ts);
				uiInteraction.Type = UIInteractionType.General;
				uiInteraction.GeneralInteractionID = (int)interaction.Type;
				ts["icon1"].Active = true;
				ts["icon2"].Active = false;
				ts["Tips"].Active = interaction.HasTooltip();
				generalIndex++;
			}

		}

		using (ListPool<string>.Block(out var list))
		{
			mEntityData.GetSpecialInteractions(list);
			foreach (var id in list)
			{
				var ts = GetInteractionItem(index++);

				var info = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(id);
				ts["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("[{0}].{1}", generalIndex.ToString(), info.Name));
				var uiInteraction = GetUIInteraction(ts);
				uiInteraction.Type = UIInteractionType.Special;
				uiInteraction.SpecialInteractionID = id;
				ts["icon1"].Active = true;
				ts["icon2"].Active = false;
				ts["Tips"].Active = info.HasTooltip();
				generalIndex++;
			}
		}
		// The back button is hidden on the standard list; OnCancel uses its active state to choose
		// between going back and closing.
		BackBtnTrans.gameObject.SetActive(false);
		// Removes rows left over when the previous list was longer than this one.
		mInteractionList.TrimItem(index);
	}

	/// <summary>
	/// Registers a lazy tooltip loader for a row; GetUIInteraction calls this once per row. The
	/// local function reads UIInteractionMap when the tooltip opens, so it describes what the
	/// reused row holds at that moment. It returns null for an unknown row.
	/// </summary>
	private void InitItemTooltip(int instanceId, ToolTip tooltip)
	{
		PanelBase PanelLoadFunc()
		{
			if (UIInteractionMap.TryGetValue(instanceId, out var uiInteraction))
			{
				var content = Util.GetStringBuilder();
				switch (uiInteraction.Type)
				{
					case UIInteractionType.General:
						var interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(uiInteraction.GeneralInteractionID);
						// Invite shows the target's enroll prestige. Chase shows the tooltip of
						// general interaction 33 with the two pursue point values. Any other type
						// lists the stamina cost, the required items and its own tooltip.
						if (interaction.Type == GeneralInteractionType.Invite)
						{
							var chr = mEntityData.GetTarget<Character>();
							var prestige = chr.GetEnrollPrestige();
							content.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.InviteText), prestige.ToString());
						}
						else if (interaction.Type == GeneralInteractionType.Chase)
						{
							var chaseInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(33);
							var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
							var (first, second) = SingletonMonoBehaviour<SocialContactModel>.Instance.GetPursuePointsForLeader(leader, mEntityData.GetTarget<Character>());
							var tip = Singleton<LocalizationManager>.Instance.GetText(chaseInteraction.Tooltip);
							content.AppendFormat(Singleton<LocalizationManager>.Instance.GetText("2040"), tip, first.ToString(), second.ToString());
						}
						else
						{
							if (interaction.StaminaCost > 0)
							{
								// The stored cost is shown scaled by 0.001, so a cost of 2500
								// displays as 2.5.
								content.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.IntereactionCostStamina, interaction.StaminaCost * 0.001f));
							}

							if (interaction.RequireItems != null)
							{
								var sb = Util.GetStringBuilder();
								foreach (var itemID in interaction.RequireItems)
								{
									if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out var item))
									{
										if (sb.Length > 0)
										{
											// Item names are joined with the ideographic comma.
											// Items with no info are skipped, and the line is
											// added only if at least one name was found.
											sb.Append("、");
										}

										sb.Append(item.GetText("Name"));
									}
								}

								if (sb.Length > 0)
								{
									content.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("1464", sb.ToString()));
								}

								Util.RecycleStringBuiler(sb);
							}

							if (!string.IsNullOrEmpty(interaction.Tooltip))
							{
								content.Append(Singleton<LocalizationManager>.Instance.GetText(interaction.Tooltip));
							}
						}

						break;
					case UIInteractionType.Special:
						var information = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(uiInteraction.SpecialInteractionID);
						if (information.StaminaCost > 0)
						{
							content.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.IntereactionCostStamina, information.StaminaCost * 0.001f));
						}
						if (!string.IsNullOrEmpty(information.Tooltip))
						{
							// The special tooltip is wrapped in a TextMeshPro indent tag, so
							// wrapped lines line up after the bullet.
							content.Append("·<indent=1em>")
								.Append(TextFormater.FormatText(TextFormater.InputTextType.Normal, information.Tooltip))
								.Append("</indent>");
						}

						break;
				}

				var context = content.ToString();
				Util.RecycleStringBuiler(content);

				return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, context);
			}
			else
			{
				return null;
			}
		}

		tooltip.InitFixedPositionPanel(PanelEnum.ToolTip, PanelLoadFunc);
	}

	/// <summary>
	/// Shows the entity's visible inquiries in place of the standard rows. Hidden inquiries are
	/// skipped without using a number. Because index is read after its increment, the first row is
	/// numbered [1].
	/// </summary>
	private void ShowInquiryList()
	{
		ShowingInteractions = false;
		var index = 0;
		if (mEntityInfo.InquiryList != null)
		{
			for (var i = 0; i < mEntityInfo.InquiryList.Count; i++)
			{
				var inquiry = mEntityInfo.InquiryList[i];
				if (!inquiry.IsVisible())
				{
					continue;
				}

				var ts = GetInteractionItem(index++);
				ts["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("[{0}].{1}", index.ToString(), inquiry.Question));
				var interaction = GetUIInteraction(ts);
				interaction.Type = UIInteractionType.Inquiry;
				interaction.Inquiry = inquiry;
				ts["Tips"].Active = false;
				ts["icon1"].Active = true;
				ts["icon2"].Active = false;
			}
		}
		mInteractionList.TrimItem(index);
		// The back button appears, so Back or cancel returns to the standard list.
		BackBtnTrans.gameObject.SetActive(true);
	}

	/// <summary>
	/// Fills the rows from the static Args that SetArgs stored. Row i is numbered i+1 and labelled
	/// by DisplayFunc, and its item becomes CustomID for the callback. The prompt text shows only
	/// when Content is non-empty.
	/// </summary>
	private void ShowCustomInteractionList()
	{
		ShowingInteractions = false;

		if (string.IsNullOrEmpty(Args.Content))
		{
			InteractionText.gameObject.SetActive(false);
		}
		else
		{
			InteractionText.text = Args.Content;
			InteractionText.gameObject.SetActive(true);
		}

		for (var i = 0; i < Args.ItemList.Count; i++)
		{
			var item = Args.ItemList[i];
			var ts = GetInteractionItem(i);
			ts["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("[{0}].{1}", (i + 1).ToString(), Args.DisplayFunc(item));
			var interaction = GetUIInteraction(ts);
			interaction.Type = UIInteractionType.Custom;
			interaction.CustomID = item;
			ts["Tips"].Active = false;
			ts["icon1"].Active = true;
			ts["icon2"].Active = false;
		}

		mInteractionList.TrimItem(Args.ItemList.Count);
		BackBtnTrans.gameObject.SetActive(true);
	}

	/// <summary>
	/// The first time a row is seen, its component is cached, its click handler is hooked and its
	/// tooltip is registered. Later calls return the cached component, and the caller then
	/// overwrites Type and the matching fields for the current list.
	/// </summary>
	private UIInteraction GetUIInteraction(TransformContainer container)
	{
		var id = container.transform.GetInstanceID();
		if (!UIInteractionMap.TryGetValue(id, out var interaction))
		{
			interaction = container.GetComponent<UIInteraction>();
			interaction.mOnPointerClick = OnInteraction;
			UIInteractionMap[id] = interaction;

			InitItemTooltip(id, container["Tips"].ToolTip);
		}

		return interaction;
	}

	/// <summary>
	/// Resolves the clicked row with the same key GetUIInteraction stores: the transform's instance
	/// id.
	/// </summary>
	private void OnInteraction(GameObject go, PointerEventData pointerEventData)
	{
		var interaction = UIInteractionMap[go.transform.GetInstanceID()];
		OnInteraction(interaction);
	}

	/// <summary>
	/// Converts a 1-based number into a row position by adding the count of leading Quest rows. For
	/// example, with 2 quest rows, number 1 becomes 3 and selects GetItem(2), the first general
	/// row. Numbers above the row count are ignored. Inquiry and custom lists have no quest rows,
	/// so numbers map to positions directly.
	/// </summary>
	private void OnInteraction(int index)
	{
		for (int i = 0; i < mInteractionList.Count; i++)
		{
			var interaction = UIInteractionMap[mInteractionList.GetItem(i).transform.GetInstanceID()];
			if (interaction.Type == UIInteractionType.Quest)
			{
				index++;
			}
			else
			{
				break;
			}
		}

		if (mInteractionList.Count >= index)
		{
			var interaction = UIInteractionMap[mInteractionList.GetItem(index - 1).transform.GetInstanceID()];
			OnInteraction(interaction);
		}
	}

	private void OnInteraction(UIInteraction uiInteraction)
	{
		switch (uiInteraction.Type)
		{
			case UIInteractionType.General:
				// Checks run in this order: the map must be Idle, a character target must not be
				// dispatched as sleeping or in introspection, and the leader must not be asleep.
				// Each failure records a message and skips the interaction.
				if (SingletonMonoBehaviour<MapModel>.Instance.CurrentState != MapPlayerState.Idle)
				{
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText(ConstText.CannotInteract));
					break;
				}
				if (mEntityData.GetEntityType() == MapEntityType.Character)
				{
					var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(mEntityData.TargetID);
					if (work != null)
					{
						if (work.Dispatch == DispatchType.Sleeping)
						{
							var sayswords = Singleton<LocalizationManager>.Instance.GetText("1046");
							SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, sayswords);
							break;
						}
						if (work.Dispatch == DispatchType.Introspection)
						{
							var sayswords = Singleton<LocalizationManager>.Instance.GetText("1510");
							SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, sayswords);
							break;
						}
					}
				}

				if (SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader().IsSleeping())
				{
					var sayswords = Singleton<LocalizationManager>.Instance.GetText("811");
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, sayswords);
					break;
				}
				SingletonMonoBehaviour<MapInteractionModel>.Instance.GeneralInteraction(uiInteraction.GeneralInteractionID);
				break;
			case UIInteractionType.Special:
				// Here the leader's sleep is checked before the Idle state, which is the reverse
				// of the general case.
				if (SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader().IsSleeping())
				{
					var sayswords = Singleton<LocalizationManager>.Instance.GetText("811");
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, sayswords);
					break;
				}

				if (SingletonMonoBehaviour<MapModel>.Instance.CurrentState == MapPlayerState.Idle)
				{
					var interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(uiInteraction.SpecialInteractionID);
					interaction.Execute();
				}
				else
				{
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText(ConstText.CannotInteract));
				}
				break;
			case UIInteractionType.Inquiry:
				var inquiry = uiInteraction.Inquiry;
				var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
				// When Answers is non-null, the question is logged, then the non-empty answers are
				// joined line by line and formatted with the target and the leader. The trigger
				// below runs whether or not there are answers.
				if (inquiry.Answers != null)
				{
					//询问
					var qustion = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AskDesc, mEntityData.GetName(), inquiry.Question);
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Cyan, qustion);
					//回复
					var target = mEntityData.GetTarget<Character>();
					var sb = Util.GetStringBuilder();
					foreach (var answer in inquiry.Answers)
					{
						if (answer.Length > 0)
						{
							sb.AppendLine(answer);
						}
					}
					if (sb.Length > 0)
					{
						var answer = TextFormater.FormatDialogueText(sb.ToString(), target, leader);
						SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, answer);
					}
					Util.RecycleStringBuiler(sb);
				}
				
				var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
				context.SetObjectArg(ContextArgType.TriggerMapEntity, mEntityData);
				context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
				// Runs the inquiry trigger with a context naming this entity and the leader, and
				// recycles the context afterward.
				SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(inquiry.TriggerID, true, context);
				SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
				break;
			case UIInteractionType.Quest:
				var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(uiInteraction.QuestID);
				var stage = questInfo.GetStage(uiInteraction.QuestStage);
				// Runs the stage's trigger when it has one; otherwise the quest is set directly to
				// the stage this row showed.
				if (!string.IsNullOrEmpty(stage.TriggerID))
				{
					var context2 = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
					context2.SetObjectArg(ContextArgType.TriggerMapEntity, mEntityData);
					context2.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
					SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(stage.TriggerID, true, context2);
					SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context2);
				}
				else
				{
					SingletonMonoBehaviour<QuestModel>.Instance.SetQuestStage(uiInteraction.QuestID, uiInteraction.QuestStage);
				}
				break;
			case UIInteractionType.Custom:
				// Hands the stored item to the callback from the latest SetArgs call.
				Args.Callback(uiInteraction.CustomID);
				break;
		}
	}

	/// <summary>
	/// Refreshes the readout and rebuilds the standard list without resetting the scroll; this also
	/// replaces an inquiry or custom list that is showing.
	/// </summary>
	private void OnUpdateFavor()
	{
		UpdateFavor();
		ShowInteractions(false);
	}

	private void OnUpdateHatred()
	{
		UpdateHatred();
		ShowInteractions(false);
	}

	private void UpdateFavor()
	{
		var chr = mEntityData.GetTarget<Character>();
		var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
		var favor = socialData.GetImpression(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);

		// The impression is divided by 1000 before display, so 45000 shows as 45%. Hatred below is
		// shown unscaled.
		FavorDegreeText.SetText("{0}%", (favor / 1000));
	}

	private void UpdateHatred()
	{
		var chr = mEntityData.GetTarget<Character>();
		var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
		var hatred = socialData.GetHatred(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);

		HatredText.SetText("{0}%", hatred);
	}

	public override void OnCancel()
	{
		if (BackBtnTrans.gameObject.activeSelf)
		{
			OnBackBtn();
		}
		else
		{
			OnCloseBtn();
		}
	}

	/// <summary>
	/// Acts only when the toggle turns on, so switching away does not trigger a second tab switch.
	/// </summary>
	private void OnBasicInfoToggleValueChagned(bool isOn)
	{
		if (isOn)
		{
			mContainer["ContentTabGroup"].Switch("BasicInfoRoot");
		}
	}

	private void OnSocialToggleValueChanged(bool isOn)
	{
		if (isOn)
		{
			mContainer["ContentTabGroup"].Switch("ExperienceRoot");
			// The experience list is rebuilt every time the social tab is selected.
			ShowExperienceList();
		}
	}

	/// <summary>
	/// Clears the rows and the scroll flag, then adds each stored record without the entity check,
	/// since these records were fetched for this character.
	/// </summary>
	private void ShowExperienceList()
	{
		Scrolled = false;
		mExperiencetemList.Clear(true);
		if (mSocialData != null)
		{
			foreach (var item in mSocialData.Records)
			{
				AddExperience(mEntityData.TargetID, item, false);
			}
		}
	}

	/// <summary>
	/// Event entry point: the record is added only when the entity is a character whose TargetID
	/// equals chrID.
	/// </summary>
	private void AddExperience(int chrID, SocialRecord record)
	{
		AddExperience(chrID, record, true);
	}

	private void AddExperience(int chrID, SocialRecord record, bool checkCondition)
	{
		if (checkCondition)
		{
			if (mEntityData.GetEntityType() != MapEntityType.Character)
			{
				return;
			}

			if (mEntityData.TargetID != chrID)
			{
				return;
			}
		}

		// Each record becomes a new row at the end of the list.
		var ts = mContainer[mExperiencetemList.InstantiateItem(-1, true)];

		// A plain-text record gets a short date prefix unless its Time is 0. A text-ID record is
		// always dated and localized, and then each '|'-separated arg replaces its index
		// placeholder; for example, Args "A|B" puts A in placeholder 0 and B in placeholder 1.
		if (record.IsTextID == false)
		{
			if (record.Time == 0)
			{
				ts.TextMeshProUGUI.SetText(record.Text);
			}
			else
			{
				var sb = Util.GetStringBuilder();
				sb.Append(SingletonMonoBehaviour<TimeModel>.Instance.ConvertToShortChineseDate(record.Time))
					.Append("，")
					.Append(record.Text);

				ts.TextMeshProUGUI.SetText(sb.ToString());

				Util.RecycleStringBuiler(sb);
			}
		}
		else
		{
			var sb = Util.GetStringBuilder();
			sb.Append(SingletonMonoBehaviour<TimeModel>.Instance.ConvertToShortChineseDate(record.Time))
				.Append("，")
				.Append(Singleton<LocalizationManager>.Instance.GetText(record.Text));
			if (!string.IsNullOrEmpty(record.Args))
			{
				var args = record.Args.Split('|');
				for (int i = 0; i < args.Length; i++)
				{
					sb.Replace(Singleton<LocalizationManager>.Instance.GetIndexPlaceholder(i), args[i]);
				}
			}
			ts.TextMeshProUGUI.SetText(sb.ToString());
			Util.RecycleStringBuiler(sb);
		}

		// A scroll starts only while the panel is active, because a coroutine cannot start on an
		// inactive object. Scrolled merges the adds made in the same frame into one scroll.
		if (gameObject.activeSelf)
		{
			if (!Scrolled)
			{
				Scrolled = true;
				StartCoroutine(ScrollToBottom());
			}
		}
	}

	/// <summary>
	/// Removes the first row, but only when the event names this character.
	/// </summary>
	private void RemoveFirstExperience(int chrID)
	{
		if (mEntityData.GetEntityType() != MapEntityType.Character)
		{
			return;
		}

		if (mEntityData.TargetID != chrID)
		{
			return;
		}

		mExperiencetemList.RemoveItem(0, true);
	}

	/// <summary>
	/// Waits for the end of the frame so the layout includes the new rows, then moves to the bottom
	/// (position 0) and clears Scrolled so later adds can scroll again.
	/// </summary>
	private IEnumerator ScrollToBottom()
	{
		yield return WaitForEndOfFrame;
		mExperienceScrollRect.verticalNormalizedPosition = 0;
		Scrolled = false;
	}
}
