/*
 * Runs a training-room panel for one building. It lists the characters training there. For the
 * selected character it shows a scrolling list of their martial skills below level 500, with a
 * detail area and train/practice buttons for the picked skill. Show takes the building ID from
 * args[0], loads the room data, builds the character rows, subscribes to room and character
 * events, and fills the skill list; Hide unsubscribes and returns the pooled collections. Skill
 * rows are filled on demand and MartialUIMap remembers which skill each row shows. Skill adds and
 * removals only mark the list dirty, so LateUpdate rebuilds it once, while Update refreshes status
 * and exp text about once a second.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PanelTrainingRoom : PanelBase
{
	/// <summary>
	/// Paired by index with ContentRootTransNames and passed together to PanelBuildingRoot in Show,
	/// so both arrays must keep the same length and order.
	/// </summary>
	private readonly string[] ContentRootNames = new string[]
	{
		"介绍",
		"演武",
		"设施"
	};

	private readonly string[] ContentRootTransNames = new string[]
	{
		"SummaryRoot",
		"TrainingRoot",
		"PanelDecoration"
	};

	private ItemList ChrList;

	private ItemList SkillList;

	private TrainingRoomData RoomData;

	/// <summary>
	/// -1 means no character is selected; set in Show and when the selected character's row is
	/// removed.
	/// </summary>
	private int SelectedChrID;

	/// <summary>
	/// Maps a character ID to its row in ChrList, so events and the per-second refresh can reach a
	/// row without scanning; taken from the pool in Show and returned in Hide.
	/// </summary>
	private Dictionary<int, Transform> ChrItemTransformMap;

	/// <summary>
	/// Maps a skill row's Unity instance ID to the skill ID it currently shows. Rows are reused by
	/// the dynamic list, so click handlers look the skill up here at click time instead of
	/// capturing it. Lives from Init to UnInit, across every Show/Hide.
	/// </summary>
	private Dictionary<int, string> MartialUIMap;

	/// <summary>
	/// Filtered and sorted skills of the selected character; the index given to InitMartialItem
	/// indexes into this list.
	/// </summary>
	private List<MartialSkillData> MartialDataList;

	/// <summary>
	/// Accumulates frame time so the refresh in Update runs only after more than one second has
	/// passed.
	/// </summary>
	private float ElapsedTime = 0f;

	/// <summary>
	/// Set by the skill added/removed events and consumed in LateUpdate.
	/// </summary>
	private bool IsSkillListDirty;

	/// <summary>
	/// Skill picked in the list, shown with a checkmark and in the detail area; empty when none is
	/// picked.
	/// </summary>
	private string CurMartialID;

	/// <summary>
	/// Skill the selected character is training, as returned by GetTrainingMartialID; it drives the
	/// Current label and the first place in the sort order.
	/// </summary>
	private string TrainingMartialID;

	private int BuildingID;

	/// <summary>
	/// Cached once so every Sort call reuses the same delegate instance.
	/// </summary>
	private Comparison<MartialSkillData> MartialComparison;

	private PanelDecoration mPanelDecoration;

	public override void Init(params object[] args)
	{
		this.MartialUIMap = DictionaryPool<int, string>.Get();
		this.ChrList = base.mContainer["ChrList"].ItemList;
		this.ChrList.Init(null);
		this.SkillList = base.mContainer["SkillList"].ItemList;
		// Skill rows are filled lazily through InitMartialItem; ChrList gets no callback because
		// InitChrItem fills its rows directly.
		this.SkillList.Init(new Action<Transform, int>(this.InitMartialItem));
		base.mContainer["TrainBtn"].SetButtonOnClick(new UnityAction(this.OnTrainBtn));
		base.mContainer["PracticeBtn"].SetButtonOnClick(new UnityAction(this.OnPracticeBtn));
		this.mPanelDecoration = base.mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
		this.mPanelDecoration.Init(this);
		this.MartialComparison = new Comparison<MartialSkillData>(this.MartialSort);
	}

	public override void UnInit()
	{
		this.mPanelDecoration.UnInit();
		DictionaryPool<int, string>.Recycle(this.MartialUIMap);
	}

	public override void Show(params object[] args)
	{
		// Clears selection state so nothing from an earlier showing carries over.
		this.IsSkillListDirty = false;
		this.SelectedChrID = -1;
		this.TrainingMartialID = string.Empty;
		this.CurMartialID = string.Empty;
		this.MartialDataList = ListPool<MartialSkillData>.Get();
		this.ChrItemTransformMap = DictionaryPool<int, Transform>.Get();
		this.BuildingID = (int)args[0];
		// RoomData must be set before UpdateChrList, which walks its TrainingChrMap.
		this.RoomData = SingletonMonoBehaviour<TrainingRoomModel>.Instance.GetTrainingRoomData(this.BuildingID);
		PanelBuildingRoot component = base.mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
		component.Init(this, this.BuildingID, this.ContentRootNames, this.ContentRootTransNames);
		// The first row built is switched on automatically, which runs OnChrItemSelect and fills
		// the skill list for that character.
		this.UpdateChrList();
		EventDispatcher.AddListener<int, int>("TrainingRoom.InitChrItem", new Action<int, int>(this.InitChrItem));
		EventDispatcher.AddListener<int, int>("TrainingRoom.RemoveChrItem", new Action<int, int>(this.OnRemoveChrItem));
		EventDispatcher.AddListener<int, string>("Character.OnMartialChanged", new Action<int, string>(this.UpdateMartialItem));
		EventDispatcher.AddListener<int, string>("Character.OnMartialAdded", new Action<int, string>(this.OnMartialAdded));
		EventDispatcher.AddListener<int, string>("Character.OnMartialRemoved", new Action<int, string>(this.OnMartialRemoved));
		EventDispatcher.AddListener<int>("Character.UpdateTrainingMartial", new Action<int>(this.UpdateTrainingFlag));
		this.mPanelDecoration.Show(args);
		// Called unconditionally, so the skill list is set even when the room is empty and nothing
		// was auto-selected.
		this.UpdateMaritalList(true);
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		// Dropping the row count first means no row reads MartialDataList after it goes back to
		// the pool below.
		this.SkillList.SetDynamicTotalCount(0, false);
		this.mPanelDecoration.Hide();
		this.RoomData = null;
		// Removing with a new delegate works because delegates for the same method and target
		// compare equal.
		EventDispatcher.RemoveListener<int, int>("TrainingRoom.InitChrItem", new Action<int, int>(this.InitChrItem));
		EventDispatcher.RemoveListener<int, int>("TrainingRoom.RemoveChrItem", new Action<int, int>(this.OnRemoveChrItem));
		EventDispatcher.RemoveListener<int, string>("Character.OnMartialChanged", new Action<int, string>(this.UpdateMartialItem));
		EventDispatcher.RemoveListener<int, string>("Character.OnMartialAdded", new Action<int, string>(this.OnMartialAdded));
		EventDispatcher.RemoveListener<int, string>("Character.OnMartialRemoved", new Action<int, string>(this.OnMartialRemoved));
		EventDispatcher.RemoveListener<int>("Character.UpdateTrainingMartial", new Action<int>(this.UpdateTrainingFlag));
		base.mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
		DictionaryPool<int, Transform>.Recycle(this.ChrItemTransformMap);
		ListPool<MartialSkillData>.Recycle(this.MartialDataList);
	}

	/// <summary>
	/// Ignores events for other buildings. If the removed character was selected, clears the
	/// selection and rebuilds every row, which auto-selects the first remaining row and reloads its
	/// skills.
	/// </summary>
	private void OnRemoveChrItem(int buildingID, int chrID)
	{
		if (buildingID != this.BuildingID)
		{
			return;
		}
		TransformContainer chrUI = this.GetChrUI(chrID);
		if (chrUI != null)
		{
			this.ChrList.RemoveItem(chrUI.transform, true);
			this.ChrItemTransformMap.Remove(chrID);
			if (this.SelectedChrID == chrID)
			{
				this.SelectedChrID = -1;
				this.TrainingMartialID = string.Empty;
				this.UpdateChrList();
			}
		}
	}

	private void UpdateChrList()
	{
		// The current-skill area is hidden because a rebuild leaves no skill on show.
		this.ChrList.Clear(true);
		base.mContainer["CurMaritalInfo"].Active = false;
		foreach (KeyValuePair<int, TrainingData> keyValuePair in this.RoomData.TrainingChrMap)
		{
			this.InitChrItem(this.BuildingID, keyValuePair.Key);
		}
	}

	/// <summary>
	/// Appends one row for chrID and wires its name, detail button, status text, selection toggle
	/// and learn button. Serves both the initial build and the room's InitChrItem event.
	/// </summary>
	private void InitChrItem(int buildingID, int chrID)
	{
		if (buildingID != this.BuildingID)
		{
			return;
		}
		TransformContainer transformContainer = base.mContainer[this.ChrList.InstantiateItem(-1, false)];
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		transformContainer["Name"]["Text"].TextMeshProUGUI.text = chrByID.GetName();
		transformContainer["Name"]["DetailBtn"].SetButtonOnClick(delegate
		{
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, new object[]
			{
				null,
				chrID,
				UIAccess.Normal
			});
		});
		transformContainer["Status"].TextMeshProUGUI.text = SingletonMonoBehaviour<TrainingRoomModel>.Instance.GetDispatchName(this.BuildingID, chrID);
		// Listeners are cleared before isOn is set to false so an earlier handler cannot fire; the
		// new handler is attached afterwards.
		transformContainer.Toggle.onValueChanged.RemoveAllListeners();
		transformContainer.Toggle.isOn = false;
		transformContainer.SetToggleOnValueChanged(delegate(bool isOn)
		{
			this.OnChrItemSelect(isOn, chrID);
		});
		this.ChrItemTransformMap[chrID] = transformContainer.transform;
		// Offers every collected skill the character does not already know. With none, a float
		// text is shown; otherwise the selection panel opens, and its callback learns each chosen
		// skill.
		transformContainer["LearnBtn"].SetButtonOnClick(delegate
		{
			List<string> list;
			using (ListPool<string>.Block(out list))
			{
				foreach (KeyValuePair<string, bool> keyValuePair in SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedSkillMap)
				{
					if (!chrByID.MartialSkills.ContainsKey(keyValuePair.Key))
					{
						list.Add(keyValuePair.Key);
					}
				}
				if (list.Count == 0)
				{
					SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1410"));
				}
				else
				{
					Action<List<string>> onSelectCallback = delegate(List<string> martialIDs)
					{
						foreach (string skillID in martialIDs)
						{
							chrByID.LearnMartialSkill(skillID, true);
						}
					};
					PanelSelectMartialList.SetArgs(chrByID.ID, int.MaxValue, list, onSelectCallback);
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialList, Array.Empty<object>());
				}
			}
		});
		transformContainer.Active = true;
		// The first row added becomes selected, and setting isOn fires OnChrItemSelect.
		if (this.ChrList.Count == 1)
		{
			transformContainer.Toggle.isOn = true;
		}
	}

	private TransformContainer GetChrUI(int chrID)
	{
		Transform transform;
		if (this.ChrItemTransformMap.TryGetValue(chrID, out transform))
		{
			return base.mContainer[transform];
		}
		return null;
	}

	/// <summary>
	/// Acts only when a different character is switched on; switching off or re-selecting the same
	/// character does nothing. Clears the picked skill and rebuilds the list with the scroll reset.
	/// </summary>
	private void OnChrItemSelect(bool isOn, int chrID)
	{
		if (isOn)
		{
			if (this.SelectedChrID != chrID)
			{
				this.SelectedChrID = chrID;
				this.CurMartialID = string.Empty;
				this.UpdateMaritalList(true);
			}
		}
	}

	/// <summary>
	/// Orders the training skill first, then by ascending Grade, then by string comparison of IDs.
	/// Example: training "B", with "A" at grade 2 and "C" at grade 1, gives B, C, A.
	/// </summary>
	private int MartialSort(MartialSkillData a, MartialSkillData b)
	{
		if (a.ID == b.ID)
		{
			return 0;
		}
		if (a.ID == this.TrainingMartialID)
		{
			return -1;
		}
		if (b.ID == this.TrainingMartialID)
		{
			return 1;
		}
		MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(a.ID);
		MartialSkillInfo skillInfoByID2 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(b.ID);
		if (skillInfoByID.Grade != skillInfoByID2.Grade)
		{
			return skillInfoByID.Grade.CompareTo(skillInfoByID2.Grade);
		}
		return a.ID.CompareTo(b.ID);
	}

	private void UpdateMaritalList(bool resetPos)
	{
		this.MartialDataList.Clear();
		base.mContainer["CurMaritalInfo"].Active = false;
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		// Must be set before the Sort below, because MartialSort reads TrainingMartialID.
		this.TrainingMartialID = (chrByID != null) ? chrByID.GetTrainingMartialID() : null;
		if (((chrByID != null) ? chrByID.MartialSkills : null) != null)
		{
			foreach (KeyValuePair<string, MartialSkillData> keyValuePair in chrByID.MartialSkills)
			{
				// Skills at level 500 or above are left out; UpdateCurMaritalInfo uses the same
				// 500 as its cap.
				if (keyValuePair.Value.Lvl < 500)
				{
					this.MartialDataList.Add(keyValuePair.Value);
				}
			}
			this.MartialDataList.Sort(this.MartialComparison);
		}
		// The count sets how many rows InitMartialItem fills; LateUpdate passes false to keep the
		// scroll position.
		this.SkillList.SetDynamicTotalCount(this.MartialDataList.Count, resetPos);
	}

	private void InitMartialItem(Transform transform, int index)
	{
		TransformContainer transformContainer = base.mContainer[transform];
		MartialSkillData martialSkillData = this.MartialDataList[index];
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillData.ID);
		transformContainer["Name"].TextMeshProUGUI.text = skillInfoByID.GetColorName();
		transformContainer["Level"].TextMeshProUGUI.SetText("{0}", martialSkillData.Lvl);
		transformContainer["Rank"].TextMeshProUGUI.text = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(martialSkillData.Rank);
		transformContainer["Current"].TextMeshProUGUI.enabled = (martialSkillData.ID == this.TrainingMartialID);
		transformContainer["Checkmark"].Active = (this.CurMartialID == martialSkillData.ID);
		int instanceID = transform.GetInstanceID();
		// The click handler is added once per row instance. Later fills only update the mapping
		// below, so a click always reads the skill the row shows now.
		if (!this.MartialUIMap.ContainsKey(instanceID))
		{
			transformContainer.SetButtonOnClick(delegate
			{
				string curMartialID;
				if (this.MartialUIMap.TryGetValue(instanceID, out curMartialID))
				{
					this.CurMartialID = curMartialID;
					this.UpdateCurMaritalInfo();
					this.UpdateMartialItemsCheckmark();
				}
			});
		}
		this.MartialUIMap[instanceID] = martialSkillData.ID;
	}

	/// <summary>
	/// Sets each visible row's checkmark by looking up the row's skill in MartialUIMap; a row with
	/// no entry compares as null.
	/// </summary>
	private void UpdateMartialItemsCheckmark()
	{
		for (int i = 0; i < this.SkillList.Count; i++)
		{
			TransformContainer transformContainer = base.mContainer[this.SkillList.GetItemInList(i)];
			int instanceID = transformContainer.transform.GetInstanceID();
			string a;
			this.MartialUIMap.TryGetValue(instanceID, out a);
			transformContainer["Checkmark"].Active = (this.CurMartialID == a);
		}
	}

	/// <summary>
	/// Linear search over the visible rows; returns false when no instantiated row shows martialID.
	/// </summary>
	private bool TryGetMartialContainer(string martialID, out TransformContainer container)
	{
		for (int i = 0; i < this.SkillList.Count; i++)
		{
			container = base.mContainer[this.SkillList.GetItemInList(i)];
			int instanceID = container.transform.GetInstanceID();
			string b;
			this.MartialUIMap.TryGetValue(instanceID, out b);
			if (b == martialID)
			{
				return true;
			}
		}
		container = null;
		return false;
	}

	/// <summary>
	/// Only flags the list, so several events in one frame lead to a single rebuild in LateUpdate.
	/// </summary>
	private void OnMartialAdded(int chrID, string martialID)
	{
		if (chrID != this.SelectedChrID)
		{
			return;
		}
		this.IsSkillListDirty = true;
	}

	private void OnMartialRemoved(int chrID, string martialID)
	{
		if (chrID != this.SelectedChrID)
		{
			return;
		}
		// If the removed skill was the picked one, the pick and its detail area are cleared before
		// the rebuild.
		if (martialID == this.CurMartialID)
		{
			this.CurMartialID = string.Empty;
			base.mContainer["CurMaritalInfo"].Active = false;
		}
		this.IsSkillListDirty = true;
	}

	/// <summary>
	/// Updates one row in place without a rebuild. Does nothing if the skill no longer exists or
	/// its row is not instantiated; the detail area refreshes only when this skill is the picked
	/// one.
	/// </summary>
	private void UpdateMartialItem(int chrID, string martialID)
	{
		if (this.SelectedChrID != chrID)
		{
			return;
		}
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		MartialSkillData martialSkillData = (chrByID != null) ? chrByID.GetMartialSkillDataByID(martialID) : null;
		TransformContainer transformContainer;
		if (martialSkillData != null && this.TryGetMartialContainer(martialID, out transformContainer))
		{
			MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillData.ID);
			transformContainer["Name"].TextMeshProUGUI.text = skillInfoByID.GetColorName();
			transformContainer["Level"].TextMeshProUGUI.SetText("{0}", martialSkillData.Lvl);
			transformContainer["Rank"].TextMeshProUGUI.text = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(martialSkillData.Rank);
			transformContainer["Current"].TextMeshProUGUI.enabled = (martialSkillData.ID == this.TrainingMartialID);
			if (martialID == this.CurMartialID)
			{
				this.UpdateCurMaritalInfo();
			}
		}
	}

	/// <summary>
	/// Refreshes the Current label on each visible row but does not re-sort, so the order changes
	/// only on the next rebuild.
	/// </summary>
	private void UpdateTrainingFlag(int chrID)
	{
		if (this.SelectedChrID != chrID)
		{
			return;
		}
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		this.TrainingMartialID = ((chrByID != null) ? chrByID.GetTrainingMartialID() : null);
		for (int i = 0; i < this.SkillList.Count; i++)
		{
			TransformContainer transformContainer = base.mContainer[this.SkillList.GetItemInList(i)];
			int instanceID = transformContainer.transform.GetInstanceID();
			string b;
			this.MartialUIMap.TryGetValue(instanceID, out b);
			transformContainer["Current"].TextMeshProUGUI.enabled = (b == this.TrainingMartialID);
		}
	}

	/// <summary>
	/// Fills the detail area for the picked skill. At level 500 or more it hides both tips and exp.
	/// Otherwise GetMartialPotentialUpgrades decides: zero or less shows the tip text, and a
	/// positive value shows exp as "Exp/Required".
	/// </summary>
	private void UpdateCurMaritalInfo()
	{
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		if (chrByID == null)
		{
			return;
		}
		MartialSkillData martialSkillDataByID = chrByID.GetMartialSkillDataByID(this.CurMartialID);
		if (martialSkillDataByID == null)
		{
			base.mContainer["CurMaritalInfo"].Active = false;
			return;
		}
		MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(this.CurMartialID);
		base.mContainer["CurMaritalInfo"].Active = true;
		base.mContainer["CurMartialNameText"].TextMeshProUGUI.text = skillInfoByID.GetColorName();
		base.mContainer["CurMartialLevelText"].TextMeshProUGUI.SetText("{0}", martialSkillDataByID.Lvl);
		int num = 500;
		if (martialSkillDataByID.Lvl >= num)
		{
			base.mContainer["TipsRoot"].Active = false;
			base.mContainer["Exp"].Active = false;
			return;
		}
		string text;
		int martialPotentialUpgrades = chrByID.GetMartialPotentialUpgrades(this.CurMartialID, true, out text);
		if (martialPotentialUpgrades <= 0)
		{
			base.mContainer["TipsRoot"].Active = true;
			base.mContainer["Exp"].Active = false;
			if (!string.IsNullOrEmpty(text))
			{
				base.mContainer["Tips"].TextMeshProUGUI.text = text;
				return;
			}
		}
		else
		{
			base.mContainer["TipsRoot"].Active = false;
			base.mContainer["Exp"].Active = true;
			base.mContainer["CurMartialExpText"].TextMeshProUGUI.SetText("{0}/{1}", martialSkillDataByID.Exp, martialSkillDataByID.GetRequireExp());
		}
	}

	private void OnTrainBtn()
	{
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		if (chrByID == null)
		{
			return;
		}
		string tips;
		int martialPotentialUpgrades = chrByID.GetMartialPotentialUpgrades(this.CurMartialID, true, out tips);
		// Any non-negative result, zero included, sets the training skill; a non-empty tip is
		// shown either way.
		if (martialPotentialUpgrades >= 0)
		{
			chrByID.SetTrainingMartialID(this.CurMartialID);
		}
		if (!string.IsNullOrEmpty(tips))
		{
			SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(tips);
		}
	}

	private void OnPracticeBtn()
	{
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		if (chrByID == null)
		{
			return;
		}
		// Refreshes the detail area after Practice so it shows the skill's current data.
		chrByID.Practice(this.CurMartialID, 10);
		this.UpdateCurMaritalInfo();
	}

	private void UpdateChrItem(int chrID)
	{
		// The dictionary indexer requires a row for chrID; Update calls this only for IDs in
		// TrainingChrMap.
		TransformContainer transformContainer = base.mContainer[this.ChrItemTransformMap[chrID]];
		transformContainer["Status"].TextMeshProUGUI.text = SingletonMonoBehaviour<TrainingRoomModel>.Instance.GetDispatchName(this.BuildingID, chrID);
	}

	/// <summary>
	/// After more than one second, resets the timer and refreshes every row's status text. If the
	/// picked skill is the one being trained, it also refreshes that skill's exp text.
	/// </summary>
	private void Update()
	{
		if (!this.isOpen)
		{
			return;
		}
		this.ElapsedTime += Time.deltaTime;
		if (this.ElapsedTime <= 1f)
		{
			return;
		}
		this.ElapsedTime = 0f;
		foreach (KeyValuePair<int, TrainingData> keyValuePair in this.RoomData.TrainingChrMap)
		{
			this.UpdateChrItem(keyValuePair.Key);
		}
		if (this.SelectedChrID == -1)
		{
			return;
		}
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(this.SelectedChrID);
		if (!string.IsNullOrEmpty(this.CurMartialID) && this.CurMartialID == this.TrainingMartialID)
		{
			MartialSkillData martialSkillDataByID = chrByID.GetMartialSkillDataByID(this.CurMartialID);
			base.mContainer["CurMartialExpText"].TextMeshProUGUI.SetText("{0}/{1}", martialSkillDataByID.Exp, martialSkillDataByID.GetRequireExp());
		}
	}

	/// <summary>
	/// Applies a pending rebuild after this frame's events have run, keeping the scroll position.
	/// </summary>
	private void LateUpdate()
	{
		if (!this.isOpen)
		{
			return;
		}
		if (this.IsSkillListDirty)
		{
			this.IsSkillListDirty = false;
			this.UpdateMaritalList(false);
		}
	}
}
