/*
 * Tooltip that compares two characters' feelings for each other. Show expects args[0] to be the
 * viewing character's ChrSocialData and args[1] the hovered character's. It fills in the hovered
 * character's name and title, its current location, and impression and hatred in both directions,
 * each labelled with the other character's name.
 */
using TMPro;

public class PanelSocialTooltip : PanelBase
{
    public TextMeshProUGUI PositionText;
    public TextMeshProUGUI TargetFavorText;
    public TextMeshProUGUI TargetHatredText;
    public TextMeshProUGUI ChrNameText;
    public TextMeshProUGUI SelfFavorText;
    public TextMeshProUGUI SelfHatredText;
    public TextMeshProUGUI SelfFavorName;
    public TextMeshProUGUI SelfHatredName;
    public TextMeshProUGUI TargetFavorName;
    public TextMeshProUGUI TargetHatredName;

    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        ChrSocialData selfData = args[0] as ChrSocialData;
        ChrSocialData targetData = args[1] as ChrSocialData;

        var selfChar = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(selfData.ChrID);
        var targetChar = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(targetData.ChrID);

        MapEntityData locationData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(targetChar.ID);

        //姓名
        string title = targetChar.GetTitle();
        // The title goes before the name, separated by a space, only when it isn't empty.
        if (title.Length > 0)
        {
            ChrNameText.text = Singleton<LocalizationManager>.Instance.Format("{0} {1}", title, targetChar.GetName());
        }
        else
        {
            ChrNameText.text = targetChar.GetName();
        }

        //位置
        if (locationData != null && locationData.State != EntityState.Hide
            && locationData.State != EntityState.Dead && locationData.LocationID != "_hidden")
        {
            // Reached only when an entity exists, is neither hidden nor dead, and its LocationID
            // isn't "_hidden"; otherwise the unknown-position text is shown. An empty region name
            // leaves just the map name.
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationData.LocationID);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationData.LocationID, locationData.RegionID);

            string regionName = regionInfo.GetName();
            if (regionName.Length > 0)
            {
                PositionText.text = Singleton<LocalizationManager>.Instance.Format("{0}{1}", mapInfo.GetName(), regionInfo.GetName());
            }
            else
            {
                PositionText.text = mapInfo.GetName();
            }
        }
        else
        {
            PositionText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.UnknownPos);
        }
        SelfFavorName.text = Singleton<LocalizationManager>.Instance.Format("对{0}的好感：", targetChar.GetName());
        SelfHatredName.text = Singleton<LocalizationManager>.Instance.Format("对{0}的仇恨：", targetChar.GetName());

        // Impression is divided by 1000 with integer division, so 45999 shows as 45%; hatred is
        // shown as stored.
        SelfFavorText.SetText("{0}%", selfData.GetImpression(targetChar.ID) / 1000);
        SelfHatredText.SetText("{0}%", selfData.GetHatred(targetChar.ID));

        TargetFavorName.text = Singleton<LocalizationManager>.Instance.Format("对{0}的好感：", selfChar.GetName());
        TargetHatredName.text = Singleton<LocalizationManager>.Instance.Format("对{0}的仇恨：", selfChar.GetName());

        // Mirrors the lines above: the hovered character's feelings toward the viewing character,
        // converted the same way.
        TargetFavorText.SetText("{0}%", targetData.GetImpression(selfChar.ID) / 1000);
        TargetHatredText.SetText("{0}%", targetData.GetHatred(selfChar.ID));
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

}
