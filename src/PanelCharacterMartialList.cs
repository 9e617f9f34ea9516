/*
 * Lists a character's martial skills under type tabs, with defence and single-type filters, a name
 * search and a detail view, and can return one chosen skill ID through a callback. Callers fill
 * the static Arg with SetArgs before opening, because Show reads it. Show counts the skills of
 * each type to decide which of the eight tabs are visible and which one is on. Turning a tab on
 * sets mType and the filter toggles, then UpdateCurMartialList filters and sorts the skills and
 * hands them to SearchBar. A row click records SelectedMartialID and shows details, and OK passes
 * that ID to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class PanelCharacterMartialList : PanelBase
{
	/// <summary>
	/// ToggledType is the tab index to open on, if it has any skills.
	/// </summary>
	public class UIArg
	{
		public List<string> MartialIDList;
		public int ChrID;
		public Action<string> Callback;
		public bool Selectable;
		public int ToggledType;
	}

	/// <summary>
	/// Static, so it is shared by every instance of the panel. SetArgs reuses the same object and
	/// list.
	/// </summary>
	private static UIArg Arg;

	private ItemList mTypeList;
	private ItemList mMartialSkillList;

	private int mType;
	private string SelectedMartialID;

    private SearchBar<MartialSkillInfo> SearchBar;

	/// <summary>
	/// Rows alternate colours by index % 2, so this needs at least two entries.
	/// </summary>
	[SerializeField]
	private Color[] m_ItemColors;

	public Toggle FilterToggle;
	public Toggle FilterToggle2;
	public TextMeshProUGUI TitleText;
	public MartialDetailUI MartialDetailUI;

	/// <summary>
	/// The list is cleared and then copied with AddRange, so later changes to the caller's list
	/// don't reach the panel.
	/// </summary>
	public static void SetArgs(int chrID, bool selectable, int toggledType, List<string> martialList, Action<string> callback)
	{
		if (Arg == null)
		{
			Arg = new UIArg()
			{
				MartialIDList = new List<string>()
			};
		}

		Arg.MartialIDList.Clear();
		Arg.ChrID = chrID;
		Arg.Selectable = selectable;
		Arg.ToggledType = toggledType;
		Arg.MartialIDList.AddRange(martialList);
		Arg.Callback = callback;
	}

	public override void Init(params object[] args)
	{
		MartialDetailUI.Init(mContainer["MartialDetailUI"]);

		mTypeList = mContainer["TypeToggles"].ItemList;
		mTypeList.Init(null);
		mMartialSkillList = mContainer["MartialSkillList"].ItemList;
		// List selection goes through the row's button click, so keyboard and mouse selection
		// share one path.
		mMartialSkillList.onItemSelected += OnMartialItemSelected;

		mContainer["root/bg/InfoRoot/ButtonRoot/OKBtn"].SetButtonOnClick(OnOKBtn);

		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
		// The tabs are created once here. Show only hides or shows them.
		InitTypeToggles();
		FilterToggle.onValueChanged.AddListener(delegate (bool isOn) { UpdateCurMartialList(); });
		FilterToggle2.onValueChanged.AddListener(delegate(bool isOn) { UpdateCurMartialList(); });

		SearchBar = new SearchBar<MartialSkillInfo>();
		SearchBar.Init(mContainer, mMartialSkillList, mContainer["root/bg/SearchRoot/SearchBar"].TMP_InputField);
		// InitItem fills each row and CompareItem matches a skill's name against the search
		// keywords.
		SearchBar.OnInit = InitItem;
		SearchBar.Check = CompareItem;
	}

	public override void UnInit()
	{
		mMartialSkillList.onItemSelected -= OnMartialItemSelected;
		SearchBar.UnInit();
	}

	public override void Show(params object[] args)
	{
		SelectedMartialID = null;
		mType = 0;

		// The filters stay locked until a tab turns on and sets them for its type.
		FilterToggle.interactable = false;
		FilterToggle2.interactable = false;

		mMartialSkillList.Clear();

		// Selectable mode shows the OK button. Otherwise the title names the character.
		if (Arg.Selectable)
		{
			mContainer["root/bg/InfoRoot/ButtonRoot"].Active = true;
			TitleText.text = "选择武学";
		}
		else
		{
			mContainer["root/bg/InfoRoot/ButtonRoot"].Active = false;
			TitleText.text = LocalizationManager.Instance.Format("{0}掌握的武学", CharacterModel.Instance.GetChrByID(Arg.ChrID).GetName());
		}

		SearchBar.Reset();

		// A skill counts once for each type it has: TypeList {1, 3} adds one to type 1 and one to
		// type 3.
		using (DictionaryPool<int, int>.Block(out Dictionary<int, int> typeCounter))
		{
			foreach (var martialID in Arg.MartialIDList)
			{
				var info = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
				foreach (var skillType in info.TypeList)
				{
					typeCounter.TryGetValue(skillType, out var count);
					typeCounter[skillType] = count + 1;
				}
			}

			var group = mContainer["TypeToggles"].ToggleGroup;
			// Switch-off is allowed while every tab is turned off without notifying. It is
			// disallowed again afterwards so one tab always stays on.
			group.allowSwitchOff = true;
			bool isTypeSelected = false;
			Toggle firstToggle = null;
			// Tabs with no skills are hidden. Turning on the requested tab with notify runs its
			// listener, which builds the skill list.
			for (int i = 0; i < mTypeList.Count; i++)
			{
				typeCounter.TryGetValue(i, out var num);
				var item = mTypeList.GetItem(i);
				if (num > 0)
				{
					mContainer[item].Active = true;
					Toggle toggle = mContainer[item].Toggle;
					if (firstToggle == null)
						firstToggle = toggle;

					toggle.SetIsOnWithoutNotify(false);
					if (!isTypeSelected)
					{
						if (Arg.ToggledType == i)
						{
							isTypeSelected = true;
							toggle.isOn = true;
						}
					}
				}
				else
				{
					mContainer[item].Active = false;
				}
			}
			group.allowSwitchOff = false;

			// If the requested tab has no skills, the first visible tab is used. If no tab is
			// visible, tab 0 is shown and switched on so a tab is still selected.
			if (!isTypeSelected)
			{
				if (firstToggle == null)
				{
					mContainer[mTypeList.GetItem(0)].Active = true;
					firstToggle = mContainer[mTypeList.GetItem(0)].Toggle;
				}
				firstToggle.isOn = true;
			}

			// This runs after the tab switch, so the detail area starts hidden whatever that
			// switch showed.
			mContainer["root/bg/InfoRoot"].Active = false;
		}
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
        SearchBar.Reset();
	}

	public void InitTypeToggles()
	{
		// Tab index i is the skill type. A type with no entry in SkillTypeInfoMap gets an empty
		// label.
		for (int i = 0; i < 8; i++)
		{
			// A copy of i, so each closure keeps its own type.
			int type = i;
			var holder = mContainer[mTypeList.InstantiateItem()];
			string nameStr = string.Empty;
			if (MartialSkillModel.Instance.mGameData.SkillTypeInfoMap.TryGetValue(type, out var skillTypeInfo))
			{
				nameStr = LocalizationManager.Instance.GetText(skillTypeInfo.NameID);
			}
			holder["Name"].TextMeshProUGUI.text = nameStr;
			holder.SetToggleOnValueChanged(delegate (bool isOn) {
				if (isOn)
				{
					mType = type;
					// The defence filter is off for type 0 and dodge skills. The single-type filter
					// exists only for swords, and both filters reset when the tab changes.
					FilterToggle.interactable = mType != (int)MartialSkillType.Dodge && mType != 0;
					FilterToggle.SetIsOnWithoutNotify(false);
					FilterToggle2.interactable = mType == (int)MartialSkillType.Sword;
					FilterToggle2.SetIsOnWithoutNotify(false);
					UpdateCurMartialList();
				}
			});
		}
	}

	/// <summary>
	/// For non-sword tabs, the defence filter drops skills with no defence effects, then only
	/// skills of the current type are kept. Sword tabs also drop skills with more than one type
	/// when FilterToggle2 is on.
	/// </summary>
	private void UpdateCurMartialList()
	{
		using (ListPool<MartialSkillInfo>.Block(out List<MartialSkillInfo> martialList))
		{
			if (mType != (int)MartialSkillType.Sword)
			{
				for (var i = 0; i < Arg.MartialIDList.Count; i++)
				{
					string martialID = Arg.MartialIDList[i];
					MartialSkillInfo martialSkillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
					if (FilterToggle.isOn && (martialSkillInfo.DefenceEffectList == null || martialSkillInfo.DefenceEffectList.Count == 0))
						continue;

					if (martialSkillInfo.TypeList.Contains(mType))
						martialList.Add(martialSkillInfo);
				}
			}
			else
			{
				for (var i = 0; i < Arg.MartialIDList.Count; i++)
				{
					string martialID = Arg.MartialIDList[i];
					MartialSkillInfo martialSkillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
					if (FilterToggle2.isOn && martialSkillInfo.TypeList.Count > 1)
						continue;

					if (FilterToggle.isOn && (martialSkillInfo.DefenceEffectList == null || martialSkillInfo.DefenceEffectList.Count == 0))
						continue;

					if (!martialSkillInfo.TypeList.Contains(mType))
						continue;

                    martialList.Add(martialSkillInfo);
				}
			}
			// Sorted by Grade ascending, then by ID. The first row is then selected.
			martialList.Sort(MartialSkillSortByGrade);
            SearchBar.SetDataList(martialList, true);
            mMartialSkillList.SelectItem(0);
		}
	}

    /// <summary>
    /// The index sets the alternating colour and the list selection. The checkmark comes from
    /// SelectedMartialID, so a rebuilt row keeps its mark. The character must own this skill,
    /// because its rank and level come from the character's skill data.
    /// </summary>
    private void InitItem(int index, TransformContainer container, MartialSkillInfo martialInfo)
    {
		Character chr = CharacterModel.Instance.GetChrByID(Arg.ChrID);
		MartialSkillData martialData = chr.GetMartialSkillDataByID(martialInfo.ID);
		MartialSkillRankData rankInfo = MartialSkillModel.Instance.GetSkillRankData(martialData.Rank);
		container["Name"].TextMeshProUGUI.text = martialInfo.GetColorName();
		container["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", rankInfo.GetName(), martialData.Lvl.ToString());

		container["checkmark"].Image.enabled = (SelectedMartialID == martialInfo.ID);
		container.Image.color = m_ItemColors[index % 2];

		// Clears every row's checkmark before marking this one, so only one row is marked at a
		// time.
		container.SetButtonOnClick(delegate () {
			SelectedMartialID = martialInfo.ID;
			ShowMartialInfo(martialInfo);

			HideMartialListCheckMark();
			container["checkmark"].Image.enabled = true;
			mMartialSkillList.SelectItem(index, false);
		});
    }

	private bool CompareItem(MartialSkillInfo martialInfo, string[] keywords)
	{
		string name = martialInfo.GetName();
		return name.ContainsAnyFilter(keywords);
    }

	private void HideMartialListCheckMark()
	{
		for (int i = 0; i < mMartialSkillList.Count; i++)
		{
			TransformContainer itemContainer = mContainer[mMartialSkillList.GetItemInList(i)];
			itemContainer["checkmark"].Image.enabled = false;
		}
	}

	private void OnMartialItemSelected(int index)
	{
		var item = mMartialSkillList.GetItem(index);
		if (item != null)
		{
			mContainer[item].Button.onClick.Invoke();
		}
	}

	private void ShowMartialInfo(MartialSkillInfo martialInfo)
	{
		mContainer["root/bg/InfoRoot"].Active = true;

		MartialDetailUI.ShowInfo(Arg.ChrID, martialInfo);
	}

	private void OnOKBtn()
	{
		Arg.Callback.Invoke(SelectedMartialID);
		UIManager.Instance.Close(this);
	}

	private int MartialSkillSortByGrade(MartialSkillInfo martialInfo1, MartialSkillInfo martialInfo2)
	{
		if (martialInfo1.Grade != martialInfo2.Grade)
		{
			return martialInfo1.Grade.CompareTo(martialInfo2.Grade);
		}
		else
		{
			return martialInfo1.ID.CompareTo(martialInfo2.ID);
		}
	}

	/// <summary>
	/// Confirms only when details are shown and the OK button is visible, which means a skill has
	/// been picked in selectable mode.
	/// </summary>
	public override void OnConfirm()
	{
		if (mContainer["root/bg/InfoRoot"].Active && mContainer["root/bg/InfoRoot/ButtonRoot"].Active)
			OnOKBtn();
	}

	/// <summary>
	/// Collects the visible tabs in order and turns on the one after the current tab, wrapping
	/// around. With visible tabs [0,2,5] and 5 on, tab 0 turns on.
	/// </summary>
	private void SwitchToNextTab()
	{
		using (ListPool<Toggle>.Block(out var typeToggles))
		{
			for (int i = 0; i < mTypeList.Count; i++)
			{
				var container = mContainer[mTypeList.GetItem(i)];
				if (container.transform.gameObject.activeSelf)
					typeToggles.Add(container.Toggle);
			}
			for (int i = 0; i < typeToggles.Count; i++)
			{
				if (typeToggles[i].isOn)
				{
					if (i == typeToggles.Count - 1)
						typeToggles[0].isOn = true;
					else
						typeToggles[i + 1].isOn = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same as SwitchToNextTab but moves backwards, so from the first visible tab it wraps to the
	/// last.
	/// </summary>
	private void SwitchToPreviousTab()
	{
		using (ListPool<Toggle>.Block(out var typeToggles))
		{
			for (int i = 0; i < mTypeList.Count; i++)
			{
				var container = mContainer[mTypeList.GetItem(i)];
				if (container.transform.gameObject.activeSelf)
					typeToggles.Add(container.Toggle);
			}
			for (int i = 0; i < typeToggles.Count; i++)
			{
				if (typeToggles[i].isOn)
				{
					if (i > 0)
						typeToggles[i - 1].isOn = true;
					else
						typeToggles[typeToggles.Count - 1].isOn = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Keys work only while the panel is open, not covered and no input field has focus. W and S
	/// move between rows, and A and D switch tabs.
	/// </summary>
	private void Update()
	{
		if (!isOpen)
			return;

		if (!UIManager.Instance.IsCovered(this, out var panelBase))
			if (Input.anyKeyDown && !UIManager.Instance.IsFocusOnInputField())
			{
				if (Input.GetKeyDown(KeyCode.S))
				{
					mMartialSkillList.SwitchToNextItem();
				}
				else if (Input.GetKeyDown(KeyCode.W))
				{
					mMartialSkillList.SwitchToPreviousItem();
				}
				else if (Input.GetKeyDown(KeyCode.A))
				{
					SwitchToPreviousTab();
				}
				else if (Input.GetKeyDown(KeyCode.D))
				{
					SwitchToNextTab();
				}
			}
	}
}
