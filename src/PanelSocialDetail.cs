/*
 * Shows one character's social view: a relation list filtered by the active toggle, and an
 * experience log built from social records. Init must run first to bind the toggles, item lists
 * and sort comparison. Show then loads the character and its ChrSocialData, registers the
 * contact-record events once per opening and rebuilds both lists, and Hide removes those
 * listeners. UpdateRelationList collects IDs into a pooled list, sorts them with CompareRelation
 * and hands them to the dynamic list, which binds each visible row through InitRelationItem. Event
 * callbacks make the log grow and shrink, and it scrolls to the bottom at most once per frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;
using Custom;

public class PanelSocialDetail : MonoBehaviour
{
    public Toggle AllToggle;
    public Toggle FellowToggle;
    public Toggle RelativeToggle;
    public Toggle OtherToggle;
    public Toggle HatredToggle;
    public Toggle DeadRelativeToggle;
    private TransformContainer mContainer;
    public DynamicItemList mRelationItemList;
    public ItemList mExperiencetemList;
    public ScrollRect mExperienceScrollRect;
    [SerializeField]
    private Color[] m_ItemColors;
    /// <summary>
    /// Character whose relations are shown; set in Show and read by every filter, row and event
    /// handler, so Show must run before any of them.
    /// </summary>
    private Character m_Chr;
    private ChrSocialData mSocialData;
    /// <summary>
    /// True between Show and Hide; keeps the record listeners from being registered twice when Show
    /// is called again for another character.
    /// </summary>
    private bool IsOpen;
    /// <summary>
    /// True while a ScrollToBottom coroutine is pending, so several records added in one frame
    /// start only one coroutine.
    /// </summary>
    private bool Scrolled = false;
    private SocialType CurSocialType;
    /// <summary>
    /// Cached so each ScrollToBottom run reuses one yield instruction.
    /// </summary>
    private WaitForEndOfFrame wait;
    /// <summary>
    /// Assigned once in Init so every Sort call reuses one delegate to CompareRelation.
    /// </summary>
    private System.Comparison<int> Comparison;  //人物排序规则
    /// <summary>
    /// Must be called before Show. Each toggle listener acts only when its toggle turns on and
    /// ignores the off event; it sets CurSocialType and rebuilds the relation list.
    /// </summary>
    public void Init(TransformContainer container)
    {
        wait = new WaitForEndOfFrame();
        AllToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                CurSocialType = SocialType.All;
                UpdateRelationList();
            }
        });
        RelativeToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                CurSocialType = SocialType.Relative;
                UpdateRelationList();
            }
        });
        FellowToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                CurSocialType = SocialType.Fellow;
                UpdateRelationList();
            }
        });
        OtherToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                CurSocialType = SocialType.Other;
                UpdateRelationList();
            }
        });
        HatredToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                CurSocialType = SocialType.Hatred;
                UpdateRelationList();
            }
        });
        DeadRelativeToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                CurSocialType = SocialType.DeadRelative;
                UpdateRelationList();
            }
        });
        mContainer = container;
        // Rows carry int data, either character IDs or -1 placeholders for deceased relatives;
        // InitRelationItem fills a row whenever it is bound to an index.
        mRelationItemList.Init(DynamicItemList.UIDataType.Int, InitRelationItem);
        mRelationItemList.onDynamicItemInstantiate = OnItemInstantiate;
        mExperiencetemList.Init(null);
        Comparison = CompareRelation;
    }

    private enum SocialType
    {
        All,
        Fellow,
        Relative,
        Other,
        Hatred,
        DeadRelative,
    }
    /// <summary>
    /// chrID picks the character whose relations are listed; socialData supplies its RelationMap,
    /// records and deceased relatives.
    /// </summary>
    public void Show(int chrID, ChrSocialData socialData)
    {
        if (!IsOpen)
        {
            IsOpen = true;
            EventDispatcher.AddListener<int, SocialRecord>("Character.AddContactRecord", AddExperience);
            EventDispatcher.AddListener<int>("Character.RemoveFirstContactRecord", RemoveFirstExperience);
        }

        m_Chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        mSocialData = socialData;
        ShowExperienceList();

        // Takes the type from the first toggle found on, in this order; if none is on,
        // CurSocialType keeps its previous value.
        if (AllToggle.isOn)
        {
            CurSocialType = SocialType.All;
        }
        else if (FellowToggle.isOn)
        {
            CurSocialType = SocialType.Fellow;
        }
        else if (RelativeToggle.isOn)
        {
            CurSocialType = SocialType.Relative;
        }
        else if (OtherToggle.isOn)
        {
            CurSocialType = SocialType.Other;
        }
        else if (HatredToggle.isOn)
        {
            CurSocialType = SocialType.Hatred;
        }
        else if (DeadRelativeToggle.isOn)
        {
            CurSocialType = SocialType.DeadRelative;
        }
        UpdateRelationList();
    }
    public void Refresh(params object[] args)
    {
    }
    /// <summary>
    /// Returns early unless open, so a second Hide doesn't remove the listeners again;
    /// StopAllCoroutines cancels any pending scroll.
    /// </summary>
    public void Hide()
    {
        if (!IsOpen)
            return;
        IsOpen = false;
        mRelationItemList.ClearList();
        EventDispatcher.RemoveListener<int, SocialRecord>("Character.AddContactRecord", AddExperience);
        EventDispatcher.RemoveListener<int>("Character.RemoveFirstContactRecord", RemoveFirstExperience);
        StopAllCoroutines();
    }
    public void UnInit()
    {
    }
    
    private void UpdateRelationList()
    {
        // Taken from ListPool and returned at the end of this method, after SetDataList and
        // UpdateList have run.
        var ids = ListPool<int>.Get();
        bool chrIsJoinedSchool = m_Chr.IsJoinedSchool();
        // Counts as alliance membership only when the alliance exists, is a family and the
        // character hasn't betrayed it.
        bool chrIsJoinedAlliance = false;
        var alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(m_Chr.Alliance);
        if (alliance != null && alliance.IsFamily && !m_Chr.Betrayed)
            chrIsJoinedAlliance = true;
        switch (CurSocialType)
        {
            case SocialType.All:
                // IDs whose character no longer exists are gathered first and removed after the
                // loop, so RelationMap isn't changed while it is being enumerated; the All view
                // therefore also prunes stale entries.
                using(ListPool<int>.Block(out var deletes))
                {
                    foreach (var item in mSocialData.RelationMap)
                    {
                        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                        if (chr == null)
                        {
                            deletes.Add(item.Key);
                            continue;
                        }
                        ids.Add(item.Key);
                    }
                    foreach (var key in deletes)
                    {
                        mSocialData.RelationMap.Remove(key);
                    }
                }
                break;
            // In a school, every related character who is also in some school counts; otherwise,
            // in a family alliance, only unbetrayed members of the same alliance count; otherwise
            // the list stays empty.
            case SocialType.Fellow:
                if (chrIsJoinedSchool)
                {
                    foreach (var item in mSocialData.RelationMap)
                    {
                        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                        if(chr!=null&& chr.IsJoinedSchool())
                            ids.Add(item.Key);
                    }
                }
                else if (chrIsJoinedAlliance)
                {
                    foreach (var item in mSocialData.RelationMap)
                    {
                        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                        if (chr != null && chr.Alliance == m_Chr.Alliance && !chr.Betrayed)
                            ids.Add(item.Key);
                    }
                }
                break;
            case SocialType.Relative:
                //暂时只有亲戚和弟子/亲传关系
                foreach (var item in mSocialData.RelationMap)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                    if(chr == null)
                        continue;

                    var relation = item.Value;
                    // Only the first relation ID is checked: entries with no relation IDs are left
                    // out, and so are entries whose first ID is "b" or "g".
                    if (relation.RelationList != null && relation.RelationList.Count > 0)
                    {
                        string relationId = relation.RelationList[0];
                        if (relationId == "b" || relationId == "g")
                        {
                            continue;
                        }
                        ids.Add(item.Key);
                    }
                }
                break;
            // The reverse of Relative: keeps entries that have social data and either no relation
            // IDs or a first ID of "b" or "g". A school member then keeps only those outside any
            // school, a family member only those in another alliance or who betrayed theirs, and
            // anyone else keeps all of them.
            case SocialType.Other:
                if (chrIsJoinedSchool)
                {
                    foreach (var item in mSocialData.RelationMap)
                    {
                        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(item.Key);
                        if(socialData==null)
                            continue;

                        ChrRelation relation = item.Value;
                        if (relation.RelationList != null && relation.RelationList.Count > 0)
                        {
                            string relationId = relation.RelationList[0];
                            if (relationId != "b" && relationId != "g")
                            {
                                continue;
                            }
                        }
                        var tempChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                        if(tempChr!=null && !tempChr.IsJoinedSchool())
                            ids.Add(item.Key);
                    }
                }
                else if (chrIsJoinedAlliance)
                {
                    foreach (var item in mSocialData.RelationMap)
                    {
                        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(item.Key);
                        if (socialData == null)
                            continue;

                        ChrRelation relation = item.Value;
                        if (relation.RelationList != null && relation.RelationList.Count > 0)
                        {
                            string relationId = relation.RelationList[0];
                            if (relationId != "b" && relationId != "g")
                            {
                                continue;
                            }
                        }
                        //门派弟子、家族成员不算
                        var tempChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                        if(tempChr != null && (tempChr.Alliance != m_Chr.Alliance || tempChr.Betrayed))
                            ids.Add(item.Key);
                    }
                }
                else
                {
                    foreach (var item in mSocialData.RelationMap)
                    {
                        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(item.Key);
                        if (socialData == null)
                            continue;
                        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                        if (chr == null)
                            continue;
                        ChrRelation relation = item.Value;
                        if (relation.RelationList != null && relation.RelationList.Count > 0)
                        {
                            string relationId = relation.RelationList[0];
                            if (relationId != "b" && relationId != "g")
                            {
                                continue;
                            }
                        }

                        ids.Add(item.Key);
                    }
                }
                break;
            // Works the other way round from the other cases: scans every character's social data
            // and lists those whose hatred toward this character is above zero, skipping the
            // character itself and IDs with no existing character.
            case SocialType.Hatred:
                foreach (var item in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
                {
                    if (item.Key == m_Chr.ID)
                        continue;
                    var tempChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                    if (tempChr == null)
                        continue;
                    if (item.Value.GetHatred(m_Chr.ID) > 0)
                    {
                        ids.Add(item.Key);
                    }
                }
                break;
            case SocialType.DeadRelative:
                if (mSocialData.DeceasedRelatives != null)
                {
                    foreach (var item in mSocialData.DeceasedRelatives)
                    {
                        // One -1 placeholder per deceased relative; InitRelationItem reads each
                        // relative by row index, so only the count matters here.
                        ids.Add(-1);
                    }
                }
                break;
            default:
                break;
        }

        // Deceased-relative rows stay unsorted because each row index must line up with its entry
        // in DeceasedRelatives.
        if (CurSocialType != SocialType.DeadRelative)
        {
            ids.Sort(Comparison);
        }
        // UpdateList makes the dynamic list bind its visible rows through InitRelationItem.
        mRelationItemList.SetDataList(ids);
        mRelationItemList.UpdateList();
        ListPool<int>.Recycle(ids);
    }

    /// <summary>
    /// Binds one row. A live relation shows the name, then this character's hatred name if hatred
    /// is above zero or else its impression name, and in parentheses the target's feeling toward
    /// this character, chosen the same way. A deceased row shows only the name and relation names,
    /// with tooltip and mark turned off.
    /// </summary>
    private void InitRelationItem(Transform itemTransform, int index)
    {
        var trans = mContainer[itemTransform];
        // Even and odd rows alternate: index 4 uses colour 0, index 5 uses colour 1.
        trans.Image.color = m_ItemColors[index % 2];

        if (CurSocialType != SocialType.DeadRelative)
        {
            mRelationItemList.TryGetData(index, out int inputId);
            var relation = mSocialData.GetRelation(inputId, true);
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(inputId);

            // With no relation, both values fall back to 0, so the impression name for 0 is shown.
            int impression = relation != null ? relation.GetActualImpression() : 0;
            int hatred = relation != null ? relation.Hatred : 0;

            trans["RelationNameText"].TextMeshProUGUI.SetText(chr.GetName());
            if (hatred > 0)
            {
                trans["ImpressionNameText"].TextMeshProUGUI.SetText(SingletonMonoBehaviour<SocialContactModel>.Instance.GetHatredName(hatred));
            }
            else
            {
                trans["ImpressionNameText"].TextMeshProUGUI.SetText(SingletonMonoBehaviour<SocialContactModel>.Instance.GetImpressionName((impression)));
            }

            var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
            int targetImpression = socialData != null ? socialData.GetImpression(m_Chr.ID) : 0;
            int targetHatred = socialData != null ? socialData.GetHatred(m_Chr.ID) : 0;
            if (targetHatred > 0)
            {
                trans["TargetImpression"].TextMeshProUGUI.text =
                    Singleton<LocalizationManager>.Instance.Format("({0})", SingletonMonoBehaviour<SocialContactModel>.Instance.GetHatredName(targetHatred));
            }
            else
            {
                trans["TargetImpression"].TextMeshProUGUI.text =
                    Singleton<LocalizationManager>.Instance.Format("({0})", SingletonMonoBehaviour<SocialContactModel>.Instance.GetImpressionName(targetImpression));
            }
            trans["tooltip"].ToolTip.enabled = true;
            trans["mark"].Active = m_Chr.IsJoinedSchool();  //未入门派先不开放功能
            if (relation?.RelationList != null)
            {
                // Joins all relation names with the separator, so three IDs give "A、B、C".
                var sb = Util.GetStringBuilder();
                for (int i = 0; i < relation.RelationList.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append("、");
                    }
                    string rid = relation.RelationList[i];
                    string rname = SingletonMonoBehaviour<SocialContactModel>.Instance.GetRelationName(rid);
                    sb.Append(rname);
                }
                trans["RelationIDText"].TextMeshProUGUI.SetText(sb.ToString());
                Util.RecycleStringBuiler(sb);
            }
            else
            {
                trans["RelationIDText"].TextMeshProUGUI.SetText(string.Empty);
            }

            // Set without notify so binding a row doesn't fire the mark handler from
            // OnItemInstantiate and write Marked back.
            trans["mark"].Toggle.SetIsOnWithoutNotify(relation != null ? relation.Marked : false);
        }
        else
        {
            // The row index maps straight into DeceasedRelatives because these rows were neither
            // filtered nor sorted.
            var currentDeceasedRelative = mSocialData.DeceasedRelatives[index];
            trans["RelationNameText"].TextMeshProUGUI.SetText(currentDeceasedRelative?.Name);
            trans["ImpressionNameText"].TextMeshProUGUI.SetText(string.Empty);
            trans["TargetImpression"].TextMeshProUGUI.SetText(string.Empty);
            trans["tooltip"].ToolTip.enabled = false;
            trans["mark"].Active = false;
            if (currentDeceasedRelative?.RelationList != null)
            {
                var sb = Util.GetStringBuilder();
                for (int i = 0; i < currentDeceasedRelative.RelationList.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append("、");
                    }
                    string rid = currentDeceasedRelative.RelationList[i];
                    string rname = SingletonMonoBehaviour<SocialContactModel>.Instance.GetRelationName(rid);
                    sb.Append(rname);
                }
                trans["RelationIDText"].TextMeshProUGUI.SetText(sb.ToString());
                Util.RecycleStringBuiler(sb);
            }
            else
            {
                trans["RelationIDText"].TextMeshProUGUI.SetText(string.Empty);
            }
        }
    }
    /// <summary>
    /// Runs once per created row object. Both handlers look up the row's current ID from its
    /// transform when they fire, so a row reused for another index acts on the right character.
    /// </summary>
    private void OnItemInstantiate(Transform transform)
    {
        var trans = mContainer[transform];

        System.Func<PanelBase> posPanelInitFunc = () =>
        {
            if (mRelationItemList.TryGetData(transform, out int inputId))
            {
                var chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(inputId);
                // Passes the viewed character's data first and the hovered character's second;
                // PanelSocialTooltip.Show reads them in that order.
                PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SocialTooltip, mSocialData, chrSocialData);
                return panel;
            }
            return null;
        };
        trans["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.SocialTooltip, posPanelInitFunc);

        trans["mark"].SetToggleOnValueChanged((bool isOn) =>
        {
            if (mRelationItemList.TryGetData(transform, out int inputId))
            {
                // Stores the mark on the relation; CompareRelation moves marked rows to the top
                // the next time UpdateRelationList runs.
                ChrRelation relation = mSocialData.GetRelation(inputId);
                relation.Marked = isOn;
            }
        });
    }

    /// <summary>
    /// Rebuilds the log from mSocialData.Records, reusing or creating one item per record, then
    /// trims items beyond the record count.
    /// </summary>
    private void ShowExperienceList()
    {
        if (mSocialData != null)
        {
            int index = 0;
            foreach (var record in mSocialData.Records)
            {
                var recordUI = mContainer[mExperiencetemList.GetOrCreateItem(index++)];
                AddExperience(recordUI, record);
            }
        }

        mExperiencetemList.TrimItem(mSocialData.Records.Count);
    }

    /// <summary>
    /// Event handler: appends a new item at the end of the log, but only when the record belongs to
    /// the character being shown.
    /// </summary>
    private void AddExperience(int chrID, SocialRecord record)
    {
        if (chrID == m_Chr.ID)
        {
            var recordUI = mContainer[mExperiencetemList.GetOrCreateItem(mExperiencetemList.Count)];
            AddExperience(recordUI, record);
        }
    }

    /// <summary>
    /// A plain-text record shows its text alone when Time is 0 and otherwise gets the short date
    /// and a comma in front. A text-ID record always gets the date, then the localized text with
    /// placeholder i replaced by the i-th '|'-separated argument: Args "X|Y" fills placeholder 0
    /// with X and placeholder 1 with Y.
    /// </summary>
    private void AddExperience(TransformContainer recordUI, SocialRecord record)
    {
        if (!record.IsTextID)
        {
            if (record.Time == 0)
            {
                recordUI.TextMeshProUGUI.SetText(record.Text);
            }
            else
            {
                var sb = Util.GetStringBuilder();
                sb.Append(SingletonMonoBehaviour<TimeModel>.Instance.ConvertToShortChineseDate(record.Time)).Append("，")
                    .Append(record.Text);
                recordUI.TextMeshProUGUI.SetText(sb.ToString());
                Util.RecycleStringBuiler(sb);
            }


        }
        else
        {
            StringBuilder sb = Util.GetStringBuilder();
            sb.Append(SingletonMonoBehaviour<TimeModel>.Instance.ConvertToShortChineseDate(record.Time)).Append("，")
                .Append(Singleton<LocalizationManager>.Instance.GetText(record.Text));
            if (!string.IsNullOrEmpty(record.Args))
            {
                string[] args = record.Args.Split('|');
                for (int i = 0; i < args.Length; ++i)
                    sb.Replace(Singleton<LocalizationManager>.Instance.GetIndexPlaceholder(i), args[i]);
            }
            recordUI.TextMeshProUGUI.SetText(sb.ToString());
            Util.RecycleStringBuiler(sb);
        }

        // Requests at most one scroll per frame, and only while open and active, since Unity can't
        // start a coroutine on an inactive object.
        if (IsOpen && isActiveAndEnabled && !Scrolled)
        {
            Scrolled = true;
            StartCoroutine(ScrollToBottom());
        }
    }

    /// <summary>
    /// Event handler: drops the first log item, but only when the record belongs to the character
    /// being shown.
    /// </summary>
    private void RemoveFirstExperience(int chrID)
    {
        if (m_Chr.ID == chrID)
        {
            mExperiencetemList.RemoveItem(0);
        }
    }

    private IEnumerator ScrollToBottom()
    {
        // Waits until the end of the frame so items added this frame are in place, then clears
        // Scrolled so later additions can ask for another scroll; a vertical position of 0 is the
        // bottom.
        yield return wait;
        Scrolled = false;
        mExperienceScrollRect.verticalNormalizedPosition = 0;
        LayoutRebuilder.ForceRebuildLayoutImmediate(mExperienceScrollRect.transform as RectTransform);
    }

    /// <summary>
    /// 按标记、亲戚、好感排序
    /// </summary>
    private int CompareRelation(int idX, int idY)
    {
        // Sort order: marked before unmarked, relatives before others, no hatred before hatred,
        // then higher Impression first. A missing relation counts as unmarked, not a relative,
        // without hatred and with impression 0.
        var relationX = mSocialData.GetRelation(idX, true);
        var relationY = mSocialData.GetRelation(idY, true);

        bool markedX = relationX != null ? relationX.Marked : false;
        bool markedY = relationY != null ? relationY.Marked : false;

        if (markedX != markedY)
        {
            return markedX ? -1 : 1;
        }

        bool relativeX = relationX != null ? relationX.IsRelative() : false;
        bool relativeY = relationY != null ? relationY.IsRelative() : false;
        if (relativeX != relativeY)
        {
            return relativeX ? -1 : 1;
        }

        bool hatredX = relationX != null ? relationX.Hatred > 0 : false;
        bool hatredY = relationY != null ? relationY.Hatred > 0 : false;

        if (hatredX != hatredY)
        {
            return hatredX ? 1 : -1;
        }

        int impressionX = relationX != null ? relationX.Impression : 0;
        int impressionY = relationY != null ? relationY.Impression : 0;

        // Negating puts the larger value first: X=80 and Y=20 give CompareTo 1, returned as -1, so
        // X sorts ahead.
        return -impressionX.CompareTo(impressionY);
    }

}
