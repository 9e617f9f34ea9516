/*
 * Edits the random quest groups that belong to the current mod, shown as one row per group in a
 * recycled list. Show fetches the mod's group data, which may not exist yet, and UpdateList copies
 * its groups into a pooled list that feeds the list widget. OnItemUpdate fills a row from its
 * group, while OnItemInstantiate wires each new row's handlers once; because rows are reused,
 * every handler looks up the row's current group by transform when it fires. Adding creates the
 * mod's group data on first use, and hiding broadcasts an event so group dropdowns elsewhere can
 * rebuild.
 */
using Custom.Distribution;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 任务组编辑器
/// </summary>
public class PanelEditorRandomQuestGroup : PanelBase
{
	/// <summary>
	/// Recycled row list. Rows are filled by OnItemUpdate and wired by OnItemInstantiate.
	/// </summary>
	[SerializeField]
	private DynamicItemList m_ItemList;
	/// <summary>
	/// Stays null when the current mod has no group data yet. OnAddBtn creates it on the first add.
	/// </summary>
	private RandomQuestGroupGameData m_GameData;

	public override void Init(params object[] args)
	{
		m_ItemList.Init(DynamicItemList.UIDataType.Generic, OnItemUpdate);
		// Runs once per created row, not once per group. Its handlers resolve the row's current
		// group through TryGetData(transform) at event time.
		m_ItemList.onDynamicItemInstantiate += OnItemInstantiate;

		mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
	}

	public override void Show(params object[] args)
	{
		// This may leave m_GameData null. UpdateList then shows an empty list instead of failing.
		SingletonMonoBehaviour<RandomQuestModel>.Instance.TryGetGroupGameData(ModManager.CurModID, out m_GameData);
		UpdateList(true);
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		m_ItemList.ClearList();
		// Sent after the rows are cleared, so listeners can rebuild any group dropdown from the
		// edited data.
		EventDispatcher.Broadcast(Events.EventType.RandomQuest_UpdateGroupDropdown);
	}

	public override void UnInit()
	{
	}

	private void UpdateList(bool resetPos)
	{
		// The temporary list is borrowed from a pool and only lives for this block.
		using (ListPool<RandomQuestGroup>.Block(out List<RandomQuestGroup> temp))
		{
			if (m_GameData != null)
			{
				foreach (KeyValuePair<int, RandomQuestGroup> item in m_GameData.Groups)
				{
					temp.Add(item.Value);
				}
			}
			m_ItemList.SetDataList(temp);
			m_ItemList.UpdateList(resetPos);
		}
	}

	private void OnItemUpdate(Transform transform, int index)
	{
		m_ItemList.TryGetData(index, out RandomQuestGroup data);
		var container = mContainer[transform];
		container["ID"].TextMeshProUGUI.SetText("{0}", data.GroupId);
		// Fills the fields without raising their change events.
		container["NameInput"].TMP_InputField.SetTextWithoutNotify(data.Name);
		container["GenerateIntervalInput"].TMP_InputField.SetTextWithoutNotify(data.GenerateInterval.ToString());
		container["MaxGenerateCountInput"].TMP_InputField.SetTextWithoutNotify(data.MaxGenerateCount.ToString());
	}

	private void OnItemInstantiate(Transform transform)
	{
		var container = mContainer[transform];
		container["NameInput"].SetTMPInputFieldOnEndEdit((string value) =>
		{
			if (container["NameInput"].TMP_InputField.wasCanceled)
			{
				// When editing is cancelled, GameTempValue.CanCancel is cleared before the value
				// is applied.
				GameTempValue.CanCancel = false;
			}

			if (m_ItemList.TryGetData(transform, out RandomQuestGroup data))
			{
				// An empty name is replaced by a default placeholder, and the field is rewritten
				// to match.
				if (string.IsNullOrEmpty(value))
				{
					value = "未命名";
					container["NameInput"].TMP_InputField.SetTextWithoutNotify(value);
				}
				data.Name = value;
			}
		});
		container["GenerateIntervalInput"].SetTMPInputFieldOnEndEdit((string value) =>
		{
			if (container["GenerateIntervalInput"].TMP_InputField.wasCanceled)
			{
				GameTempValue.CanCancel = false;
			}

			if (m_ItemList.TryGetData(transform, out RandomQuestGroup data))
			{
				// A non-numeric or negative interval is stored as 0. For example, "-5" and "abc"
				// both become 0, while "30" stays 30.
				if (!int.TryParse(value, out int result) || result < 0)
				{
					result = 0;
					container["GenerateIntervalInput"].TMP_InputField.SetTextWithoutNotify("0");
				}
				data.GenerateInterval = result;
			}
		});
		container["MaxGenerateCountInput"].SetTMPInputFieldOnEndEdit((string value) =>
		{
			if (container["MaxGenerateCountInput"].TMP_InputField.wasCanceled)
			{
				GameTempValue.CanCancel = false;
			}

			if (m_ItemList.TryGetData(transform, out RandomQuestGroup data))
			{
				// The max count is at least 1, so "0", "-2" or "x" all become 1.
				if (!int.TryParse(value, out int result) || result < 1)
				{
					result = 1;
					container["MaxGenerateCountInput"].TMP_InputField.SetTextWithoutNotify("1");
				}
				data.MaxGenerateCount = result;
			}
		});

		container["RemoveBtn"].SetButtonOnClick(() =>
		{
			if (m_ItemList.TryGetData(transform, out RandomQuestGroup data))
			{
				// Groups are keyed by GroupId. The list is refreshed without resetting the scroll
				// position, so the view stays where the user was.
				m_GameData.Groups.Remove(data.GroupId);
				UpdateList(false);
			}
		});
	}

	private void OnAddBtn()
	{
		if (m_GameData == null)
		{
			// Group data for the mod is created lazily on the first add.
			m_GameData = SingletonMonoBehaviour<RandomQuestModel>.Instance.AddGroupGameData(ModManager.CurModID);
		}
		m_GameData.AddGroup();
		UpdateList(true);
	}
}
