/*
 * Lets the user pick a region template filtered by type and reports the chosen template ID through
 * a callback. Init builds the thirteen type tabs once, and Show stores the callback and rebuilds
 * the template list and tab marks for the current type. Clicking a template passes its ID and
 * closes the panel, while OK passes null and closes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelCreateRegion : PanelBase
{
	private Action<string> mCallback;
	private RegionTemplateType mCurType = RegionTemplateType.Default;
	public ItemList TemplateItemList;
	public ItemList TypeItemList;

	public override void Init(params object[] args)
	{
		TypeItemList.Init();
		TemplateItemList.Init();

		mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

		InitTypeList();
	}

	public override void Show(params object[] args)
	{
		// The first argument must be an Action<string>, because every selection path invokes
		// mCallback.
		mCallback = args[0] as Action<string>;

		UpdateTemplateList();
		UpdateMark();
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

	private void InitTypeList()
	{
		for (var i = RegionTemplateType.Default; (int)i < 13; i++)
		{
			// Copies the loop variable so each tab's click handler keeps its own type.
			var curType = i;
			var trans = TypeItemList.InstantiateItem();
			var container = mContainer[trans];
			container["Name"].TextMeshProUGUI.SetText(i.ToChinese());
			container.SetButtonOnClick(() =>
			{
				mCurType = curType;
				UpdateTemplateList();
				UpdateMark();
			});
		}
	}

	private void UpdateMark()
	{
		for (var i = RegionTemplateType.Default; (int)i < 13; i++)
		{
			// Finds each tab by the type's integer value used as the item index.
			var container = mContainer[TypeItemList.GetItem((int)i)];
			container["mark"].Active = mCurType == i;
		}
	}

	private void UpdateTemplateList()
	{
		var templates = MapModel.Instance.GetRegionTemplateMap();
		// Clears the list first so that switching type replaces the entries instead of adding to
		// them.
		TemplateItemList.Clear();

		foreach (var kv in templates)
		{
			var templateID = kv.Key;
			var template = kv.Value;
			// Templates with no types show only under Default. One typed with two types appears
			// under both of those types and not under Default, unless Default is among them.
			if ((template.Type == null || template.Type.Count == 0) && mCurType == RegionTemplateType.Default ||
			    template.Type != null && template.Type.Contains(mCurType))
			{
				var trans = TemplateItemList.InstantiateItem();
				var container = mContainer[trans];
				container["ID"].TextMeshProUGUI.text = templateID;
				container["Name"].TextMeshProUGUI.text = template.Name;
				container["Desc"].TextMeshProUGUI.text = template.Desc;

				container.SetButtonOnClick(() =>
				{
					mCallback(templateID);
					UIManager.Instance.Close(this);
				});
			}
		}
	}

	public override void OnConfirm()
	{
		mCallback(null);
		UIManager.Instance.Close(this);
	}
}
