/*
 * Runs the betting dialog. Init builds one toggle row per prize type and wires the amount slider
 * and the two buttons. Show reads the callback from args[0], fills in the first-prize text for the
 * entity being interacted with, and selects the first prize row. The slider value is turned into a
 * whole number of slider steps times 50. OnConfirm either reports that there is not enough money
 * or passes the chosen bet type and amount to the callback and closes the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelGamble : PanelBase
{
	private ItemList mPrizeList;
	private Action<int, int> mCallback;
	public Slider AmountSlider;
	public TMPro.TextMeshProUGUI AmounText;
	/// <summary>
	/// Prize type of the most recently selected row; Show selects the first row, so this field
	/// starts at that row's type.
	/// </summary>
	private int mBetType;

	public override void Init(params object[] args)
	{
		mPrizeList = mContainer["PrizeList"].ItemList;

		AmountSlider.onValueChanged.AddListener(OnSliderValueChanged);
		mContainer["BetBtn"].SetButtonOnClick(OnConfirm);
		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
		InitPrizeList();
		AmountSlider.SetValueWithoutNotify(1);
	}

	public override void UnInit() { }

	public override void Show(params object[] args)
	{
		// Runs the slider listener for the current value so the amount text and its colour match
		// the player's current money.
		AmountSlider.onValueChanged.Invoke(AmountSlider.value);
		mCallback = (Action<int, int>)args[0];
		int[] numbers = SingletonMonoBehaviour<GambleModel>.Instance.GetFirstPrizeNumbers(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);
		string number1 = Singleton<LocalizationManager>.Instance.GetChineseNumber(numbers[0]);
		string number2 = Singleton<LocalizationManager>.Instance.GetChineseNumber(numbers[1]);
		mContainer["FirstPrize"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID("224", number1, number2);
		mContainer[mPrizeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
		// The toggle was set without notifying, so its listener is invoked here to store the first
		// row's type in mBetType.
		mContainer[mPrizeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
	}

	public override void Refresh(params object[] args) { }

	public override void Hide()
	{
		mCallback = null;
	}

	public void InitPrizeList()
	{
		mPrizeList.Init(null);
		for (PrizeType type = PrizeType.TouCai; (int)type < 4; type++)
		{
			// Copied into a local because a C# for loop shares one variable across iterations. A
			// lambda that captured type would see the value left after the loop ends.
			int localType = (int)type;
			Transform itemTrans = mPrizeList.InstantiateItem(-1, true);
			TransformContainer component = mContainer[itemTrans];
			OddsInfo oddsInfo = SingletonMonoBehaviour<GambleModel>.Instance.GetOdds(localType);
			string name = Singleton<LocalizationManager>.Instance.GetText(oddsInfo.NameID);
			string desc = Singleton<LocalizationManager>.Instance.GetText(oddsInfo.DescID);
			component["Desc"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}：{1}", name, desc);
			component["Odds"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID("246", Singleton<LocalizationManager>.Instance.GetChineseNumber(oddsInfo.Odds));
			component.SetToggleOnValueChanged((bool isOn) => { OnSelectPrize(localType); });
		}
	}

	public void OnSelectPrize(int type)
	{
		mBetType = type;
	}

	private void OnSliderValueChanged(float value)
	{
		// The float is truncated before the multiply, so a value of 3.7 gives 3 * 50 = 150.
		int currency = (int)value * 50;
		if (currency <= SingletonMonoBehaviour<ItemModel>.Instance.GetMoney())
		{
			AmounText.SetText("{0}银钱", currency);
		}
		else
		{
			AmounText.SetText("<color=#ff0000>{0}</color>银钱", currency);
		}
	}

	public override void OnConfirm()
	{
		int money = (int)AmountSlider.value * 50;
		if (money > SingletonMonoBehaviour<ItemModel>.Instance.GetMoney())
		{
			string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NotEnoughMoneyAtTravel, money.ToString());
			SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
		}
		else
		{
			// Reached only when the amount fits the player's money. Show must have set mCallback
			// before this runs.
			mCallback(mBetType, money);
			SingletonMonoBehaviour<UIManager>.Instance.Close(this);
		}
	}
}
