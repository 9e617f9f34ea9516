/*
 * Fills a characteristic detail panel with the description, one line per additional property, the
 * liked and hated item subtypes and the source mod. Show reads an optional Character from args[0]
 * and the Characteristic from args[1]. Init must have bound InfoList first.
 */
using Custom;
using Custom.Distribution;
using TMPro;
using UnityEngine;

#pragma warning disable 0169

public class PanelCharacteristicDetail : PanelBase
{
	private Character m_character;

	private Characteristic mCharacteristic;

	private ItemList InfoList;

	public GameObject LikeRoot;

	public GameObject HateRoot;

	public TextMeshProUGUI LikeText;

	public TextMeshProUGUI HateText;

	public TextMeshProUGUI ModNameText;

	public override void Init(params object[] args)
	{
		InfoList = mContainer["InfoRoot"].ItemList;
		InfoList.Init(null);
	}

	public override void Show(params object[] args)
	{
		// A missing or non-Character first argument becomes null, and then the ENTITY placeholder
		// is left in the text.
		m_character = (args[0] as Character);
		mCharacteristic = (args[1] as Characteristic);
		ShowInfo();
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
	}

	public override void UnInit()
	{
	}

	public void ShowInfo()
	{
		System.Text.StringBuilder stringBuilder = Util.GetStringBuilder();
		stringBuilder.Append(mCharacteristic.Desc);
		if (m_character != null)
		{
			stringBuilder.ReplaceParam("ENTITY", m_character.GetName());
		}
		mContainer["Root/DescRoot/Desc"].TextMeshProUGUI.SetText(stringBuilder);
		// The pooled builder is returned only after SetText has used it.
		Util.RecycleStringBuiler(stringBuilder);
		// A null Properties list hides the section; otherwise the rows are cleared and rebuilt on
		// every show.
		if (mCharacteristic.Properties != null)
		{
			InfoList.gameObject.SetActive(true);
			InfoList.Clear(true);
			foreach (AdditionalProperty property in mCharacteristic.Properties)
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
		// -1 means no liked subtype and hides the row; an unknown subtype leaves the text null.
		if (mCharacteristic.FavorItemType != -1)
		{
			LikeRoot.SetActive(true);
			LikeText.text = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(mCharacteristic.FavorItemType)?.GetName();
		}
		else
		{
			LikeRoot.SetActive(false);
		}
		if (mCharacteristic.HateItemType != -1)
		{
			HateRoot.SetActive(true);
			HateText.text = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(mCharacteristic.HateItemType)?.GetName();
		}
		else
		{
			HateRoot.SetActive(false);
		}
		// A ModID of 0 means no mod, and the label is hidden. A mod id with no info shows the
		// localized Unknown text inside the formatted line.
		if (mCharacteristic.ModID != 0)
		{
			ModInfo modInfo = ModManager.GetModInfo(mCharacteristic.ModID);
			string param = ((modInfo != null) ? modInfo.GetName() : Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
			ModNameText.text = Singleton<LocalizationManager>.Instance.FormatTextID("1938", param);
			mContainer["ModName"].Active = true;
		}
		else
		{
			mContainer["ModName"].Active = false;
		}
	}
}
