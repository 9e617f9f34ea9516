/*
 * Hands a character's social-contact view to a PanelSocialDetail: Init, UnInit and Hide pass
 * through to it, and each UpdateUI fetches the character's social data, keeps it in mSocialData
 * and shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CharacterUIContactPanel : CharacterUISubPanel
{
    public PanelSocialDetail mPanelSocialDetail;

    private ChrSocialData mSocialData;

    public override void Init(TransformContainer container, PanelBase parentPanel)
    {
        base.Init(container, parentPanel);

        mPanelSocialDetail.Init(Container);
    }
    public override void UnInit()
    {
        mPanelSocialDetail.UnInit();
    }

    public override void Hide()
    {
        base.Hide();
        mPanelSocialDetail.Hide();
    }

    public override void UpdateUI(Character character)
    {
        base.UpdateUI(character);
        mSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(Chr.ID);
        mPanelSocialDetail.Show(Chr.ID, mSocialData);
    }
}
