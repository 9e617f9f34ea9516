/*
 * Fills the basic-info page of a character sheet: text fields such as name, group, age, rank, join
 * date, alliance and position, a portrait, a list of character settings and a row-wrapped list of
 * characteristic tags. UpdateUI runs the base call and then both refresh methods, and the
 * listeners added in Show re-run one of them when an event names the shown character.
 * Characteristic tags are created and sized in UpdateChrSettings but positioned later: that
 * method, or Update on a width change, raises a dirty flag that LateUpdate consumes by running the
 * wrap layout once. The three buttons open a confirm prompt or a text editor whose callbacks
 * change the character, broadcast events and redraw the text themselves.
 */
using Custom;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class CharacterUIBasicPanel : CharacterUISubPanel
{
    private class UIs
    {
        public const string NameText = "BasicInfoRoot/Name/Value";
        public const string Gender = "BasicInfoRoot/Gender/Value";
        public const string Age = "BasicInfoRoot/Age/Value";
        public const string Nature = "BasicInfoRoot/Nature/Value";
        public const string Rank = "BasicInfoRoot/Rank/Value";
        public const string JoinDate = "BasicInfoRoot/JoinDate/Value";
        public const string Dispatch = "BasicInfoRoot/Dispatch/Value";
        public const string Alliance = "BasicInfoRoot/Alliance/Value";
        public const string Position = "BasicInfoRoot/Position/Value";
        public const string Group = "BasicInfoRoot/Group/Value";
        public const string DismissalBtn = "BasicInfoRoot/ButtonRoot/DismissalBtn";
        public const string ChangeNameBtn = "BasicInfoRoot/ButtonRoot/ChangeNameBtn";
        public const string ChangeGroupBtn = "BasicInfoRoot/ButtonRoot/ChangeGroupBtn";
    }
    public ItemList ChrSettingList;
    public ItemList CharacteristicList;

    /// <summary>
    /// Portrait helper created in Init and disposed in UnInit; UpdateBasicInfo passes it the
    /// current character.
    /// </summary>
    private CharacterImageItem ImageItem;

    private RectTransform CharacteristicRect;
    /// <summary>
    /// Tag container width last seen by Update; a difference from the current width marks the tag
    /// layout dirty.
    /// </summary>
    private float LastCharacteristicRectWidth;
    /// <summary>
    /// True when tag sizes or the container width changed since the last layout; LateUpdate lays
    /// out and clears it.
    /// </summary>
    private bool IsCharacteristicLayoutDirty;
    public override void Init(TransformContainer container, PanelBase parentPanel)
    {
        base.Init(container, parentPanel);

        ChrSettingList.Init();
        CharacteristicList.Init();
        var dismissalBtnContainer = Container["BasicInfoRoot/ButtonRoot/DismissalBtn"];
        dismissalBtnContainer.Button.onClick.AddListener(OnDismissalBtn);
        Container["BasicInfoRoot/ButtonRoot/ChangeGroupBtn"].SetButtonOnClick(OnChangeGroupBtn);
        Container["BasicInfoRoot/ButtonRoot/ChangeNameBtn"].SetButtonOnClick(OnChangeNameBtn);

        ImageItem = CharacterImageItem.Get(transform.Find("BasicInfoRoot/ImageItem"), 0.7f);

        CharacteristicRect = Container["CharacteristicList"].rectTransform;
        // Seeding the width here keeps the first Update from flagging a layout when nothing has
        // changed.
        LastCharacteristicRectWidth = CharacteristicRect.rect.width;
        IsCharacteristicLayoutDirty = false;
    }
    public override void Show(UIAccess type)
    {
        base.Show(type);
        // The listeners live only between Show and Hide. Hide removes the same four, so the
        // handlers can assume Chr is set.
        EventDispatcher.AddListener<int>("Character.UpdateName", OnUpdateInfo);
        EventDispatcher.AddListener<int>("Character.UpdateLocation", OnUpdateInfo);
        EventDispatcher.AddListener<int>("Character.UpdateBasicInfo", OnUpdateInfo);
        EventDispatcher.AddListener<int>("Character.UpdateChrSetting", OnUpdateChrSetting);
    }
    public override void Hide()
    {
        base.Hide();
        EventDispatcher.RemoveListener<int>("Character.UpdateName", OnUpdateInfo);
        EventDispatcher.RemoveListener<int>("Character.UpdateLocation", OnUpdateInfo);
        EventDispatcher.RemoveListener<int>("Character.UpdateBasicInfo", OnUpdateInfo);
        EventDispatcher.RemoveListener<int>("Character.UpdateChrSetting", OnUpdateChrSetting);
        // A pending layout is dropped on hide; a later UpdateChrSettings or width change raises
        // the flag again.
        IsCharacteristicLayoutDirty = false;
    }
    public override void UnInit()
    {
        ImageItem.Dispose();
    }

    /// <summary>
    /// Text fields and portrait are refreshed first, then both lists, which also flags the tag
    /// layout when the character has characteristics.
    /// </summary>
    public override void UpdateUI(Character character)
    {
        base.UpdateUI(character);
        UpdateBasicInfo();
        UpdateChrSettings();
    }

    /// <summary>
    /// Shared by the name, location and basic-info events; an update for ID 7 while ID 3 is shown
    /// does nothing.
    /// </summary>
    private void OnUpdateInfo(int chrID)
    {
        if(chrID == Chr.ID)
        {
            UpdateBasicInfo();
        }
    }
    private void OnUpdateChrSetting(int chrID)
    {
        if(chrID == Chr.ID)
        {
            UpdateChrSettings();
        }
    }
    #region
    /// <summary>
    /// Reads Chr and the models afresh on each call, so the edit callbacks below call it directly
    /// after changing the character instead of waiting for an event.
    /// </summary>
    private void UpdateBasicInfo()
    {
        var gender = Chr.GetGenderInfo();
        var nature = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable[Chr.GetNature()];
        Container["BasicInfoRoot/Name/Value"].Active = true;
        Container["BasicInfoRoot/Name/Value"].TextMeshProUGUI.text = Chr.GetName();
        // The null-conditional covers a character without player data: that case and an empty
        // group both show the placeholder text.
        if (!string.IsNullOrEmpty(Chr.playerData?.Group))
        {
            Container["BasicInfoRoot/Group/Value"].TextMeshProUGUI.text = Chr.playerData.Group;
        }
        else
        {
            Container["BasicInfoRoot/Group/Value"].TextMeshProUGUI.text = "无";
        }
        // Buttons are offered only for a school member viewed with Normal access; otherwise the
        // group is made invisible and lets clicks pass through via its CanvasGroup, without
        // touching interactable. When Chr is the leader, dismissal and renaming are disabled.
        if (Chr.IsJoinedSchool() && CurUIAccess == UIAccess.Normal)
        {
            Container["ButtonRoot"].CanvasGroup.blocksRaycasts = true;
            Container["ButtonRoot"].CanvasGroup.alpha = 1;
            Container["BasicInfoRoot/ButtonRoot/DismissalBtn"].Button.interactable = Chr.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
            Container["BasicInfoRoot/ButtonRoot/ChangeNameBtn"].Button.interactable = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID != Chr.ID;
            Container["BasicInfoRoot/ButtonRoot/ChangeGroupBtn"].Button.interactable = true;
        }
        else
        {
            Container["ButtonRoot"].CanvasGroup.blocksRaycasts = false;
            Container["ButtonRoot"].CanvasGroup.alpha = 0;
        }
        Container["BasicInfoRoot/Gender/Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(gender.NameID);
        Container["BasicInfoRoot/Age/Value"].TextMeshProUGUI.SetText("{0}", Chr.GetRealAge());
        Container["BasicInfoRoot/Nature/Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(nature.NameID);
        // Shown as rank name followed by the number in parentheses, e.g. rank 3 gives the rank's
        // name then "(3)".
        int rank = Chr.GetRank();
        Container["BasicInfoRoot/Rank/Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}({1})",
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(rank), rank.ToString());

        // A join date marks a joined character: join date, dispatch and the player's school name
        // are shown. Otherwise join date and dispatch get the placeholder, and the alliance shows
        // the character's own alliance unless Betrayed is set; an unknown alliance passes null as
        // the text.
        if (Chr.playerData?.JoinDate != null)
        {
            Container["BasicInfoRoot/JoinDate/Value"].TextMeshProUGUI.text = Chr.playerData.JoinDate;
            Container["BasicInfoRoot/Dispatch/Value"].TextMeshProUGUI.text = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchingNameByChrID(Chr.ID);
            Container["BasicInfoRoot/Alliance/Value"].TextMeshProUGUI.text = SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName;
        }
        else
        {
            Container["BasicInfoRoot/JoinDate/Value"].TextMeshProUGUI.text = "无";
            Container["BasicInfoRoot/Dispatch/Value"].TextMeshProUGUI.text = "无";
            if (!Chr.Betrayed)
            {
                var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(Chr.Alliance);
                Container["BasicInfoRoot/Alliance/Value"].TextMeshProUGUI.text = allianceInfo?.GetName();
            }
            else
            {
                Container["BasicInfoRoot/Alliance/Value"].TextMeshProUGUI.text = "无";
            }
        }
        // Unknown text when there is no map entity, the entity sits on the hidden map, or map or
        // region info is missing; otherwise the map name, followed directly by the region name
        // when that is not empty, so map "A" and region "B" give "AB".
        var mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(Chr.ID);

        if (mapEntity != null && mapEntity.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mGameData.HiddenMapID)
        {
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapEntity.LocationID);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapEntity.LocationID, mapEntity.RegionID);
            if (mapInfo != null && regionInfo != null)
            {
                string regionName = regionInfo.GetName();
                if(regionName.Length > 0)
                {
                    Container["BasicInfoRoot/Position/Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}{1}",
                        mapInfo.GetName(), regionInfo.GetName());
                }
                else
                {
                    Container["BasicInfoRoot/Position/Value"].TextMeshProUGUI.text = mapInfo.GetName();
                }
            }
            else
            {
                Container["BasicInfoRoot/Position/Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            }
        }
        else
        {
            Container["BasicInfoRoot/Position/Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
        }

        ImageItem.SetCharacterImageSet(Chr);
    }
    /// <summary>
    /// Clears and refills both lists. Setting descriptions carry PLAYER and IT parameters, replaced
    /// with the character's name and the localized person text of its gender; one pooled
    /// StringBuilder is reused, cleared after every setting (including ones without info, which get
    /// no item) and returned to the pool at the end.
    /// </summary>
    private void UpdateChrSettings()
    {
        ChrSettingList.Clear();
        if(Chr.characterSettings != null)
        {
            var gender = Chr.GetGenderInfo();
            string itText = Singleton<LocalizationManager>.Instance.GetText(gender.PersonID);

            StringBuilder builder = Util.GetStringBuilder();
            foreach(var setting in Chr.characterSettings)
            {
                var settingInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(setting.type, setting.index);
                if (settingInfo != null)
                {
                    var item = Container[ChrSettingList.InstantiateItem()];
                    builder.Append(settingInfo.GetDesc());
                    builder.ReplaceParam("PLAYER", Chr.GetName());
                    builder.ReplaceParam("IT", itText);
                    item["Desc"].TextMeshProUGUI.SetText(builder);
                    item["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ChrSettingInfo, Chr, settingInfo);
                }
                builder.Clear();
            }
            Util.RecycleStringBuiler(builder);
        }

        CharacteristicList.Clear();
        if (Chr.Characteristics != null)
        {
            foreach(var ch in Chr.Characteristics)
            {
                var settingInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(ch);
                var item = Container[CharacteristicList.InstantiateItem()];
                item["Name"].TextMeshProUGUI.text = settingInfo.GetName();
                // Each tag is as wide as its text plus 20, e.g. a 64-wide name gives an 84-wide
                // tag; positions are left to the layout pass.
                var width = item["Name"].TextMeshProUGUI.preferredWidth + 20;
                item.rectTransform.sizeDelta = new Vector2(width, item.rectTransform.sizeDelta.y);
                item.ToolTip.InitFixedPositionPanel(PanelEnum.CharacteristicDetail, Chr, settingInfo);
            }
            // Deferring the layout to LateUpdate means several refreshes in one frame cost a
            // single layout pass. With no characteristics the list is only cleared and the flag is
            // left as it was.
            IsCharacteristicLayoutDirty = true;
        }
    }
    /// <summary>
    /// Places tags left to right in rows: rows start at x 20, tags and rows are 10 apart, and a tag
    /// wraps when its right edge would pass the container width minus 10. With width 300 (limit
    /// 290), row height 30 and three 100-wide tags: x 20, then 130, then 240 + 100 &gt; 290, so the
    /// third goes to (20, -40). The preferred height becomes the last row's depth plus the template
    /// height, 40 + 30 = 70; with no tags it keeps its previous value.
    /// </summary>
    private void UpdateCharacteristicsLayout()
    {
        if(CharacteristicList.Count == 0)
        {
            return;
        }
        float width = CharacteristicRect.rect.width - 10; // 减去右边填充10的宽度
        float height = ((RectTransform)CharacteristicList.m_template).sizeDelta.y;
        Vector2 offset = new Vector2(20, 0); // 左边填充20的宽度
        for (int i = 0; i < CharacteristicList.Count; ++i)
        {
            var item = Container[CharacteristicList.GetItem(i)];

            float itemWidth = item.rectTransform.sizeDelta.x;
            if (offset.x + itemWidth > width)
            {
                offset.x = 20;
                offset.y -= item.rectTransform.sizeDelta.y + 10;
            }
            item.rectTransform.anchoredPosition = new Vector3(offset.x, offset.y);
            offset.x += itemWidth + 10;
        }
        Container["CharacteristicList"].GetComponent<LayoutElement>().preferredHeight = Mathf.Abs(offset.y) + height;
    }

    /// <summary>
    /// Without IsInSchool only a failure record is added. Otherwise a Yes/No prompt opens, and on
    /// Yes the dismissal record is written first, then OnDiscipleQuit runs.
    /// </summary>
    private void OnDismissalBtn()
    {
        if (!Chr.IsInSchool())
        {
            string json = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.DismissalFailed, Chr.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, json);
        }
        else
        {
            var callback = new System.Action<bool>((bool confirm) =>
            {
                if (confirm)
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.DismissalMessage, Chr.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                    Chr.OnDiscipleQuit(CharacterModel.DiscipleQuitType.Dismissal);
                }
            });
            string prompt = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ConfirmDismissal, Chr.GetName());
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = prompt,
                Callback = callback,
                Buttons = PromptButton.No | PromptButton.Yes
            });
        }
    }
    /// <summary>
    /// The callback strips CR and LF, stores the result even when empty (shown as the placeholder),
    /// tells the player list to refresh, refreshes the character's map marker only when it is at
    /// the player's position, and redraws the text fields.
    /// </summary>
    private void OnChangeGroupBtn()
    {
        var onValueChanged = new System.Action<string>((string group) =>
        {
            Chr.playerData.Group = group.Replace("\r", string.Empty).Replace("\n", string.Empty);
            EventDispatcher.Broadcast("Character.UpdatePlayerChrList");
            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(Chr.ID);
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entityData?.LocationID, entityData?.RegionID))
            {
                EventDispatcher.Broadcast("Map.RefreshEntityItem", entityData.ID);
            }
            UpdateBasicInfo();
        });
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditString, new EditStringArgs("修改备注", Chr.playerData.Group, 6,
            TMPro.TMP_InputField.LineType.MultiLineSubmit, onValueChanged));
    }
    /// <summary>
    /// Same flow for the name, except that empty input is ignored; a non-empty name also announces
    /// the change, refreshes the building of the character's house if there is one, and adds a
    /// social-contact record before redrawing.
    /// </summary>
    private void OnChangeNameBtn()
    {
        var onValueChanged = new System.Action<string>((string newName) =>
        {
            if (newName.Length > 0)
            {
                Chr.Name = newName.Replace("\r", string.Empty).Replace("\n", string.Empty);
                EventDispatcher.Broadcast("Character.UpdatePlayerChrList");
                EventDispatcher.Broadcast("Character.OnNameChanged", Chr.ID);
                var houseData = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByChrID(Chr.ID);
                if (houseData != null)
                {
                    EventDispatcher.Broadcast("Building.UpdateBuildingItem", houseData.ID);
                }
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(Chr.ID, "60042", newName);
                UpdateBasicInfo();
            }
        });
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditString, new EditStringArgs("修改名字", Chr.Name, 4,
            TMPro.TMP_InputField.LineType.MultiLineSubmit, onValueChanged));
    }
    #endregion

    /// <summary>
    /// While the flag is already set the cached width is not updated, so a resize in that frame is
    /// noticed again on the next frame and costs one more layout pass.
    /// </summary>
    private void Update()
    {
        if(!IsShow)
        {
            return;
        }
        if(IsCharacteristicLayoutDirty == false && LastCharacteristicRectWidth != CharacteristicRect.rect.width)
        {
            LastCharacteristicRectWidth = CharacteristicRect.rect.width;
            IsCharacteristicLayoutDirty = true;
        }
    }
    /// <summary>
    /// Runs after every Update of the frame, so the pending tag layout happens at most once per
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if(!IsShow)
        {
            return;
        }
        if(IsCharacteristicLayoutDirty)
        {
            UpdateCharacteristicsLayout();
            IsCharacteristicLayoutDirty = false;
        }
    }
}
