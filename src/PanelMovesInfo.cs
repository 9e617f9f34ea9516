/*
 * Fills a move detail panel for one martial move of a battle entity. Show receives the entity, the
 * MartialSkillInfo and the MartialMoveInfo as its first three arguments and rebuilds everything
 * through the private Show. That method sets the name and its lock colour from the character's
 * chokepoint, the MP, SP and CD costs, the description lines, visible child moves with their own
 * descriptions, and the cast area texts. Refresh repeats Show with new arguments, and Hide drops
 * the three references.
 */
using Custom;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelMovesInfo : PanelBase
{
    /// <summary>
    /// Its Chr may be null, in which case the chokepoint falls back to 0.
    /// </summary>
    private BattleEntity Entity;
    private MartialSkillInfo mMartialInfo;
    private MartialMoveInfo mMovesInfo;

    /// <summary>
    /// Shared item source for the extra description lines of both the main move and its child
    /// moves.
    /// </summary>
    public ItemList TextList;
    public ItemList SubMoveList;

    public TextMeshProUGUI MartialNameText;
    public TextMeshProUGUI MoveNameText;

    public TextMeshProUGUI MPText;
    public TextMeshProUGUI SPText;
    public TextMeshProUGUI CDText;

    public TextMeshProUGUI TargetText;
    public TextMeshProUGUI AreaText;
    public TextMeshProUGUI DistanceText;

    public TextMeshProUGUI DescText;

    [SerializeField]
    private Color m_NameNormalColor;
    [SerializeField]
    private Color m_NameLockedColor;

    public override void Init(params object[] args)
    {
        TextList.Init();
        SubMoveList.Init();
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        this.Entity = args[0] as BattleEntity;
        this.mMartialInfo = args[1] as MartialSkillInfo;
        this.mMovesInfo = args[2] as MartialMoveInfo;
        Show();

    }

    public override void Refresh(params object[] args)
    {
        Show(args);
    }


    public override void Hide()
    {
        this.Entity = null;
        this.mMartialInfo = null;
        this.mMovesInfo = null;
    }

    private void Show()
    {
        TextList.Clear();
        SubMoveList.Clear();

        // Example: Chokepoint 2 against RequiredChoke 3 locks the name colour and shows the
        // required value; a missing skill entry counts as 0.
        var requireChoke = 0;
        var martialSkillData = this.Entity.Chr?.GetMartialSkillDataByID(mMartialInfo.ID);
        if(martialSkillData != null)
        {
            requireChoke = martialSkillData.Chokepoint;
        }

        // Language entries are keyed by the move ID written as text.
        var martialMoveLanguageData = this.mMartialInfo.GetLanguageData()[this.mMovesInfo.ID.ToString()];
        MartialNameText.text = mMartialInfo.GetColorName();
        MoveNameText.text = TextFormater.StripColorTags(martialMoveLanguageData.GetText("Name"));

        if (requireChoke >= this.mMovesInfo.RequiredChoke)
        {
            mContainer["RequireChokeText"].Active = false;
            MoveNameText.color = m_NameNormalColor;
        }
        else
        {
            this.mContainer["RequireChokeText"].TextMeshProUGUI.SetText(LocalizationManager.Instance.GetText("767"), this.mMovesInfo.RequiredChoke);
            this.mContainer["RequireChokeText"].Active = true;
            MoveNameText.color = m_NameLockedColor;
        }

        // The MP cost comes from the entity, while SP and CD come straight from the move's
        // properties. MP or SP of zero or less shows the None text, but CD is always printed.
        var mpCost = this.Entity.GetFinalMPCost(mMartialInfo.ID, mMovesInfo);
        if (mpCost > 0)
            MPText.SetText("{0}", mpCost);
        else
            MPText.text = LocalizationManager.Instance.GetText(ConstText.NoneText);

        var spCost = this.mMovesInfo.GetProperty(MartialMoveProperty.SPCost);
        if (spCost > 0)
            SPText.SetText("{0}", spCost);
        else
            SPText.text = LocalizationManager.Instance.GetText(ConstText.NoneText);

        var cdCost = this.mMovesInfo.GetProperty(MartialMoveProperty.CDTime);
        CDText.SetText("{0}", cdCost);

        // The first description line goes to DescText and the rest go into TextRoot, which is
        // shown only when there is more than one line.
        using (ListPool<string>.Block(out var descList))
        {
            mMovesInfo.GetActiveDesc(mMartialInfo, Entity.Chr, descList);
            DescText.text = descList[0];
            this.mContainer["TextRoot"].Active = descList.Count > 1;
            for (var i = 1; i < descList.Count; i++)
            {
                var mContainer = this.mContainer[TextList.InstantiateItem(-1)];
                mContainer.transform.SetParent(this.mContainer["TextRoot"].transform);
                mContainer.TextMeshProUGUI.text = descList[i];
            }
            bool flag = false;
            if(mMovesInfo.ChildMoveList != null && mMovesInfo.ChildMoveList.Count > 0)
            {
                foreach(var childInfo in mMovesInfo.ChildMoveList)
                {
                    var subMoveInfo = mMartialInfo.GetMoveInfo(childInfo.ID);
                    // Children missing from the skill or with Show false are skipped, and flag
                    // stays false unless at least one child is listed.
                    if (subMoveInfo == null || !childInfo.Show)
                        continue;

                    flag = true;
                    // descList is reused: it is cleared for each child before that child's
                    // description fills it.
                    descList.Clear();

                    var mContainer = this.mContainer[SubMoveList.InstantiateItem(-1)];
                    subMoveInfo.GetActiveDesc(mMartialInfo, Entity.Chr, descList);

                    var languageData = this.mMartialInfo.GetLanguageData()[subMoveInfo.ID.ToString()];

                    mContainer["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("<color=#00ffff>{0}</color>", languageData.GetText("Name"));
                    mContainer["Desc"].TextMeshProUGUI.text = descList[0];
                    for (var i = 1; i < descList.Count; i++)
                    {
                        var mContainer1 = this.mContainer[TextList.InstantiateItem(-1)];
                        // Extra lines are reparented under the child's own item, not TextRoot.
                        mContainer1.transform.SetParent(mContainer.transform);
                        mContainer1.TextMeshProUGUI.text = descList[i];
                    }
                }
            }
            SubMoveList.gameObject.SetActive(flag);
        }

        mContainer["UseOnceText"].Active = mMovesInfo.UseOnce;
        // The move writes its own target, area and distance texts into the three fields.
        mMovesInfo.SetCastAreaTexts(TargetText, AreaText, DistanceText);
    }

}
