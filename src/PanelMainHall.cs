/*
 * Runs a building panel whose content roots cover enrollment candidates, family alliances and
 * research. Init must run first: it fetches the item lists, wires the buttons and tooltips, and
 * creates the portrait item. Show resets the selection state, hands the tab names to
 * PanelBuildingRoot, builds every list and subscribes to model events; Hide removes the same
 * listeners. Toggle callbacks write mSelectedChrID, mSelectedTrans and mSelectedFamilyID, and the
 * enroll, reject, shop and gift buttons act on those fields. While the panel is open, Update polls
 * research progress every frame.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelMainHall : PanelBase
{
    /// <summary>
    /// Display names paired by index with ContentRootTransNames. Show passes both arrays to
    /// PanelBuildingRoot.Init, so they must keep the same length and order.
    /// </summary>
    private readonly string[] ContentRootNames = new string[] { "介绍", "拜师弟子", "江湖势力", "研究" };
    private readonly string[] ContentRootTransNames = new string[] { "SummaryRoot", "EnrollRoot", "FamilyRoot", "ResearchRoot" };
    /// <summary>
    /// Current selection. -1 and null mean nothing is selected. ShowEnrollInfo and ShowFamilyInfo
    /// skip work when the incoming ID equals these values, which is why Show resets them.
    /// </summary>
    private Transform mSelectedTrans = null;
    private int mSelectedChrID = -1;
    private string mSelectedFamilyID = null;

    /// <summary>
    /// Set from Show's first argument. It filters dispatch events and keys the dispatch names shown
    /// on research rows.
    /// </summary>
    private int mBuildingID;
    public ItemList mEnrollList;
    public ItemList mSkillList;
    public ItemList mChrSettingList;
    public ItemList mFamilyList;
    public ItemList mRelationList;
    public ItemList mPropertyList;
    public ItemList mCharacteristicList;
    /// <summary>
    /// Written by both Update and UpdateResearchInfo with the same progress ratio.
    /// </summary>
    public Image ResearchProgressImage;
    public TextMeshProUGUI mEnrollTitleText;
    public TextMeshProUGUI mBasicDescText;
    public TextMeshProUGUI mSelfRelationText;
    public TextMeshProUGUI mReduceRelationText;
    public TextMeshProUGUI mFamilyDescText;
    public TextMeshProUGUI mDemandText;
    public TextMeshProUGUI LeaderText;
    public TextMeshProUGUI MoralText;
    public TextMeshProUGUI OwnFavorText;
    public Transform LeaderPosButtonTrans;
    /// <summary>
    /// Created at the end of Init and disposed in UnInit.
    /// </summary>
    private CharacterImageItem mCharacterImageItem;
    /// <summary>
    /// Its allowSwitchOff flag is switched on and off around the rebuild in ShowFamilyList.
    /// </summary>
    private CustomToggleGroup mFamilyToggleGroup;

    public ItemList mResearchChrItemList;

    private TabGroup mResearchRootTabGroup;

    /// <summary>
    /// Maps a character ID to its row in mResearchChrItemList. It is cleared and refilled together
    /// with that list, so dispatch events can refresh a single row.
    /// </summary>
    private Dictionary<int, TransformContainer> mResearchChrUIMap = new Dictionary<int, TransformContainer>();

    /// <summary>
    /// Fetches each list from mContainer and initializes it, then attaches button, toggle and
    /// tooltip handlers. The handlers read the selection fields at click time rather than capturing
    /// them.
    /// </summary>
    public override void Init(params object[] args)
    {
        mEnrollList = mContainer["EnrollList"].ItemList;
        mEnrollList.Init();

        mSkillList = mContainer["SkillList"].ItemList;
        mSkillList.Init();

        mChrSettingList = mContainer["ChrSettings"].ItemList;
        mChrSettingList.Init();

        mFamilyList = mContainer["FamilyList"].ItemList;
        mFamilyList.Init();

        mFamilyToggleGroup = mContainer["FamilyList"].GetComponent<CustomToggleGroup>();

        mRelationList = mContainer["RelationRoot"].ItemList;
        mRelationList.Init();

        // These two lists are used as already assigned instead of being looked up in mContainer
        // like the others.
        mPropertyList.Init();
        mCharacteristicList.Init();

        mContainer["mark"].ToolTip.Init(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText(ConstText.ReduceRelationTips));

        mContainer["EnrollBtn"].SetButtonOnClick(OnEnrollBtn);
        mContainer["RejectBtn"].SetButtonOnClick(OnRejectBtn);
        mContainer["AllianceShopBtn"].SetButtonOnClick(OnAllianceShopBtn);
        mContainer["AllianceGiftBtn"].SetButtonOnClick(OnGiftBtn);
        // Only the On toggle has a listener, and DisableEnroll stores its inverse. Show restores
        // the state with SetIsOnWithoutNotify, so that restore does not write back through this
        // handler.
        mContainer["OnToggle"].SetToggleOnValueChanged((bool isOn) =>
        {
            SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.DisableEnroll = !isOn;
        });

        mResearchChrItemList.Init();

        mResearchRootTabGroup = mContainer["ResearchInfoRoot"].TabGroup;
        mContainer["SelectResearchBtn"].SetButtonOnClick(OnSelectResearchBtnClick);
        mContainer["ChangeResearchBtn"].SetButtonOnClick(OnChangeResearchBtnClick);

        // Opens the small map at the leader's location and region only when the leader entity
        // exists and is neither hidden nor dead. Otherwise the click does nothing.
        mContainer[LeaderPosButtonTrans].SetButtonOnClick(() =>
        {
            AllianceInfo allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(mSelectedFamilyID);
            if (allianceData == null)
            {
                return;
            }

            AllianceData dynamicData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(mSelectedFamilyID);
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(dynamicData.LeaderEntityID);
            if (entityData != null && entityData.State != EntityState.Hide && entityData.State != EntityState.Dead)
            {
                PanelSmallMap.SetArgs(SmallMapMode.Show, entityData.LocationID, entityData.RegionID, true);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SmallMap);
            }
        });
        // Builds the tooltip text when the tooltip opens, using text ID 1254 with location and
        // region names. If the alliance info, a visible living leader, the map info or the region
        // info is missing, both arguments fall back to the Unknown text.
        mContainer[LeaderPosButtonTrans].ToolTip.Init(PanelEnum.ToolTip, () =>
        {
            string text = null;
            AllianceInfo allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(mSelectedFamilyID);
            if (allianceData == null)
            {
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1254",
                    Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown),
                    Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
            }
            else
            {
                AllianceData dynamicData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(mSelectedFamilyID);
                MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(dynamicData.LeaderEntityID);
                if (entityData == null || entityData.State == EntityState.Hide || entityData.State == EntityState.Dead)
                {
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1254",
                        Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown),
                        Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
                }
                else
                {
                    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData.LocationID);
                    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
                    if (mapInfo == null || regionInfo == null)
                    {
                        text = Singleton<LocalizationManager>.Instance.FormatTextID("1254",
                            Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown),
                            Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
                    }
                    else
                    {
                        string locationName = mapInfo.GetName();
                        string regionName = regionInfo.GetName();
                        text = Singleton<LocalizationManager>.Instance.FormatTextID("1254", locationName, regionName);
                    }
                }
            }

            PanelBase result = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, text);
            return result;
        });

        // Copies the current enroll IDs into a pooled list that exists only inside the using
        // block. The detail panel opens on that list with the selected candidate.
        System.Action onClickBigBustBtn = () =>
        {
            using (ListPool<int>.Block(out List<int> chrList))
            {
                chrList.AddRange(SingletonMonoBehaviour<SchoolModel>.Instance.GetEnrollList());
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, chrList, mSelectedChrID, UIAccess.Normal);
            }
        };
        // The portrait item is found by a fixed hierarchy path under the enroll root, so renaming
        // any node on that path breaks this lookup.
        mCharacterImageItem = CharacterImageItem.Get(transform.Find("PanelBuildingRoot/bg/ContentRoot/EnrollRoot/EnrollDetailRoot/EnrollInfoRoot/EnrrolScrollView/Viewport/EnrollInfoRoot/ImageItem"), 0.5f, onClickBigBustBtn);
    }

    public override void UnInit()
    {
        // Pairs with CharacterImageItem.Get in Init.
        mCharacterImageItem.Dispose();
    }

    /// <summary>
    /// Selections are cleared first so the ID guards in ShowEnrollInfo and ShowFamilyInfo do not
    /// skip the first rebuild when the panel reopens.
    /// </summary>
    public override void Show(params object[] args)
    {
        mSelectedTrans = null;
        mSelectedChrID = -1;
        mSelectedFamilyID = null;

        // args[0] must be a boxed int; any other type makes the cast throw.
        mBuildingID = (int)args[0];
        PanelBuildingRoot panelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        panelBuildingRoot.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);

        // Exactly one of the two toggles is set without notification, which mirrors the stored
        // flag without triggering the OnToggle handler.
        bool disableEnroll = SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.DisableEnroll;
        if (disableEnroll)
        {
            mContainer["OffToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            mContainer["OnToggle"].Toggle.SetIsOnWithoutNotify(true);
        }

        // The lists are built before the listeners are added, so no event handler runs against
        // rows that have not been created yet.
        UpdateEnrollList();
        ShowFamilyList();

        UpdateResearchChrList();
        UpdateResearchInfo();

        // Each AddListener here has a matching RemoveListener in Hide with the same name and
        // delegate; keep the two sets identical.
        EventDispatcher.AddListener("MainHall.UpdateEnrollList", UpdateEnrollList);
       
        EventDispatcher.AddListener<string>("Alliance.UpdateDemand", UpdateDemand);

        EventDispatcher.AddListener("MainHall.UpdateCurResearch", UpdateResearchInfo);
        EventDispatcher.AddListener<int, int>("UpdateChrDispatch", OnUpdateResearchChrDispatch);
        EventDispatcher.AddListener("MainHall.UpdateResearchChrList", UpdateResearchChrList);

        // The guide is attempted only after all content is built.
        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide((int)GuideType.MainHallTips);
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Unsubscribes the listeners added in Show, then calls UnInit on PanelBuildingRoot, which
    /// pairs with the Init call made in Show.
    /// </summary>
    public override void Hide()
    {
        EventDispatcher.RemoveListener("MainHall.UpdateEnrollList", UpdateEnrollList);
        
        EventDispatcher.RemoveListener<string>("Alliance.UpdateDemand", UpdateDemand);

        EventDispatcher.RemoveListener("MainHall.UpdateCurResearch", UpdateResearchInfo);
        EventDispatcher.RemoveListener<int, int>("UpdateChrDispatch", OnUpdateResearchChrDispatch);
        EventDispatcher.RemoveListener("MainHall.UpdateResearchChrList", UpdateResearchChrList);
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
    }

    /// <summary>
    /// Each frame while open, fillAmount is set to Progress divided by TotalProgress for the
    /// current research. Unity clamps fillAmount to 0..1. When there is no research data, the last
    /// fill is left unchanged.
    /// </summary>
    private void Update()
    {
        if (isOpen)
        {
            string curResearchID = SingletonMonoBehaviour<TechnologyModel>.Instance.GetCurResearch();
            TechResearchData researchData = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchDataById(curResearchID);
            if (researchData != null)
            {
                TechResearchInfo researchInfo = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(curResearchID);
                float progress = researchData.Progress / researchInfo.TotalProgress;
                ResearchProgressImage.fillAmount = progress;
            }
        }
    }

    public void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// Rebuilds the candidate rows from the enroll list. Characters that CharacterModel cannot
    /// resolve get no row, and their entries are removed from the returned list afterwards.
    /// </summary>
    public void UpdateEnrollList()
    {
        mEnrollList.Clear();
        List<int> enrollList = SingletonMonoBehaviour<SchoolModel>.Instance.GetEnrollList();
        using (ListPool<int>.Block(out List<int> invalidEnrollChrList))
        {
            for (int i = 0; i < enrollList.Count; i++)
            {
                int chrID = enrollList[i];
                Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                if (character != null)
                {
                    InitEnrollItem(character);
                }
                else
                {
                    // 有异常数据的特殊处理 先不知道是哪里写错了也没有复现方法 只能当bug来看了
                    invalidEnrollChrList.Add(i);
                }
            }
            // Indices are removed from last to first so earlier indices stay valid. For example,
            // invalid indices [1, 3] in a list of five remove position 3 first and then 1. Going
            // forward would shift the second target to the wrong element.
            for (int i = invalidEnrollChrList.Count - 1; i >= 0; i--)
            {
                enrollList.RemoveAt(invalidEnrollChrList[i]);
            }
        }
        // The detail root is shown only when a row exists. Turning on the first row's toggle then
        // runs ShowEnrollInfo through that row's callback.
        if (mEnrollList.Count > 0)
        {
            mContainer["EnrollInfoRoot"].SetActive(true);
            mContainer[mEnrollList.GetItem(0)].CustomToggle.isOn = true;
        }
        else
        {
            mContainer["EnrollInfoRoot"].SetActive(false);
        }
    }

    /// <summary>
    /// Instantiates the row inactive, fills it, and activates it only once its handler is attached.
    /// </summary>
    public void InitEnrollItem(Character character)
    {
        Transform containerTrans = mEnrollList.InstantiateItem(-1, false);
        TransformContainer container = mContainer[containerTrans];
        container["Name"].TextMeshProUGUI.text = character.GetName();
        // Existing listeners are removed before isOn is reset, so the reset cannot invoke a
        // previously attached handler. Only turning the toggle on shows that candidate's details.
        container.CustomToggle.onValueChanged.RemoveAllListeners();
        container.CustomToggle.isOn = false;
        container.SetCustomToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                ShowEnrollInfo(containerTrans, character.ID);
            }
        });
        container.Active = true;
    }

    /// <summary>
    /// Lists only the alliances whose info marks them as a family. Switch-off is allowed while rows
    /// are created in the off state. After the first row is turned on, switch-off is disallowed so
    /// one family always stays selected.
    /// </summary>
    public void ShowFamilyList()
    {
        mFamilyList.Clear();
        mFamilyToggleGroup.allowSwitchOff = true;
        foreach (var allianceItem in SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.AllianceDataMap)
        {
            AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceItem.Key);
            if (allianceInfo.IsFamily)
            {
                TransformContainer container = mContainer[mFamilyList.InstantiateItem()];
                AllianceInfo info = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceItem.Key);
                container["Name"].TextMeshProUGUI.text = info.GetName();
                container.CustomToggle.isOn = false;
                container.SetCustomToggleOnValueChanged((bool isOn) =>
                {
                    if (isOn)
                    {
                        ShowFamilyInfo(allianceItem.Key);
                    }
                });
            }
        }
        // Turning this toggle on runs ShowFamilyInfo through the row's callback.
        mContainer[mFamilyList.GetItem(0)].CustomToggle.isOn = true;
        mFamilyToggleGroup.allowSwitchOff = false;
    }

    /// <summary>
    /// Fills the family detail area only when the ID differs from the current selection. That
    /// covers the description, leader name (or Unknown), moral, relation, favor, demand and the
    /// relation list.
    /// </summary>
    private void ShowFamilyInfo(string id)
    {
        if (mSelectedFamilyID != id)
        {
            mSelectedFamilyID = id;
            AllianceInfo info = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(id);
            AllianceData dynamicData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(id);
            mFamilyDescText.text = info.GetDesc();
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(dynamicData.LeaderEntityID);
            if (entityData != null)
            {
                LeaderText.text = entityData.GetName();
            }
            else
            {
                LeaderText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            }
            MoralText.SetText("{0}", info.Moral);
            // A negative moral is shown in red; zero or positive is shown in cyan.
            if (info.Moral < 0)
            {
                MoralText.color = Color.red;
            }
            else
            {
                MoralText.color = Color.cyan;
            }

            if (SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(id, out AllianceRelationForSchool relation))
            {
                int relationValue = relation.GetActualValue();
                AllianceRelationInfo relationInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetRelationInfo(relationValue);
                string nameDesc = Singleton<LocalizationManager>.Instance.GetText(relationInfo.NameID);
                mSelfRelationText.text = Singleton<LocalizationManager>.Instance.Format("{0}[{1}]", nameDesc, relationValue.ToString());
                // The daily decrease is shown only when the two morals have opposite signs. For
                // example, school 10 and family -5 give a product of -50, so the text appears. A
                // zero on either side gives 0, so it stays hidden.
                if (SingletonMonoBehaviour<SchoolModel>.Instance.Moral * info.Moral < 0)
                {
                    mReduceRelationText.gameObject.SetActive(true);
                    mReduceRelationText.text = Singleton<LocalizationManager>.Instance.Format("[-{0}/天]", 
                        SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RelationReduceValue.ToString());
                }
                else
                {
                    mReduceRelationText.gameObject.SetActive(false);
                }
            }
            else
            {
                mSelfRelationText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoFamilyRelation);
                mReduceRelationText.gameObject.SetActive(false);
            }

            OwnFavorText.SetText("{0}", dynamicData.OwnFavor);
            // With a positive amount and known item info, the item name with the amount is shown.
            // With a positive amount but unknown info, the text is empty. With no amount, the None
            // text is shown; UpdateDemand shows None in both fallback cases.
            if (dynamicData.DemandItemAmount > 0)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(dynamicData.DemandItemInfoID, out ItemInfo itemInfo))
                {
                    mDemandText.text = itemInfo.GetFullName(dynamicData.DemandItemAmount);
                }
                else
                {
                    mDemandText.text = string.Empty;
                }
            }
            else
            {            
                mDemandText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
            }

            // Lists only related alliances that are families, each with the name of the relation
            // tier for its RelationValue.
            mRelationList.Clear();
            foreach (var relationItem in dynamicData.RelationMap)
            {
                AllianceInfo otherAllianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(relationItem.Key);
                if (otherAllianceInfo.IsFamily)
                {
                    TransformContainer container = mContainer[mRelationList.InstantiateItem()];
                    container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("·{0}：", otherAllianceInfo.GetName());
                    AllianceRelationInfo relationInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetRelationInfo(relationItem.Value.RelationValue);
                    string nameDesc = Singleton<LocalizationManager>.Instance.GetText(relationInfo.NameID);
                    container["Value"].TextMeshProUGUI.text = nameDesc;
                }
            }
        }
    }

    /// <summary>
    /// Runs for Alliance.UpdateDemand events and after a gift is given. It refreshes the demand
    /// text only when the event concerns the currently shown family.
    /// </summary>
    private void UpdateDemand(string familyID)
    {
        if (mSelectedFamilyID == familyID)
        {
            AllianceData dynamicData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(mSelectedFamilyID);
            if (dynamicData.DemandItemAmount > 0 && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(dynamicData.DemandItemInfoID, out ItemInfo itemInfo))
            {
                mDemandText.text = itemInfo.GetFullName(dynamicData.DemandItemAmount);
            }
            else
            {
                mDemandText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
            }
        }
    }

    /// <summary>
    /// Rebuilds the candidate detail only when a different character is selected. It records both
    /// the row transform and the ID, because the enroll and reject buttons use the row transform
    /// for removal.
    /// </summary>
    public void ShowEnrollInfo(Transform trans, int chrID)
    {
        if (mSelectedChrID != chrID)
        {
            mSelectedTrans = trans;
            mSelectedChrID = chrID;
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            GenderTypeInfo genderInfo = chr.GetGenderInfo();
            string personDesc = Singleton<LocalizationManager>.Instance.GetText(genderInfo.PersonID);
            string genderDesc = Singleton<LocalizationManager>.Instance.GetText(genderInfo.NameID);
            string ageDesc = Singleton<LocalizationManager>.Instance.GetChineseNumber(chr.GetRealAge());
            CharacterNature nature = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable[chr.GetNature()];
            mEnrollTitleText.text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EnrollTitle, chr.GetName());
            string desc = Singleton<LocalizationManager>.Instance.GetText(ConstText.MainHallBasicDesc);
            int moral = chr.GetCurrentValue(CharacterPropertyType.Moral);
            // The localized MainHallBasicDesc receives its arguments in this order: person text,
            // age, gender, nature name, moral.
            mBasicDescText.text = Singleton<LocalizationManager>.Instance.Format(desc,
                personDesc, ageDesc, genderDesc, Singleton<LocalizationManager>.Instance.GetText(nature.NameID), moral.ToString());

            string rankName = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(chr.GetRank());
            mContainer["Rank"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_Rank), rankName);

            mPropertyList.Clear();
            // Character Property
            foreach (var item in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.TalentPropertyList)
            {
                string nameDesc = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyName(item);
                TransformContainer container = mContainer[mPropertyList.InstantiateItem()];
                int currentPropertyValue = chr.GetCurrentValue(item);
                container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} <color=#00ff00>{1}</color>", nameDesc, currentPropertyValue.ToString());
            }

            mSkillList.Clear();
            // Knowledge Description
            foreach (var knowledgeID in SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList)
            {
                int knowledgeLevel = chr.GetKnowledgeLevel(knowledgeID);
                KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
                // One row per school knowledge with the character's level. Substring(0, 2)
                // requires names of at least two characters; shorter names throw
                // ArgumentOutOfRangeException.
                TransformContainer container = mContainer[mSkillList.InstantiateItem(-1, false)];
                container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} <color=#00ff00>{1}</color>",
                    knowledgeInfo.GetName().Substring(0, 2), knowledgeLevel.ToString());
                container.Active = true;
            }

            mChrSettingList.Clear();
            // One row per setting entry. PLAYER and IT in the description are replaced with the
            // character name and person text. An unresolved setting gets an empty description and
            // an uninitialized tooltip, but the row stays visible.
            for (int i = 0; i < chr.characterSettings.Count; ++i)
            {
                TransformContainer container = mContainer[mChrSettingList.InstantiateItem(-1, false)];
                CharacterSettingData characterSettingData = chr.characterSettings[i];
                CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(characterSettingData.type,characterSettingData.index);
                if (chrSetting != null)
                {
                    StringBuilder sb = Custom.Util.GetStringBuilder();
                    sb.Append(chrSetting.GetDesc());
                    sb.ReplaceParam("PLAYER", chr.GetName());
                    sb.ReplaceParam("IT", personDesc);
                    // SetText reads from the builder, so the builder is recycled only after this
                    // call.
                    container["Desc"].TextMeshProUGUI.SetText(sb);
                    container["Detail"].GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ChrSettingInfo, chr, chrSetting);
                    Custom.Util.RecycleStringBuiler(sb);
                }
                else
                {
                    container["Desc"].TextMeshProUGUI.SetText(string.Empty);
                    container["Detail"].GetComponent<ToolTip>().UnInit();
                }
                container["Detail"].Active = true;
                container.Active = true;
            }

            mCharacteristicList.Clear();

            // Characteristics may be null, in which case the list stays empty. Otherwise each
            // entry gets its name and a detail tooltip.
            if (chr.Characteristics != null)
            {
                for (int i = 0; i < chr.Characteristics.Count; ++i)
                {
                    var charNature = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(chr.Characteristics[i]);
                    TransformContainer container = mContainer[mCharacteristicList.InstantiateItem()];
                    container["Name"].TextMeshProUGUI.text = charNature.Name;
                    container["Detail"].Active = true;
                    container["Detail"].GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.CharacteristicDetail, chr, charNature);
                }
            }

            mCharacterImageItem.SetCharacterImageSet(chr, false);
        }
    }

    #region 弟子招募
    /// <summary>
    /// The row is removed only when EnrollChr returns true. Either way the first remaining row is
    /// selected; when none remain, the detail root is hidden and the selection is cleared.
    /// </summary>
    private void OnEnrollBtn()
    {
        if (SingletonMonoBehaviour<SchoolModel>.Instance.EnrollChr(mSelectedChrID))
        {
            mEnrollList.RemoveItem(mSelectedTrans);
        }
        if (mEnrollList.Count > 0)
        {
            mContainer[mEnrollList.GetItem(0)].CustomToggle.isOn = true;
        }
        else
        {
            mContainer["EnrollInfoRoot"].SetActive(false);
            mSelectedChrID = -1;
            mSelectedTrans = null;
        }
    }

    /// <summary>
    /// Unlike enrolling, the row is removed regardless of what RejectChr does.
    /// </summary>
    private void OnRejectBtn()
    {
        SingletonMonoBehaviour<SchoolModel>.Instance.RejectChr(mSelectedChrID);
        mEnrollList.RemoveItem(mSelectedTrans);
        if (mEnrollList.Count > 0)
        {
            mContainer[mEnrollList.GetItem(0)].CustomToggle.isOn = true;
        }
        else
        {
            mContainer["EnrollInfoRoot"].SetActive(false);
            mSelectedChrID = -1;
            mSelectedTrans = null;
        }
    }
    #endregion

    private void OnAllianceShopBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.AllianceShop, mSelectedFamilyID, true);
    }

    /// <summary>
    /// Checks run in this order: an existing relation, morals not of opposite sign (product at
    /// least 0), a demand item with a positive amount, and a vault amount greater than 0. Each
    /// failed check reports its own message and stops.
    /// </summary>
    private void OnGiftBtn()
    {
        if(SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(mSelectedFamilyID, out AllianceRelationForSchool relation))
        {
            AllianceData dynamicData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(mSelectedFamilyID);
            AllianceInfo info = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(mSelectedFamilyID);
            if (info.Moral * SingletonMonoBehaviour<SchoolModel>.Instance.Moral >= 0)
            {
                if (dynamicData.DemandItemInfoID != null && dynamicData.DemandItemAmount > 0)
                {
                    if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(dynamicData.DemandItemInfoID, true, 0, CompareType.Greater))
                    {
                        // Runs after the gift panel reports a gift. It reads the relation value at
                        // that moment and refreshes the demand text.
                        System.Action onGivenChrGift = () =>
                        {
                            int relationValue = relation.GetActualValue();
                            AllianceRelationInfo relationInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetRelationInfo(relationValue);
                            string nameDesc = Singleton<LocalizationManager>.Instance.GetText(relationInfo.NameID);
                            mSelfRelationText.text = Singleton<LocalizationManager>.Instance.Format("{0}[{1}]", nameDesc, relationValue.ToString());

                            // 送礼成功后更新需求礼物信息
                            UpdateDemand(mSelectedFamilyID);
                        };
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.AllianceGiftGiving, SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(mSelectedFamilyID), onGivenChrGift);
                    }
                    else
                    {
                        EventDispatcher.Broadcast("Record.AddFloatText", Singleton<LocalizationManager>.Instance.GetText("834"));
                    }
                }
                else
                {
                    EventDispatcher.Broadcast("Record.AddFloatText", Singleton<LocalizationManager>.Instance.GetText(ConstText.FamilyNoDemandItem));
                }
            }
            else
            {
                string msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.ConfirmToGiftForMoral);
                EventDispatcher.Broadcast("Record.AddFloatText", msg);
            }
        }
        else
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText(ConstText.FamilyNotAllowToGiveGift));
        }

    }

    #region 研究

    /// <summary>
    /// Rebuilds rows and the ID map together. Each row's button opens the character detail with no
    /// list and that row's character ID, which each iteration captures separately.
    /// </summary>
    private void UpdateResearchChrList()
    {
        mResearchChrItemList.Clear();
        mResearchChrUIMap.Clear();

        List<int> chrIDList = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchChrList();
        for (int i = 0; i < chrIDList.Count; i++)
        {
            int chrID = chrIDList[i];
            Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            Transform trans = mResearchChrItemList.InstantiateItem();
            TransformContainer container = mContainer[trans];

            // The map entry must exist before UpdateResearchChrItem runs, because that method
            // finds the row through the map.
            mResearchChrUIMap[chrID] = container;

            container["Name"].TextMeshProUGUI.text = character.GetName();
            container["Button"].SetButtonOnClick(() =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
            });

            UpdateResearchChrItem(chrID);
        }
    }

    /// <summary>
    /// Returns null when the character has no row.
    /// </summary>
    private TransformContainer GetResearchChrUI(int chrID)
    {
        mResearchChrUIMap.TryGetValue(chrID, out TransformContainer container);
        return container;
    }

    /// <summary>
    /// Sets the row's status to the dispatch name for this building and character. Characters
    /// without a row are ignored.
    /// </summary>
    private void UpdateResearchChrItem(int chrID)
    {
        TransformContainer container = GetResearchChrUI(chrID);
        if (container != null)
        {
            string dispatchInfo = SingletonMonoBehaviour<TechnologyModel>.Instance.GetDispatchName(mBuildingID, chrID);
            container["Status"].TextMeshProUGUI.text = dispatchInfo;
        }
    }

    /// <summary>
    /// Handles UpdateChrDispatch events only when they come from this panel's building.
    /// </summary>
    private void OnUpdateResearchChrDispatch(int buildingID, int chrID)
    {
        if (buildingID == mBuildingID)
        {
            UpdateResearchChrItem(chrID);
        }
    }

    /// <summary>
    /// Opens the tech tree with a callback. A null or empty ID is ignored; otherwise it becomes the
    /// current research and the info area is redrawn.
    /// </summary>
    private void OnSelectResearchBtnClick()
    {
        System.Action<string> call = researchID =>
        {
            if (!string.IsNullOrEmpty(researchID))
            {
                SingletonMonoBehaviour<TechnologyModel>.Instance.SetCurResearch(researchID);
                UpdateResearchInfo();
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TechTree, call);
    }

    /// <summary>
    /// Same flow as OnSelectResearchBtnClick, reached from the change button.
    /// </summary>
    private void OnChangeResearchBtnClick()
    {
        System.Action<string> call = researchID =>
        {
            if (!string.IsNullOrEmpty(researchID))
            {
                SingletonMonoBehaviour<TechnologyModel>.Instance.SetCurResearch(researchID);
                UpdateResearchInfo();
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TechTree, call);
    }

    /// <summary>
    /// Shows the unselected root when no research is set. Otherwise it shows the name, description
    /// and progress, where missing research data gives a fill of 0.
    /// </summary>
    private void UpdateResearchInfo()
    {
        string curResearchID = SingletonMonoBehaviour<TechnologyModel>.Instance.GetCurResearch();
        if (string.IsNullOrEmpty(curResearchID))
        {
            mResearchRootTabGroup.Switch(UIs.UnSelectRoot);
        }
        else
        {
            mResearchRootTabGroup.Switch(UIs.SelectedRoot);

            TechResearchData researchData = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchDataById(curResearchID);
            TechResearchInfo researchInfo = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(curResearchID);

            mContainer[UIs.ResearchNameText].TextMeshProUGUI.text = researchInfo.GetName();
            mContainer[UIs.ResearchDescText].TextMeshProUGUI.text = researchInfo.GetDesc();

            float progress = researchData != null ? researchData.Progress / researchInfo.TotalProgress : 0f;
            ResearchProgressImage.fillAmount = progress;
        }
    }   
    #endregion

    /// <summary>
    /// Key strings for mContainer lookups and TabGroup.Switch; they must match the names those
    /// lookups expect.
    /// </summary>
    private class UIs
    {
        public const string ResearchInfoRoot = "ResearchInfoRoot";

        public const string UnSelectRoot = "UnSelectRoot";
        public const string SelectedRoot = "SelectedRoot";
        public const string SelectResearchBtn = "SelectResearchBtn";
        public const string ChangeResearchBtn = "ChangeResearchBtn";
        public const string ResearchNameText = "ResearchNameText";
        public const string ResearchDescText = "ResearchDescText";
    }
}
