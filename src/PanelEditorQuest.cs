/*
 * Edits quests and their stages in an editor panel. A catalog tree selects a quest. The stage list
 * shows that quest's stages, and a detail area edits the selected stage's triggers, rewards,
 * messages, options, objectives, entity talk lines and reset stages. Init binds every widget
 * callback once. Selecting a quest node sets CurQuest and calls UpdateQuestInfo, which calls
 * UpdateStageList; the selected stage row's toggle sets CurStage and calls UpdateStageInfo, which
 * refreshes each sub-panel. Handlers write straight into the shared CurQuest and CurStage objects,
 * and stage text lives in the quest's language data under the stage ID and a text key. Pooled
 * collections are taken in Init and returned in UnInit, and nothing is written to disk until a
 * save button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Custom.Distribution;
using Custom;
using UIWidgets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 任务编辑器
/// </summary>
public class PanelEditorQuest : PanelBase
{
	/// <summary>
	/// Top toolbar. Init gives it OnCancel as its close callback and adds the quest-level buttons,
	/// which act on CurQuest or on the whole mod, never on the selected stage.
	/// </summary>
	public EditorPanel EditorPanel;

	/// <summary>
	/// Holds catalog nodes with quest leaves beneath them. Creating, duplicating and moving a quest
	/// all take a catalog node from this tree as the quest's parent.
	/// </summary>
	public TreeViewCustom CatalogTree;
	/// <summary>
	/// Data source for CatalogTree. It is filled through UpdateCatalogList when the panel is shown
	/// and cleared when it is hidden.
	/// </summary>
	public TreeViewCustomData TreeViewData;
	/// <summary>
	/// The selected index is cast straight to QuestTriggerType, and the stage's type is cast back
	/// to int to select an option, so the option order must follow the enum.
	/// </summary>
	public TMP_Dropdown TriggerDropdown;
	/// <summary>
	/// Options are built in Init from the BattleResult values. Its value is only shown to the user
	/// while the trigger type is Battle.
	/// </summary>
	public TMP_Dropdown BattleResultDropdown;

	/// <summary>
	/// Recycled list whose data items are entity ID strings, the keys of CurStage.EntityTalkMsgMap.
	/// Rows get their callbacks once on creation and their content on every update.
	/// </summary>
	public DynamicItemList EntityTalkList;
	/// <summary>
	/// Recycled list whose data items are stage IDs taken from CurStage.ResetStages.
	/// </summary>
	public DynamicItemList ResetStageList;
	/// <summary>
	/// One row per stage, in a ToggleGroup, so the row whose toggle is on is the selected stage.
	/// </summary>
	public ItemList StageList;

	/// <summary>
	/// Dynamic list driven by a total count. InitMessageItem fills each row it shows from
	/// CurStage.MessageList.
	/// </summary>
	public ItemList MessageList;
	/// <summary>
	/// These five lists are cleared and rebuilt in full on every update, so their row callbacks
	/// capture their entry directly rather than looking it up through an instance-ID map.
	/// </summary>
	public ItemList FavorList;
	public ItemList AllianceList;
	public ItemList RewardItemList;
	public ItemList OptionList;
	public ItemList ObjectiveList;

	/// <summary>
	/// Shows the prerequisite quest's name when that quest resolves, or else the raw PreQuest ID.
	/// </summary>
	public InfoButtonUI PreQuestButton;
	public InfoButtonUI TracePosButton;
	public InfoButtonUI TraceEntityButton;
	public InfoButtonUI EndTriggerButton;
	/// <summary>
	/// Each of these info buttons gets an edit and a clear handler in Init. Most also get a tooltip
	/// showing the raw ID they hold.
	/// </summary>
	public InfoButtonUI TriggerEntityTextButton;
	public InfoButtonUI TriggerEntityButton;
	public InfoButtonUI ShowTriggerButton;
	public InfoButtonUI StageTriggerButton;
	public InfoButtonUI TriggerMapButton;
	public InfoButtonUI TriggerPositionButton;
	public InfoButtonUI TriggerBattleButton;
	public InfoButtonUI ConditionTriggerButton;
	public InfoButtonUI InteractionTriggerButton;

	/// <summary>
	/// Switched by the tab toggles, using the ContentTab values as indices.
	/// </summary>
	public TabGroup ContentTabGroup;

	/// <summary>
	/// Drives whether the interaction text and trigger buttons are interactable. UpdateStageInfo
	/// derives it from the stage, and the interaction toggle sets it directly.
	/// </summary>
	private bool InteractionEnabled;
	//阶段列表
	private List<QuestStage> Stages;

	/// <summary>
	/// Null while a catalog node rather than a quest is selected; the ContentRoot area is hidden in
	/// that state.
	/// </summary>
	private QuestInfo CurQuest = null;
	/// <summary>
	/// Set to null when the quest changes and when a stage is deleted. UpdateStageList then turns
	/// on a row, whose handler sets it again.
	/// </summary>
	private QuestStage CurStage = null;

	//阶段列表的ui条目与阶段的映射关系
	private Dictionary<int, int> UIDataMap;

	//剧情文本列表的ui条目与文本的映射关系
	private Dictionary<int, QuestMessage> UIMessageMap;

	//初始化
	public override void Init(params object[] args)
	{
		// The panel's close path goes through OnCancel. The buttons below act on quests as a
		// whole.
		EditorPanel.Init(OnCancel);
		EditorPanel.CreateButton("创建任务", OnNewBtn);
		EditorPanel.CreateButton("复制任务", OnDuplicateBtn);
		EditorPanel.CreateButton("保存当前", OnSaveBtn);
		EditorPanel.CreateButton("全部保存", OnSaveAllBtn);
		EditorPanel.CreateButton("删除任务", OnDeleteBtn);
		EditorPanel.CreateButton("导出任务", OnExportBtn);

		// These pooled collections live as long as the panel and go back to their pools in UnInit.
		UIDataMap = DictionaryPool<int, int>.Get();
		UIMessageMap = DictionaryPool<int, QuestMessage>.Get();
		Stages = ListPool<QuestStage>.Get();


		StageList.Init();

		// Only the rows on screen exist. InitMessageItem receives a row transform and a message
		// index each time a row is shown.
		MessageList.Init(InitMessageItem);
		FavorList.Init();
		AllianceList.Init();
		RewardItemList.Init();
		OptionList.Init();
		ObjectiveList.Init();
		// The update callback fills a row from its data index, and the instantiate event binds the
		// row's buttons once when the list creates it.
		EntityTalkList.Init(DynamicItemList.UIDataType.String, OnEntityTalkItemUpdate);
		EntityTalkList.onDynamicItemInstantiate += OnEntityTalkItemInstantiate;

		// Same pattern as the talk list, but with int stage IDs as data.
		ResetStageList.Init(DynamicItemList.UIDataType.Int, OnResetStageItemUpdate);
		ResetStageList.onDynamicItemInstantiate += OnResetStageItemInstantiate;


		//初始化按钮回调
		mContainer["MessageToggle"].SetToggleOnValueChanged(isOn =>
		{
			// Only the toggle turning on switches tabs, so the toggle turning off in the same
			// group does not switch a second time.
			if (isOn)
				ContentTabGroup.Switch((int)ContentTab.Message);
		});
		mContainer["RewardToggle"].SetToggleOnValueChanged(isOn =>
		{
			if (isOn)
				ContentTabGroup.Switch((int)ContentTab.Reward);
		});
		mContainer["OptionToggle"].SetToggleOnValueChanged(isOn =>
		{
			if (isOn)
				ContentTabGroup.Switch((int)ContentTab.Option);
		});
		mContainer["ObjectiveToggle"].SetToggleOnValueChanged(isOn =>
		{
			if (isOn)
				ContentTabGroup.Switch((int)ContentTab.Objective);
		});
		mContainer["TalkMsgToggle"].SetToggleOnValueChanged(isOn =>
		{
			if (isOn)
				ContentTabGroup.Switch((int)ContentTab.TalkMsg);
		});
		mContainer["ResetStagesToggle"].SetToggleOnValueChanged(isOn =>
		{
			if (isOn)
				ContentTabGroup.Switch((int)ContentTab.ResetStages);
		});

		// The repeat toggle is hidden. UpdateQuestInfo still sets its state without notify, and no
		// handler here writes RepeatQuest.
		mContainer["RepeatToggle"].Active = false;

		mContainer["NameRoot"]["EditNameBtn"].SetButtonOnClick(OnEditNameBtn);

		// Favor and alliance entries are per stage and are added through picker panels.
		mContainer["AddFavorBtn"].SetButtonOnClick(OnAddFavorBtn);
		mContainer["AddAllianceBtn"].SetButtonOnClick(OnAddAllianceBtn);

		mContainer["AddItemBtn"].SetButtonOnClick(OnAddItemBtn);
		mContainer["AddOptionBtn"].SetButtonOnClick(OnAddOptionBtn);
		// The objective add button is found by its full path under StageInfoRoot rather than by a
		// short name.
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/StageContentRoot/ObjectiveRoot/AddBtn"].SetButtonOnClick(OnAddObjectiveBtn);

		mContainer["AddStageBtn"].SetButtonOnClick(() =>
		{
			if (CurQuest == null)
				return;

			// The quest-wide counter is post-incremented, so IDs are never reused, even after a
			// stage is deleted. With NextStageID 5, the new stage gets 5 and the counter becomes
			// 6.
			int nextStageID = CurQuest.NextStageID++;
			// SortID int.MaxValue puts the new stage last in the sort, and UpdateStageList then
			// renumbers it to its list position. NextStage and PreStage start at -1.
			CurQuest.QuestStageMap.Add(nextStageID, new QuestStage()
			{
				ID = nextStageID,
				SortID = int.MaxValue,
				Name = "未命名",
				EndStage = false,
				NextStage = -1,
				PreStage = -1
			});
			string stringId = nextStageID.ToString();
			// Each stage owns a language child keyed by its ID string. Delete removes that child
			// and Copy clones it, so the keys must stay in step with QuestStageMap.
			CurQuest.GetLanguageData().ChildMap[stringId] = new LanguageData() { ID = stringId, Map = new Dictionary<string, string>() };

			// CurStage is not changed here, so the stage that was selected stays selected and the
			// new stage only appears at the end of the list.
			UpdateStageList(true);
		});

		mContainer["CopyStageBtn"].SetButtonOnClick(() =>
		{
			// Copying needs both a quest and a selected stage to clone.
			if (CurQuest == null)
				return;
			if (CurStage == null)
				return;

			int nextStageID = CurQuest.NextStageID++;
			string stringId = nextStageID.ToString();

			// The clone keeps all stage content. Only its identity is reassigned, and it is
			// appended at the end.
			QuestStage stage = CurStage.CloneObject();
			stage.ID = nextStageID;
			stage.StringId = stringId;
			stage.SortID = int.MaxValue;
			CurQuest.QuestStageMap.Add(nextStageID, stage);

			//复制阶段文本
			var lg = CurQuest.GetLanguageData().ChildMap[CurStage.ID.ToString()].CloneObject();
			lg.ID = stringId;
			CurQuest.GetLanguageData().ChildMap[stringId] = lg;

			UpdateStageList(true);
		});

		// The trace location is chosen through the region picker in OnTracePosBtn.
		TracePosButton.SetOnEditBtn(OnTracePosBtn);
		// Location and region are cleared together, because GetTracePosText shows nothing unless
		// both are set.
		TracePosButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.LocationID = null;
				CurStage.RegionID = null;
			}
			TracePosButton.SetText(string.Empty);
		});

		// Returning null shows no tooltip. Otherwise the tooltip shows the raw entity ID.
		TraceEntityButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			if (string.IsNullOrEmpty(CurStage?.EntityID))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.EntityID);
		});
		// The picker sets EntityID. The button shows the entity's colorless name, or the raw ID
		// when no entity data is found.
		TraceEntityButton.SetOnEditBtn(OnTraceEntityBtn);
		TraceEntityButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.EntityID = null;
			}
			TraceEntityButton.SetText(string.Empty);
		});

		mContainer[TraceEntityButton.transform].SetOnRightClick((go, eventData) =>
		{
			// Right click edits the raw entity ID as text, bypassing the picker.
			if (CurStage != null)
			{
				// Any string is accepted without checking it against MapEntityModel.
				// GetTraceEntityText falls back to the raw ID if it does not resolve.
				Action<string> act = (entityID) =>
				{
					CurStage.EntityID = entityID;
					TraceEntityButton.SetText(GetTraceEntityText());
				};
				UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(CurStage.EntityID, act));
			}
		});

		mContainer["NextStageInput"].SetTMPInputFieldOnEndEdit(value =>
		{
			int.TryParse(value, out int num);
			// The lower bound is -1, the value AddStageBtn gives a new stage, not 0. Unparsable
			// text becomes 0.
			num = Mathf.Clamp(num, -1, int.MaxValue);//注意这里是-1
			// The field is rewritten even with no stage selected, so it always shows the clamped
			// number.
			mContainer["NextStageInput"].TMP_InputField.SetTextWithoutNotify(num.ToString());
			if (CurStage != null)
			{
				CurStage.NextStage = num;
			}
		});

		// This text is stored in the quest language data under the stage and the key
		// "TriggerEntityText", not on the stage object.
		TriggerEntityTextButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				Action<string> act = (text) =>
				{
					CurQuest.SetStageText(CurStage.ID, "TriggerEntityText", text);
					TriggerEntityTextButton.SetText(text);
				};
				string curText = CurQuest.GetStageText(CurStage.ID, "TriggerEntityText");
				UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curText, act));
			}
		});

		TriggerEntityTextButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				// Clearing removes the key from the stage's text rather than storing an empty
				// string.
				CurQuest.UnsetStageText(CurStage.ID, "TriggerEntityText");
			}
			TriggerEntityTextButton.SetText(string.Empty);
		});

		// This tooltip uses Open rather than OpenUnique and shows the stored text itself, not an
		// ID.
		Func<PanelBase> tipFunc = () =>
		{
			var text = CurQuest.GetStageText(CurStage.ID, "TriggerEntityText");
			if (!string.IsNullOrEmpty(text))
				return UIManager.Instance.Open(PanelEnum.ToolTip, text);
			return null;
		};
		mContainer["TriggerEntityTextBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, tipFunc);

		// The quest picker returns one quest ID, which becomes PreQuest. The button shows that
		// quest's name, or the ID when it does not resolve.
		PreQuestButton.SetOnEditBtn(() =>
		{
			Action<string> act = (value) =>
			{
				CurQuest.PreQuest = value;

				var info = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(value);
				if (info != null)
				{
					PreQuestButton.SetText(info.GetName());
				}
				else
				{
					PreQuestButton.SetText(value);
				}
			};
			UIManager.Instance.OpenUnique(PanelEnum.SelectQuest, string.Empty, act);
		});

		// Clearing stores null rather than an empty string.
		PreQuestButton.SetOnClearBtn(() =>
		{
			CurQuest.PreQuest = null;
			PreQuestButton.SetText(string.Empty);
		});

		// Unlike NextStage, PreStage is not clamped, so any integer including negatives is stored.
		// Unparsable text stores 0.
		mContainer["PreStageInput"].SetTMPInputFieldOnEndEdit(value =>
		{
			int.TryParse(value, out int num);
			value = num.ToString();
			if (CurStage != null)
			{
				CurStage.PreStage = num;
			}
		});

		//关联实体
		TriggerEntityButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			// Returning null shows no tooltip. Otherwise the tooltip shows the raw trigger entity
			// ID.
			if (string.IsNullOrEmpty(CurStage?.TriggerEntityID))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.TriggerEntityID);
		});
		// The picker allows one entity. When the current trigger entity resolves, the picker opens
		// on that entity's location; otherwise it opens without one.
		TriggerEntityButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				//增加回调
				Action<List<string>> act = (newValue) =>
				{
					// Only the first returned ID is used.
					CurStage.TriggerEntityID = newValue[0];
					TriggerEntityButton.SetText(GetTriggerEntityText());
				};
				var triggerEntityID = CurStage.TriggerEntityID;
				if (!string.IsNullOrEmpty(triggerEntityID))
				{
					var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(triggerEntityID);
					if (entityData != null)
					{
						UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1, entityData.LocationID);
					}
					else
					{
						UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1);
					}
				}
				else
				{
					UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1);
				}
			}
		});

		// Right click edits the trigger entity ID as raw text, the same way as the trace entity
		// button.
		mContainer[TriggerEntityButton.transform].SetOnRightClick((go, eventData) =>
		{
			if (CurStage != null)
			{
				Action<string> act = (entityID) =>
				{
					CurStage.TriggerEntityID = entityID;
					TriggerEntityButton.SetText(GetTriggerEntityText());
				};
				UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(CurStage.TriggerEntityID, act));
			}
		});

		// Only the trigger entity ID is cleared. The trigger entity text kept under the
		// "TriggerEntityText" key stays.
		TriggerEntityButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.TriggerEntityID = null;
			}
			TriggerEntityButton.SetText(string.Empty);
		});

		//关联区域
		TriggerMapButton.SetOnEditBtn(() =>
		{
			// The map picker allows one map and starts from the current TriggerMapID.
			if (CurStage != null)
			{
				Action<List<string>> act = (list) =>
				{
					// Only the map ID is set. TriggerRegionID keeps whatever value it had before.
					CurStage.TriggerMapID = list[0];
					TriggerMapButton.SetText(GetTriggerMapText());
				};

				UIManager.Instance.OpenUnique(PanelEnum.SelectMap, CurStage.TriggerMapID, act, 1);
			}
		});
		// The region is cleared too, because TriggerPositionButton stores its map and region in
		// these same two fields.
		TriggerMapButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.TriggerMapID = null;
				CurStage.TriggerRegionID = null;
			}
			TriggerMapButton.SetText(string.Empty);
		});

		//关联位置
		TriggerPositionButton.SetOnEditBtn(() =>
		{
			// The region picker returns map and region pairs. Only the first pair is kept, and it
			// overwrites both trigger fields.
			if (CurStage != null)
			{
				Action<List<KeyValuePair<string, string>>> act = (list) =>
				{
					CurStage.TriggerMapID = list[0].Key;
					CurStage.TriggerRegionID = list[0].Value;
					TriggerPositionButton.SetText(GetTriggerPositionText());
				};

				// An existing TriggerMapID is used as the picker's starting map.
				string mapID = null;
				if (!string.IsNullOrEmpty(CurStage.TriggerMapID))
				{
					mapID = CurStage.TriggerMapID;
				}
				else
				{
					// With no map set, the picker opens on the first map listed.
					foreach (var item in SingletonMonoBehaviour<MapModel>.Instance.GetAllMapInfos())
					{
						mapID = item.Key;
						break;
					}
				}
				// The 1 allows a single region to be picked.
				UIManager.Instance.OpenUnique(PanelEnum.SelectAllRegion, mapID, 1, act);
			}
		});
		// Clears the same two fields as the map clear button.
		TriggerPositionButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.TriggerMapID = null;
				CurStage.TriggerRegionID = null;
			}
			TriggerPositionButton.SetText(string.Empty);
		});

		//关联战斗MOD
		TriggerBattleButton.SetOnEditBtn(() =>
		{
			// The battle ID is entered as free text. The button shows the ID itself, with no name
			// lookup.
			if (CurStage != null)
			{
				Action<string> act = (entityID) =>
				{
					CurStage.TriggerBattleID = entityID;
					TriggerBattleButton.SetText(entityID);
				};
				UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(CurStage.TriggerBattleID, act));
			}
		});
		TriggerBattleButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.TriggerBattleID = null;
			}
			TriggerBattleButton.SetText(string.Empty);
		});

		//阶段完成条件
		StageTriggerButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			// Returning null shows no tooltip. Otherwise the tooltip shows the raw completion
			// trigger ID.
			if (string.IsNullOrEmpty(CurStage?.TriggerID))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.TriggerID);
		});
		// TriggerEditor receives the current mod ID, or 0 when no mod is being edited, together
		// with the current trigger ID. It calls back with the chosen trigger ID.
		StageTriggerButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				Action<string> act = (value) =>
				{
					CurStage.TriggerID = value;
					// The label is the trigger's name, or empty when the ID does not resolve in
					// TriggerModel.
					StageTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName);
				};
				UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, CurStage.TriggerID, act);
			}
		});
		StageTriggerButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.TriggerID = null;
			}
			StageTriggerButton.SetText(string.Empty);
		});

		//可见触发器
		ShowTriggerButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			if (string.IsNullOrEmpty(CurStage?.ConditionTrigger))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.ConditionTrigger);
		});
		// Reads and writes ConditionTrigger, the same field as ConditionTriggerButton below. The
		// Entity refresh labels this button, while the Region, Map and Battle refreshes label the
		// other one.
		ShowTriggerButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				Action<string> act = (value) =>
				{
					CurStage.ConditionTrigger = value;
					ShowTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName);
				};
				UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, CurStage.ConditionTrigger, act);
			}
		});
		ShowTriggerButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.ConditionTrigger = null;
			}
			ShowTriggerButton.SetText(string.Empty);
		});

		//可见条件
		ConditionTriggerButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			if (string.IsNullOrEmpty(CurStage?.ConditionTrigger))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.ConditionTrigger);
		});
		// Also edits ConditionTrigger, so a value set through ShowTriggerButton shows up here and
		// the reverse.
		ConditionTriggerButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				Action<string> act = (value) =>
				{
					CurStage.ConditionTrigger = value;
					ConditionTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName);
				};
				UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, CurStage.ConditionTrigger, act);
			}
		});
		ConditionTriggerButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.ConditionTrigger = null;
			}
			ConditionTriggerButton.SetText(string.Empty);
		});

		// The end trigger does not depend on TriggerType. UpdateStageInfo refreshes its label
		// directly, not UpdateStageTriggerRoot.
		EndTriggerButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			if (string.IsNullOrEmpty(CurStage?.EndTrigger))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.EndTrigger);
		});
		EndTriggerButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				Action<string> act = (value) =>
				{
					CurStage.EndTrigger = value;
					EndTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName);
				};
				UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, CurStage.EndTrigger, act);
			}
		});
		EndTriggerButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.EndTrigger = null;
			}
			EndTriggerButton.SetText(string.Empty);
		});

		//阶段交互触发器
		InteractionTriggerButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			// Returning null shows no tooltip. Otherwise the tooltip shows the raw interaction
			// trigger ID.
			if (string.IsNullOrEmpty(CurStage?.InteractionTrigger))
				return null;
			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.InteractionTrigger);
		});

		// UpdateInteractionRoot makes this button non-interactable while interaction is off.
		InteractionTriggerButton.SetOnEditBtn(() =>
		{
			if (CurStage != null)
			{
				Action<string> act = (value) =>
				{
					CurStage.InteractionTrigger = value;
					InteractionTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName);
				};
				UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, CurStage.InteractionTrigger, act);
			}
		});
		InteractionTriggerButton.SetOnClearBtn(() =>
		{
			if (CurStage != null)
			{
				CurStage.InteractionTrigger = null;
			}
			InteractionTriggerButton.SetText(string.Empty);
		});

		mContainer["ObsoleteToggle"].SetToggleOnValueChanged(isOn =>
		{
			if (CurStage != null)
			{
				CurStage.Obsolete = isOn;
				// Only the selected row is renamed, because the edited stage is always the
				// selected one.
				for (int i = 0; i < StageList.Count; ++i)
				{
					var container = mContainer[StageList.GetItem(i)];
					if (container.Toggle.isOn)
					{
						UpdateStageName(container, CurStage);
						break;
					}
				}
				// The label is greyed and ReplaceStageInput is locked unless the stage is
				// obsolete.
				UpdateObsoleteRoot();
			}
		});

		mContainer["ReplaceStageInput"].SetTMPInputFieldOnEndEdit(value =>
		{
			if (CurStage != null)
			{
				int.TryParse(value, out int num);
				// The replacement stage number is never negative. Unparsable text becomes 0.
				if (num < 0)
					num = 0;
				CurStage.ReplaceStage = num;
				// The field is rewritten with the stored value, so it shows 0 for rejected input.
				mContainer["ReplaceStageInput"].TMP_InputField.SetTextWithoutNotify(num.ToString());
			}
		});

		//右边按钮
		mContainer["AddEntityTalkBtn"].SetButtonOnClick(OnAddEntityTalkMsgBtn);
		// Entity talk lines and reset stages are edited through the recycled lists on the right.
		mContainer["AddResetStageBtn"].SetButtonOnClick(OnAddResetStageBtn);
		mContainer["AddMessageBtn"].SetButtonOnClick(OnAddMessageBtn);

		// These handlers write flags straight onto CurStage and do nothing when no stage is
		// selected.
		mContainer["EndStageToggle"].SetToggleOnValueChanged(OnEndStageToggle);
		mContainer["TriggerOnlyToggle"].SetToggleOnValueChanged(OnTriggerOnlyToggle);
		mContainer["InteractionToggle"].SetToggleOnValueChanged(OnInteractionToggle);

		//阶段名
		mContainer["StageNameInput"].SetTMPInputFieldOnEndEdit(OnStageNameEndEdit);
		mContainer["StageDescBtn"].SetButtonOnClick(OnStageDescBtn);
		mContainer["InteractionDescBtn"].SetButtonOnClick(OnInteractionDescBtn);

		// Both inputs clamp negatives to 0. See OnPrestigeEndEdit.
		mContainer["PrestigeInput"].SetTMPInputFieldOnEndEdit(OnPrestigeEndEdit);
		mContainer["PotentialInput"].SetTMPInputFieldOnEndEdit(OnPotentialEndEdit);

		//任务分类
		mContainer["CatalogInputField"].SetTMPInputFieldOnEndEdit(value =>
		{
			// A cancelled edit clears GameTempValue.CanCancel, and the value still goes through
			// the checks below.
			if (mContainer["CatalogInputField"].TMP_InputField.wasCanceled)
			{
				GameTempValue.CanCancel = false;
			}
			// Only quests belonging to the current mod can be moved to another catalog. An empty
			// name or an unchanged one is ignored.
			if (CurQuest.ModID != ModManager.CurModID)
			{
				return;
			}
			if (value.Length <= 0 || CurQuest.Catalog == value)
			{
				return;
			}
			CurQuest.Catalog = value;
			// The remove and the add are wrapped in Begin/EndUpdate, so the tree refreshes once.
			CatalogTree.Nodes.BeginUpdate();
			// The same node object is moved, not recreated, so its item and quest ID go with it.
			var selectedNode = CatalogTree.SelectedNode;
			TreeNode<ITreeViewCustomItem> parent = CatalogTree.SelectedNode.Parent;
			parent.Nodes.Remove(selectedNode);
			// The second argument selects the mod catalog tree for mod quests.
			TreeNode<ITreeViewCustomItem> treeNode = CatalogTree.FindCatalogNode(value, CurQuest.ModID > 0);
			treeNode.Nodes.Add(selectedNode);
			CatalogTree.Nodes.EndUpdate();
			// The tree only scrolls to the moved node and selects it when both the node and its
			// new parent are visible.
			if (!selectedNode.IsVisible || !selectedNode.Parent.IsVisible)
			{
				return;
			}
			this.CatalogTree.ScrollTo(selectedNode);
			this.CatalogTree.SelectNode(selectedNode);
		});

		// NodeToggle fires when a node is expanded or collapsed.
		CatalogTree.NodeToggle.AddListener((node) =>
		{
			// Collapsing a catalog node also selects it.
			if (!node.IsExpanded)
				CatalogTree.SelectNode(node);
		});
		// Only quest leaves carry a TreeViewCustomItem. A catalog node takes the else branch,
		// which hides the detail area.
		CatalogTree.NodeSelected.AddListener((TreeNode<ITreeViewCustomItem> selectedNode) =>
		{
			if (selectedNode.Item is TreeViewCustomItem customItem)
			{
				var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(customItem.StringID);
				CurQuest = quest;
				// A newly selected quest starts with no stage. UpdateStageList then picks the
				// first one.
				CurStage = null;
				// Fills the quest fields and rebuilds the stage list, which then selects a stage
				// and fills its details.
				UpdateQuestInfo();
			}
			else
			{
				mContainer["ContentRoot"].Active = false;
				CurQuest = null;
			}
		});

		// Changing the trigger type wipes every trigger field and resets the battle result. Data
		// from the previous type is never kept on the stage.
		TriggerDropdown.onValueChanged.AddListener(value =>
		{
			CurStage.TriggerEntityID = null;
			CurStage.TriggerMapID = null;
			CurStage.TriggerRegionID = null;
			CurStage.TriggerBattleID = null;
			CurStage.TriggerID = null;
			CurStage.ConditionTrigger = null;
			// After a type change the stored battle result is PlayerWin. The dropdown only shows
			// it once UpdateTriggerBattleRoot runs for the Battle type.
			CurStage.RequiredBattleResult = BattleResult.PlayerWin;
			CurStage.TriggerType = (QuestTriggerType)value;
			// Shows the sub-panels for the new type and refreshes their labels.
			UpdateStageTriggerRoot();
		});
		// Options are rebuilt from scratch, so the index matches the enum value.
		BattleResultDropdown.ClearOptions();
		// Options are added in enum order starting at PlayerWin, and the handler below casts the
		// index straight to BattleResult. That holds only while PlayerWin is 0 and the values up
		// to Surrender are contiguous.
		for (BattleResult i = BattleResult.PlayerWin; i <= BattleResult.Surrender; ++i)
		{
			// Each label comes from the BattleResult value's ToChinese text.
			BattleResultDropdown.options.Add(new TMP_Dropdown.OptionData(i.ToChinese()));
		}
		// The dropdown index is stored as the required result only while a stage is selected.
		BattleResultDropdown.onValueChanged.AddListener((value) =>
		{
			if (CurStage != null)
				CurStage.RequiredBattleResult = (BattleResult)value;
		});


		//设置tooltip
		TracePosButton.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			// The tooltip shows the raw location and region IDs joined by a slash, while the
			// button text shows resolved names.
			if (CurQuest != null && CurStage != null)
			{
				var pane = UIManager.Instance.OpenUnique(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.Format("{0}/{1}", CurStage.LocationID, CurStage.RegionID));
				return pane;
			}
			return null;
		});
		mContainer[TriggerPositionButton.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			// This tooltip only appears when both the trigger map and the trigger region are set.
			if (CurQuest != null && CurStage != null && !string.IsNullOrEmpty(CurStage.TriggerMapID) && !string.IsNullOrEmpty(CurStage.TriggerRegionID))
			{
				var pane = UIManager.Instance.OpenUnique(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.Format("{0}/{1}", CurStage.TriggerMapID, CurStage.TriggerRegionID));
				return pane;
			}
			return null;
		});
		mContainer[TriggerMapButton.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			// Shows the raw trigger map ID whenever one is set.
			if (CurQuest != null && CurStage != null && !string.IsNullOrEmpty(CurStage.TriggerMapID))
			{
				var pane = UIManager.Instance.OpenUnique(PanelEnum.ToolTip, CurStage.TriggerMapID);
				return pane;
			}
			return null;
		});
	}

	//刷新任务信息
	private void UpdateQuestInfo()
	{
		// Shown here because a catalog selection hides it.
		mContainer["ContentRoot"].Active = true;
		mContainer["IDText"].TextMeshProUGUI.text = CurQuest.ID;

		mContainer["EditNameBtn"]["Text"].TextMeshProUGUI.text = CurQuest.GetName();

		// Set without notify so the catalog end-edit handler does not run and move the tree node.
		mContainer["CatalogInputField"].TMP_InputField.SetTextWithoutNotify(CurQuest.Catalog);
		mContainer["RepeatToggle"].Toggle.SetIsOnWithoutNotify(CurQuest.RepeatQuest);

		// When no quest matches PreQuest, the raw value is shown as is.
		QuestInfo info = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(CurQuest.PreQuest);
		if (info != null)
		{
			PreQuestButton.SetText(info.GetName());
		}
		else
		{
			PreQuestButton.SetText(CurQuest.PreQuest);
		}
		// The stage list is rebuilt from QuestStageMap, keeping CurStage if it still exists.
		UpdateStageList(true);
	}

	/// <summary>
	/// Trigger-only stages have their name wrapped in a yellow color tag. All other stages show the
	/// plain name.
	/// </summary>
	private void UpdateStageName(TransformContainer container, QuestStage stage)
	{
		if (!stage.TriggerOnly)
		{
			container["Name"].TextMeshProUGUI.text = stage.GetName();
		}
		else
		{
			container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("<color=#ffff00>{0}</color>", stage.GetName());
		}
	}

	//刷新阶段列表
	private void UpdateStageList(bool updateStages)
	{
		// Records whether any row ended up selected during the rebuild.
		bool isSelect = false;
		// Switch-off is allowed while rows are rebuilt and re-checked, so every toggle may be off
		// for a moment. It is turned back off at the end so one stage always stays selected.
		StageList.GetComponent<ToggleGroup>().allowSwitchOff = true;
		// False keeps the current order of Stages, as the row index edit does after moving a
		// stage. True rebuilds Stages from the map.
		if (updateStages)
		{
			Stages.Clear();
			foreach (var item in CurQuest.QuestStageMap)
			{
				Stages.Add(item.Value);
			}
			// Order by SortID, then by ID. Stages added or copied with SortID int.MaxValue
			// therefore land at the end, and two of them keep ID order.
			Stages.Sort((quest1, quest2) =>
			{
				if (quest1.SortID != quest2.SortID)
					return quest1.SortID.CompareTo(quest2.SortID);
				return quest1.ID.CompareTo(quest2.ID);
			});
		}

		for (int i = 0; i < Stages.Count; ++i)
		{
			var stage = Stages[i];
			// SortID is rewritten to the list position, so after any refresh the SortIDs are
			// always 0..n-1 with no gaps. Sorted SortIDs 0, 1, MaxValue become 0, 1, 2.
			stage.SortID = i;
			// Rows are reused by index and extra rows are trimmed after the loop, so a row can
			// show a different stage after each rebuild.
			var container = mContainer[StageList.GetOrCreateItem(i)];
			container["ID"].TextMeshProUGUI.SetText("{0}", stage.ID);
			UpdateStageName(container, stage);
			container["Index"].TMP_InputField.SetTextWithoutNotify(stage.SortID.ToString());
			// A row is on only when it shows the current stage, compared by ID.
			container.Toggle.SetIsOnWithoutNotify(CurStage != null && CurStage.ID == stage.ID);

			// Rows are reused across refreshes, so the handlers are bound only once per row
			// instance. UIDataMap is rewritten each pass, which makes a reused row act on whatever
			// stage it shows now.
			var instanceId = container.transform.GetInstanceID();
			if (!UIDataMap.ContainsKey(instanceId))
			{
				container.SetToggleOnValueChanged(isOn =>
				{
					if (isOn)
					{
						if (UIDataMap.TryGetValue(instanceId, out var stageID))
						{
							// Selecting a row is the only place in this class that assigns
							// CurStage to a stage.
							CurStage = CurQuest.GetStage(stageID);
							this.UpdateStageInfo();
						}
					}
				});

				// After the Yes/No prompt, a confirmed delete removes the stage and its language
				// child. CurStage is cleared, and the rebuild then selects the first remaining
				// row.
				container["DeleteBtn"].SetButtonOnClick(() =>
				{
					if (!UIDataMap.TryGetValue(instanceId, out var stageID))
						return;

					Action<bool> act = (confirm) =>
					{
						if (confirm)
						{
							CurQuest.QuestStageMap.Remove(stageID);
							CurQuest.GetLanguageData().ChildMap.Remove(stageID.ToString());
							CurStage = null;
							UpdateStageList(true);
						}
					};
					string content = Singleton<LocalizationManager>.Instance.Format("是否确定删除阶段{0}？", stageID.ToString());
					UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
					{
						Buttons = PromptButton.YesNo,
						Content = content,
						Callback = act
					});
				});

				// A cancelled edit returns without reordering.
				container["Index"].SetTMPInputFieldOnEndEdit(value =>
				{
					if (container["Index"].TMP_InputField.wasCanceled)
					{
						GameTempValue.CanCancel = false;
						return;
					}
					if (!UIDataMap.TryGetValue(instanceId, out var stageID))
						return;

					var stage = CurQuest?.GetStage(stageID);
					if (stage == null)
						return;
					int.TryParse(value, out int num);
					// The index is clamped to the row range. With 4 stages, an input of 7 becomes
					// 3.
					num = Mathf.Clamp(num, 0, StageList.Count - 1);
					value = num.ToString();
					if (num == stage.SortID)//索引没变化
						return;

					// SortID equals the stage's index in Stages, because UpdateStageList renumbers
					// it on every pass, so RemoveAt(SortID) takes out this very stage.
					// UpdateStageList(false) keeps the new order and renumbers again. Moving index
					// 3 to 1 in A,B,C,D gives A,D,B,C with SortIDs 0..3.
					Stages.RemoveAt(stage.SortID);
					Stages.Insert(num, stage);
					UpdateStageList(false);
				});
			}
			// This must run on every pass, even for rows already bound, so the handlers above look
			// up the stage the row currently shows.
			UIDataMap[instanceId] = stage.ID;

			container.Active = true;
			// SetIsOnWithoutNotify above fires no event, so the selected row's handler is invoked
			// by hand to load its stage into the detail panel.
			if (container.Toggle.isOn)
			{
				isSelect = true;
				container.Toggle.onValueChanged.Invoke(true);
			}
		}
		// Rows past the stage count are dropped or hidden. With zero stages, none remain.
		StageList.TrimItem(Stages.Count);

		// When the previously selected stage is gone, or none was selected, the first row is
		// selected. This goes through the toggle event and so loads that stage.
		if (!isSelect && StageList.Count > 0)
		{
			// Setting isOn directly, not without notify, runs the row handler and loads that
			// stage.
			mContainer[StageList.GetItem(0)].Toggle.isOn = true;
		}

		StageList.GetComponent<ToggleGroup>().allowSwitchOff = false;

		// The stage detail area is hidden when the quest has no stages.
		mContainer["StageInfoRoot"].Active = StageList.Count > 0;
	}

	//刷新选中的阶段信息
	private void UpdateStageInfo()
	{
		// Whether interaction is enabled is never stored on its own. It follows from the stage
		// having an interaction trigger.
		InteractionEnabled = CurStage.TryGetInteractionTrigger(out Trigger trigger);

		// Every field is filled without notify, so the end-edit and toggle handlers that write
		// back into the stage do not run.
		mContainer["StageNameInput"].TMP_InputField.SetTextWithoutNotify(CurStage.Name);
		mContainer["StageDesc"].TextMeshProUGUI.text = CurQuest.GetStageText(CurStage.ID, "Desc");

		mContainer["PrestigeInput"].TMP_InputField.SetTextWithoutNotify(CurStage.GainPrestige.ToString()); //可获得名声
		mContainer["PotentialInput"].TMP_InputField.SetTextWithoutNotify(CurStage.GainPotential.ToString()); //可获得潜力

		//开启阶段切换
		mContainer["EndStageToggle"].Toggle.SetIsOnWithoutNotify(CurStage.EndStage);
		mContainer["TriggerOnlyToggle"].Toggle.SetIsOnWithoutNotify(CurStage.TriggerOnly);
		mContainer["InteractionToggle"].Toggle.SetIsOnWithoutNotify(InteractionEnabled);

		mContainer["NextStageInput"].TMP_InputField.SetTextWithoutNotify(CurStage.NextStage.ToString());
		mContainer["PreStageInput"].TMP_InputField.SetTextWithoutNotify(CurStage.PreStage.ToString());
		mContainer["ObsoleteToggle"].Toggle.SetIsOnWithoutNotify(CurStage.Obsolete);
		mContainer["ReplaceStageInput"].TMP_InputField.SetTextWithoutNotify(CurStage.ReplaceStage.ToString());

		// Uses CurStage.Obsolete to grey the label and lock the replace input.
		UpdateObsoleteRoot();
		// Must run after InteractionEnabled is set. For a stage with no interaction trigger, this
		// call also removes its "Interaction" text.
		UpdateInteractionRoot();

		TraceEntityButton.SetText(GetTraceEntityText());
		TracePosButton.SetText(GetTracePosText());

		// Passing true starts both recycled lists from their first item on a stage change.
		UpdateMessageList(true);
		UpdateFavorList();
		UpdateAllianceList();
		UpdateItemList();
		UpdateOptionList();
		UpdateObjectiveList();
		UpdateEntityTalkList(true);
		UpdateResetStageList(true);

		// The end trigger label is refreshed here for every trigger type.
		EndTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.EndTrigger)?.TriggerName);

		// Set without notify, because the dropdown's listener would wipe every trigger field of
		// the stage.
		TriggerDropdown.SetValueWithoutNotify((int)CurStage.TriggerType);
		UpdateStageTriggerRoot();
	}

	//刷新阶段切换条件子面板
	private void UpdateStageTriggerRoot()
	{
		// root1 is only shown for the Entity type.
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/ExtraRoot/root1"].Active = CurStage.TriggerType == QuestTriggerType.Entity;
		// Every trigger type except Time shows the condition area. The sub-roots below then narrow
		// it by type.
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/ExtraRoot/root2"].Active = CurStage.TriggerType != QuestTriggerType.Time;
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/ExtraRoot/root2/TriggerMapRoot"].Active = CurStage.TriggerType == QuestTriggerType.Map;
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/ExtraRoot/root2/TriggerPositionRoot"].Active = CurStage.TriggerType == QuestTriggerType.Region;
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/ExtraRoot/root2/TriggerBattleRoot"].Active = CurStage.TriggerType == QuestTriggerType.Battle;
		mContainer["ContentRoot/InfoRoot/StageInfoRoot/TextItem/ExtraRoot/root2/BattleResultRoot"].Active = CurStage.TriggerType == QuestTriggerType.Battle;

		// Time and any other type fall to default, where only panel visibility changes.
		switch (CurStage.TriggerType)
		{
			case QuestTriggerType.Entity:
				UpdateTriggerEntityRoot(CurStage);
				break;
			case QuestTriggerType.Region:
				this.UpdateTriggerPositionRoot(CurStage);
				break;
			case QuestTriggerType.Map:
				this.UpdateTriggerMapRoot(CurStage);
				break;
			case QuestTriggerType.Battle:
				this.UpdateTriggerBattleRoot(CurStage);
				break;
			default:
				break;
		}
	}

	//刷新地块触发类型界面
	private void UpdateTriggerEntityRoot(QuestStage CurStage)
	{
		// The parameter named CurStage hides the field of the same name. Callers pass the field,
		// while GetTriggerEntityText reads the field directly.
		StageTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.TriggerID)?.TriggerName);
		ShowTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.ConditionTrigger)?.TriggerName);

		TriggerEntityButton.SetText(this.GetTriggerEntityText());
		var text = CurQuest.GetStageText(CurStage.ID, "TriggerEntityText");
		TriggerEntityTextButton.SetText(text);
	}

	//刷新位置触发类型界面
	private void UpdateTriggerPositionRoot(QuestStage CurStage)
	{
		// The Region, Map and Battle refreshes all label ConditionTriggerButton with the
		// ConditionTrigger name.
		ConditionTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.ConditionTrigger)?.TriggerName);

		TriggerPositionButton.SetText(GetTriggerPositionText());
	}

	//刷新区域触发类型界面
	private void UpdateTriggerMapRoot(QuestStage CurStage)
	{
		ConditionTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.ConditionTrigger)?.TriggerName);

		TriggerMapButton.SetText(GetTriggerMapText());
	}

	//刷新战斗触发类型界面
	private void UpdateTriggerBattleRoot(QuestStage CurStage)
	{
		// The battle ID is shown raw, and the dropdown index is the enum value cast to int.
		TriggerBattleButton.SetText(CurStage.TriggerBattleID);
		ConditionTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.ConditionTrigger)?.TriggerName);
		BattleResultDropdown.SetValueWithoutNotify((int)CurStage.RequiredBattleResult);
	}

	/// <summary>
	/// Requires a selected CurStage, because it reads Obsolete without a check.
	/// </summary>
	private void UpdateObsoleteRoot()
	{
		mContainer["ObsoleteLabel"].TextMeshProUGUI.alpha = CurStage.Obsolete ? 1 : 0.5f;
		mContainer["ReplaceStageInput"].TMP_InputField.interactable = CurStage.Obsolete;
	}

	//物品奖励物品项
	private void OnAddItemBtn()
	{
		// The picker allows any number of items, since its limit is int.MaxValue.
		Action<List<string>> act = (value) =>
		{
			if (CurStage.RewardItemMap == null)
			{
				CurStage.RewardItemMap = new Dictionary<string, int>();
			}
			foreach (var itemID in value)
			{
				// Every picked item gets quantity 1, and picking an item already in the map resets
				// its quantity to 1.
				CurStage.RewardItemMap[itemID] = 1;
			}
			UpdateItemList();
		};
		// The item list comes from a pool and goes back to it when the block ends.
		using (ListPool<ItemInfo>.Block(out var items))
		{
			SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, items, 0);
			UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, items, int.MaxValue, act);
		}
	}

	/// <summary>
	/// Rebuilds every row from RewardItemMap. A null map leaves the list empty.
	/// </summary>
	private void UpdateItemList()
	{
		RewardItemList.Clear();
		if (CurStage.RewardItemMap != null)
		{
			foreach (var item in CurStage.RewardItemMap)
			{
				var container = mContainer[RewardItemList.InstantiateItem(-1)];
				// An unknown item ID leaves info null, so the name shows as empty.
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.Key, out var info);
				container["ItemName"].Text.text = info?.GetText("Name");
				container["InputField"].InputField.text = item.Value.ToString();
				// The edit button swaps one item for another through a single-pick item selector.
				container["EditBtn"].SetButtonOnClick(() =>
				{
					Action<List<string>> act = (itemIDList) =>
					{

						string itemID = itemIDList[0];
						if (CurStage.RewardItemMap == null)
						{
							CurStage.RewardItemMap = new Dictionary<string, int>();
						}
						// Swapping the item keeps the old quantity under the new key. If the new
						// item is already listed, its quantity is overwritten.
						CurStage.RewardItemMap.TryGetValue(item.Key, out var tempNum);
						CurStage.RewardItemMap.Remove(item.Key);
						CurStage.RewardItemMap[itemID] = tempNum;
						this.UpdateItemList();
					};
					using (ListPool<ItemInfo>.Block(out var items))
					{
						SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, items, 0);
						UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, items, 1, act);
					}
				});

				// The quantity is not clamped, so 0 and negatives are stored. Unparsable text
				// stores 0.
				container["InputField"].SetInputFieldOnEndEdit(value =>
				{
					if (container["InputField"].InputField.wasCanceled)
					{
						GameTempValue.CanCancel = false;
					}
					int.TryParse(value, out int num);
					CurStage.RewardItemMap[item.Key] = num;
					container["InputField"].InputField.text = num.ToString();
				});

				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					CurStage.RewardItemMap.Remove(item.Key);
					// Empty collections are stored as null, never as empty. The same rule holds
					// for favor, alliance, messages, options, requirements, entity talk and reset
					// stages.
					if (CurStage.RewardItemMap.Count == 0)
					{
						CurStage.RewardItemMap = null;
					}
					UpdateItemList();
				});
			}
		}
	}

	/// <summary>
	/// Favor amounts are per stage and keyed by entity ID.
	/// </summary>
	private void OnAddFavorBtn()
	{
		// 添加好感
		Action<List<string>> act = (entityIDList) =>
		{
			if (CurStage.FavorMap == null)
			{
				CurStage.FavorMap = new Dictionary<string, int>();
			}
			foreach (var entityID in entityIDList)
			{
				// New favor entries start at 0, and re-picking an existing entity resets it to 0.
				CurStage.FavorMap[entityID] = 0;
			}
			UpdateFavorList();
		};
		UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, int.MaxValue, 0);
	}

	/// <summary>
	/// Rebuilds every row from FavorMap. An entity that does not resolve shows its raw ID.
	/// </summary>
	private void UpdateFavorList()
	{
		FavorList.Clear();
		if (CurStage.FavorMap != null)
		{
			foreach (var item in CurStage.FavorMap)
			{
				var container = mContainer[FavorList.InstantiateItem(-1)];
				var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(item.Key);
				if (entityData != null)
				{
					container["EntityName"].Text.text = entityData.GetName();
				}
				else
				{
					container["EntityName"].Text.text = item.Key;
				}
				container["InputField"].InputField.text = item.Value.ToString();
				container["EditBtn"].SetButtonOnClick(() =>
				{
					Action<List<string>> act = (entityIDList) =>
					{
						string entityID = entityIDList[0];
						if (CurStage.FavorMap == null)
						{
							CurStage.FavorMap = new Dictionary<string, int>();
						}
						CurStage.FavorMap.TryGetValue(item.Key, out var tempNum);
						CurStage.FavorMap.Remove(item.Key);
						CurStage.FavorMap[entityID] = tempNum;
						this.UpdateFavorList();
					};
					// The entity picker opens on the current entity's location when that entity
					// resolves.
					UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, 0, entityData?.LocationID);
				});
				// Right click renames the key as raw text and keeps its amount. If the new ID is
				// already present, its amount is overwritten.
				container["EditBtn"].SetOnRightClick((go, eventData) =>
				{
					Action<string> act = newId =>
					{
						if (CurStage.FavorMap == null)
						{
							CurStage.FavorMap = new Dictionary<string, int>();
						}
						CurStage.FavorMap.TryGetValue(item.Key, out var tempNum);
						CurStage.FavorMap.Remove(item.Key);
						CurStage.FavorMap[newId] = tempNum;
						this.UpdateFavorList();
					};
					UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(item.Key, act));

				});

				// The favor amount accepts any integer, including negatives. Unparsable text
				// stores 0.
				container["InputField"].SetInputFieldOnEndEdit(value =>
				{
					if (container["InputField"].InputField.wasCanceled)
					{
						GameTempValue.CanCancel = false;
					}
					int.TryParse(value, out int num);
					CurStage.FavorMap[item.Key] = num;
					container["InputField"].InputField.text = num.ToString();
				});

				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					CurStage.FavorMap.Remove(item.Key);

					if (CurStage.FavorMap.Count == 0)
					{
						CurStage.FavorMap = null;
					}

					UpdateFavorList();
				});
			}
		}
	}

	private void OnAddAllianceBtn()
	{
		// Alliance relations are a list, so picking an alliance that is already listed adds a
		// second entry, unlike the favor dictionary. New entries start at 0.
		Action<string> act = (allianceID) =>
		{
			if (CurStage.AllianceRelations == null)
			{
				CurStage.AllianceRelations = new List<WritableKeyValuePair<string, int>>();
			}
			CurStage.AllianceRelations.Add(new WritableKeyValuePair<string, int>(allianceID, 0));
			UpdateAllianceList();
		};
		UIManager.Instance.OpenUnique(PanelEnum.SelectAlliance, "0", act);
	}

	/// <summary>
	/// Rebuilds every row from AllianceRelations. An unknown alliance shows an empty name.
	/// </summary>
	private void UpdateAllianceList()
	{
		AllianceList.Clear();
		if (CurStage.AllianceRelations != null)
		{
			for (int i = 0; i < CurStage.AllianceRelations.Count; ++i)
			{
				// The loop index is copied so each row's callbacks remove and edit their own
				// entry.
				int index = i;
				var item = CurStage.AllianceRelations[i];
				var container = mContainer[AllianceList.InstantiateItem(-1)];
				var info = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(item.Key);
				// Amounts accept any integer, and unparsable text stores 0.
				container["AllianceText"].Text.text = info?.GetName();
				container["InputField"].InputField.text = item.Value.ToString();
				container["InputField"].SetInputFieldOnEndEdit(value =>
				{
					if (container["InputField"].InputField.wasCanceled)
					{
						GameTempValue.CanCancel = false;
					}
					int.TryParse(value, out int num);
					// The entry is replaced with a new pair holding the same key.
					CurStage.AllianceRelations[index] = new WritableKeyValuePair<string, int>(item.Key, num);
					container["InputField"].InputField.text = num.ToString();
				});

				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					// Rows are rebuilt right after, so every row's captured index matches the
					// shortened list again.
					CurStage.AllianceRelations.RemoveAt(index);
					if (CurStage.AllianceRelations.Count == 0)
					{
						CurStage.AllianceRelations = null;
					}

					UpdateAllianceList();
				});
			}
		}
	}

	/// <summary>
	/// UpdateStageInfo passes true on a stage change. Edits inside the list pass false.
	/// </summary>
	private void UpdateMessageList(bool resetPost)
	{
		// A null message list counts as 0 items.
		int count = CurStage.MessageList?.Count ?? 0;
		// Setting the total makes the list call InitMessageItem again for the rows it shows.
		MessageList.SetDynamicTotalCount(count, resetPost);
	}


	/// <summary>
	/// Called by MessageList for each row it shows. It fills the row from
	/// CurStage.MessageList[index] and binds the row's handlers the first time a row instance is
	/// seen.
	/// </summary>
	private void InitMessageItem(Transform transform, int index)
	{
		//初始化显示
		QuestMessage message = CurStage.MessageList[index];
		// The message stores its current list index, so reorder and remove act on its present
		// position and not on the row's.
		message.SetIndex(index);
		var container = mContainer[transform];
		container["IndexInput"].TMP_InputField.SetTextWithoutNotify(index.ToString());
		// "player" is a reserved entity ID and is shown as is, with no map-entity lookup.
		if (message.EntityID == "player")
		{
			container["EntityText"].TextMeshProUGUI.text = "player";
		}
		else
		{
			var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(message.EntityID);
			if (entityData != null)
			{
				container["EntityText"].TextMeshProUGUI.text = entityData.GetName();
			}
			else
			{
				container["EntityText"].TextMeshProUGUI.text = message.EntityID;
			}
		}
		// Each clear button is only shown while its field has a value.
		container["ClearEntityBtn"].Active = !string.IsNullOrEmpty(message.EntityID);
		container["NameText"].TextMeshProUGUI.text = message.Name;
		container["ClearNameBtn"].Active = !string.IsNullOrEmpty(message.Name);
		container["SpriteText"].TextMeshProUGUI.text = message.Sprite;
		container["ClearSpriteBtn"].Active = !string.IsNullOrEmpty(message.Sprite);
		container["TriggerText"].TextMeshProUGUI.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(message.TriggerID)?.TriggerName;
		container["ClearTriggerBtn"].Active = !string.IsNullOrEmpty(message.TriggerID);
		container["ConditionText"].TextMeshProUGUI.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(message.Condition)?.TriggerName;
		container["ClearConditionBtn"].Active = !string.IsNullOrEmpty(message.Condition);
		// Message text comes from the stage's language data under the message's TextID.
		container["MessageText"].TextMeshProUGUI.text = CurQuest.GetStageText(CurStage.ID, message.TextID);
		// The fade toggle is forced active on every fill.
		container["FadeToggle"].Active = true;
		container["FadeToggle"].Toggle.SetIsOnWithoutNotify(message.FadeTransition);
		container["ShowShadowToggle"].Toggle.SetIsOnWithoutNotify(message.ShowShadow);

		int instanceId = container.transform.GetInstanceID();

		// Rows are recycled by the dynamic list, so callbacks are bound once per row instance.
		// UIMessageMap is updated at the end of every call, so they act on the message shown now.
		if (!UIMessageMap.ContainsKey(instanceId))
		{
			//设置按钮回调
			container["IndexInput"].SetTMPInputFieldOnEndEdit(value =>
			{
				// Every handler below looks up the message through UIMessageMap, so a recycled row
				// acts on the message it shows now.
				if (UIMessageMap.TryGetValue(instanceId, out var tempMessage))
				{
					int.TryParse(value, out int num);
					// Indices are clamped to 0..Count-1. With 4 messages, an input of 9 becomes 3.
					num = Mathf.Clamp(num, 0, CurStage.MessageList.Count - 1);
					container["IndexInput"].TMP_InputField.SetTextWithoutNotify(num.ToString());
					// GetIndex returns the index stored by the latest SetIndex, which is the
					// message's current position.
					if (num == tempMessage.GetIndex())//索引没变化
						return;

					// The message is removed first and inserted at the target index of the
					// shortened list. Moving index 0 to 2 in A,B,C gives B,C,A.
					CurStage.MessageList.RemoveAt(tempMessage.GetIndex());
					CurStage.MessageList.Insert(num, tempMessage);

					// The refresh calls InitMessageItem again for the visible rows, which stores
					// the new indices.
					UpdateMessageList(false);
				}
			});

			// Opens a multi-line editor tagged with Usage "Quest", and writes the result back
			// under the message's TextID.
			container["TextBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					Action<string> act = (value) =>
					{
						CurQuest.SetStageText(CurStage.ID, message.TextID, value);
						container["MessageText"].TextMeshProUGUI.text = value;
					};
					string curText = CurQuest.GetStageText(CurStage.ID, message.TextID);
					EditorStringArgs args = new EditorStringArgs(curText, act, TMP_InputField.LineType.MultiLineNewline);
					args.Usage = "Quest";
					UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
				}
			});

			container["RemoveTextBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					// The message's text is removed along with the message, so no orphan key is
					// left in the stage's language data.
					CurQuest.UnsetStageText(CurStage.ID, message.TextID);
					CurStage.MessageList.RemoveAt(message.GetIndex());

					if (CurStage.MessageList.Count == 0)
					{
						CurStage.MessageList = null;
					}
					UpdateMessageList(false);
				}
			});

			container["EditEntityBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
			{
				if (!UIMessageMap.TryGetValue(instanceId, out var message) || string.IsNullOrEmpty(message.EntityID))
					return null;
				return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, message.EntityID);
			});
			// The entity picker allows one entity. It opens on the current entity's location when
			// that entity resolves.
			container["EditEntityBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					Action<List<string>> act = (entityIDList) =>
					{
						message.EntityID = entityIDList[0];
						var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(message.EntityID);
						if (entityData != null)
						{
							container["EntityText"].TextMeshProUGUI.text = entityData.GetName();
						}
						else
						{
							container["EntityText"].TextMeshProUGUI.text = message.EntityID;
						}
						// The clear button is shown right away, because the picker always returns
						// an ID here.
						container["ClearEntityBtn"].Active = true;
					};

					var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(message.EntityID);
					UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1, entityData?.LocationID);
				}
			});
			// Right click edits the entity ID as raw text, with no check against MapEntityModel.
			container["EditEntityBtn"].SetOnRightClick((go, eventData) =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					Action<string> act = (entityID) =>
					{
						message.EntityID = entityID;
						var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(message.EntityID);
						if (entityData != null)
						{
							container["EntityText"].TextMeshProUGUI.text = entityData.GetName();
						}
						else
						{
							container["EntityText"].TextMeshProUGUI.text = message.EntityID;
						}
						container["ClearEntityBtn"].Active = !string.IsNullOrEmpty(message.EntityID);
					};
					UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(message.EntityID, act));//直接修改ID，不做修改确认，方便小白使用
				}
			});
			container["ClearEntityBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.EntityID = null;
					container["EntityText"].TextMeshProUGUI.text = string.Empty;
					container["ClearEntityBtn"].Active = false;
				}
			});

			// The speaker name is free text. Clearing it stores null.
			container["EditNameBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					Action<string> act = (value) =>
					{
						message.Name = value;
						container["NameText"].TextMeshProUGUI.text = value;
						container["ClearNameBtn"].Active = !string.IsNullOrEmpty(message.Name);
					};
					UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(message.Name, act));
				}
			});
			container["ClearNameBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.Name = null;
					container["NameText"].TextMeshProUGUI.text = string.Empty;
					container["ClearNameBtn"].Active = false;
				}
			});

			container["EditCustomImageBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					// The image picker stays open. Its OnSelect callback checks the size and sets
					// the message sprite.
					var panel = UIManager.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
					panel.OnSelect = (s) =>
					{
						// Images larger than 512 in either dimension are refused with a prompt,
						// and the message keeps its old sprite.
						if (s.Sprite.rect.width > 512 || s.Sprite.rect.height > 512)
						{
							UIManager.Instance.OpenUnique(PanelEnum.Prompt,
								new PromptData()
								{
									Buttons = PromptButton.Yes,
									Content = "选择的图片尺寸超过512×512，请重新选择",
									YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
								});
						}
						else
						{
							// Stored sprite names always end in ".png", and the suffix is added
							// when missing.
							if (s.LongName.EndsWith(".png"))
							{
								message.Sprite = s.LongName;
							}
							else
							{
								message.Sprite = s.LongName + ".png";
							}
							container["SpriteText"].TextMeshProUGUI.text = message.Sprite;
							container["ClearSpriteBtn"].Active = !string.IsNullOrEmpty(message.Sprite);
						}
					};
				}
			});
			container["ClearSpriteBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.Sprite = null;
					container["SpriteText"].TextMeshProUGUI.text = string.Empty;
					container["ClearSpriteBtn"].Active = false;
				}
			});
			Func<PanelBase> showSprite = () =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					// The sprite is looked up by its stored name. When nothing is found, no
					// preview is shown.
					var sprite = Util.GetSprite(message.Sprite);
					if (sprite != null)
					{
						var pane = UIManager.Instance.OpenUnique(PanelEnum.ImagePreview, sprite);
						return pane;
					}
				}
				return null;
			};
			// Hovering the image button previews the current sprite.
			container["EditCustomImageBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ImagePreview, showSprite);

			container["EditTriggerBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
			{
				if (!UIMessageMap.TryGetValue(instanceId, out var message) || string.IsNullOrEmpty(message.TriggerID))
					return null;
				return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, message.TriggerID);
			});
			// The message trigger and the message condition are edited through the same
			// TriggerEditor flow as the stage triggers.
			container["EditTriggerBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					Action<string> act = (value) =>
					{
						message.TriggerID = value;
						container["TriggerText"].TextMeshProUGUI.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName;
						container["ClearTriggerBtn"].Active = !string.IsNullOrEmpty(message.TriggerID);
					};
					UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, message.TriggerID, act);
				}
			});
			container["ClearTriggerBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.TriggerID = null;
					container["TriggerText"].TextMeshProUGUI.text = string.Empty;
					container["ClearTriggerBtn"].Active = false;
				}
			});

			container["EditConditionBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
			{
				if (!UIMessageMap.TryGetValue(instanceId, out var message) || string.IsNullOrEmpty(message.Condition))
					return null;
				return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, message.Condition);
			});
			container["EditConditionBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					Action<string> act = (value) =>
					{
						message.Condition = value;
						container["ConditionText"].TextMeshProUGUI.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName;
						container["ClearConditionBtn"].Active = !string.IsNullOrEmpty(message.Condition);
					};
					UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, message.Condition, act);
				}
			});
			container["ClearConditionBtn"].SetButtonOnClick(() =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.Condition = null;
					container["ConditionText"].TextMeshProUGUI.text = string.Empty;
					container["ClearConditionBtn"].Active = false;
				}
			});

			// The shadow and fade flags are written straight onto the message.
			container["ShowShadowToggle"].SetToggleOnValueChanged(isOn =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.ShowShadow = isOn;
				}
			});

			container["FadeToggle"].SetToggleOnValueChanged(isOn =>
			{
				if (UIMessageMap.TryGetValue(instanceId, out var message))
				{
					message.FadeTransition = isOn;
				}
			});
		}
		UIMessageMap[instanceId] = message;
	}

	//阶段名修改
	private void OnStageNameEndEdit(string value)
	{
		// A cancelled edit clears GameTempValue.CanCancel, and the value is still applied below.
		if (mContainer["StageNameInput"].TMP_InputField.wasCanceled)
		{
			GameTempValue.CanCancel = false;
		}
		if (CurStage != null)
		{
			if (string.IsNullOrEmpty(value))
			{
				// An empty name falls back to the same default as a new stage.
				value = "未命名";
				mContainer["StageNameInput"].TMP_InputField.SetTextWithoutNotify(value);
			}
			CurStage.Name = value;
			// Only the row that is on is renamed, because it shows CurStage.
			for (int i = 0; i < StageList.Count; ++i)
			{
				var container = mContainer[StageList.GetItem(i)];
				if (container.Toggle.isOn)
				{
					UpdateStageName(container, CurStage);
					break;
				}
			}
		}
	}

	//详情文字面板
	private void OnStageDescBtn()
	{
		// Desc is a stage text key, edited in a multi-line editor tagged with Usage "Quest".
		if (CurQuest != null)
		{
			Action<string> act = (value) =>
			{
				CurQuest.SetStageText(CurStage.ID, "Desc", value);
				mContainer["StageDesc"].TextMeshProUGUI.text = value;
			};
			string curText = CurQuest.GetStageText(CurStage.ID, "Desc");
			EditorStringArgs args = new EditorStringArgs(curText, act, TMP_InputField.LineType.MultiLineNewline);
			args.Usage = "Quest";
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
		}
	}

	//详情文字面板
	private void OnInteractionDescBtn()
	{
		// The "Interaction" text is only kept while the stage has an interaction trigger.
		// UpdateInteractionRoot removes it otherwise.
		if (CurQuest != null)
		{
			Action<string> act = (value) =>
			{
				CurQuest.SetStageText(CurStage.ID, "Interaction", value);
				mContainer["InteractionDesc"].TextMeshProUGUI.text = value;
			};
			string curText = CurQuest.GetStageText(CurStage.ID, "Interaction");
			EditorStringArgs args = new EditorStringArgs(curText, act, TMP_InputField.LineType.MultiLineNewline);
			args.Usage = "Quest";
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
		}
	}
	//增加/减少名声数量
	private void OnPrestigeEndEdit(string value)
	{
		// A cancelled edit clears GameTempValue.CanCancel, and the value is still applied.
		if (mContainer["PrestigeInput"].TMP_InputField.wasCanceled)
		{
			GameTempValue.CanCancel = false;
		}
		if (CurStage != null)
		{
			//解析数字
			int.TryParse(value, out int num);
			// Prestige and potential gains are never negative. Unparsable text becomes 0.
			if (num < 0)
				num = 0;
			mContainer["PrestigeInput"].TMP_InputField.SetTextWithoutNotify(num.ToString());
			CurStage.GainPrestige = num;
		}
	}

	//增加/减少潜力数量
	private void OnPotentialEndEdit(string value)
	{
		// Same rules as prestige: negatives become 0 and unparsable text becomes 0.
		if (mContainer["PotentialInput"].TMP_InputField.wasCanceled)
		{
			GameTempValue.CanCancel = false;
		}
		if (CurStage != null)
		{
			//解析数字
			int.TryParse(value, out int num);
			if (num < 0)
				num = 0;
			mContainer["PotentialInput"].TMP_InputField.SetTextWithoutNotify(num.ToString());
			CurStage.GainPotential = num;
		}
	}

	//添加追踪地点
	private void OnTracePosBtn()
	{
		// Picks one map and region pair for the stage's trace location.
		if (CurStage != null)
		{
			string defaultMapID = null;
			// Only null falls back to the first map. An empty LocationID is passed to the picker
			// as is.
			if (CurStage.LocationID != null)
			{
				defaultMapID = CurStage.LocationID;
			}
			else
			{
				// With no location set, the region picker opens on the first map in the
				// dictionary.
				foreach (var item in SingletonMonoBehaviour<MapModel>.Instance.mMapInfoDict)
				{
					defaultMapID = item.Key;
					break;
				}
			}
			// Only the first returned pair is kept.
			Action<List<KeyValuePair<string, string>>> act = (list) =>
			{
				CurStage.LocationID = list[0].Key;
				CurStage.RegionID = list[0].Value;
				TracePosButton.SetText(GetTracePosText());
			};
			UIManager.Instance.OpenUnique(PanelEnum.SelectAllRegion, defaultMapID, 1, act);
		}
	}

	/// <summary>
	/// Returns "map/region" for the stage's trace location. If the map info is missing but the
	/// region resolves, the text starts with the slash.
	/// </summary>
	private string GetTracePosText()
	{
		if (CurStage != null)
		{
			if (!string.IsNullOrEmpty(CurStage.LocationID) && !string.IsNullOrEmpty(CurStage.RegionID))
			{
				// The text stays empty unless both IDs are set and the region resolves.
				var mapName = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(CurStage.LocationID)?.GetName();
				var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurStage.LocationID, CurStage.RegionID);
				if (region != null)
				{
					// Color tags are removed from the region name only, not from the map name.
					string regionName = TextFormater.StripColorTags(region.GetName());
					return mapName + "/" + regionName;
				}
			}
		}
		return string.Empty;
	}

	//选择追踪实体
	private void OnTraceEntityBtn()
	{
		// The entity picker allows one entity. It opens on the current entity's location when that
		// entity resolves.
		if (CurStage != null)
		{
			Action<List<string>> act = (newValue) =>
			{
				CurStage.EntityID = newValue[0];
				TraceEntityButton.SetText(GetTraceEntityText());
			};
			var entityID = CurStage.EntityID;
			if (!string.IsNullOrEmpty(entityID))
			{
				var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
				if (entityData != null)
				{
					UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1, entityData.LocationID);
				}
				else
				{
					UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1);
				}
			}
			else
			{
				UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1);
			}
		}
	}

	//结束
	private void OnEndStageToggle(bool isOn)
	{
		// The flag is stored with no other effect on the panel.
		if (CurStage != null)
		{
			CurStage.EndStage = isOn;
		}
	}

	/// <summary>
	/// Besides storing the flag, the selected row's name is recolored through UpdateStageName.
	/// </summary>
	private void OnTriggerOnlyToggle(bool isOn)
	{
		if (CurStage != null)
		{
			CurStage.TriggerOnly = isOn;
			for (int i = 0; i < StageList.Count; ++i)
			{
				var container = mContainer[StageList.GetItem(i)];
				if (container.Toggle.isOn)
				{
					UpdateStageName(container, CurStage);
					break;
				}
			}
		}
	}

	//获取实体文本的显示名称
	private string GetTraceEntityText()
	{
		// Returns the entity's colorless name, or the raw EntityID when no entity data is found,
		// which can be null.
		string entityName;
		var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(CurStage?.EntityID);
		if (entity == null)
		{
			entityName = CurStage?.EntityID;
		}
		else
		{
			//显示名称
			entityName = entity.GetColorlessName();
		}
		return entityName;
	}

	//获取实体文本的显示名称
	private string GetTriggerEntityText()
	{
		// Same as GetTraceEntityText, but for TriggerEntityID.
		string entityName;
		var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(CurStage?.TriggerEntityID);
		if (entity == null)
		{
			entityName = CurStage?.TriggerEntityID;
		}
		else
		{
			//显示名称
			entityName = entity.GetColorlessName();
		}
		return entityName;
	}

	/// <summary>
	/// The text is "map/region" only when both resolve, and empty otherwise. Unlike the trace text,
	/// color tags are kept.
	/// </summary>
	private string GetTriggerPositionText()
	{
		string text;
		var map = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(CurStage?.TriggerMapID);
		var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurStage?.TriggerMapID, CurStage?.TriggerRegionID);
		if (map == null || region == null)
		{
			text = string.Empty;
		}
		else
		{
			text = map.GetName() + "/" + region.GetName();
		}

		return text;
	}
	/// <summary>
	/// Returns the trigger map's name, or empty when the map does not resolve.
	/// </summary>
	private string GetTriggerMapText()
	{
		string text;
		var map = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(CurStage?.TriggerMapID);
		if (map == null)
		{
			text = string.Empty;
		}
		else
		{
			text = map.GetName();
		}

		return text;
	}

	//新建任务
	public void OnNewBtn()
	{
		// With nothing selected, the first root node whose catalog is marked IsDefault is used.
		var curNode = CatalogTree.SelectedNode;
		if (curNode == null)
		{
			//找到默认分类
			foreach (var item in CatalogTree.Nodes)
			{
				if ((item.Item as TreeViewCustomCatalog).IsDefault)
				{
					curNode = item;
					break;
				}
			}
		}
		// A selected quest files the new quest under its catalog. A selected top-level catalog,
		// which has no parent, is used itself.
		var parentNode = curNode.Parent ?? curNode;
		// Receives the chosen or generated ID and creates the quest if no quest with that ID
		// exists yet.
		Action<string> act = (newID) =>
		{
			if (string.IsNullOrEmpty(newID))//为空不创建
				return;

			//检查ID
			newID = newID.CheckInfoID(ModManager.CurModID, string.Empty);

			// The lookup runs on the ID returned by CheckInfoID, the same ID the quest is created
			// under.
			var info = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(newID);
			if (info == null)
			{
				// The new quest belongs to the current mod, or to the base game when CurModID is
				// 0.
				var temp = SingletonMonoBehaviour<QuestModel>.Instance.CreateQuestInfo(newID, ModManager.CurModID);
				//查找模组分类中对应的分类
				if (temp.ModID > 0 && !parentNode.Item.IsModCatalog())
				{
					// A mod quest started under a base-game catalog is placed in the mod catalog
					// of the same name.
					parentNode = CatalogTree.FindCatalogNode(parentNode.Item.GetName(), true);
				}

				var catalog = parentNode.Item as TreeViewCustomCatalog;
				// The quest's Catalog string is the parent catalog's Name, which ties it to that
				// tree node.
				temp.Catalog = catalog.Name;

				//添加任务到对应的分类下
				var item = new TreeViewCustomItem(TreeViewCustomItemType.Quest, temp.ModID, temp.ID, temp.GetName());
				var treeNode = new TreeNode<ITreeViewCustomItem>(item);
				// The new node is added, scrolled to and selected, and the selection loads the new
				// quest into the panel.
				parentNode.Nodes.Add(treeNode);
				CatalogTree.ScrollTo(treeNode);
				CatalogTree.SelectNode(treeNode);

				//保存任务数据
				SingletonMonoBehaviour<QuestModel>.Instance.SaveQuestInfo(temp.ID);
				// A new quest is saved at once, unlike edits, which wait for a save button.
				return;
			}
			else
			{
				// When a quest with the ID already exists, only a prompt is shown.
				UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
				{
					Content = "已存在相同ID的任务",
					YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
					Buttons = PromptButton.Yes
				});
			}
		};

		// In the base game, quests outside the main-line catalog get the next numeric ID
		// automatically. Mods and the main line ask for an ID.
		if (ModManager.CurModID == 0 && parentNode.Item.GetName() != "主线")
		{
			// The next numeric ID comes from the global "Quest" counter.
			string newID = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Quest").ToString();
			act(newID);
		}
		else
		{
			// Asks for an ID, starting from an empty value.
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.SingleLine, act));
		}
	}

	//复制任务
	private void OnDuplicateBtn()
	{
		// Duplicating needs a loaded quest. The copy goes under the selected node's parent
		// catalog.
		if (CurQuest == null)
			return;

		Action<string> act = (newID) =>
		{
			if (string.IsNullOrEmpty(newID))//为空不创建
				return;

			//检查ID
			newID = newID.CheckInfoID(ModManager.CurModID, string.Empty);

			// A null result is treated as an ID clash, as the prompt below shows.
			var info = SingletonMonoBehaviour<QuestModel>.Instance.CloneQuestInfo(CurQuest, newID, ModManager.CurModID);
			if (info != null)
			{
				// The selected node is the quest itself here, so its parent is its catalog.
				var parentNode = CatalogTree.SelectedNode.Parent;
				if (info.ModID > 0 && !parentNode.Item.IsModCatalog())
				{
					parentNode = CatalogTree.FindCatalogNode(parentNode.Item.GetName(), true);
				}

				var catalog = parentNode.Item as TreeViewCustomCatalog;
				info.Catalog = catalog.Name;

				// The copy gets its own tree node, which is selected and so loaded into the panel.
				var item = new TreeViewCustomItem(TreeViewCustomItemType.Quest, info.ModID, info.ID, info.GetName());
				var treeNode = new TreeNode<ITreeViewCustomItem>(item);
				parentNode.Nodes.Add(treeNode);
				CatalogTree.ScrollTo(treeNode);
				// The duplicate is not saved here, unlike a quest made with OnNewBtn.
				CatalogTree.SelectNode(treeNode);
			}
			else
			{
				UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
				{
					Content = "已存在相同ID的任务",
					YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
					Buttons = PromptButton.Yes
				});
			}
		};

		// The rule matches OnNewBtn, except that the quest's own catalog decides and the prompt is
		// prefilled with the current ID.
		if (ModManager.CurModID == 0 && CurQuest.Catalog != "主线")
		{
			string newID = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Quest").ToString();
			act(newID);
		}
		else
		{
			// The ID prompt starts with the current quest's ID.
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", CurQuest.ID, TMP_InputField.LineType.SingleLine, act));
		}
	}

	//保存
	public void OnSaveBtn()
	{
		// Saves only the loaded quest.
		if (CurQuest != null)
		{
			SingletonMonoBehaviour<QuestModel>.Instance.SaveQuestInfo(CurQuest.ID);
		}
	}

	//全部保存
	public void OnSaveAllBtn()
	{
		// Saves every quest of the current mod, or of the base game when CurModID is 0.
		SingletonMonoBehaviour<QuestModel>.Instance.SaveInfo(ModManager.CurModID);
	}

	//删除
	public void OnDeleteBtn()
	{
		// Deleting asks for confirmation. On yes, the quest is removed from the model and its node
		// from the tree.
		if (CurQuest != null)
		{
			// While a mod is being edited, base-game quests (ModID 0) cannot be deleted.
			if (ModManager.CurModID > 0 && CurQuest.ModID == 0)
			{
				return;
			}

			Action<bool> act = (confirm) =>
			{
				if (confirm)
				{
					// Setting the ID to null is how the quest is removed. The tree node is then
					// removed through its parent.
					SingletonMonoBehaviour<QuestModel>.Instance.SetQuestID(CurQuest.ID, null, ModManager.CurModID);
					// The selected node is the quest being deleted, so it is removed from its
					// parent's children.
					var parentNode = CatalogTree.SelectedNode.Parent;
					// 注意删除直接用父节点删除
					parentNode.Nodes.Remove(CatalogTree.SelectedNode);
				}
			};
			// The prompt names the quest ID being deleted.
			string content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", CurQuest.ID);
			UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
			{
				Content = content,
				Callback = act,
				Buttons = PromptButton.YesNo
			});
		}
	}

	//导出任务信息
	private void OnExportBtn()
	{
		// Writes the loaded quest's messages to a plain text file, grouped by stage.
		if (CurQuest == null)
			return;

		// The builder comes from a pool and goes back to it after the file is written.
		var sb = Util.GetStringBuilder();
		using (ListPool<QuestStage>.Block(out var list))
		{

			foreach (var item in CurQuest.QuestStageMap)
			{
				list.Add(item.Value);
			}
			// Stages are sorted by SortID only, which UpdateStageList keeps as 0..n-1.
			list.Sort((a, b) => a.SortID.CompareTo(b.SortID));
			// Stage numbers in the export count only stages that have messages, starting at 1, so
			// they can differ from stage IDs and SortIDs.
			int stageIndex = 1;
			foreach (var stage in list)
			{
				if (stage.MessageList == null || stage.MessageList.Count == 0)
				{
					continue;
				}

				sb.AppendFormat("阶段{0}\n", stageIndex.ToString());
				stageIndex++;
				// Each line starts with a speaker: the "player" label, the entity's name or raw
				// ID, or the custom name. With none of these set, the line has no prefix.
				foreach (var message in stage.MessageList)
				{
					if (!string.IsNullOrEmpty(message.EntityID))
					{
						if (message.EntityID == "player")
						{
							sb.Append("玩家：");
						}
						else
						{
							var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(message.EntityID);
							if (entity != null)
							{
								sb.Append(entity.GetName() + "：");
							}
							else
							{
								sb.Append(message.EntityID + "：");
							}
						}
					}
					else if (!string.IsNullOrEmpty(message.Name))
					{
						sb.Append(message.Name + "：");
					}

					// The message text is looked up under the stage ID and the message's TextID.
					sb.AppendLine(CurQuest.GetStageText(stage.ID, message.TextID));
				}
			}
			// The file is written one folder above the data path and replaces any earlier export.
			File.WriteAllText(Application.dataPath + "/../quest.txt", sb.ToString());
		}
		// The builder is recycled only after the file has been written.
		Util.RecycleStringBuiler(sb);
	}

	//界面关闭时刷新
	public override void UnInit()
	{
		// The pooled collections taken in Init go back to their pools here, so they must not be
		// used after UnInit.
		ListPool < QuestStage >.Recycle(Stages);
		// The recycled dictionaries held the row bindings. Rows bound before UnInit keep closures
		// over the old instances.
		DictionaryPool<int, int>.Recycle(UIDataMap);
		DictionaryPool<int, QuestMessage>.Recycle(UIMessageMap);
	}

	//界面打开时刷新
	public override void Show(params object[] args)
	{
		// Set without notify and then invoked by hand, so the tab switches even if the toggle was
		// already on.
		mContainer["MessageToggle"].Toggle.SetIsOnWithoutNotify(true);
		// The Message toggle is already on, so the event is raised by hand to switch the tab.
		mContainer["MessageToggle"].Toggle.onValueChanged.Invoke(true);

		// The tree is rebuilt each time the panel is shown.
		UpdateCatalogList();
	}

	//界面重复打开时刷新
	public override void Refresh(params object[] args)
	{
	}

	/// <summary>
	/// Hiding releases the message rows and clears the tree data, and Show rebuilds the tree.
	/// </summary>
	public override void Hide()
	{
		// Setting the count to 0 releases the message rows while the panel is hidden.
		MessageList.SetDynamicTotalCount(0, false);
		// The tree data is rebuilt by UpdateCatalogList on the next Show.
		TreeViewData.Clear();
	}

	/// <summary>
	/// Reloads the quest entries into the tree data.
	/// </summary>
	private void UpdateCatalogList()
	{
		TreeViewData.UpdateData(TreeViewCustomItemType.Quest, string.Empty, false, true);
	}

	//剧情文本项
	private void OnAddMessageBtn()
	{
		// Adds an empty message at the end of the stage's list and scrolls to it.
		if (CurStage != null)
		{
			// NextTextID is a single per-stage counter shared by messages, options and entity
			// talk, so no two text keys of a stage collide. Options add an "Option" prefix, for
			// example "Option7".
			string textId = CurStage.NextTextID.ToString();
			// The counter is advanced before use by any other add, so each text key is used once.
			CurStage.NextTextID++;

			if (CurStage.MessageList == null)
			{
				CurStage.MessageList = new List<QuestMessage>();
			}
			// An empty text is registered right away so the new message has a key to edit.
			CurQuest.SetStageText(CurStage.ID, textId, string.Empty);
			// The new message has only a TextID. Its speaker, sprite and triggers are unset.
			CurStage.MessageList.Add(new QuestMessage() { TextID = textId });
			UpdateMessageList(false);
			// Scrolls the list to the last message, the one just added.
			MessageList.LookatByIdx(CurStage.MessageList.Count - 1);
		}
	}

	//修改任务名称
	public void OnEditNameBtn()
	{
		// The quest name is stored in the quest language data under "Name".
		if (CurQuest != null)
		{
			System.Action<string> enableCallback = (value) =>
			{
				// The header and the tree item's name are both updated so they match the new name.
				CurQuest.GetLanguageData().SetText("Name", value);
				mContainer["EditNameBtn"]["Text"].TextMeshProUGUI.text = value;

				// The selected tree node is the loaded quest's node.
				var node = CatalogTree.SelectedNode;
				var item = node.Item as TreeViewCustomItem;
				item.Name = value;
			};

			UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(CurQuest.GetName(), enableCallback));
		}
	}

	//选项分支
	private void OnAddOptionBtn()
	{
		// Options are created on demand, and their list is set to null again when its last option
		// is removed.
		if (CurStage.Options == null)
		{
			CurStage.Options = new List<QuestOption>();
		}
		// New options start with LinkStage -1.
		CurStage.Options.Add(new QuestOption() { LinkStage = -1, TextID = "Option" + CurStage.NextTextID });
		// The counter is advanced after building the key, so the next text ID differs.
		CurStage.NextTextID++;

		UpdateOptionList();
	}

	//阶段目标
	private void OnAddObjectiveBtn()
	{
		// Requirements are stored on the quest in RequirementMap, and the stage only keeps their
		// IDs.
		var texts = CurQuest.GetLanguageData();

		if (CurQuest.RequirementMap == null)
		{
			CurQuest.RequirementMap = new Dictionary<int, QuestRequirement>();
		}
		if (CurStage.Requirements == null)
		{
			CurStage.Requirements = new List<int>();
		}

		// Requirement IDs come from a quest-wide counter. The ID string doubles as the key of the
		// objective's text in the quest language data, seeded with "default".
		var requirementID = CurQuest.NextRequirementID++;

		string textId = requirementID.ToString();
		// A new requirement starts with MaxValue 0.
		CurQuest.RequirementMap.Add(requirementID, new QuestRequirement() { ID = requirementID, MaxValue = 0, TextID = textId });
		CurStage.Requirements.Add(requirementID);
		// Objective text lives in the quest's own language map, not under a stage child like
		// message text.
		texts.SetText(textId, "default");

		UpdateObjectiveList();
	}

	/// <summary>
	/// Rebuilds every option row. Each row's callbacks capture their QuestOption directly.
	/// </summary>
	private void UpdateOptionList()
	{
		OptionList.Clear();

		if (CurStage.Options != null)
		{
			foreach (var item in CurStage.Options)
			{
				var container = mContainer[OptionList.InstantiateItem(-1)];
				container["RemoveOptionBtn"].SetButtonOnClick(() =>
				{
					// Removal is by object reference, so it removes this very option even when two
					// options have the same fields.
					CurStage.Options.Remove(item);
					// The option's text is removed from the stage text along with the option.
					CurQuest.UnsetStageText(CurStage.ID, item.TextID);
					if (CurStage.Options.Count == 0)
					{
						CurStage.Options = null;
					}
					UpdateOptionList();
				});

				container["LinkStageInput"].InputField.text = item.LinkStage.ToString();
				// LinkStage accepts any integer, including -1 and negatives. Unparsable text
				// stores 0.
				container["LinkStageInput"].SetInputFieldOnEndEdit(value =>
				{
					int.TryParse(value, out int num);
					item.LinkStage = num;
					container["LinkStageInput"].InputField.text = num.ToString();
				});

				container["ConditionText"].Text.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(item.Condition)?.TriggerName;
				// The option condition is picked through TriggerEditor and shown by trigger name.
				container["ConditionBtn"].SetButtonOnClick(() =>
				{
					Action<string> act = (value) =>
					{
						item.Condition = value;
						container["ConditionText"].Text.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(value)?.TriggerName;
					};
					UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod?.Id ?? 0, item.Condition, act);
				});

				// The button label shows the option's text from the stage language data.
				container["TextBtn"]["Text"].Text.text = CurQuest.GetStageText(CurStage.ID, item.TextID);
				container["TextBtn"].SetButtonOnClick(() =>
				{
					Action<string> act = (value) =>
					{
						CurQuest.SetStageText(CurStage.ID, item.TextID, value);
						container["TextBtn"]["Text"].Text.text = value;
					};
					UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(CurQuest.GetStageText(CurStage.ID, item.TextID), act));
				});

			}
		}
	}

	/// <summary>
	/// Rebuilds the rows for the stage's requirement IDs and drops IDs that no longer exist on the
	/// quest.
	/// </summary>
	private void UpdateObjectiveList()
	{
		ObjectiveList.Clear();
		if (CurStage.Requirements == null)
			return;

		// Objective text is read from and written to the quest-level language map.
		var text = CurQuest.GetLanguageData();
		using (ListPool<int>.Block(out var list))
		{
			foreach (var id in CurStage.Requirements)
			{
				// Requirement IDs missing from the quest map are collected here and dropped after
				// the loop, because a List cannot be changed during its own foreach.
				if (!CurQuest.TryGetRequirenment(id, out var requirement))
				{
					list.Add(id);
					continue;
				}
				var container = mContainer[ObjectiveList.InstantiateItem(-1)];
				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					if (CurQuest.TryGetRequirenment(id, out var temp))
					{
						// The requirement leaves both the quest map and its text, then leaves the
						// stage's list.
						CurQuest.RequirementMap.Remove(id);
						text.Map.Remove(temp.TextID);
					}
					CurStage.Requirements.Remove(id);
					if (CurStage.Requirements.Count == 0)
					{
						CurStage.Requirements = null;
					}
					UpdateObjectiveList();
				});

				container["Input"].InputField.text = requirement.MaxValue.ToString();

				container["TextBtn"]["Text"].Text.text = text.GetText(requirement.TextID);

				container["Input"].SetInputFieldOnEndEdit(value =>
				{
					// The target count is never negative, and unparsable text stores 0.
					int.TryParse(value, out int num);
					if (num < 0)
						num = 0;
					requirement.MaxValue = num;
					container["Input"].InputField.text = num.ToString();
				});

				container["TextBtn"].SetButtonOnClick(() =>
				{
					Action<string> act = (value) =>
					{
						text.SetText(requirement.TextID, value);
						container["TextBtn"]["Text"].Text.text = value;
					};
					UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(text.GetText(requirement.TextID), act));
				});
			}
			// Runs after the loop so the requirements list is not changed while it is being
			// iterated.
			foreach (var id in list)
			{
				CurStage.Requirements.Remove(id);
			}
		}
	}

	//切换互动面板
	private void OnInteractionToggle(bool isOn)
	{
		// Turning interaction on only enables the buttons. A trigger must still be chosen before
		// UpdateInteractionRoot keeps the text.
		if (CurStage != null)
		{
			this.InteractionEnabled = isOn;
			// Turning interaction off also drops the trigger. UpdateInteractionRoot then removes
			// the interaction text.
			if (!isOn)
			{
				CurStage.InteractionTrigger = null;
			}
			UpdateInteractionRoot();
		}
	}

	/// <summary>
	/// 刷新互动面板
	/// </summary>
	private void UpdateInteractionRoot()
	{
		// Both buttons follow InteractionEnabled, not the stored trigger.
		mContainer["InteractionDescBtn"].Button.interactable = this.InteractionEnabled;
		mContainer["InteractionTriggerBtn"].Button.interactable = this.InteractionEnabled;
		if (CurStage.InteractionTrigger != null)
		{
			InteractionTriggerButton.SetText(SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurStage.InteractionTrigger)?.TriggerName);
			mContainer["InteractionDesc"].TextMeshProUGUI.text = CurQuest.GetStageText(CurStage.ID, "Interaction");
		}
		else
		{
			this.InteractionTriggerButton.SetText(string.Empty);
			mContainer["InteractionDesc"].TextMeshProUGUI.text = string.Empty;
			// With no interaction trigger, the stage's "Interaction" text is removed, so it cannot
			// outlive its trigger.
			CurQuest.UnsetStageText(CurStage.ID, "Interaction");
		}
	}

	/// <summary>
	/// The recycled list's data is the set of entity IDs in EntityTalkMsgMap. A null map gives an
	/// empty list.
	/// </summary>
	private void UpdateEntityTalkList(bool resetPos)
	{
		using (ListPool<string>.Block(out var dataList))
		{
			if (CurStage?.EntityTalkMsgMap != null)
			{
				foreach (var item in CurStage.EntityTalkMsgMap)
				{
					dataList.Add(item.Key);
				}
			}
			// SetDataList gets the pooled list, which goes back to the pool when the block ends.
			this.EntityTalkList.SetDataList(dataList);
			this.EntityTalkList.UpdateList(resetPos);
		}
	}

	private void OnAddEntityTalkMsgBtn()
	{
		// Adds one talk line per picked entity. A duplicate entity does nothing.
		if (CurStage == null)
			return;

		Action<List<string>> act = (entityIDList) =>
		{
			// The picker allows one entity, and only the first returned ID is used.
			string entityID = entityIDList[0];
			// Each entity has at most one talk line, and picking an entity that already has one
			// does nothing.
			if (CurStage.EntityTalkMsgMap != null && CurStage.EntityTalkMsgMap.ContainsKey(entityID))
				return;
			if (CurStage.EntityTalkMsgMap == null)
			{
				CurStage.EntityTalkMsgMap = new Dictionary<string, string>();
			}
			// The talk text key comes from the same NextTextID counter as messages.
			string message = CurStage.NextTextID.ToString();
			CurStage.NextTextID++;
			CurStage.EntityTalkMsgMap[entityID] = message;
			// New talk lines are seeded with placeholder text.
			CurQuest.SetStageText(CurStage.ID, message, "对话文本");
			this.UpdateEntityTalkList(false);
		};
		// The entity picker opens without a starting location.
		UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1);
	}

	/// <summary>
	/// Fills a recycled row from its data index: the entity's name or raw ID, and its talk text.
	/// </summary>
	private void OnEntityTalkItemUpdate(Transform trans, int index)
	{
		var container = mContainer[trans];
		// The data item is an entity ID, and EntityTalkMsgMap maps it to the text key.
		EntityTalkList.TryGetData(index, out string entityId);
		CurStage.EntityTalkMsgMap.TryGetValue(entityId, out string textId);
		var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityId);
		if (entityData != null)
		{
			container["EntityBtn"]["Text"].TextMeshProUGUI.SetText(entityData.GetName());
		}
		else
		{
			container["EntityBtn"]["Text"].TextMeshProUGUI.SetText(entityId);
		}
		// Talk text is read from the stage language data under the mapped key.
		container["TextBtn"]["Text"].TextMeshProUGUI.text = CurQuest.GetStageText(CurStage.ID, textId);
	}

	/// <summary>
	/// Runs once per created row. Each callback gets the row's current entity from
	/// TryGetData(trans), so recycled rows act on what they show.
	/// </summary>
	private void OnEntityTalkItemInstantiate(Transform trans)
	{
		var container = mContainer[trans];
		container["EntityBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
		{
			if (!EntityTalkList.TryGetData(trans, out string entityId))
				return null;

			return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, entityId);
		});
		container["EntityBtn"].SetButtonOnClick(() =>
		{
			if (!EntityTalkList.TryGetData(trans, out string entityId))
				return;

			Action<List<string>> act = (entityIDList) =>
			{
				string newEntityID = entityIDList[0];
				// Changing the entity keeps the text key. If the new entity already has a line,
				// its key is overwritten.
				CurStage.EntityTalkMsgMap.TryGetValue(entityId, out string textID);
				CurStage.EntityTalkMsgMap.Remove(entityId);
				CurStage.EntityTalkMsgMap[newEntityID] = textID;
				this.UpdateEntityTalkList(false);
			};

			var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityId);
			if (entityData != null)
			{
				UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1, entityData.LocationID);
			}
			else
			{
				UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, act, 1, -1);
			}
		});
		// Right click renames the entity key as raw text and keeps the text key.
		container["EntityBtn"].SetOnRightClick((go, eventData) =>
		{
			if (!EntityTalkList.TryGetData(trans, out string entityId))
				return;

			Action<string> act = (newId) =>
			{
				CurStage.EntityTalkMsgMap.TryGetValue(entityId, out string textID);
				CurStage.EntityTalkMsgMap.Remove(entityId);
				CurStage.EntityTalkMsgMap[newId] = textID;
				this.UpdateEntityTalkList(false);
			};
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(entityId, act));
		});
		container["TextBtn"].SetButtonOnClick(() =>
		{
			if (!EntityTalkList.TryGetData(trans, out string entityId))
				return;
			// The text key is taken before the editor opens and captured in its callback.
			CurStage.EntityTalkMsgMap.TryGetValue(entityId, out string textId);
			Action<string> act = (value) =>
			{
				CurQuest.SetStageText(CurStage.ID, textId, value);
				container["TextBtn"]["Text"].TextMeshProUGUI.text = value;
			};
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(CurQuest.GetStageText(CurStage.ID, textId), act));
		});
		container["RemoveTextBtn"].SetButtonOnClick(() =>
		{
			if (!EntityTalkList.TryGetData(trans, out string entityId))
				return;

			// The line's text is removed from the stage text together with its map entry.
			CurStage.EntityTalkMsgMap.TryGetValue(entityId, out string textId);
			CurStage.EntityTalkMsgMap.Remove(entityId);
			CurQuest.UnsetStageText(CurStage.ID, textId);
			this.UpdateEntityTalkList(false);
			// The list is refreshed before the map is set to null. The refresh tolerates either
			// state, because UpdateEntityTalkList checks for null.
			if (CurStage.EntityTalkMsgMap.Count == 0)
			{
				CurStage.EntityTalkMsgMap = null;
			}
		});
	}

	/// <summary>
	/// The stage's ResetStages list is given to the list directly, or null when no stage is
	/// selected.
	/// </summary>
	private void UpdateResetStageList(bool resetPos)
	{
		this.ResetStageList.SetDataList(CurStage?.ResetStages);
		this.ResetStageList.UpdateList(resetPos);
	}

	/// <summary>
	/// New reset entries start as stage 0 and are edited in place.
	/// </summary>
	private void OnAddResetStageBtn()
	{
		if (CurStage == null)
			return;

		if (CurStage.ResetStages == null)
		{
			CurStage.ResetStages = new List<int>();
		}
		// 0 is the same value the input uses for rejected text.
		CurStage.ResetStages.Add(0);
		this.UpdateResetStageList(false);
	}

	/// <summary>
	/// Shows the reset stage ID and that stage's name, or an empty name when no stage of the quest
	/// has that ID.
	/// </summary>
	private void OnResetStageItemUpdate(Transform trans, int index)
	{
		var container = mContainer[trans];
		this.ResetStageList.TryGetData(index, out int stageID);
		container["StageInput"].TMP_InputField.SetTextWithoutNotify(stageID.ToString());
		// The ID is looked up among the quest's stages at display time, so a renamed target shows
		// its new name.
		if (this.CurQuest.TryGetStage(stageID, out var stage))
		{
			container["StageName"].TextMeshProUGUI.SetText(stage.GetName());
		}
		else
		{
			container["StageName"].TextMeshProUGUI.text = string.Empty;
		}
	}

	/// <summary>
	/// Runs once per created row. The handlers get the row's current position through
	/// TryGetItemIndex.
	/// </summary>
	private void OnResetStageItemInstantiate(Transform trans)
	{
		var container = mContainer[trans];
		container["StageInput"].SetTMPInputFieldOnEndEdit(value =>
		{
			// A row the list no longer tracks is ignored.
			if (!this.ResetStageList.TryGetItemIndex(trans, out int index))
				return;

			// On a parse failure TryParse leaves stageID at 0, so 0 is stored to match the reset
			// text. Negative values are also raised to 0.
			if (!int.TryParse(value, out int stageID))
			{
				container["StageInput"].TMP_InputField.SetTextWithoutNotify("0");
			}
			else if (stageID < 0)
			{
				stageID = 0;
				container["StageInput"].TMP_InputField.SetTextWithoutNotify("0");
			}
			// Writes into the list the recycled view shows, then refreshes it so the stage name
			// follows.
			this.CurStage.ResetStages[index] = stageID;
			this.UpdateResetStageList(false);
		});
		// Removing the last entry sets ResetStages to null, the same empty-means-null rule as the
		// other lists.
		container["RemoveBtn"].SetButtonOnClick(() =>
		{
			if (!this.ResetStageList.TryGetItemIndex(trans, out int index))
				return;

			this.CurStage.ResetStages.RemoveAt(index);
			if (this.CurStage.ResetStages.Count == 0)
			{
				this.CurStage.ResetStages = null;
			}
			this.UpdateResetStageList(false);
		});
	}

	/// <summary>
	/// 切换页签
	/// </summary>
	private enum ContentTab : int
	{
		/// <summary>
		/// These values are the tab indices passed to ContentTabGroup.Switch and must match the tab
		/// order.
		/// </summary>
		Message = 0,
		Reward = 1,
		Option = 2,
		Objective = 3,
		TalkMsg = 4,
		ResetStages = 5,
	}
}
