/*
 * Shows a read-only summary of a character setting: its description, additional properties,
 * knowledge skills, banned jobs, martial skills, equipment and source mod. Show reads the
 * character from args[0] and the setting from args[1], while Refresh reads the setting from
 * args[2]. Both then redraw every section through ShowInfo. Each section hides its list when its
 * data is null, and otherwise clears the list and instantiates a row per entry.
 */
using Custom;
using Custom.Distribution;
using TMPro;
using UnityEngine;

#pragma warning disable 0169

public class PanelChrSettingInfo : PanelBase
{
	private CharacterSetting mChrSetting;

	public ItemList InfoList;

	public ItemList SkillList;

	public ItemList MartialList;

	public ItemList EquipList;

	public ItemList BanWorkList;

	public TextMeshProUGUI ModNameText;

	/// <summary>
	/// May be null, and then the description is shown without placeholder substitution.
	/// </summary>
	private Character m_chr;

	public override void Init(params object[] args)
	{
		InfoList.Init(null);
		SkillList.Init(null);
		MartialList.Init(null);
		EquipList.Init(null);
		BanWorkList.Init(null);
	}

	public override void UnInit()
	{
	}

	public override void Show(params object[] args)
	{
		m_chr = (args[0] as Character);
		mChrSetting = (args[1] as CharacterSetting);
		ShowInfo();
	}

	public override void Refresh(params object[] args)
	{
		m_chr = (args[0] as Character);
		// The setting comes from the third argument here, not the second as in Show, so Refresh
		// callers use a different argument layout.
		mChrSetting = (args[2] as CharacterSetting);
		ShowInfo();
	}

	public override void Hide()
	{
	}

	public void ShowInfo()
	{
		// The PLAYER and IT placeholders are replaced only when a character was passed.
		if (m_chr != null)
		{
			System.Text.StringBuilder stringBuilder = Util.GetStringBuilder();
			stringBuilder.Append(mChrSetting.GetDesc());
			stringBuilder.ReplaceParam("PLAYER", m_chr.GetName());
			stringBuilder.ReplaceParam("IT", m_chr.GetPersonalPronoun());
			mContainer["Root/DescRoot/Desc"].TextMeshProUGUI.SetText(stringBuilder);
			Util.RecycleStringBuiler(stringBuilder);
		}
		else
		{
			mContainer["Root/DescRoot/Desc"].TextMeshProUGUI.SetText(mChrSetting.GetDesc());
		}
		UpdateProperties();
		UpdateSkills();
		UpdateMartialSkills();
		UpdateEquips();
		if (mChrSetting.ModID != 0)
		{
			ModInfo modInfo = ModManager.GetModInfo(mChrSetting.ModID);
			string param = ((modInfo != null) ? modInfo.GetName() : Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
			ModNameText.text = Singleton<LocalizationManager>.Instance.FormatTextID("1938", param);
			mContainer["ModName"].Active = true;
		}
		else
		{
			mContainer["ModName"].Active = false;
		}
	}

	public void UpdateProperties()
	{
		if (mChrSetting.Properties != null)
		{
			InfoList.gameObject.SetActive(true);
			InfoList.Clear(true);
			foreach (AdditionalProperty property in mChrSetting.Properties)
			{
				TransformContainer transformContainer = mContainer[InfoList.InstantiateItem(-1, false)];
				transformContainer.TextMeshProUGUI.text = property.GetDetail();
				transformContainer.Active = true;
			}
		}
		else
		{
			InfoList.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Besides knowledge skills, this also fills the banned jobs list.
	/// </summary>
	public void UpdateSkills()
	{
		if (mChrSetting.KnowledgeMap != null)
		{
			SkillList.gameObject.SetActive(true);
			SkillList.Clear(true);
			foreach (var item in mChrSetting.KnowledgeMap)
			{
				TransformContainer transformContainer = mContainer[SkillList.InstantiateItem(-1, false)];
				KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(item.Key);
				// Positive values get an explicit plus sign and one color tag. Zero and negative
				// values use the other tag, and negatives keep the minus sign from ToString.
				if (item.Value > 0)
				{
					transformContainer.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("<color=#A8E283>{0} +{1}</color>", knowledgeInfoByID.GetName(), item.Value.ToString()));
				}
				else
				{
					transformContainer.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("<color=#F03232>{0} {1}</color>", knowledgeInfoByID.GetName(), item.Value.ToString()));
				}
				transformContainer.Active = true;
			}
		}
		else
		{
			SkillList.gameObject.SetActive(false);
		}
		// Each banned job id is shown by the localized name of its dispatch info.
		if (mChrSetting.BanJobs != null)
		{
			BanWorkList.gameObject.SetActive(true);
			BanWorkList.Clear(true);
			foreach (int banJob in mChrSetting.BanJobs)
			{
				DispatchInfo dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo(banJob);
				TransformContainer transformContainer2 = mContainer[BanWorkList.InstantiateItem(-1, false)];
				transformContainer2.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(dispatchInfo.nameID);
				transformContainer2.Active = true;
			}
		}
		else
		{
			BanWorkList.gameObject.SetActive(false);
		}
	}

	public void UpdateMartialSkills()
	{
		// Unlike the other sections, this list is also hidden when the map is empty.
		if (mChrSetting.MartialSkillMap != null && mChrSetting.MartialSkillMap.Count > 0)
		{
			MartialList.gameObject.SetActive(true);
			MartialList.Clear(true);
			foreach (var item in mChrSetting.MartialSkillMap)
			{
				string key = item.Key;
				TransformContainer transformContainer = mContainer[MartialList.InstantiateItem(-1, false)];
				MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(key);
				transformContainer["Name"].TextMeshProUGUI.text = skillInfoByID.GetColorName();
				transformContainer["Value"].TextMeshProUGUI.SetText("{0}", item.Value);
				transformContainer.Active = true;
			}
		}
		else
		{
			MartialList.gameObject.SetActive(false);
		}
	}

	public void UpdateEquips()
	{
		// Entries whose item info is not found are skipped, so the list can have fewer rows than
		// the map has entries, or none at all.
		if (mChrSetting.EquipMap != null)
		{
			EquipList.gameObject.SetActive(true);
			EquipList.Clear(true);
			foreach (var item in mChrSetting.EquipMap)
			{
				EquipmentPositionInfo equipmentPositionInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentPositionInfo(item.Key);
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.Value.InfoID, out var info))
				{
					TransformContainer transformContainer = mContainer[EquipList.InstantiateItem(-1, false)];
					transformContainer["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(equipmentPositionInfo.NameID);
					transformContainer["Value"].TextMeshProUGUI.text = info.GetText("Name");
					transformContainer.Active = true;
				}
			}
		}
		else
		{
			EquipList.gameObject.SetActive(false);
		}
	}
}
