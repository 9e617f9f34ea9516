/*
 * Shows one injury of a character: its name, description, progress and level, status, treatment
 * effect, estimated recovery time, and one row per positive effect factor. Show stores the
 * Character and InjuryData and calls ShowDetail to fill everything. While the panel is open,
 * Update calls ShowDetail again about once a second so the values follow the live data. Hide drops
 * both references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 伤势详情
/// </summary>
public class PanelInjuryDetail : PanelBase
{
    public ItemList InfoList;

    public InjuryData mInjuryData;
    private Character mChr;

    public TMPro.TextMeshProUGUI ProgressText;
    public TMPro.TextMeshProUGUI StatusText;
    public TMPro.TextMeshProUGUI TreatEffectText;
    public TMPro.TextMeshProUGUI RecoverTimeText;
    public TMPro.TextMeshProUGUI NameText;
    public TMPro.TextMeshProUGUI DescText;
    
    public override void Init(params object[] args)
    {
        // No item callback is given, so ShowDetail fills each row itself right after creating it.
        InfoList.Init(null);
    }

    public override void UnInit()
    {
        
    }

    public override void Show(params object[] args)
    {
        mChr = args[0] as Character;
        mInjuryData = args[1] as InjuryData;
        ShowDetail();
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        mInjuryData = null;
        mChr = null;
    }

    private void ShowDetail()
    {
        // The list is cleared first so each refresh rebuilds the rows instead of stacking them.
        InfoList.Clear();
        var info = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(mInjuryData.ID);

        NameText.text = info?.GetName();
        DescText.text = info?.GetDesc();
        var progress = mInjuryData.Progress;
        // Progress is divided by 1000 and rounded up for display, so 45500 shows as 46%.
        string progressText = Singleton<LocalizationManager>.Instance.Format("{0}%({1})", Mathf.CeilToInt(mInjuryData.Progress/1000f).ToString(), mInjuryData.GetLevelText());
        ProgressText.SetText(progressText);
        StatusText.text = mInjuryData.GetStatusText();
        TreatEffectText.SetText("{0}%", mInjuryData.TreatEffect);
        var recoverSpeed = this.mChr.GetInjuryRecoverSpeed(mInjuryData);
        // The estimate is progress divided by speed divided by 15, rounded up. Progress 30000 at
        // speed 100 gives 20. A non-positive speed skips the division and shows the red text
        // instead.
        if (recoverSpeed > 0)
        {
            var time = Mathf.CeilToInt((float)progress / recoverSpeed / 15f);
            RecoverTimeText.SetText("约{0}刻", time);
        }
        else
        {
            RecoverTimeText.text = "<color=#F03232>无法恢复</color>";
        }

        Dictionary<int,int> effectValues = mInjuryData.GetEffectValues();
        if (info.FactorMap != null)
        {
            foreach (var item in info.FactorMap)
            {
                // Factors with zero or negative weight get no row.
                if (item.Value <= 0)
                    continue;
                // Each new row is looked up through the panel container to reach its Name and
                // Value children.
                var entry = mContainer[InfoList.InstantiateItem()];
                var factorInfo = SingletonMonoBehaviour<InjuryModel>.Instance.mGameData
                    .InjuryFactorInfoList[item.Key];
                var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(factorInfo.EffectProperty);
                int value = 0;
                // A property with no effect entry shows as 0.
                if (effectValues != null)
                {
                    effectValues.TryGetValue((int)factorInfo.EffectProperty,out value);
                }
                entry["Name"].TextMeshProUGUI.SetText(propertyInfo.GetName() + "：");
                if (factorInfo.IsPercent)
                {
                    entry["Value"].TextMeshProUGUI.SetText("{0}%", value);
                }else
                {
                    // Values that are not percentages are divided by the property's ValueFactor in
                    // integer division, so 1550 with a factor of 100 shows 15.
                    value /= propertyInfo.ValueFactor;
                    entry["Value"].TextMeshProUGUI.SetText("{0}", value);
                }
                
            }
        }
    }

    private float m_time;
    /// <summary>
    /// Time builds up across frames until it reaches one second. Resetting to 0 drops the leftover
    /// fraction, so refreshes come slightly less often than once a second.
    /// </summary>
    private void Update()
    {
        if (isOpen)
        {
            m_time += Time.deltaTime;
            if (m_time >= 1)
            {
                ShowDetail();
                m_time = 0;
            }
        }
    }
}
