/*
 * Binds a map entity to a non-player Character, found through TargetID and cached in Target, and
 * runs that character's life on the map. Map hooks such as Scan, OnDayUpdated, Notify and
 * UpdateShowState drive the timers kept in temporary values, wandering, greetings and meet-player
 * checks. MoveTo and Navigation move the entity between regions and tell the player when it leaves
 * or arrives. Talking, gifts of money or items, competing and attacks lead into
 * ChangeImpressionOfLeader, IncreaseHatredOfLeader, trigger events and BattleManager requests.
 * Faint, Awake, Die, Reset and Recover move the entity between its states. Many methods read
 * Target without a null check, so Init or UpdateTargetId must have set it before they run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using Custom;
using LitJson;
using UnityEngine;

/// <summary>
/// Export saves only ActiveAttack and Team on top of the base entity data. The navigation fields,
/// the talk counter and the Target cache live only at runtime and are rebuilt by Init or by later
/// calls after loading.
/// </summary>
public class CharacterEntity : MapEntityData
{
    /// <summary>
    /// When true, MeetPlayer makes this entity attack the party on sight unless it has
    /// NoActiveAttack or is already a battle enemy. GetEditorName also adds a hostile tag for base
    /// entities with this flag.
    /// </summary>
    public bool ActiveAttack;
    /// <summary>
    /// CallCoagent treats entities with the same nonzero Team and the same ModID as one fighting
    /// group, and they join a battle whatever their social or alliance ties are.
    /// </summary>
    public int Team;
    // 2024-08-27已合并至Character内,存档中旧数据已转移
    [Obsolete]
    public List<int> BackPackList;

    /// <summary>
    /// Counts Normal-state scans for the talk and wander cycle. Scan resets it at 5 and Init seeds
    /// it at random. It is not saved, so it starts fresh after every load.
    /// </summary>
    private int MoveAndTalkInterval;
    /// <summary>
    /// Index of the next NavigationSteps entry to execute. It goes back to 0 whenever a new path is
    /// fetched or the current path runs out.
    /// </summary>
    private int Step;
    /// <summary>
    /// Map and region of the cached path. Null means no path is cached, so the next Navigation call
    /// always asks the path finder again.
    /// </summary>
    private string NavigationMapID;
    private string NavigationRegionID;
    /// <summary>
    /// Path steps filled by MapEntityModel.Navigation. The step objects go back to MapModel's pool
    /// when cleared. The list is created on the first Navigation call and is null until then.
    /// </summary>
    private List<NavigationStep> NavigationSteps;

    /// <summary>
    /// Cached Character for TargetID, set by Init and UpdateTargetId. It is null when no character
    /// exists for that ID, and Scan and OnDayUpdated then queue the entity for destruction.
    /// </summary>
    private Character Target;

    /// <summary>
    /// Builds an entity from saved JSON: the base fields first, then this class's two fields. A
    /// missing key leaves ActiveAttack false and Team 0, the values of a new instance. Target stays
    /// null until Init or UpdateTargetId runs.
    /// </summary>
    public static CharacterEntity ConvertTo(IJsonWrapper input)
    {
        // The parameterless constructor already sets Type to Character, so the loaded entity has
        // the right type even if the base data does not set it.
        var retValue = new CharacterEntity();
        // TempValues must exist before the base conversion runs, in case it fills temporary
        // values.
        retValue.TempValues = new Dictionary<int, int>();

        // The base conversion fills the shared entity fields on the same instance, so it must run
        // before the fields of this class are read.
        MapEntityData.Convert(retValue, input);

        IJsonWrapper data;
        // The keys "2" and "3" must match the ones written in Export, or these fields are lost on
        // load.
        if( input.TryGetData("2", out data) )
        {
            // Stored as 1/0. Any other number loads as false.
            retValue.ActiveAttack = data.GetInt() == 1;
        }
        if( input.TryGetData("3", out data))
        {
            // Any stored int is kept as it is. Team 0 later counts as no team in CallCoagent.
            retValue.Team = data.GetInt();
        }

        return retValue;
    }

    /// <summary>
    /// Writes one JSON object that holds the base fields plus keys "2" and "3". The base Export
    /// runs between the object start and end written here, so it has to add properties to this
    /// object rather than open its own.
    /// </summary>
    public override void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();

        base.Export(writer);

        // Written after the base fields inside the same object, using the keys ConvertTo reads
        // back.
        writer.WritePropertyName("2");
        writer.Write(ActiveAttack ? 1 : 0);
        writer.WritePropertyName("3");
        writer.Write(Team);

        writer.WriteObjectEnd();
    }
    /// <summary>
    /// Hands every cached step back to the pool and empties the list. Calling it before the list
    /// exists does nothing and leaves the list null.
    /// </summary>
    private void ClearNavigationSteps()
    {
        if (NavigationSteps != null)
        {
            // Steps are handed back to MapModel's pool before the list is cleared, so the same
            // objects must not be used after this.
            foreach (NavigationStep step in NavigationSteps)
            {
                MapModel.Instance.RecycleStep(step);
            }
            NavigationSteps.Clear();
        }
    }
    
    /// <summary>
    /// Moves this entity one step along a path toward the target map and region, keeping the path
    /// between calls. Each step goes through MoveTo with executeMeetPlayer true, so reaching the
    /// player's region can start a meeting. Example: a three-step path takes three calls, and the
    /// third call moves and then clears the cache.
    /// </summary>
    public void Navigation(string targetMapID, string targetRegionID)
    {
        // Already at the target: return without touching the cached path.
        if (targetMapID == LocationID && targetRegionID == RegionID)
        {
            return;
        }
        // The path is recomputed only when the target changes. Repeated calls with the same target
        // reuse the cached steps and the Step cursor.
        if (targetMapID != NavigationMapID || targetRegionID != NavigationRegionID)
        {
            if (NavigationSteps == null)
            {
                NavigationSteps = new List<NavigationStep>();
            }
            else
            {
                ClearNavigationSteps();
            }
            // Step restarts at 0 because the new path begins at its first entry.
            Step = 0;
            NavigationMapID = targetMapID;
            NavigationRegionID = targetRegionID;
            // The path finder fills NavigationSteps in place, so the list must exist and be empty
            // before this call. That is why it is either created or cleared just above.
            MapEntityModel.Instance.Navigation(ID, targetMapID, targetRegionID, NavigationSteps);
        }
        // Only one step is taken per call, so callers advance the path by calling repeatedly.
        if (NavigationSteps.Count > Step)
        {
            // Step moves forward before MoveTo runs, so a step whose region MoveTo ignores still
            // counts as used, and the path does not stall on it.
            NavigationStep step = NavigationSteps[Step++];
            MoveTo(step.Direction, step.MapID, step.RegionID, true);
        }
        // After the last step, or when the path finder produced no steps, the cache is cleared.
        // The next call then searches again.
        if (Step >= NavigationSteps.Count)
        {
            Step = 0;
            NavigationMapID = null;
            NavigationRegionID = null;
            ClearNavigationSteps();
        }
    }

    /// <summary>
    /// Returns a copy made by CloneObject(false). The cast assumes CloneObject returns a
    /// CharacterEntity for this instance.
    /// </summary>
    public override MapEntityData CloneEntity()
    {
        var cloned = (CharacterEntity)this.CloneObject(false);
        // Only a null TempValues on the source is replaced on the clone, so a clone never ends up
        // without the dictionary.
        if (TempValues == null)
        {
            cloned.TempValues = new Dictionary<int, int>();
        }
        return cloned;
    }


    /// <summary>
    /// Used by ConvertTo. ActiveAttack stays false and Team 0 until the saved values are read.
    /// </summary>
    public CharacterEntity() 
    {
        Type = (int)MapEntityType.Character;
    }

    /// <summary>
    /// Binds the entity to character targetID through the base constructor. Target is not looked up
    /// here, so Init must run before the character is used.
    /// </summary>
    public CharacterEntity(string id, string infoID, int targetID) : base(id, infoID, targetID)
    {
        // ActiveAttack is cleared explicitly here. Team keeps its default of 0, so a new entity
        // belongs to no team.
        ActiveAttack = false;
        Type = (int)MapEntityType.Character;
    }

    /// <summary>
    /// Prefers the live character's name. Without Target it falls back to the name in the character
    /// info that the entity info points to. That fallback reads info.TargetID directly, so the
    /// entity info must exist.
    /// </summary>
    public override string GetName()
    {
        if (Target != null)
        {
            return Target.GetName();
        }
        else
        {
            MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
            return CharacterModel.Instance.GetChrInfoByID(info.TargetID).GetName();
        }       
    }

    /// <summary>
    /// Builds the character's full name with at most one status prefix, chosen in priority order:
    /// comatose, tied up, a school dispatch tag, follower, then the AI activity. Example: a
    /// sleeping outsider with an AI gets the sleeping text followed by the full name. Target is
    /// read without a null check.
    /// </summary>
    public override string GetFullName()
    {
        Character chr = Target;
        string text = chr.GetFullName();
        StringBuilder builder = Custom.Util.GetStringBuilder();
        if (CheckState(EntityState.Comatose))
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetText("628"));
        }
        else if (CheckState(EntityState.TiedUp))
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetText("791"));
        }
        else if(chr.IsJoinedSchool())
        {
            // A member may have no work data, and then no tag is added.
            WorkData data = SchoolModel.Instance.GetWorkData(chr.ID);
            // Travel and None dispatches show no tag.
            if (data != null && data.Dispatch != DispatchType.Travel && data.Dispatch != DispatchType.None)
            {
                DispatchInfo info = CharacterModel.Instance.GetDispatchInfo((int)data.Dispatch);
                // The dispatch name is wrapped in a rich-text color tag, and that tag sits between
                // a literal < and >, so the name appears in green inside angle brackets.
                builder.AppendFormat("<<color=#00ff00>{0}</color>>", info.GetName());
            }
        }
        else
        {
            // Followers are checked before the AI status, so a follower never shows an activity
            // tag even if it has an AI.
            if( MapEntityModel.Instance.IsFollower(ID))
            {
                builder.Append(Singleton<LocalizationManager>.Instance.GetText("1162"));
            }
            else if (MapEntityAIManager.Instance.GetMapEntityAI(ID) is MapEntityAI entityAI)
            {
                // AI statuses not listed in this switch add no prefix, so the plain full name is
                // returned.
                switch (entityAI.Status)
                {
                    case AIStatus.Sleeping:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1094"));
                        break;
                    case AIStatus.Training:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1095"));
                        break;
                    case AIStatus.Zazen:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1096"));
                        break;
                    case AIStatus.Gamble:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1101"));
                        break;
                    case AIStatus.Working:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1139"));
                        break;
                    case AIStatus.Confession:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1172"));
                        break;
                    case AIStatus.PerformMartial:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1208"));
                        break;
                    case AIStatus.Reading:
                        builder.Append(Singleton<LocalizationManager>.Instance.GetText("1401"));
                        break;
                }
            }           
        }
        // Status prefixes are added only when one applied. The builder is always handed back to
        // the pool.
        if (builder.Length > 0)
        {
            builder.Append(text);
            text = builder.ToString();
        }
        Custom.Util.RecycleStringBuiler(builder);

        return text;
    }

    /// <summary>
    /// Label used by editing tools. Mod entities always get the mod tag before the name. The
    /// hostile tag appears only for base entities, ModID 0, that have ActiveAttack set.
    /// </summary>
    public override string GetEditorName()
    {
        MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
        // Missing info or a missing character shows a red lost-entity label instead of failing.
        string name = CharacterModel.Instance.GetChrInfoByID(info?.TargetID)?.GetName() ?? "<color=#ff0000>已丢失实体</color>";
        if (ModID == 0)
        {
            if (ActiveAttack)
            {
                return Singleton<LocalizationManager>.Instance.Format("{0}(<color=#ff0000>敌对</color>)",name);
            }
            else
            {
                return name;
            }
        }
        else
        {
            return Singleton<LocalizationManager>.Instance.Format("{1} {0}", name, "<color=#00ff00>模组</color>");
        }
    }

    /// <summary>
    /// A non-empty custom description always wins. Otherwise the character's own description is
    /// used, or null when Target is missing.
    /// </summary>
    public override string GetDesc()
    {
        if (!string.IsNullOrEmpty(CustomDesc))
        {
            return CustomDesc;
        }
        return Target?.GetDesc();
    }

    /// <summary>
    /// Rebinds the entity to another character and refreshes Target at once. Target becomes null if
    /// that ID has no character, and then the null handling in Scan, OnDayUpdated and Reset
    /// applies.
    /// </summary>
    public override void UpdateTargetId(int targetId)
    {
        TargetID = targetId;
        // Later reads in Reset use the new Target straight after this call, so the lookup has to
        // happen here and not lazily.
        Target = CharacterModel.Instance.GetChrByID(TargetID);
    }

    /// <summary>
    /// Returns null when Target is missing or is not a T.
    /// </summary>
    public override T GetTarget<T>()
    {
        return Target as T;
    }

    /// <summary>
    /// The backpack list belongs to the Character, not to the entity, so changes made through the
    /// returned list change the character's items directly. Callers that add items must pass false.
    /// With Target null even that returns null.
    /// </summary>
    public override List<int> GetBackpackList(bool readOnly = true)
    {
        if (!readOnly)
        {
            // A backpack is created only for writable access. Read-only access can return null.
            if (Target != null && Target.Backpack == null)
            {
                Target.Backpack = new List<int>();
            }
        }
        return Target?.Backpack;
    }

    

    public override void Notify()
    {
        // Only Normal entities react. MeetPlayer runs first, and a greeting follows only if
        // nothing MeetPlayer started blocks it.
        if (CheckState(EntityState.Normal))
        {
            // MeetPlayer can change the state, so the greeting checks State again afterwards.
            MeetPlayer();
            if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) && 
                State == EntityState.Normal && 
                !MapModel.Instance.HasState(MapPlayerState.Attacked))
            {
                Greeting();
            }
        }
    }

    /// <summary>
    /// Decides what happens when this entity and the player meet. In order: trigger events, then
    /// the first match among arrest, active attack, family-territory attack and random quest
    /// interaction, and finally the enrollment guide. An arrest, an attack or a consumed quest
    /// interaction returns before the guide.
    /// </summary>
    public override void MeetPlayer()
    {
        // Moving and map updates skip meetings entirely, so no trigger fires mid-transition.
        if (MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating)
        {
            return;
        }
        Character chr = Target;
        // School members and entities without a character never react to the player here.
        if (chr == null || chr.IsJoinedSchool())
        {
            return;
        }

        // Meet-player triggers fire only when no panel, arrest, attack or active attacker is
        // pending.
        if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) && !MapModel.Instance.HasState(MapPlayerState.Arrested) && !MapModel.Instance.HasState(MapPlayerState.Attacked) && MapModel.Instance.ActiveAttackChrIDList.Count == 0)
        {   
            // The context comes from a pool and goes back after both trigger calls. The arguments
            // set here are what the trigger conditions read.
            Context context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.MeetPlayer);
            context.SetIntArg(ContextArgType.TriggerPlayer, CharacterModel.Instance.mUserData.LeaderChrID);
            context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
            // The generic entity triggers run first and the entity-specific ones second, both with
            // the same context.
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
            ContextModel.Instance.Recycle(context);
        }

        if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) && !MapModel.Instance.HasState(MapPlayerState.Arrested))
        {
            if (!MapModel.Instance.HasState(MapPlayerState.Attacked) && !HasProperty(EntityProperty.NoActiveAttack) &&
                CriminalModel.Instance.CheckFoundCriminal(this))
            {
                MapModel.Instance.AddState(MapPlayerState.Arrested);
                return;
            }
            else if (ActiveAttack && !HasProperty(EntityProperty.NoActiveAttack) && !BattleManager.Instance.IsBattleEnemy(TargetID))
            {
                // attack stays true for entities without Bully, so they always attack once this
                // branch is reached.
                bool attack = true;
                if (HasProperty(EntityProperty.Bully))
                {
                    bool found = false;
                    // found is never reset and the loop has no break, so one strong dispatched
                    // member is enough to set it.
                    foreach (int id in MapModel.Instance.mUserData.DispatchedChrIDList)
                    {
                        Character dispatchedChr = CharacterModel.Instance.GetChrByID(id);
                        // A bully holds back if any dispatched member ranks more than 2 above it.
                        // Example: 7 against 4 is enough, 6 against 4 is not.
                        if (dispatchedChr.GetRank() - Target.GetRank() > 2)
                        {
                            found = true;
                        }
                    }
                    // A party of more than three members also deters the bully, whatever the
                    // ranks.
                    if (found || MapModel.Instance.mUserData.DispatchedChrIDList.Count > 3)
                    {
                        attack = false;
                        // Which record text is used depends only on whether the party has more
                        // than one member.
                        if (MapModel.Instance.mUserData.DispatchedChrIDList.Count > 1)
                        {
                            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1015", Target.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                        }
                        else
                        {
                            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1016", Target.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                        }
                    }
                }
                if (attack)
                {
                    Character leader = CharacterModel.Instance.GetLeader();

                    // The attack line is optional. With no attack lines configured, the entity
                    // attacks without a line.
                    LanguageData data = Info.GetChatLanguage(EntityChatType.AttackText);
                    if (data != null && data.Map.Count != 0)
                    {
                        // Lines are keyed "0", "1" and so on, so a random index from 0 to Count-1
                        // picks one of them.
                        int index = UnityEngine.Random.Range(0, data.Map.Count);
                        string text = data.GetText(index.ToString());
                        text = Util.SetTextColor("#00C8C8", text);
                        string text2 = TextFormater.FormatDialogueText(text, Target, leader);
                        RecordModel.Instance.AddRecord(CustomColor.Normal, text2);
                    }

                    // An active attacker joins the attacker list instead of starting a battle at
                    // once.
                    AttemptToKillPlayer(true);
                }
                // Returns even when a bully held back, so an ActiveAttack entity never reaches the
                // family check, the quest interaction or the guide.
                return;
            }
            else
            {
                // Reached only when there is no arrest and no active attack, including entities
                // with NoActiveAttack.
                var    allianceInfo = AllianceModel.Instance.GetAllianceInfo(Target.Alliance);
                if (!BattleManager.Instance.IsBattleEnemy(TargetID) && allianceInfo.IsFamily && !HasProperty(EntityProperty.NoActiveAttack) && !Target.Betrayed)
                {
                    // The region is read at the entity's current location. A ForbidFight region
                    // blocks the family attack but still lets the quest interaction below run.
                    RegionInfo region = MapModel.Instance.GetRegionInfo(LocationID, RegionID);
                    if (!region.CheckAttributes(RegionAttributes.ForbidFight))
                    {
                        bool   catchPlayer     = false;
                        //当他属于一个帮派，我们又处在这个帮派的势力范围内
                        AllianceRelationForSchool status;
                        SchoolModel.Instance.TryGetAllianceRelation(Target.Alliance, out status);
                        // Outside the family's home map catchPlayer stays false, so nothing
                        // happens in this block.
                        if (LocationID.Equals(allianceInfo.FamilyMapID))
                        {
                            // A family member attacks in its own family's home map only while the
                            // school relation is below Allies.
                            catchPlayer = status.GetActualLevel() < AllianceRelationLevel.Closest;
                        }
                        if (catchPlayer)
                        {
                            Character leader = CharacterModel.Instance.GetLeader();   
                            string    text;
                            // The caught-enemy text has a single-member form, index 0, and a group
                            // form, index 1.
                            if (MapModel.Instance.mUserData.DispatchedChrIDList.Count > 1)
                            {
                                text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CatchFamilyEnemy[1]);
                            }
                            else
                            {
                                text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CatchFamilyEnemy[0]);
                            }
                            text = TextFormater.FormatDialogueText(text, Target, leader);
                            RecordModel.Instance.AddRecord(CustomColor.Yellow, text);
                            AttemptToKillPlayer(true);
                            return;
                        }
                    }
                }
                // Quest interactions on meeting are tried only when no attack is pending at all,
                // neither an Attacked state nor a queued active attacker.
                if(!MapModel.Instance.HasState(MapPlayerState.Attacked) && MapModel.Instance.ActiveAttackChrIDList.Count == 0)
                {
                    // A random quest interaction on meeting consumes the meeting.
                    if( RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Meat, ID))
                    {
                        return;
                    }
                }
            }
        }
        // The guide runs even after an attack branch returns early only when none returned, and it
        // is reached only by enrollable characters.
        if (CanEnroll())
        {
            GuideModel.Instance.TryGuide(7);
        }
    }

    /// <summary>
    /// Sends a static entity back to its origin region. A dynamic entity, or one already home, is
    /// left alone. A leave message is recorded if the player was in the old region. If the player
    /// is instead in the origin region, MeetPlayer runs.
    /// </summary>
    public override void ReturnHome()
    {
        if (!Dynamic)
        {
            if (LocationID != OriginLocationID || RegionID != OriginRegionID)
            {
                // Read before MoveEntity changes the location, so it describes the region being
                // left.
                bool isOldPosition = MapModel.Instance.IsPlayerPosition(LocationID, RegionID);
                MapModel.Instance.MoveEntity(OriginLocationID, OriginRegionID, this);

                if (isOldPosition)
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityLeaveMsg);
                    text = text.ReplaceParam("ENTITY", Target.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                }
                else if (MapModel.Instance.IsPlayerPosition(OriginLocationID, OriginRegionID))
                {
                    MeetPlayer();
                }
            }
        } 
    }

    /// <summary>
    /// Periodic update for one entity. Timers and poison run for every existing character. School
    /// members and applicants stop after that. Non-followers then run the base scan, visibility
    /// refresh and the five-scan talk and wander cycle. Normal entities without an AI are restored
    /// last. Example: a WakeUpTime of 1000 wakes the entity on the first scan at TotalQuarters 1000
    /// or later.
    /// </summary>
    public override void Scan()
    {
        Character chr = Target;
        if (chr == null)
        {
            // An entity whose character is gone is queued for destruction and skips the rest of
            // the scan.
            MapEntityModel.Instance.AddToDestructionList(ID, false);
            Debug.Log(Singleton<LocalizationManager>.Instance.Format("Scan:找不到{0},{1},{2}", InfoID, ID, TargetID));
            return;
        }
        int value;
        // WakeUpTime is set by a battle faint and removed by Awake, Faint(true) and Recover.
        if (TryGetTempValue(EntityTempValue.WakeUpTime, out value))
        {
            // Awake(true) removes WakeUpTime first, so this wake-up fires only once.
            if (TimeModel.Instance.mUserData.TotalQuarters >= value)
            {
                Awake(true);
            }
        }
        if( TryGetTempValue(EntityTempValue.BeHitTime,out value))
        {
            // Once the hit window has passed, the next faint starts a new window and a new hit
            // count.
            if(value <= TimeModel.Instance.mUserData.TotalQuarters)
            {
                RemoveTemporaryValue(EntityTempValue.BeHitTime);
                RemoveTemporaryValue(EntityTempValue.BeHitCount);
            }
        }
        // Poison is updated before the school and enrollment returns, so it also ticks for those
        // characters.
        chr.UpdatePoisonEffect(0);

        if (chr.IsJoinedSchool())
        {   
            return;
        }

        if (SchoolModel.Instance.IsEnrollChr(TargetID))
        {
            return;
        }

        // Read once before the base scan. An AI added during this scan is first seen on the next
        // one.
        bool hasAI = MapEntityAIManager.Instance.HaveAI(ID);
        if (!MapEntityModel.Instance.IsFollower(ID))
        {
            base.Scan();

            // Only Normal and Hide entities have their shown state recomputed here. Comatose, dead
            // and tied-up entities are left as they are.
            if (State == EntityState.Normal || State == EntityState.Hide)
            {
                // Passing true allows a reset when the entity reappears as Normal.
                UpdateShowState(true);
            }
            // State is read again after UpdateShowState, so an entity that has just been hidden
            // does not talk or wander in this scan.
            if (State == EntityState.Normal)
            {
                // Talk and wander happen every fifth normal scan. Init randomises the start to
                // 0..4 so that entities do not all act on the same scan.
                MoveAndTalkInterval++;
                if (MoveAndTalkInterval >= 5)
                {
                    MoveAndTalkInterval = 0;
                    // RandomTalk runs for AI entities too. Only the wandering is left to the AI.
                    RandomTalk();
                    if (!hasAI)
                    {
                        RandomMove(false);
                    }
                }
            }
        }      

        // Entities without AI are fully healed, rested and fed every scan, because no AI restores
        // these values for them.
        if (State == EntityState.Normal && !hasAI) //实体AI负责回复体力饥饿值
        {   
            // Each injury's effect is removed from the character before the map is cleared, so the
            // stat changes the injuries made are undone.
            if (chr.InjuryMap != null && chr.InjuryMap.Count > 0)
            {
                foreach (var item in chr.InjuryMap)
                {
                    item.Value.RemoveEffect(chr);
                }
                chr.InjuryMap.Clear();
            }
            // Stamina and hunger are set to the configured initial values, not raised by a delta,
            // so every scan gives the same result.
            chr.SetStatRawValue(CharacterPropertyType.Stamina, MapEntityAIModel.Instance.mGameData.StaminaInitValue);
            chr.SetStatRawValue(CharacterPropertyType.Hunger, MapEntityAIModel.Instance.mGameData.HungerInitValue);
        }
    }

    /// <summary>
    /// Daily update. It clears the daily counters of every existing character, ages AI characters,
    /// refreshes equipment for AI-less humans in Normal state and lets hatred of the leader decay.
    /// Applicants stop after the aging step. Example: elapsedDays 3 adds 3 to ElapsedDays of an AI
    /// character.
    /// </summary>
    public override void OnDayUpdated(int elapsedDays)
    {
        Character chr = Target;
        if (chr == null)
        {
            MapEntityModel.Instance.AddToDestructionList(ID, false);
            Debug.Log(Singleton<LocalizationManager>.Instance.Format("OnDayUpdated:找不到{0},{1},{2}", InfoID, ID, TargetID));
            return;
        }
        // These counters are per-day limits, so they are cleared at each day change.
        RemoveTemporaryValue(EntityTempValue.TalkTimes);
        // Clearing StolenTimes and CompeteFlag here resets the stealing count and reopens
        // competing each day.
        RemoveTemporaryValue(EntityTempValue.StolenTimes);
        RemoveTemporaryValue(EntityTempValue.CompeteFlag);

        bool hasAI = MapEntityAIManager.Instance.HaveAI(ID);
        if (hasAI)
        {
            // Only AI characters age with the days.
            chr.ElapsedDays += elapsedDays;

            //在NPC30岁以后长出胡子
            if (chr.GetRealAge() >= 30 && CharacterModel.Instance.TryGetCustomChrImage(TargetID, out CharacterImageSet set))
            {
                // Part slot 9 is filled only when it is still empty and the gender value is 0.
                if (set.Gender == 0 && set.PartDict != null && set.PartDict.TryGetValue(9, out CharacterImagePart part) && part.SPName == null)
                {
                    // The image part is changed in place on the stored image set.
                    part.RandomSP(set.Gender);
                }
            }
        }
        if (SchoolModel.Instance.IsEnrollChr(TargetID))
        {
            return;
        }
        if (State == EntityState.Normal)
        {
            // Non-human or member entities in Normal state return here and skip the social
            // handling below. In other states they go on.
            if (!chr.IsHuman() || chr.IsJoinedSchool())
            {
                return;
            }
            if (!hasAI)
            {
                // The argument tells whether the player is in the entity's region.
                chr.RefreshEquipment(MapModel.Instance.IsPlayerPosition(LocationID, RegionID));
            }
        }
        if (!hasAI)
        {
            // The social data is used without a null check, so GetSocialData must return an object
            // for TargetID.
            ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
            if (chr.Alliance == AllianceModel.Instance.mGameData.CivilianID)
            {
                // Civilian hatred of the leader fades by 25 per day for entities without AI.
                // School members get the same decay below.
                socialData.ChangeHatred(CharacterModel.Instance.mUserData.LeaderChrID, -25);
            }
            // This runs after the decay, so a relation whose hatred reached 0 today can be dropped
            // in the same call.
            if (socialData.RelationMap.TryGetValue(CharacterModel.Instance.mUserData.LeaderChrID, out ChrRelation relation))
            {
                // A relation that has dropped to all zeroes is removed to keep the map small.
                if (relation.Hatred == 0 && relation.Impression == 0 && (relation.RelationList == null || relation.RelationList.Count == 0))
                {
                    socialData.RelationMap.Remove(CharacterModel.Instance.mUserData.LeaderChrID);
                }
            }
        }
        else if (chr.IsJoinedSchool())
        {
            // AI characters that are not members get no hatred decay in this method.
            ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
            socialData.ChangeHatred(CharacterModel.Instance.mUserData.LeaderChrID, -25);
        }
    }

    /// <summary>
    /// Recomputes the shown state from the entity info and acts only on a change. Becoming Normal
    /// may reset the entity. In the player's region it then adds the appear text, shows the entity
    /// on the map and runs MeetPlayer. Any other new state there adds the disappear text and hides
    /// the entity.
    /// </summary>
    public override void UpdateShowState(bool allowReset)
    {
        // The old state is kept so the change test below sees the value before GetShowState's
        // result is applied.
        EntityState oldState = State;
        EntityStateResult stateResult = GetShowState(Info);
        State = stateResult.State;
        // Messages and broadcasts are sent only when the shown state actually changes.
        if (oldState == State)
        {
            return;
        }
        if (State == EntityState.Normal)
        {
            if (stateResult.Reset && allowReset)
            {
                // A reset on reappearing is skipped when the caller disallows it. Reset itself
                // passes false so it cannot recurse through here.
                Reset(false);
            }          
            if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
            {
                if (stateResult.ShowDesc)
                {
                    string text = Info.GetAppearDesc();
                    // An empty appear text means no message. Showing the entity and the meeting
                    // still happen.
                    if (text.Length > 0)
                    {
                        Character chr = GetTarget<Character>();
                        text = TextFormater.FormatDialogueText(text, chr, CharacterModel.Instance.GetLeader());
                        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    }
                }
                //地图界面中对实体进行显示
                EventDispatcher.Broadcast<string,bool>("Map.ShowEntity", ID, true);
                // MeetPlayer runs after the show broadcast, so an attack or arrest happens with
                // the entity already visible.
                MeetPlayer();
            }
        }
        else
        {
            if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
            {
                if (stateResult.ShowDesc)
                {
                    string text = Info.GetDisappearDesc();
                    if (text.Length > 0)
                    {
                        Character chr = GetTarget<Character>();
                        text = TextFormater.FormatDialogueText(text, chr, CharacterModel.Instance.GetLeader());
                        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    }
                }
                //地图界面中对实体进行隐藏
                EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", ID, false);
            }
        }
    }

    /// <summary>
    /// Restores the entity to its starting condition. For outsiders and entities without a
    /// character it drops the mate, follower, assistant and hostage roles, replaces a dead or
    /// missing character, re-initialises the AI data, moves a static entity home, rolls the
    /// backpack again and, if asked, refreshes the shown state. School members are only recovered.
    /// </summary>
    public override void Reset(bool updateShowState)
    {
        base.Reset(updateShowState);
        
        Character chr = Target;
        // School members are only recovered. They keep their mate, follower and hostage status.
        if( chr == null || !chr.IsJoinedSchool())
        {
            // The mate case goes through UnsetMate. Any other entity is removed from both the
            // follower and assistant sets.
            if (MapEntityModel.Instance.mUserData.MateID == ID)
            {
                MapEntityModel.Instance.UnsetMate();
            }
            else
            {
                MapEntityModel.Instance.FollowerSet.Remove(ID);
                MapEntityModel.Instance.AssistantSet.Remove(ID);
            }
            if (MapEntityModel.Instance.mUserData.HostageID == ID)
            {
                MapEntityModel.Instance.mUserData.HostageID = null;
            }

            // A dead or missing character is replaced by a newly generated one. The old
            // character-to-entity mapping must be removed before the new ID is mapped.
            if (State == EntityState.Dead || chr == null)
            {
                CharacterModel.Instance.RemoveChr(TargetID, chr, true);
                MapEntityModel.Instance.RemoveChrIDToEntityID(TargetID);
                // The replacement character is generated from this entity's InfoID.
                chr = CharacterModel.Instance.GenerateCharacter(InfoID);
                // UpdateTargetId also refreshes Target, so the AI re-initialisation and
                // RandomBackpack below work on the new character.
                UpdateTargetId(chr.ID);
                MapEntityModel.Instance.SetChrIDToEntityID(TargetID, ID);
            }
            else
            {
                // A living character is healed in place and keeps its ID, so no mapping changes
                // are needed.
                chr.Recover();
            }
            MapEntityAIData aiData = MapEntityAIManager.Instance.GetMapEntityAIData(ID);
            if (aiData != null)
            {
                // The AI's shared data is re-initialised with the possibly new character, so the
                // AI does not keep the old one.
                SharedAIData sharedAIData = aiData.AITree.GetVariable("AIData") as SharedAIData;
                sharedAIData.Value.Init(aiData.EntityAI, chr, this);
            }
            if (!Dynamic)
            {
                // Dynamic entities stay where they are. Static ones go back to their origin
                // region.
                MapModel.Instance.MoveEntity(OriginLocationID, OriginRegionID, this);
            }

            // The backpack is rolled after the move, on the new or recovered character.
            RandomBackpack();
            if (updateShowState)
            {
                UpdateShowState(false);
            }
        }
        else
        {
            Recover();
        }
    }

    /// <summary>
    /// Heals the character and lifts the Hide, Dead and Comatose states. Tied-up and other states
    /// are left unchanged. The map item is refreshed when the player is in the region.
    /// </summary>
    public override void Recover()
    {
        Target.Recover();
        switch (State)
        {
            case EntityState.Hide:
                {
                    int value;
                    // A hidden entity stays hidden while ShowFlag is 1.
                    if (!TryGetTempValue(EntityTempValue.ShowFlag, out value) || value != 1)
                    {
                        // Hide with no ShowFlag, or with a value other than 1, becomes Normal.
                        State = EntityState.Normal;
                    }
                }
                break;
            case EntityState.Dead:
                //被中断的复活事件可以重新开始了
                RemoveTemporaryValue(EntityTempValue.ResetTime);
                State = EntityState.Normal;
                break;
            case EntityState.Comatose:
                //被中断的唤醒事件可以重新开始了
                RemoveTemporaryValue(EntityTempValue.WakeUpTime);
                State = EntityState.Normal;
                break;
        }
        if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
        {
            EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
        }
    }

    /// <summary>
    /// Binds Target from TargetID and prepares the entity. A first-time init rolls the backpack and
    /// the starting money, and sets stamina and hunger for outsiders. A later init, after loading,
    /// removes backpack IDs whose item data or item info is gone. Both paths randomise
    /// MoveAndTalkInterval.
    /// </summary>
    public override void Init(bool firstTime, bool randomBackpack = true)
    {
        // Without a character, Init stops before the base initialisation.
        Target = CharacterModel.Instance.GetChrByID(TargetID);
        if (Target == null)
        {
            return;
        }
        base.Init(firstTime, randomBackpack);

        Character chr = Target;
        if (firstTime)
        {
            if (randomBackpack)
            {
                // Callers that fill the backpack themselves pass false and skip this roll.
                RandomBackpack();
            }

            // The money is added after RandomBackpack, so AddMoney can join a money stack that the
            // roll created. allianceInfo can be null for an unknown alliance, and then no money is
            // given.
            AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(chr.Alliance);
            if (allianceInfo != null && (allianceInfo.IsFamily || allianceInfo.IsJiazu || allianceInfo.ID == AllianceModel.Instance.mGameData.IdleManAllianceID))
            {
                // Random.Range with ints excludes the maximum, so the money is 200..249 plus 50
                // per Gen. Gen 3 gives 350..399.
                AddMoney(UnityEngine.Random.Range(200, 250) + chr.Gen * 50);
            }
            // Members keep their stamina and hunger values.
            if (!chr.IsJoinedSchool())
            {
                chr.SetStatRawValue(CharacterPropertyType.Stamina, MapEntityAIModel.Instance.mGameData.StaminaInitValue);
                chr.SetStatRawValue(CharacterPropertyType.Hunger, MapEntityAIModel.Instance.mGameData.HungerInitValue);
            }
        }
        else
        {
            var backpackData = chr?.Backpack;
            if (backpackData != null)
            {
                // The loop runs backwards so that RemoveAt does not skip entries. It drops IDs
                // whose item data or item info no longer exists.
                for (int j = backpackData.Count - 1; j >= 0; j--)
                {
                    ItemData data = ItemModel.Instance.GetItemDataByID(backpackData[j]);
                    if (data == null || !ItemModel.Instance.TryGetItemInfo(data.InfoID, out ItemInfo info))
                    {
                        backpackData.RemoveAt(j);
                    }
                }
            }
        }
        // The random start of 0 to 4 spreads the five-scan talk and wander cycle across entities.
        MoveAndTalkInterval = UnityEngine.Random.Range(0, 5);
    }

    /// <summary>
    /// Returns true only when an AI was added: Disciple for school members, Entity for HaveAI
    /// entities that are not applicants. A missing character or entity info, a non-human or a NoAI
    /// temp value returns false.
    /// </summary>
    public bool AddAI()
    {
        Character chr = Target;
        if (chr == null)
        {
            return false;
        }
        MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
        if( info == null )
        {
            return false;
        }
        // Only humans without the NoAI temp value get an AI. School members always get the
        // disciple AI.
        if ( chr.IsHuman() && !TryGetTempValue( EntityTempValue.NoAI, out _ ) )
        {
            // School membership is checked before HaveAI, so a member gets the disciple AI
            // whatever its properties are.
            if (chr.IsJoinedSchool())
            {
                MapEntityAIManager.Instance.AddEntityAI(ID, EntityAIType.Disciple);
                return true;
            }
            if (HasProperty(EntityProperty.HaveAI) && !SchoolModel.Instance.IsEnrollChr(TargetID))
            {
                MapEntityAIManager.Instance.AddEntityAI(ID, EntityAIType.Entity);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends the interactions the player may use on this entity. It does not clear the list. One
    /// source is picked by state: the tied-up list, the player list for members other than the
    /// leader, or the character list for outsiders. Each entry passes property, state, enemy and
    /// follow filters and then a type-specific check. Function interactions from the entity info
    /// are added afterwards.
    /// </summary>
    public override void GetGeneralInteractions(List<GeneralInteraction> interactions)
    {
        MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
        Character chr = Target;
        // socialData is this character's view of others, and it is reused below for the hatred
        // checks.
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
        // At or above RevengeHatred the character counts as an enemy and hides interactions
        // flagged HideFromEnemy.
        bool isEnemy = socialData.GetHatred(CharacterModel.Instance.mUserData.LeaderChrID) >= MapEntityModel.Instance.mGameData.RevengeHatred;
        bool forStudent = false;
        // A tied-up follower does not count as following, so HideWhenFollow entries stay visible
        // while it is tied up.
        bool isFollow = MapEntityModel.Instance.IsFollower(ID) && State != EntityState.TiedUp;
        List<int> playerInteractionList = null;
        // Tied up comes first, so a tied-up member gets the tied-up list and is filtered as an
        // outsider.
        if ( State == EntityState.TiedUp )
        {
            playerInteractionList = MapInteractionModel.Instance.mGameData.TiedUpInteractionList;
        }
        else if ( chr.IsJoinedSchool() )
        {
            // The leader's own entity gets no list, so only function interactions can apply, and
            // those are skipped for members.
            if (CharacterModel.Instance.mUserData.LeaderChrID != TargetID)
            {
                playerInteractionList = MapInteractionModel.Instance.mGameData.PlayerInteractionList;
                forStudent = true;
            }
        }
        else
        {
            playerInteractionList = MapInteractionModel.Instance.mGameData.CharacterInteractionList;
        }
        if (playerInteractionList != null)
        {
            foreach (int id in playerInteractionList)
            {
                GeneralInteraction generalInteraction = MapInteractionModel.Instance.GetGeneralInteraction(id);
                if (generalInteraction == null)
                {
                    continue;
                }
                // For school members the required and exclusive properties are ignored.
                if (!forStudent && (!HasProperty(generalInteraction.RequiredProperty) || HasProperty(generalInteraction.ExclusiveProperty)))
                {
                    continue;
                }
                // Every bit of the current state must be allowed by the interaction.
                if ((generalInteraction.AvailableState & State) != State)
                {
                    continue;
                }
                if (isEnemy && generalInteraction.HideFromEnemy)
                {
                    continue;
                }
                if(isFollow && generalInteraction.HideWhenFollow)
                {
                    continue;
                }
                switch (generalInteraction.Type)
                {
                    case GeneralInteractionType.Trade:
                        // Trade is offered only when a shop is registered under this entity's
                        // InfoID.
                        if (ShopModel.Instance.GetShopInfo(InfoID) != null)
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.PointShop:
                        PointStoreInfo storeInfo = PointStoreModel.Instance.GetStoreInfo(InfoID);
                        if (storeInfo != null)
                        {
                            // Both the store and its accumulated-point info must exist before the
                            // point shop is offered.
                            AccumulatePointInfo apInfo = PointStoreModel.Instance.GetAccumulatePointInfo(storeInfo.AccumulatePointID);
                            if (apInfo != null)
                            {                                
                                interactions.Add(generalInteraction);
                            }
                        }
                        break;
                    case GeneralInteractionType.Inquiry:
                        // Added at most once, as soon as one inquiry is visible. The inner break
                        // leaves only the foreach.
                        if (info.InquiryList != null && info.InquiryList.Count > 0)
                        {
                            foreach (InquiryData idata in info.InquiryList)
                            {
                                if (idata.IsVisible())
                                {
                                    interactions.Add(generalInteraction);
                                    break;
                                }
                            }
                        }
                        break;
                    case GeneralInteractionType.Chase:
                        if ( CanBeWooed(CharacterModel.Instance.GetLeader()))
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.Marry:
                        ChrSocialData playerSocialData = SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID);
                        if (playerSocialData.HasMate())
                        {
                            break;
                        }
                        if (!playerSocialData.IsLover(TargetID))
                        {
                            break;
                        }
                        // checkLover false skips CanMarry's own lover test, because the player's
                        // data already showed the lover relation above.
                        if (CanMarry(CharacterModel.Instance.mUserData.LeaderChrID, false))
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.Breakup:
                        ChrSocialData socialData2 = SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID);
                        if (socialData2.IsLover(TargetID))
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.Divorce:
                        ChrSocialData socialData3 = SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID);
                        if (socialData3.IsMate(TargetID))
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.InviteMate:
                        // Inviting is offered only while no mate entity is set.
                        if (MapEntityModel.Instance.mUserData.MateID == null && HaveMoveableAI())
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.SexWithMate:
                        if(chr.GetRealAge() < 14)
                        {
                            break;
                        }
                        ChrSocialData socialData4 = SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID);
                        if (socialData4.IsLover(TargetID) || socialData4.IsMate(TargetID))
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.Invite:
                        if (CanEnroll() && !Target.IsJoinedSchool() && !SchoolModel.Instance.IsEnrollChr(TargetID))
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.DissolveHatred:
                        if( chr.IsJoinedSchool())
                        {
                            break;
                        }
                        ChrSocialData socialData5 = SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID);
                        if (socialData5.IsMate(chr.ID))
                        {
                            break;
                        }
                        // quest is the random quest bound to this entity, if any.
                        RandomQuestData quest = RandomQuestModel.Instance.GetQuestDataByEntityID(ID);
                        // Hatred cannot be dissolved through this menu while the first
                        // dissolve-hatred quest is running for this entity.
                        if (quest != null && quest.InfoID == MapEntityAIModel.Instance.mGameData.DissolveHatredQuestIDs[0])
                        {
                            break;
                        }
                        // Uses this character's hatred toward the leader from socialData. Any
                        // value above zero is enough.
                        if (chr.IsHuman() && socialData.GetHatred(CharacterModel.Instance.mUserData.LeaderChrID) > 0 )
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.MediateHatred:
                        // Offered only for human outsiders with an AI that hate another party
                        // member or the current mate.
                        if( !MapEntityAIManager.Instance.HaveAI(ID) || chr.IsJoinedSchool() || !chr.IsHuman())
                        {
                            break;
                        }
                        // hatredFlag becomes true on the first party member that this character
                        // hates.
                        bool hatredFlag = false;
                        // The loop starts at 1, so the first dispatched member (the leader) is
                        // left out.
                        for (int i = 1; i < MapModel.Instance.mUserData.DispatchedChrIDList.Count; i++)
                        {
                            if (socialData.GetHatred(MapModel.Instance.mUserData.DispatchedChrIDList[i]) > 0)
                            {
                                hatredFlag = true;
                                break;
                            }
                        }
                        if (!hatredFlag)
                        {
                            // The mate's hatred is checked only when no party member matched.
                            MapEntityData mateEntityData = MapEntityModel.Instance.GetEntityData(MapEntityModel.Instance.mUserData.MateID);
                            if (mateEntityData != null)
                            {
                                if (socialData.GetHatred(mateEntityData.TargetID) > 0)
                                {
                                    hatredFlag = true;
                                }
                            }                            
                        }
                        if (hatredFlag)
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    case GeneralInteractionType.RemoveMate:
                        if (MapEntityModel.Instance.mUserData.MateID == ID)
                        {
                            interactions.Add(generalInteraction);
                        }
                        break;
                    default:
                        // Types without their own rule are added once the shared filters pass.
                        interactions.Add(generalInteraction);
                        break;
                }
            }
        }

        // Function interactions are offered only to entities that are neither school members nor
        // followers.
        if (!chr.IsJoinedSchool() && !MapEntityModel.Instance.IsFollower(ID))
        {
            if( info.EntityFunctionMap != null )
            {
                foreach( var data in info.EntityFunctionMap)
                {
                    // Function interactions use the property, state and enemy filters but not the
                    // follow filter or the member exemption used above.
                    EntityFunctionData functionData = MapEntityModel.Instance.GetFunctionData(data.Key);
                    foreach( var iid in functionData.ContainInteractions)
                    {
                        GeneralInteraction var_interaction = MapInteractionModel.Instance.GetGeneralInteraction(iid);
                        if (!HasProperty(var_interaction.RequiredProperty)
                         || (var_interaction.AvailableState & State) != State
                         || HasProperty(var_interaction.ExclusiveProperty)
                         || (isEnemy && var_interaction.HideFromEnemy))
                        {
                            continue;
                        }
                        interactions.Add(var_interaction);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks whether the given character may court this one and returns false at the first rule
    /// that fails: AI and age, opposite gender, ChrClass, blood relation, same IsJiazu alliance,
    /// existing lover or mate, and minimum impression.
    /// </summary>
    public bool CanBeWooed(Character wooerChr)
    {
        Character wooedChr = Target;
        if (wooedChr == null)
        {
            return false;
        }
        // Only AI characters aged 15 or more can be wooed.
        if (!MapEntityAIManager.Instance.HaveAI(ID) || wooedChr.GetRealAge() < 15)
        {
            return false;
        }
        // Wooer and wooed must have opposite genders, 0 and 1. Any other gender value never
        // matches.
        if (wooedChr.GetGender() != 1 - wooerChr.GetGender())
        {
            return false;
        }
        // ChrClass 1 characters are never wooed. The same class refuses certain books in
        // OnItemGiven.
        if (wooedChr.ChrClass == 1)
        {
            return false;
        }
        ChrSocialData wooedSocialData = SocialContactModel.Instance.GetSocialData(TargetID);
        ChrSocialData wooerSocialData = SocialContactModel.Instance.GetSocialData(wooerChr.ID);
        // Shared blood relations rule out courtship.
        if (wooedSocialData.BloodList.Overlaps(wooerSocialData.BloodList))
        {
            return false;
        }
        // Members of the same family-clan (IsJiazu) alliance cannot court each other.
        if (wooerChr.Alliance == wooedChr.Alliance)
        {
            // allianceInfo can be null, and then the same alliance does not block courtship.
            AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(wooerChr.Alliance);
            if (allianceInfo != null && allianceInfo.IsJiazu)
            {
                return false;
            }
        }     
        if (wooedSocialData.IsLover(wooerChr.ID) || wooedSocialData.IsMate(wooerChr.ID))
        {
            return false;
        }
        // The impression read is this character's view of the wooer, the value that gifts and
        // talks raise.
        if (wooedSocialData.GetImpression(wooerChr.ID) < SocialContactModel.Instance.mGameData.ChaseAgreeImpressionMin)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Requires an AI, a lover relation with wooerID when checkLover is true, no existing mate, and
    /// at least the marriage impression. Example: with a MarryAgreeImpressionMin of 60000, an
    /// impression of 59999 returns false.
    /// </summary>
    public bool CanMarry(int wooerID, bool checkLover = true)
    {
        if (!MapEntityAIManager.Instance.HaveAI(ID))
        {
            return false;
        }
        // Read from this character's side, so the lover and mate tests describe this character's
        // relations.
        ChrSocialData wooedSocialData = SocialContactModel.Instance.GetSocialData(TargetID);
        if (checkLover && !wooedSocialData.IsLover(wooerID))
        {
            return false;
        }
        if (wooedSocialData.HasMate() || wooedSocialData.GetImpression(wooerID) < SocialContactModel.Instance.mGameData.MarryAgreeImpressionMin)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only forwards to the base roll.
    /// </summary>
    public override void RandomBackpack()
    {
        base.RandomBackpack();
    }

    /// <summary>
    /// Adds one greeting line to the record when the player is in this region. A revenge-level
    /// enemy gets a hostile line instead. Otherwise a conditional greeting for the leader's gender
    /// is preferred to a normal one, and nothing is added when neither exists.
    /// </summary>
    private void Greeting()
    {
        if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
        {

            // This is the character's hatred toward the leader, compared against the same
            // RevengeHatred threshold used in OnTalk.
            ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
            // An enemy at revenge level only sends a hostile line and no greeting.
            if (socialData.GetHatred(CharacterModel.Instance.mUserData.LeaderChrID) >= MapEntityModel.Instance.mGameData.RevengeHatred)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("573", GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                return;
            }
            string chatText = null;
            // The leader's gender picks the conditional lines, and the leader is also passed to
            // the text formatter.
            Character leader = CharacterModel.Instance.GetLeader();
            MapEntityInfo seInfo = MapEntityModel.Instance.GetEntityInfo(InfoID);

            bool haveNormalGreeting = true;

            //条件性问候
            LanguageData chatData = seInfo.GetChatLanguage(EntityChatType.ConditionalGreeting);
            // A conditional greeting for the leader's gender replaces the normal greeting.
            if (chatData != null && chatData.ChildMap != null && chatData.ChildMap.TryGetValue(leader.GetGender().ToString(),out LanguageData data) && data.Map.Count > 0)
            {
                haveNormalGreeting = false;
                int index = UnityEngine.Random.Range(0, data.Map.Count);
                string text = data.GetText(index.ToString());
                // The conditional line gets an extra color tag inside its text. The normal
                // greeting does not.
                text = Util.SetTextColor("#00C8C8", text);
                chatText = text;
            }       
            if(haveNormalGreeting)
            {
                chatData = seInfo.GetChatLanguage(EntityChatType.Greeting);
                if( chatData != null && chatData.Map.Count > 0 )
                {   
                    int index = UnityEngine.Random.Range(0, chatData.Map.Count);
                    chatText = chatData.GetText(index.ToString());
                }
            }

            if (!string.IsNullOrEmpty(chatText))
            {
                chatText = TextFormater.FormatDialogueText(chatText, Target, leader);
                RecordModel.Instance.AddRecord(CustomColor.Teal, chatText);
            }
        }
    }

    /// <summary>
    /// Moves the entity through one random active exit that stays on the current map. With no
    /// usable exit it stays where it is. An entity with no current region is placed at the map's
    /// start region.
    /// </summary>
    public void RandomMove(bool moveByAI)
    {
        // AI-driven moves ignore the Moveable property. Quest locks still apply.
        if (!moveByAI && !HasProperty(EntityProperty.Moveable))
        {
            return;
        }
        // Quest locks apply to AI moves too, so an entity bound to a random quest stays put.
        if (!RandomQuestModel.Instance.IsEntityMoveable(ID))
        {
            return;
        }
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(LocationID, RegionID);
        if (regionInfo != null)
        {
            using (ListPool<ExitInfo>.Block(out var activeExits))
            {
                foreach (ExitInfo exit in regionInfo.ExitInfoList)
                {
                    // Only active exits within the same map that lead to regions shown on the map
                    // are chosen.
                    if (exit.LocationID == LocationID && exit.IsAcitve(MapModel.Instance.mUserData.MapFlags) && exit.CanMoveTo(Target))
                    {
                        // The target region is read on the current map, because only same-map
                        // exits get this far.
                        RegionInfo region = MapModel.Instance.GetRegionInfo(LocationID, exit.RegionID);
                        if (region.IsShownOnMap)
                        {
                            activeExits.Add(exit);
                        }
                    }
                }
                if (activeExits.Count > 0)
                {
                    // MoveTo is called with executeMeetPlayer true, so entering the player's
                    // region can start a meeting.
                    ExitInfo exitInfo = activeExits.GetRandomValue();
                    MoveTo(exitInfo.Direction, exitInfo.LocationID, exitInfo.RegionID, true);
                }
            }          
        }
        else
        {
            // Without a current region, the entity is placed at the map's start region.
            MapInfo mapInfo = MapModel.Instance.GetMapInfo(LocationID);
            MapModel.Instance.MoveEntity(LocationID, mapInfo.StartRegionID, this);
        }
    }

    /// <summary>
    /// Moves the entity between regions and updates both regions' entity lists. Leaving the
    /// player's region records a leave message and hides the entity. Entering it records an arrive
    /// message, may run MeetPlayer and shows the entity. Members also broadcast their new location,
    /// and a map change notifies MapEntityModel.
    /// </summary>
    public void MoveTo(int direction, string destMapID, string destRegionID, bool executeMeetPlayer = false)
    {
        // Moving to the current position does nothing. An unknown destination is also ignored.
        if (destMapID == LocationID && RegionID == destRegionID)
        {
            return;
        }
        // An unknown destination is ignored before any state changes.
        RegionInfo newRegion = MapModel.Instance.GetRegionInfo(destMapID, destRegionID);
        if (newRegion == null)
        {
            return;
        }
        RegionInfo oldRegion = MapModel.Instance.GetRegionInfo(LocationID, RegionID);        
        Character chr = Target;
        string oldMapID = LocationID;
        // Player visibility is read before the position changes, so the leave and arrive messages
        // are judged correctly.
        bool isOldPosition = MapModel.Instance.IsPlayerPosition(LocationID, RegionID);
        bool isDestPosition = MapModel.Instance.IsPlayerPosition(destMapID, destRegionID);
        LocationID = destMapID;
        RegionID = destRegionID;
        // The old region may not exist, so it is removed null-conditionally. The new region was
        // checked above.
        oldRegion?.EntityIDList.Remove(ID);
        newRegion.AddEntityID(ID);

        if (isOldPosition && !isDestPosition)
        {
            // A negative direction means there is no exit direction, so the generic leave message
            // is used.
            if (direction >= 0)
            {
                StringBuilder builder = Util.GetStringBuilder();
                // A non-negative direction is used as a key into DirectionSighMap, so it must be a
                // key there.
                builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.GoDesc), MapModel.Instance.mGameData.DirectionSighMap[direction]);
                builder.ReplaceParam("ENTITY", chr.GetName());
                builder.ReplaceParam("REGION", newRegion.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, builder.ToString());
                Util.RecycleStringBuiler(builder);
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityLeaveMsg);
                text = text.ReplaceParam("ENTITY", chr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
            //地图界面中对实体进行隐藏
            EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", ID, false);
        }
        if (isDestPosition && !isOldPosition)
        {
            // The arrive message is recorded before MeetPlayer, so it appears ahead of any attack
            // or greeting text.
            RecordModel.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetCharacterMoveDesc(chr));
            if (executeMeetPlayer)
            {
                MeetPlayer();
            }
            //地图界面中对实体进行显示
            EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", ID, true);
        }
        // Member characters broadcast on every move, even within the same map.
        if( chr.IsJoinedSchool() )
        {
            EventDispatcher.Broadcast("Character.UpdateLocation", TargetID);
        }
        // The map-change notice is sent only when the map itself changes.
        if (oldMapID != destMapID)
        {
            MapEntityModel.Instance.OnEntityMapChanged(ID, oldMapID, destMapID);
        }
    }

    public override MapEntityType GetEntityType()
    {
        return MapEntityType.Character;
    }

    /// <summary>
    /// Applies the result of a battle with this entity. In a Kill battle a player win fires events
    /// and a quest interaction and then makes the entity die or faint. A player loss fires the
    /// defeat events, and an escape does nothing. A Compete battle may change favor and then
    /// records who won.
    /// </summary>
    public void OnBattleEnd(BattleType battleType, BattleResult battleResult, bool playerProvoke)
    {
        Context context;
        switch (battleType)
        {
            case BattleType.Kill:
                switch (battleResult)
                {
                    case BattleResult.PlayerWin:
                        context = ContextModel.Instance.GetContext();
                        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.BeKilled);
                        context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
                        context.SetIntArg(ContextArgType.TriggerPlayer, CharacterModel.Instance.mUserData.LeaderChrID);
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
                        ContextModel.Instance.Recycle(context);
                        
                        // Beat is tried before the entity dies or faints, so quest code still sees
                        // its earlier state.
                        RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Beat, ID);
                        
                        // Only SkipFaint entities die straight after losing. All others faint, and
                        // NoDeath blocks death completely.
                        if (HasProperty(EntityProperty.SkipFaint))
                        {
                            if (!HasProperty(EntityProperty.NoDeath))
                            {
                                // Die(true) counts as a player kill, with the death text, moral
                                // gain, loot pickup and kill events.
                                Die(true);

                                //2023-09-14 对帮派势力减少声望
                                if (playerProvoke && MapEntityModel.Instance.HasWitness(this, GeneralInteractionType.Hit))
                                {
                                    AllianceModel.Instance.OnMemberKilledByPlayer(Target.Alliance, Target.Gen);
                                }
                            }
                        }
                        else
                        {
                            // Every entity without SkipFaint faints here, whether or not it has
                            // NoDeath.
                            Faint(false);
                        }
                        break;
                    case BattleResult.PlayerLose:
                        context = ContextModel.Instance.GetContext();
                        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.BeDefeated);
                        context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
                        context.SetIntArg(ContextArgType.TriggerPlayer, CharacterModel.Instance.mUserData.LeaderChrID);
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
                        ContextModel.Instance.Recycle(context);

                        RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.BeDefeated, ID);
                        break;
                    case BattleResult.PlayerEscape:
                        break;
                }
                break;
            case BattleType.Compete:
                
                // A halted battle gives no favor. Characters with NoContact give none either,
                // unless they already joined the school.
                if( battleResult != BattleResult.Halt && (!HasProperty(EntityProperty.NoContact) || Target.IsJoinedSchool()))
                {
                    //计算赞赏度
                    List<int> battlePlayers = BattleManager.Instance.GetBattlePlayers();
                    // The knowledge level stays 0 when the battle reports no players, so no
                    // knowledge bonus applies.
                    int knowledgeLevel = 0;
                    if (battlePlayers.Count > 0)
                    {
                        Character leader = CharacterModel.Instance.GetChrByID(battlePlayers[0]);
                        knowledgeLevel = leader.GetKnowledgeLevel("contact");
                    }

                    CharacteristicFlags flags = Target.GetCharacteristicFlags();
                    bool emulationFlag = (flags & CharacteristicFlags.Emulative) == CharacteristicFlags.Emulative;
                    float factor = 1f;
                    // Emulative characters give more favor when the player loses and less when the
                    // player wins. Example: an emulative LikeCompete character after a player loss
                    // gives 1.5 + 0.5 = 2.0 before the knowledge bonus.
                    if (battleResult == BattleResult.PlayerLose && emulationFlag)
                    {
                        factor = 1.5f;
                    }
                    else if (battleResult == BattleResult.PlayerWin && emulationFlag)
                    {
                        factor = 0.5f;
                    }

                    // For an emulative character, a player win (0.5) combined with HateCompete
                    // (-0.5) leaves factor 0. The like/hate and knowledge adjustments apply only
                    // while factor is above zero.
                    if (factor > 0f)
                    {
                        if ((flags & CharacteristicFlags.LikeCompete) == CharacteristicFlags.LikeCompete)
                        {
                            factor += 0.5f;
                        }
                        else if ((flags & CharacteristicFlags.HateCompete) == CharacteristicFlags.HateCompete)
                        {
                            factor -= 0.5f;
                        }
                        // The knowledge bonus adds 0.2% per level, so level 100 multiplies by 1.2.
                        factor *= (1f + knowledgeLevel * 0.002f);
                    }

                    // The Compete entry of the enrollment action table provides BaseFavor and
                    // Factor.
                    EnrollAction contactAction = SchoolModel.Instance.mGameData.EnrollActionList[(int)EnrollActionType.Compete];
                    // Worked example: BaseFavor 10, Factor 1, a random roll of 1.0 and factor 1.5
                    // give 10 + ceil(150) = 160. With factor 0 the result is just BaseFavor.
                    int favor = contactAction.BaseFavor + Mathf.CeilToInt(100f * contactAction.Factor * UnityEngine.Random.Range(0.9f, 1.1f) * factor);

                    // Passed as a positive change, so the Gen, Cold, Ebullient and high-impression
                    // scaling in ChangeImpressionOfLeader applies.
                    ChangeImpressionOfLeader(favor, false, MsgShowType.Record);
                }

                // The entity's result mirrors the player's: a player win calls Lose and a player
                // loss calls Win. Halt and escape change neither.
                switch (battleResult)
                {
                    case BattleResult.PlayerWin:
                        Lose();
                        break;
                    case BattleResult.PlayerLose:
                        Win();
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Puts the entity into a coma. A battle faint, byTrigger false, sets a wake-up time, counts
    /// hits, shows a message and fires events. A triggered faint only sets the state and clears the
    /// wake-up time.
    /// </summary>
    public void Faint(bool byTrigger)
    {
        if (!byTrigger)
        {
            // While the quest message panel is open, fainting outside a trigger does nothing at
            // all.
            if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
            {
                State = EntityState.Comatose;
                // The character wakes after 48 quarters, checked by Scan through WakeUpTime.
                SetTemporaryValue(EntityTempValue.WakeUpTime, TimeModel.Instance.mUserData.TotalQuarters + 48);
                // BeHitTime is set only by the first faint, so the hit-count window runs from
                // there. Scan clears both values once that time passes.
                if (!TryGetTempValue(EntityTempValue.BeHitTime, out int value))
                {
                    SetTemporaryValue(EntityTempValue.BeHitTime, TimeModel.Instance.TotalQuarters + 48);
                }
                // A missing BeHitCount reads as 0, so the first faint stores 1.
                TryGetTempValue(EntityTempValue.BeHitCount, out int count);
                SetTemporaryValue(EntityTempValue.BeHitCount, count+1);
                if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
                {
                    MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
                    string text = info.GetFaintDesc();
                    // An empty info text falls back to a gender text. Gender values not listed
                    // leave the text empty.
                    if (text.Length == 0)
                    {
                        //昏迷
                        switch ((GenderType)Target.Gender)
                        {
                            case GenderType.Male:
                            case GenderType.Female:
                            case GenderType.Eunuch:
                                text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ComatoseDesc);
                                break;
                            case GenderType.Animal:
                                text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AnimalComatoseDesc);
                                break;
                            case GenderType.Robot:
                                text = Singleton<LocalizationManager>.Instance.GetText(ConstText.RobotFaintText);
                                break;
                        }
                    }
                    text = TextFormater.FormatDialogueText(text, Target, CharacterModel.Instance.GetLeader());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    //地图界面中对实体进行显示
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
                }       
                // The Comatose event and the Faint quest interaction fire even when the player is
                // elsewhere.
                Context context = ContextModel.Instance.GetContext();
                context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Comatose);
                context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
                context.SetIntArg(ContextArgType.TriggerPlayer, CharacterModel.Instance.mUserData.LeaderChrID);
                TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
                TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
                ContextModel.Instance.Recycle(context);

                RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Faint, ID);
            }
        }
        else
        {
            // A triggered faint has no wake time, so the character stays comatose until Awake or
            // Recover is called.
            State = EntityState.Comatose;
            // Clearing the wake time stops Scan from waking the entity.
            RemoveTemporaryValue(EntityTempValue.WakeUpTime);
            if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
            {
                EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
            }
        }
    }

    /// <summary>
    /// Ends a coma. With triggerEvent the player sees a wake text, MeetPlayer runs and events fire.
    /// Without it, only the map item is refreshed. An entity that is not comatose only loses its
    /// wake timer.
    /// </summary>
    public void Awake(bool triggerEvent)
    {
        // The wake timer is cleared even when the entity is not comatose, so a stale timer cannot
        // fire later.
        RemoveTemporaryValue(EntityTempValue.WakeUpTime);
        if (State == EntityState.Comatose)
        {
            State = EntityState.Normal;
            if (triggerEvent)
            {
                if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
                {
                    MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
                    string text = info.GetAwakeDesc();
                    if (text.Length == 0)
                    {
                        // Every gender except Robot uses the human wake text.
                        if (Target.Gender != (int)GenderType.Robot)
                        {
                            text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AwakeDesc);
                        }
                        else
                        {
                            text = Singleton<LocalizationManager>.Instance.GetText(ConstText.RobotWakeText);
                        }
                    }
                    text = TextFormater.FormatDialogueText(text, Target, CharacterModel.Instance.GetLeader());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    //地图界面中对实体进行显示
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
                    // MeetPlayer runs after the entity is Normal again, so a hostile entity can
                    // attack as soon as it wakes.
                    MeetPlayer();
                }

                Context context = ContextModel.Instance.GetContext();
                context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Awake);
                context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
                // Unlike the other events in this class, the Awake event sets no TriggerPlayer
                // argument.
                TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
                TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
                ContextModel.Instance.Recycle(context);
            }
            else
            {
                if (MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
                {
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
                }
            }
            // An applicant who left enrollment after fighting leaves the map as soon as it wakes.
            if(TryGetTempValue(EntityTempValue.EnrollLeave, out _ ))
            {
                MapEntityModel.Instance.AddToDestructionList(ID, false);
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityLeaveMsg);
                text = text.ReplaceParam("ENTITY", GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
    }

    /// <summary>
    /// Kills the entity: it becomes Dead, drops its roles, fills death-only item pools, leaves a
    /// corpse in its region and is hidden. Bounties are checked for every death of a
    /// non-challenger. Player kills also record a death text, cost prestige for a challenger, pick
    /// up loot if enabled, add moral and fire kill events.
    /// </summary>
    public override void Die(bool killByPlayer)
    {
        // An entity already queued for destruction is skipped, so it is never killed twice and
        // never leaves a second corpse.
        if (MapEntityModel.Instance.mDestructableMap.ContainsKey(ID))
        {
            return;
        }
        // Hidden or already dead entities cannot die.
        if (State == EntityState.Hide || State == EntityState.Dead)
        {
            return;
        }

        State = EntityState.Dead;
        // The state is set to Dead before CheckToReset so that the reset check sees the death.
        CheckToReset();
        if (MapEntityModel.Instance.mUserData.MateID == ID)
        {
            MapEntityModel.Instance.UnsetMate();
        }
        else
        {
            MapEntityModel.Instance.FollowerSet.Remove(ID);
            MapEntityModel.Instance.AssistantSet.Remove(ID);
        }
        if (MapEntityModel.Instance.mUserData.HostageID == ID)
        {
            MapEntityModel.Instance.mUserData.HostageID = null;
        }
        // The entity info is used without a null check here and for the death text below.
        var info = MapEntityModel.Instance.GetEntityInfo(InfoID);
        // Death-only item pools are rolled into the backpack first, so the corpse created next
        // receives them.
        if (info.ItemPools != null)
        {
            foreach (var pool in info.ItemPools)
            {
                if (pool.CreateWhenDie)
                {
                    // Fetched with readOnly false, so a backpack exists for the pool to fill.
                    List<int> backpack = GetBackpackList(false);
                    pool.GenerateItem(backpack);
                }
            }
        }

        // The corpse is built from this character's backpack, so pool items and money carried end
        // up there.
        var data = MapEntityModel.Instance.CreateCorpseEntity(ID, Target?.Backpack) as CorpseEntity;
        // The corpse is placed in this entity's current region, where the player can loot it.
        MapModel.Instance.MoveEntity(LocationID, RegionID, data);
        
        //地图界面中对实体进行隐藏
        EventDispatcher.Broadcast("Map.ShowEntity", ID, false);

        // Deaths not caused by the player show no death text.
        if (killByPlayer)
        {
            if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) && MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
            {                
                string text = info.GetDieDesc();
                if (text.Length == 0)
                {
                    switch ((GenderType)Target.Gender)
                    {
                        case GenderType.Male:
                        case GenderType.Female:
                        case GenderType.Eunuch:
                            text = Singleton<LocalizationManager>.Instance.GetText(ConstText.DeathDesc);
                            break;
                        case GenderType.Animal:
                            text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AnimalDeathDesc);
                            break;
                        case GenderType.Robot:
                            text = Singleton<LocalizationManager>.Instance.GetText(ConstText.RobotDeathText);
                            break;
                    }
                }
                text = TextFormater.FormatDialogueText(text, Target, CharacterModel.Instance.GetLeader());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
        StringBuilder builder = Util.GetStringBuilder();
        // Killing the current challenger spreads a rumor and costs school prestige. Other entities
        // are checked for bounties instead.
        if (ChallengeModel.Instance.GetChallengerID().Equals(ID))
        {
            if (killByPlayer)
            {                
                builder.Clear();
                builder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.KillChallenger));
                builder.ReplaceParam("PLAYER", CharacterModel.Instance.GetLeader().GetName());
                builder.ReplaceParam("School", SchoolModel.Instance.mUserData.SchoolName);
                builder.ReplaceParam("ENTITY", GetName());
                RecordModel.Instance.AddRecord(RecordType.Rumor, builder.ToString());
                // The school loses 10% of its prestige, with 50 passed as the second bound.
                SchoolModel.Instance.LostPrestigeByPercentage(0.1f, 50, MsgShowType.Record);
            }
        }
        else
        {
            // CheckBounty runs for any death of a non-challenger, whoever caused it.
            BountyModel.Instance.CheckBounty(this);
        }       
        Util.RecycleStringBuiler(builder);
        if (killByPlayer)
        {
            // Automatic pickup only happens for player kills.
            if (GlobalUserSettingManager.Setting.AutoPickItem)
            {
                // Loot is taken from the corpse created above, not from the character's backpack.
                data.PickAllItem();
            }
            if (Target != null)
            {
                // Adds the moral value for killing this character to the travel total that
                // MapModel keeps.
                MapModel.Instance.MoraGainlFromTravel += Target.GetMoralValueOnKilled();
            }

            Context context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Kill);
            context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
            context.SetIntArg(ContextArgType.TriggerPlayer, CharacterModel.Instance.mUserData.LeaderChrID);
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
            ContextModel.Instance.Recycle(context);

            RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Kill, ID);
        }
    }

    /// <summary>
    /// The entity won a compete battle. It marks the daily flag, settles a challenge lost by the
    /// player or records a win line, then fires CompeteWin events and tries the quest interaction.
    /// </summary>
    private void Win()
    {
        // CompeteFlag blocks further competing until the daily reset.
        SetTemporaryValue(EntityTempValue.CompeteFlag, 1);
        List<int> battlePlayers = BattleManager.Instance.GetBattlePlayers();
        // The first battle player counts as the player, so the list must not be empty here.
        Character playerChr = CharacterModel.Instance.GetChrByID(battlePlayers[0]);

        if(ChallengeModel.Instance.GetChallengerID() == ID)
        {
            ChallengeModel.Instance.LoseChallenge();
        }
        else if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            //拼武败北
            MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
            string text = info.GetWinCompeteDesc();
            if (string.IsNullOrEmpty(text))
            {
                if (Target.IsHuman())
                {
                    // A random line is picked only for humans. Others stay silent when the info
                    // has no text.
                    int index = UnityEngine.Random.Range(0, ConstText.CompeteWinerMsg.Length);
                    text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CompeteWinerMsg[index]);
                }
            }
            if (!string.IsNullOrEmpty(text))
            {
                text = TextFormater.FormatDialogueText(text, Target, playerChr);
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
        Context context = ContextModel.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.CompeteWin);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
        context.SetIntArg(ContextArgType.TriggerPlayer, playerChr.ID);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        ContextModel.Instance.Recycle(context);
        RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.CompeteWin, ID);
    }

    /// <summary>
    /// Mirror of Win for an entity loss: the challenge counts as won by the player, loser lines are
    /// used and CompeteLose events fire.
    /// </summary>
    private void Lose()
    {
        SetTemporaryValue(EntityTempValue.CompeteFlag, 1);
        List<int> battlePlayers = BattleManager.Instance.GetBattlePlayers();
        // The first battle player is read without a length check, as in Win.
        Character playerChr = CharacterModel.Instance.GetChrByID(battlePlayers[0]);
        if (ChallengeModel.Instance.GetChallengerID() == ID)
        {
            ChallengeModel.Instance.WinChallenge();
        }
        else if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            //拼武獲勝
            MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(InfoID);
            string text = info.GetLoseCompeteDesc();
            if (string.IsNullOrEmpty(text))
            {
                if (Target.IsHuman())
                {
                    int index = UnityEngine.Random.Range(0, ConstText.CompeteLoserMsg.Length);
                    text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CompeteLoserMsg[index]);
                }
            }
            if (!string.IsNullOrEmpty(text))
            {
                text = TextFormater.FormatDialogueText(text, Target, playerChr);
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
        Context context = ContextModel.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.CompeteLose);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
        context.SetIntArg(ContextArgType.TriggerPlayer, playerChr.ID);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        ContextModel.Instance.Recycle(context);

        
        RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.CompeteLose, ID);
    }

    /// <summary>
    /// Adds one random talk line to the record only when lines exist and the player is in this
    /// region.
    /// </summary>
    private void RandomTalk()
    {
        MapEntityInfo seInfo = MapEntityModel.Instance.GetEntityInfo(InfoID);
        LanguageData chatData = seInfo.GetChatLanguage(EntityChatType.RandomTalk);
        if (chatData != null && chatData.Map.Count > 0 && MapModel.Instance.IsPlayerPosition(LocationID, RegionID))
        {
            Character chr = CharacterModel.Instance.GetLeader();
            int index = UnityEngine.Random.Range(0, chatData.Map.Count);
            string text = chatData.GetText(index.ToString());
            text = TextFormater.FormatDialogueText(text, Target, chr);
            RecordModel.Instance.AddRecord(CustomColor.Teal, text);
        }
    }

    /// <summary>
    /// Requests a player-initiated battle of the given type between playerID alone and this
    /// character alone. No allies are called. The pooled lists go back when the using blocks end.
    /// </summary>
    public void CompetePlayer(BattleType battleType, int playerID)
    {
        using (ListPool<int>.Block(out var attackers))
        {
            using (ListPool<int>.Block(out var targets))
            {
                // Only the given player joins. Other dispatched members do not fight.
                attackers.Add(playerID);
                targets.Add(TargetID);
                BattleManager.Instance.TryPrepareBattle(battleType, BattleSettings.PlayerInitiated, attackers, targets);
            }
        }
    }

    /// <summary>
    /// Starts hostility against the party. A passive attempt may become a provoke battle. Otherwise
    /// an attack message is recorded, and then a passive attempt fights at once with allies while
    /// an active one is queued in MapModel's attacker list.
    /// </summary>
    public void AttemptToKillPlayer(bool activeAttack = false)
    {
        // A passive (non-active) attack may instead be turned into a provoke battle, which then
        // replaces this one.
        if (!activeAttack && BattleModel.Instance.TryTriggerProvokeBattle(ID))
        {
            return;
        }
        StringBuilder builder = Util.GetStringBuilder();
        // Text index 0 is for a single member and index 1 for a group.
        if (MapModel.Instance.mUserData.DispatchedChrIDList.Count == 1)
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.UnderAttackText[0]));
        }
        else
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.UnderAttackText[1]));
        }

        builder.ReplaceParam("ENTITY", Target.GetName());
        RecordModel.Instance.AddRecord(CustomColor.Red, builder.ToString());
        Util.RecycleStringBuiler(builder);
        if (!activeAttack)
        {
            // Passive attacks count as provoked by the player, so CallCoagent sets AggravateEnemy
            // on the battle.
            FightPlayer(true, true);
        }
        else
        {
            // No battle starts here. The queued attacker also blocks meet-player triggers while
            // the list is not empty.
            MapModel.Instance.AddActiveAttackChr(TargetID);
        }
    }

    /// <summary>
    /// Removes this entity from the followers and fires the aggression event. It starts no battle
    /// by itself.
    /// </summary>
    public void FightPlayer()
    {
        MapEntityModel.Instance.SetFollower(ID,false);
        Character playerChr = CharacterModel.Instance.GetLeader();
        Context context = ContextModel.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.AggressEvent);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
        context.SetIntArg(ContextArgType.TriggerPlayer, playerChr.ID);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        ContextModel.Instance.Recycle(context);
    }

    /// <summary>
    /// An applicant that fights is removed from enrollment and marked EnrollLeave, so Awake later
    /// queues it for destruction. Only callCoagent true builds a battle. Entities pulled in by
    /// CallCoagent get false, so calling does not chain.
    /// </summary>
    public void FightPlayer(bool callCoagent, bool playerProvoke)
    {
        if (SchoolModel.Instance.IsEnrollChr(TargetID))
        {
            SchoolModel.Instance.RemoveEnrollChr(TargetID);
            SetTemporaryValue(EntityTempValue.EnrollLeave, 1);
        }
        if (callCoagent)
        {
            CallCoagent(playerProvoke);
        }
    }

    public bool CallCoagent(bool playerProvoke = false)
    {
        using (ListPool<int>.Block(out var attackers))
        {
            using (ListPool<int>.Block(out var targets))
            {
                // Every dispatched member attacks. The list is copied, so later changes to the
                // party do not affect this battle.
                attackers.AddRange(MapModel.Instance.mUserData.DispatchedChrIDList);
                // This entity joins as a target only when it is in normal state. Allies can still
                // be called.
                if (State == EntityState.Normal)
                {
                    targets.Add(TargetID);
                }
                StringBuilder builder = Util.GetStringBuilder();
                RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(LocationID, RegionID);
                foreach (string entityID in regionInfo.EntityIDList)
                {
                    if (entityID == ID)
                    {
                        continue;
                    }
                    //跟随实体不呼叫同类
                    if (MapEntityModel.Instance.IsFollower(entityID))
                    {
                        continue;
                    }
                    // Non-character entities, members, non-Normal entities and current battle
                    // enemies never join.
                    CharacterEntity entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
                    if (entity == null || entity.Target.IsJoinedSchool() || entity.State != EntityState.Normal || BattleManager.Instance.IsBattleEnemy(entity.TargetID))
                    {
                        continue;
                    }

                    // Team 0 means no team. Team members must also share the ModID.
                    if (Team != 0 && entity.ModID == ModID && entity.Team == Team)
                    {
                        // Each joining ally adds one line. All lines are recorded together after
                        // the loop.
                        builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.LocalCoagentMsg), entity.GetName(), GetName()).Append("\n");
                        targets.Add(entity.TargetID);
                        // false for callCoagent keeps the ally from calling its own allies in
                        // turn.
                        entity.FightPlayer(false, playerProvoke);
                    }
                    else
                    {
                        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(entity.TargetID);
                        if (socialData.IsFriend(TargetID))
                        {
                            builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.LocalCoagentMsg), entity.GetName(), GetName()).Append("\n");
                            targets.Add(entity.TargetID);
                            entity.FightPlayer(false, playerProvoke);
                        }
                        else
                        {
                            // A betrayed caller draws in only teammates and friends, and never
                            // allied members.
                            if (Target.Betrayed)
                            {
                                //墙头草不会第一个挨打，但可以参与群殴
                                continue;
                            }
                            // Civilians call only teammates and friends.
                            if (Target.Alliance == AllianceModel.Instance.mGameData.CivilianID)
                            {
                                //平民单打独斗，不会召唤同伴
                                continue;
                            }
                            Character chr = entity.GetTarget<Character>();
                            if (chr.Betrayed)
                            {
                                continue;
                            }
                            // The check uses the ally's alliance lists, so the assist or friend
                            // relation must point toward this entity's alliance.
                            AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(chr.Alliance);
                            // Others join if their alliance assists or befriends the caller's
                            // alliance.
                            if (allianceInfo.AssistAllianceIDList != null && allianceInfo.AssistAllianceIDList.Contains(Target.Alliance))
                            {
                                builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.LocalCoagentMsg), entity.GetName(), GetName()).Append("\n");
                                targets.Add(entity.TargetID);
                                entity.FightPlayer(false, playerProvoke);
                            } else
                            {
                                AllianceData allianceData = AllianceModel.Instance.GetAllianceData(chr.Alliance);
                                if( allianceData.IsFriend( Target.Alliance ) )
                                {
                                    builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.LocalCoagentMsg), entity.GetName(), GetName()).Append("\n");
                                    targets.Add(entity.TargetID);
                                    entity.FightPlayer(false, playerProvoke);
                                }
                            }
                        }
                    }
                }
                // No record is added when nobody joined.
                if (builder.Length > 0)
                {
                    RecordModel.Instance.AddRecord(CustomColor.Normal, builder.ToString());
                }

                Util.RecycleStringBuiler(builder);
                if (targets.Count > 0)
                {
                    // A battle starts only when some target exists, and provocation aggravates the
                    // enemies.
                    BattleManager.Instance.TryPrepareBattle(BattleType.Kill, playerProvoke ? BattleSettings.AggravateEnemy : 0, attackers, targets);
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Removes the bound character from CharacterModel. isDead is passed straight through.
    /// </summary>
    public override void Release(bool isDead)
    {
        CharacterModel.Instance.RemoveChr(TargetID, Target, isDead);
    }

    /// <summary>
    /// Shows the enrollment question with two options through the entity detail panel. The chosen
    /// option decides between enrolling and rejecting.
    /// </summary>
    private void OnEnrollChrTalk()
    {
        string text = Singleton<LocalizationManager>.Instance.FormatTextID("1186", GetName(),Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(Target), SchoolModel.Instance.mUserData.SchoolName);
        using (ListPool<object>.Block(out var objs))
        {
            objs.Add("1188");
            objs.Add("1189");
            // The options are text IDs, and the converter turns each into its localized label.
            Func<object, string> converter = (object item) =>
            {
                return Singleton<LocalizationManager>.Instance.GetText(item as string);
            };
            Action<object> onSelect = (object item) =>
            {
                string option = item as string;
                // Option "1188" enrolls and any other choice rejects.
                if (option == "1188")
                {
                    SchoolModel.Instance.EnrollChr(TargetID);
                }
                else
                {
                    SchoolModel.Instance.RejectChr(TargetID);
                }
            };
            // The choice is acted on later by onSelect, not in this method.
            PanelEntityDetail.SetArgs(text, objs, converter, onSelect);
        }
    }

    /// <summary>
    /// Builds a generic talk line on one of three topics, a random family alliance, an information
    /// text or a random school knowledge, and wraps it in the TalkMsg text.
    /// </summary>
    private string GetCommonTalkMsg()
    {
        // The talk topic is one of the first three values, 0..2, because the maximum is excluded.
        ActionTalkType actionTalkType = (ActionTalkType)UnityEngine.Random.Range(0, 3);
        string text = string.Empty;
        switch (actionTalkType)
        {
            case ActionTalkType.Family:
                using (ListPool<AllianceInfo>.Block(out var selection))
                {
                    foreach (var p in AllianceModel.Instance.AllianceInfoMap)
                    {
                        if (p.Value.IsFamily)
                        {
                            selection.Add(p.Value);
                        }
                    }
                    // At least one family alliance must exist for a random pick.
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1120", selection.GetRandomValue().GetName());
                }
                break;
            case ActionTalkType.Information:
                text = Singleton<LocalizationManager>.Instance.GetText("1119");
                break;
            case ActionTalkType.Knowledge:
                string id = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.GetRandomValue();
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1138", KnowledgeModel.Instance.GetKnowledgeInfoByID(id).GetName());
                break;
        }
        // The topic text is inserted into the shared TalkMsg format.
        string result = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TalkMsg, text);
        return result;
    }

    /// <summary>
    /// Returns a raw line. OnTalk formats it with this character and the player.
    /// </summary>
    private string GetTalkText(Character player)
    {
        // Order of priority: quest talk, then flagged conditional talk, school talk, reply lines,
        // alliance rank lines and generic lines.
        if (QuestModel.Instance.TryGetEntityQuestTalkMsg(ID, out string text))
        {
            return text;
        }
        if (TryGetTempValue(EntityTempValue.TalkFlag, out int value))
        {
            // TalkFlag picks a child entry of the conditional talk lines by its value as a string.
            var language = Info.GetChatLanguage(EntityChatType.ConditionalTalk);
            if (language != null && language.ChildMap != null && language.ChildMap.TryGetValue(value.ToString(),out LanguageData data) && data.Map.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, data.Map.Count);
                return data.GetText(index.ToString());
            }
        }
        if (Target.IsJoinedSchool())
        {
            var language = Info.GetChatLanguage(EntityChatType.SchoolTalk);
            if (language != null && language.ChildMap != null && language.ChildMap.TryGetValue(player.GetGender().ToString(), out LanguageData data) && data.Map.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, data.Map.Count);
                return data.GetText(index.ToString());
            }
        }
        // Reply lines are used only when no earlier source returned a line.
        var replyLanguage = Info.GetChatLanguage(EntityChatType.Reply);
        if (replyLanguage != null && replyLanguage.Map.Count!=0)
        {
            int index = UnityEngine.Random.Range(0, replyLanguage.Map.Count);
            return replyLanguage.GetText(index.ToString());
        }
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(Target.Alliance);
        // Alliance rank lines need a Gen index inside MemberPrestList and a character that is not
        // betrayed.
        if (!Target.Betrayed && !Target.IsJoinedSchool() && allianceInfo.MemberPrestList != null && Target.Gen>=0 && allianceInfo.MemberPrestList.Count > Target.Gen)
        {
            AllianceEntityInfo prestInfo = allianceInfo.MemberPrestList[Target.Gen];
            //帮派可以随机
            if(prestInfo.TalkTexts!=null && prestInfo.TalkTexts.Count > 0)
            {
                // When rank lines exist, there is a 50/50 choice between them and the generic
                // topic line.
                if (UnityEngine.Random.value <= 0.5f)
                {
                    return prestInfo.TalkTexts.GetRandomValue();
                }
                else
                {
                    return GetCommonTalkMsg();
                }
            }             
        }
        // Without rank lines, family, IsJiazu and member characters use a generic topic line and
        // all others use a fixed text.
        if (allianceInfo.IsFamily || allianceInfo.IsJiazu || Target.IsJoinedSchool())
        {
            return GetCommonTalkMsg();
        }
        else
        {
            return Singleton<LocalizationManager>.Instance.GetText("160");
        }
    }
    /// <summary>
    /// Handles the player talking to this entity. Applicants get the enrollment dialog. A human
    /// enemy at revenge level refuses. A random quest or a bounty submission can then take over.
    /// Otherwise a human speaks a line and may give favor, and a non-human gets a fixed refusal.
    /// </summary>
    public void OnTalk(Character player)
    {
        // Applicants always get the enrollment dialog, before any hatred or quest check.
        if (SchoolModel.Instance.IsEnrollChr(TargetID))
        {
            OnEnrollChrTalk();
            return;
        }

        if (Target.IsHuman())
        {
            RandomQuestData fquest = RandomQuestModel.Instance.GetQuestDataByEntityID(ID);
            // A hated player is turned away, except while the dissolve-hatred quest is running for
            // this entity.
            if(fquest == null || fquest.InfoID != MapEntityAIModel.Instance.mGameData.DissolveHatredQuestIDs[0])
            {
                ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
                int hatred = socialData.GetHatred(CharacterModel.Instance.mUserData.LeaderChrID);
                if (hatred >= MapEntityModel.Instance.mGameData.RevengeHatred)
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("574", GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    return;
                }
            }           
        }
        // A quest interaction consumes the talk, so no line or favor follows.
        if (RandomQuestModel.Instance.TryInteraction(RandomQuestInteractionType.Talk, ID, null))
        {
            return;
        }
        // A successful bounty submission also ends the talk.
        if (BountyModel.Instance.Submit(this))
        {
            return;
        }
        if (Target.IsHuman())
        {
            // The spoken line is recorded before the favor text.
            string result = TextFormater.FormatDialogueText(GetTalkText(player), Target, player);
            RecordModel.Instance.AddRecord(CustomColor.Teal, result);

            // Favor stays 0 when contact is blocked or the daily limit is reached, and
            // ChangeImpressionOfLeader returns early on 0.
            int favor = 0;
            // A missing TalkTimes reads as 0.
            TryGetTempValue(EntityTempValue.TalkTimes, out int times);
            // NoContact blocks favor for outsiders only. Members always qualify.
            if (!HasProperty(EntityProperty.NoContact) || Target.IsJoinedSchool())
            {
                // Only the first five talks earn favor and contact experience. TalkTimes is
                // cleared in OnDayUpdated, so the limit is per day.
                if (times < 5)
                {
                    //寻访学识增加
                    player.UpdateSchoolKnowledgeExp("contact", 3, 0, MsgShowType.All);
                    EnrollAction contactAction = SchoolModel.Instance.mGameData.EnrollActionList[(int)EnrollActionType.Talk];
                    //如果玩家寻访等级更高（越深谙寻访此道人的偏好）：寻访得分的额外加成增加，额外加成增加赞赏度。
                    int playerContact = player.GetKnowledgeLevel("contact");
                    // Appearance adds 4 favor per point before the nature factor.
                    int playerAppearance = player.GetCurrentValue(CharacterPropertyType.Appearance);
                    // The table is indexed by the player's nature and then by this character's
                    // nature. The result multiplies the favor below.
                    CharacterNature playerNature = CharacterModel.Instance.mGameData.CharacterNatureTable[player.Nature];
                    int factor = playerNature.FactorMap[Target.Nature];
                    int mulValue = 100;
                    CharacteristicFlags flags = Target.GetCharacteristicFlags();
                    // LikeTalking gives a base multiplier of 150 and HateTalking 50. LikeTalking
                    // wins if both flags are set.
                    if ((flags & CharacteristicFlags.LikeTalking) == CharacteristicFlags.LikeTalking)
                    {
                        mulValue = 150;
                    }
                    else if ((flags & CharacteristicFlags.HateTalking) == CharacteristicFlags.HateTalking)
                    {
                        mulValue = 50;
                    }
                    // The flavour line is shown only to characters that can be recruited.
                    if (CanEnroll())
                    {
                        // The nature factor from the table only picks the flavour text here.
                        // Values other than 1 and 4 all use the normal text.
                        switch (factor)
                        {
                            case 1:
                                result = Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_TalkWorst);
                                break;
                            case 2:
                            case 3:
                            default:
                                result = Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_TalkNormal);
                                break;
                            case 4:
                                result = Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_TalkBest);
                                break;
                        }
                        result = TextFormater.FormatDialogueText(result, Target, player);
                        RecordModel.Instance.AddRecord(CustomColor.Normal, result);
                    }
                    // Worked example: BaseFavor 10, Factor 1, mulValue 100, contact level 0 and
                    // appearance 5 give (10 + 100 + 20) * factor. With factor 2 the result is 260.
                    favor = (contactAction.BaseFavor + Mathf.CeilToInt(mulValue * contactAction.Factor * (1f + playerContact * 0.002f)) + playerAppearance * 4) * factor;
                    // Only opposite signs halve the favor. A zero moral on either side never
                    // triggers it, and integer division rounds 261 down to 130.
                    if (Target.GetCurrentValue(CharacterPropertyType.Moral) * SchoolModel.Instance.Moral < 0)
                    {
                        //观念不符会折半
                        favor /= 2;
                    }
                    // The counter rises only for talks that earned favor, so blocked contact does
                    // not use up the daily limit.
                    SetTemporaryValue(EntityTempValue.TalkTimes, times + 1);
                    //实体AI角色发生交谈之后，和商人建立一个基本的关系
                    if (MapEntityAIManager.Instance.HaveAI(ID))
                    {
                        // Creating an empty relation entry records that the leader knows this AI
                        // character. An existing entry is never overwritten.
                        ChrSocialData playerSocialData = SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID);
                        if (!playerSocialData.RelationMap.TryGetValue(TargetID, out ChrRelation relation))
                        {
                            playerSocialData.RelationMap[TargetID] = new ChrRelation();
                        }
                    }

                }
            }
            ChangeImpressionOfLeader(favor, false, MsgShowType.Record);
        }
        else
        {
            RecordModel.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText(ConstText.NonHumanUnableTalk));
        }
    }

    /// <summary>
    /// Handles the player giving money. The gift weighs amount / 50. If that fits the character's
    /// load, the gift is accepted and favor is computed. Otherwise a refusal is recorded. Accepted
    /// money leaves the player and goes into an outsider's backpack.
    /// </summary>
    public void OnMoneyGiven(int amount)
    {
        bool accept = false;
        int favorChange = 0;
        // The pooled builder collects the reaction text and goes back to the pool after recording.
        StringBuilder builder = Util.GetStringBuilder();
        var chr = Target;
        // Money weight uses integer division, so 149 coins weigh 2 and anything under 50 weighs 0.
        long newWeight = amount / 50;
        // Only the added weight of the money is new. The existing load comes from
        // GetBackpackWeight.
        int backpackWeight = chr.GetBackpackWeight();
        // The gift is refused when it would push the backpack over MaxLoad. favorChange then stays
        // 0 and no favor message appears.
        if (backpackWeight + newWeight <= chr.GetCurrentValue(CharacterPropertyType.MaxLoad))
        {
            int grade = 1;
            // A ChrClass 5 character outside a family counts as a beggar and gets doubled favor
            // instead of the rank and preference rules.
            bool idleBeggar = chr.ChrClass == 5 && !AllianceModel.Instance.GetAllianceInfo(chr.Alliance).IsFamily;
            accept = true;
            // Grade is fixed at 1, so the base favor is twice the amount. For example, 300 coins
            // give 600 before the later adjustments.
            favorChange = Mathf.Clamp(grade, 1, 12500) * amount * 2;
            if (!idleBeggar)
            {
                int prest = 0;
                int itemFlag = 1;
                // Non-beggars get half, so 300 coins drop to 300 favor here.
                favorChange /= 2;

                //从声望较低之人那里能换取较高的好感
                if (!CanEnroll())
                {
                    // Worked example: rank 5 gives desiredPrest 2, and with prest 0 the favor is
                    // multiplied by 0.5^2. 300 then becomes 75.
                    int desiredPrest = chr.GetRank() / 2;
                    if (prest < desiredPrest)
                    {
                        favorChange = Mathf.CeilToInt(favorChange * Mathf.Pow(0.5f, desiredPrest - prest));
                    }
                }

                // itemFlag is fixed at 1 here, so the liked branch is never taken for money. The
                // disliked text appears only when amount is below 10.
                if (itemFlag == 2)
                {
                    favorChange *= 2;
                    builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_LikeGift));
                }
                else if (itemFlag == 0 || grade * amount < 10)
                {
                    favorChange /= 2;
                    builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_HateGift));
                }
                else
                {
                    builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_NormalGift));
                }
            }
            else
            {
                // Beggars double the base. Example: 300 coins give 600 and then 1200 before
                // ChangeImpressionOfLeader applies its own factors.
                favorChange *= 2;
                builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.BeggarAcceptItemText));
            }
            // Accepted money always raises favor by at least 1, even when rounding reached 0.
            if (favorChange == 0)
            {
                favorChange = 1;
            }
        }
        else
        {
            builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.RejectItem));
        }
        builder.ReplaceParam("ENTITY", chr.GetName());
        builder.ReplaceParam("RESPECT", Singleton<LocalizationManager>.Instance.GetRespect(chr, CharacterModel.Instance.GetLeader()));
        RecordModel.Instance.AddRecord(CustomColor.Normal, builder.ToString());
        Util.RecycleStringBuiler(builder);
        // A refusal passes 0, which changes nothing.
        ChangeImpressionOfLeader(favorChange, false, MsgShowType.Record);
        // The player pays only when the gift is accepted. A school member takes nothing into its
        // own purse, so the money simply leaves the player.
        if (accept)
        {
            // The money is taken with MsgShowType.None, so the gift text is the only message.
            ItemModel.Instance.AddMoney(-amount, MsgShowType.None);

            if( !chr.IsJoinedSchool() )
            {
                AddMoney(amount);
            }
        }
    }

    /// <summary>
    /// Handles the player giving amount units of an item. The order is: a book refusal by class, a
    /// verdict for heads and poisoned items, then for other items the load check and a value-based
    /// favor. An accepted item is consumed, worn, used or moved into the character's backpack. A
    /// provoking gift starts a fight.
    /// </summary>
    public void OnItemGiven(ItemInfo itemInfo, ItemData itemData,int amount)
    {
        bool accept = false;
        bool kill = false;
        int favor = 0;
        var chr = Target;
        // ChrClass 1 characters refuse these three book subtypes before anything is weighed or
        // consumed.
        if (chr.ChrClass == 1 && (itemInfo.SubType == (int)ItemSubType.Book_Poison
            || itemInfo.SubType == (int)ItemSubType.Book_Math || itemInfo.SubType == (int)ItemSubType.Book_Medic))
        {
            // The refusal returns before any favor change, so the impression is untouched.
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.BonzeRejectItem);
            text = text.ReplaceParam("ENTITY", chr.GetName());
            text = text.ReplaceParam("SELF", Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(Target));
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            return;
        }

        StringBuilder builder = Util.GetStringBuilder();

        if (itemData.InfoID.Equals("head"))
        {
            // Head items are recognised by the literal InfoID "head".
            CharacteristicFlags flags = chr.GetCharacteristicFlags();
            // A LikeHead character accepts any head for a fixed 12000 favor.
            if ((flags & CharacteristicFlags.LikeHead) == CharacteristicFlags.LikeHead)
            {
                accept = true;
                favor = 12000;
                builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.AcceptHead));
            }
            else
            {
                // Children under 13 always refuse a head at -50000, whatever head it is.
                if (chr.GetRealAge() < 13)
                {
                    favor = -50000;
                    builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.ChildRejectHead));
                }
                else
                {
                    // A head cut from this same entity is refused at -50000.
                    if (itemData.TryGetCustomStringValue(ItemStringValueType.PartOfEntityID, out string value) && value == ID)
                    {
                        favor = -50000;
                        builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.SameHeadReject));
                    }
                    else
                    {
                        // Non-family alliances never fight over a head and fall through to the
                        // default refusal below.
                        var allianceInfo = AllianceModel.Instance.GetAllianceInfo(chr.Alliance);
                        if (allianceInfo.IsFamily)
                        {
                            // In a family alliance, the head of its leader or of one of its
                            // members provokes a fight, unless the region forbids fighting.
                            if (itemData.TryGetCustomStringValue(ItemStringValueType.PartOfChrInfoID, out string itemValue) && allianceInfo.LeaderID.Equals(itemValue))
                            {
                                RegionInfo region = MapModel.Instance.GetRegionInfo(LocationID, RegionID);
                                // kill is set only when fighting is allowed here. The -100000
                                // favor then stays, because the default refusal below is skipped.
                                kill = !region.CheckAttributes(RegionAttributes.ForbidFight);
                                favor = -100000;
                                builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.LeaderHeadReject));
                            }
                            else if (itemData.TryGetCustomStringValue(ItemStringValueType.PartOfChrAlliance, out string itemAlliance) && itemAlliance == chr.Alliance)
                            {
                                RegionInfo region = MapModel.Instance.GetRegionInfo(LocationID, RegionID);
                                kill = !region.CheckAttributes(RegionAttributes.ForbidFight);
                                favor = -100000;
                                builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.FamilyRejectHead));
                            }
                        }
                    }                    
                    // Whenever no fight was set, every branch above is overwritten with -20000.
                    // This includes the leader and member cases in a no-fight region.
                    if (!kill)
                    {
                        favor = -20000;
                        builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.DefaultRejectHead));
                    }
                }
            }
        }
        else if (itemData.ContainPoison != null && itemData.ContainPoison.EmpoisonChrID != -1)
        {
            Character leader = CharacterModel.Instance.GetLeader();
            // The leader loses moral for every poisoned gift, whether or not it succeeds.
            leader.ChangeMoral(-2);
            // The poisoning fails when the roll exceeds the success rate. A successful poisoning
            // leaves favor at 0, so the item is then judged as an ordinary gift below.
            if (UnityEngine.Random.value > PoisonModel.Instance.GetEmpoisonSuccessRate(CharacterModel.Instance.GetLeader(), this, chr))
            {
                favor = -100000;
                // Entities that cannot attack, school members and followers only refuse a failed
                // poisoning and never fight.
                if (HasProperty(EntityProperty.NoAttack) || chr.IsJoinedSchool() || MapEntityModel.Instance.IsFollower(ID))
                {
                    builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("993"));
                }
                else
                {
                    RegionInfo info = MapModel.Instance.GetRegionInfo(LocationID, RegionID);
                    if (info.CheckAttributes(RegionAttributes.ForbidFight))
                    {
                        builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("993"));
                    }
                    else
                    {
                        kill = true;
                        builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("992"));
                    }
                }
                // Replaces the ITEM placeholder in the refusal text with the item's name.
                builder.ReplaceParam("ITEM", itemData.GetName());
            }
        }
        // Favor 0 means no earlier verdict on a head or poison, so the normal weight and value
        // rules apply.
        if (favor == 0)
        {
            // The total weight is the item weight times amount, kept as a long before it is
            // compared with MaxLoad.
            long mayWeight = itemData.GetProperty(ItemProperty.Weight, true) * amount;
            int backpackWeight = chr.GetBackpackWeight();
            if (backpackWeight + mayWeight <= chr.GetCurrentValue(CharacterPropertyType.MaxLoad))
            {
                // The value is read from the item data, so damage or other per-item changes can
                // lower it.
                int value = itemData.GetProperty(ItemProperty.Value, true);
                bool idleBeggar = chr.ChrClass == 5 && !AllianceModel.Instance.GetAllianceInfo(chr.Alliance).IsFamily;
                // Damaged items are refused at -5000 unless the receiver is an idle beggar
                // (ChrClass 5 outside a family).
                if (!idleBeggar && itemData.IsDamaged())
                {
                    favor = -5000;
                    // A damaged gift is never accepted, so nothing is consumed or moved.
                    builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_LowValueGift));
                }
                else
                {
                    accept = true;
                    // Value is clamped to 1..12500 per item. Example: value 300 and amount 2 give
                    // 1200.
                    favor = Mathf.Clamp(value, 1, 12500) * amount * 2;
                    if (!idleBeggar)
                    {
                        // The item grade plays the role of prest here. In OnMoneyGiven prest is
                        // fixed at 0.
                        int prest = itemInfo.Grade;
                        // A flag of 2 doubles the favor with the liked text. A flag of 0 halves it
                        // with the disliked text.
                        int itemFlag = chr.GetItemPreferenceFlag(itemInfo.SubType);

                        //从声望较低之人那里能换取较高的好感
                        if (!CanEnroll())
                        {
                            int desiredPrest = chr.GetRank() / 2;
                            if (prest < desiredPrest)
                            {
                                // Worked example: grade 1 against rank 8 (desiredPrest 4)
                                // multiplies by 0.5^3, so 1200 becomes 150.
                                favor = Mathf.CeilToInt(favor * Mathf.Pow(0.5f, desiredPrest - prest));
                            }
                        }

                        if (itemFlag == 2)
                        {
                            favor *= 2;
                            builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_LikeGift));
                        }
                        else if (itemFlag == 0 || value * amount < 10)
                        {
                            favor /= 2;
                            builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_HateGift));
                        }
                        else
                        {
                            builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_NormalGift));
                        }
                    }
                    else
                    {
                        favor *= 2;
                        builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.BeggarAcceptItemText));
                    }
                    // An accepted gift always raises favor by at least 1.
                    if (favor == 0)
                    {
                        favor = 1;
                    }
                }             
            }
            else
            {
                builder.AppendLine(Singleton<LocalizationManager>.Instance.GetText(ConstText.RejectItem));
            }
        }
        builder.ReplaceParam("ENTITY", chr.GetName());
        builder.ReplaceParam("RESPECT", Singleton<LocalizationManager>.Instance.GetRespect(chr, CharacterModel.Instance.GetLeader()));
        RecordModel.Instance.AddRecord(CustomColor.Normal, builder.ToString());
        Util.RecycleStringBuiler(builder);
        ChangeImpressionOfLeader(favor, false, MsgShowType.Record);
        if (accept)
        {
            // School members and heads are consumed from the player's backpack rather than moved
            // into the character's own backpack.
            if (chr.IsJoinedSchool() || itemData.InfoID.Equals("head"))
            {
                // The whole amount is consumed from the player's backpack and nothing reaches the
                // character.
                ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, itemData.ID, amount, MsgShowType.None);
            }           
            else
            {
                bool itemNeedReserve = true;
                if (itemInfo.Type == (int)ItemType.Equipment)
                {
                    // The equipment leaves the player's backpack before any equip attempt.
                    ItemModel.Instance.Inventory[InventoryType.Backpack].RemoveItem(itemInfo.Type, itemData);
                    EquipmentTypeInfo equipInfo = ItemModel.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
                    // The item goes on only if the slot is empty and the gender matches. Otherwise
                    // it is kept in the backpack.
                    if (!chr.EquipMap.ContainsKey(equipInfo.equipPos) && Extension.IsMatchGender(itemInfo.GenderFlag, chr.GetGender()))
                    {
                        if (equipInfo.equipPos == (int)EquipmentPosition.Weapon)
                        {
                            // The weapon's martial type is found from its equipment type ID.
                            int martialType = MartialSkillModel.Instance.GetTypeByEquipType(equipInfo.ID);
                            float currMartialValue = chr.GetMartialLevelPoint(martialType);
                            float mainMartialValue = chr.GetMartialLevelPoint((int)MartialSkillType.Fist);
                            // A weapon is equipped at once only if the martial level for its type
                            // is at least the SxbFist level.
                            if (currMartialValue >= mainMartialValue)
                            {
                                itemNeedReserve = false;
                                //NPC立马装备上武器，提升战力
                                chr.EquipItem(itemData, ItemStorageType.None, false);
                                Singleton<LocalizationManager>.Instance.ShowItemEquipMsg(chr, itemData);
                                EventDispatcher.Broadcast("EntityDetail.RefreshDesc", ID);
                            }
                        }
                        else if (equipInfo.equipPos != (int)EquipmentPosition.Armor || !chr.LikeNaked())
                        {
                            itemNeedReserve = false;
                            //NPC立马装备上防具，提升战力
                            chr.EquipItem(itemData, ItemStorageType.None, false);
                            Singleton<LocalizationManager>.Instance.ShowItemEquipMsg(chr, itemData);
                            EventDispatcher.Broadcast("EntityDetail.RefreshDesc", ID);
                        }
                    }                 
                }
                else if(itemInfo.CheckAttributes(ItemInfoAttributes.Useable))
                {
                    switch((ItemType)itemInfo.Type)
                    {
                        case ItemType.Medicine:
                            // NPCUseItem returning false leaves the whole amount for the move
                            // below.
                            if (chr.NPCUseItem(itemData))
                            {
                                StringBuilder itemBuilder = Util.GetStringBuilder();
                                string effectiveDesc = itemInfo.GetText("EffectiveUseDesc");
                                if (!string.IsNullOrEmpty(effectiveDesc))
                                {
                                    itemBuilder.Append(effectiveDesc);
                                    itemBuilder.ReplaceParam("ITEM", itemData.GetFullName(1));
                                    itemBuilder.ReplaceParam("PLAYER", GetName());

                                    string text = itemBuilder.ToString();
                                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                                }
                                Util.RecycleStringBuiler(itemBuilder);

                                // One unit is used up. With more than one given, the rest (amount
                                // - 1) still moves to the character's backpack.
                                if (amount > 1)
                                {   
                                    amount--;
                                }
                                else
                                {
                                    itemNeedReserve = false;
                                }
                                // Exactly one unit is consumed from the player's backpack, however
                                // many were given.
                                ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, itemData.ID, 1, MsgShowType.None);
                            }
                            break;
                        case ItemType.CookedFood:
                            // Food is eaten only when the character's hunger is at or below the
                            // lack threshold. Otherwise the whole stack is kept.
                            if ((chr.GetCurrentValue(CharacterPropertyType.Hunger) <= CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.HungerLackThreshold)) && chr.NPCUseItem(itemData))
                            {
                                StringBuilder itemBuilder = Util.GetStringBuilder();
                                string effectiveDesc = itemInfo.GetText("EffectiveUseDesc");
                                if (!string.IsNullOrEmpty(effectiveDesc))
                                {
                                    itemBuilder.Append(effectiveDesc);
                                    itemBuilder.ReplaceParam("ITEM", itemData.GetFullName(1));
                                    itemBuilder.ReplaceParam("PLAYER", GetName());

                                    string text = itemBuilder.ToString();
                                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                                }
                                Util.RecycleStringBuiler(itemBuilder);
                                amount -= 1;
                                ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, itemData.ID, 1, MsgShowType.None);
                                // Eating one of a single unit leaves nothing to move.
                                if (amount == 0)
                                {
                                    itemNeedReserve = false;
                                }
                            }
                            break;
                    }                 
                }
                if (itemNeedReserve)
                {
                    if (chr.Backpack == null)
                    {
                        chr.Backpack = new List<int>();
                    }
                    // The remaining amount moves from the player's backpack into the character's
                    // list, which is created first if needed.
                    ItemModel.Instance.Inventory.MoveInventoryItemTo(itemData, amount, InventoryType.Backpack, chr.Backpack);
                }
            }
        }
        // A failed poisoning or a provoking head adds hatred first. A battle starts only if the
        // character is not already an enemy in the current battle.
        if (kill)
        {
            IncreaseHatredOfLeader(MapEntityModel.Instance.mGameData.HatredForHitting, 0);
            // The battle enemy check keeps a character that is already fighting the party from
            // starting another attack.
            if( !BattleManager.Instance.IsBattleEnemy(TargetID))
            {
                AttemptToKillPlayer(false);
            }
        }
    }

    /// <summary>
    /// Changes this character's impression of the leader. Positive changes without ignoreFactor are
    /// scaled by the Gen factor, by Cold or Ebullient and by the damping above 50000. Negative
    /// changes apply as given. A message and a favor broadcast follow only when the stored value
    /// changed and msgShowType is not None.
    /// </summary>
    public void ChangeImpressionOfLeader(int change, bool ignoreFactor = false, MsgShowType msgShowType = MsgShowType.Record)
    {
        if (change == 0)
        {
            return;
        }
        Character chr = Target;
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
        // This is the same value that CanBeWooed and CanMarry compare against their thresholds for
        // the leader.
        int impression = socialData.GetImpression(CharacterModel.Instance.mUserData.LeaderChrID);
        int oldImpression = impression;
        if (change > 0 && !ignoreFactor)
        {
            // Gen values outside 0..8 fall back to factor slot 0, so GiftFavorFactorMap needs at
            // least nine entries for Gen 0..8.
            if (chr.Gen < 0 || chr.Gen > 8)
            {
                // Example: a Gen factor of 1.2 turns 100 into 120, rounded up.
                change = Mathf.CeilToInt(change * CharacterModel.Instance.mGameData.GiftFavorFactorMap[0]);
            }
            else
            {
                change = Mathf.CeilToInt(change * CharacterModel.Instance.mGameData.GiftFavorFactorMap[chr.Gen]);
            }
            //天性冷淡： 每次赠送礼物能提高的赞赏度减半
            //天性欢脱： 每次赠送礼物能提高的赞赏度增加一半
            //赞赏度档次越高，赞赏的获得就越少。
            CharacteristicFlags flags = chr.GetCharacteristicFlags();
            if ((flags & CharacteristicFlags.Cold) == CharacteristicFlags.Cold)
            {
                // CeilToInt rounds halves up, so a change of 3 becomes 2.
                change = Mathf.CeilToInt(change * 0.5f);
            }
            else if ((flags & CharacteristicFlags.Ebullient) == CharacteristicFlags.Ebullient)
            {
                change = Mathf.CeilToInt(change * 1.5f);
            }

            // The cap only damps gains. Losses skip this whole block because it runs only for
            // positive changes without ignoreFactor.
            if (impression + change > 50000)
            {
                if(impression < 50000)
                {
                    // Crossing the 50000 mark from below splits the gain. The part up to 50000
                    // counts in full and the part above counts at 0.6. Example: impression 40000
                    // and change 20000 give 0.6*20000 + 20000 - 0.4*40000 = 16000, so the result
                    // is 56000, which is 50000 + 0.6*(60000 - 50000).
                    change = Mathf.CeilToInt( 0.6f * change + 20000f - impression*0.4f);
                }
                else
                {
                    // Once impression is already at or above 50000, every further positive gain is
                    // cut to 60%. For example, 1000 becomes 600.
                    change = Mathf.CeilToInt(change * 0.6f);
                }
            }
        }        
        // If ChangeImpression leaves the value unchanged (for example at a limit), no message or
        // broadcast is sent.
        impression = socialData.ChangeImpression(CharacterModel.Instance.mUserData.LeaderChrID, change);
        if (impression == oldImpression)
        {
            return;
        }
        // None still changes the value. It only suppresses the text and the broadcast.
        if (msgShowType == MsgShowType.None)
        {
            return;
        }
        string descText;
        if (change > 0)
        {
            descText = Singleton<LocalizationManager>.Instance.GetText(ConstText.FavorIncrease);
        }
        else
        {
            descText = Singleton<LocalizationManager>.Instance.GetText(ConstText.FavorReduce);
        }
        // The shown favor is impression divided by 1000 with integer division. For example, 23500
        // shows as 23 and a negative -1500 shows as -1.
        string text = Singleton<LocalizationManager>.Instance.Format(descText, GetName(), (impression / 1000).ToString());
        if (msgShowType == MsgShowType.Record)
        {
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
        }
        else
        {
            RecordModel.Instance.AddFloatText(text);
        }
        EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
    }

    /// <summary>
    /// Changes this character's hatred of the leader by value, with relativeFactor passed through.
    /// Negative values lower it, as the daily decay uses. The detail panel is then told to refresh.
    /// </summary>
    public void IncreaseHatredOfLeader(int value, float relativeFactor = 0f)
    {
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(TargetID);
        socialData.ChangeHatred(CharacterModel.Instance.mUserData.LeaderChrID, value, relativeFactor);
        EventDispatcher.Broadcast("EntityDetail.UpdateHatred");
    }

    /// <summary>
    /// Sums every money stack in the backpack. Passing false makes sure a list exists before it is
    /// walked.
    /// </summary>
    public int GetMoney()
    {
        int money = 0;      
        List<int> backpackList = GetBackpackList(false);
        foreach (int id in backpackList)
        {
            ItemData data = ItemModel.Instance.GetItemDataByID(id);
            // Missing item data fails the comparison and is skipped.
            if (data?.InfoID == ItemModel.Instance.mGameData.MoneyID)
            {
                money += data.Amount;
            }
        }     
        return money;
    }

    public void AddMoney(int money)
    {
        // Zero or negative amounts are ignored. The money joins the first money stack found, or a
        // new stack is generated.
        if (money <= 0)
        {
            return;
        }

        List<int> chrBackpackList = GetBackpackList(false);
        bool flag = false;
        foreach (int id in chrBackpackList)
        {
            ItemData data = ItemModel.Instance.GetItemDataByID(id);
            if (data?.InfoID == ItemModel.Instance.mGameData.MoneyID)
            {
                // Only the first money stack grows. Other money stacks are left as they are.
                data.Amount += money;
                flag = true;
                break;
            }
        }

        if (!flag)
        {
            using (ListPool<ItemData>.Block(out var itemDataList))
            {
                // Every ID the generator produces is added to the backpack list.
                ItemModel.Instance.GenerateItemDataFromInfo(ItemModel.Instance.mGameData.MoneyID, itemDataList, money);
                foreach (ItemData data in itemDataList)
                {
                    chrBackpackList.Add(data.ID);
                }
            }
        }
    }

    /// <summary>
    /// Removes cost from the backpack's money, starting from the last stack. Example: stacks of 30
    /// and then 50 with a cost of 60 remove the 50 stack and leave 20 in the other.
    /// </summary>
    public void CostMoney(int cost)
    {
        if (cost <= 0)
        {
            return;
        }

        // Read-only access: without a backpack there is nothing to take, so nothing happens.
        List<int> chrBackpackList = GetBackpackList(true);
        if(chrBackpackList!=null)
        {
            // The loop runs backwards so RemoveAt is safe. The cost can span several stacks.
            for (int i = chrBackpackList.Count - 1; i >= 0; i--)
            {
                // The backpack holds item IDs, and the data is looked up for each ID.
                int id = chrBackpackList[i];
                ItemData data = ItemModel.Instance.GetItemDataByID(id);

                if (data?.InfoID == ItemModel.Instance.mGameData.MoneyID)
                {
                    // Money is never overdrawn. If there is too little, every money stack is
                    // removed and the remainder is dropped.
                    if (cost >= data.Amount)
                    {
                        cost -= data.Amount;
                        chrBackpackList.RemoveAt(i);
                        ItemModel.Instance.DeleteItem(id, ItemStorageType.PersonalBackpack);
                        if (cost == 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // A larger stack takes the rest of the cost and stays in the backpack.
                        data.Amount -= cost;
                        break;
                    }
                }
            }
        }

    }
    /// <summary>
    /// Applies one unit of a backpack item to this character and returns whether it had an effect.
    /// An emptied stack is removed from the backpack and deleted.
    /// </summary>
    public bool UseItemWithoutCheck(ItemData itemData)
    {
        // An item is spent only when it has an effect.
        if (Target.ApplyItemEffect(itemData, 1, false) > 0)
        {
            // The amount is lowered on the item data itself, which the backpack refers to by ID.
            itemData.Amount--;
            if (itemData.Amount <= 0)
            {
                // The ID is removed from the backpack before the item is deleted, so no dangling
                // ID remains.
                List<int> chrBackpackList = GetBackpackList(false);
                chrBackpackList.Remove(itemData.ID);
                ItemModel.Instance.DeleteItem(itemData, ItemStorageType.PersonalBackpack);
            }
            return true;
        }
        return false;
    }

    public override void GetSpecialInteractions(List<string> interactions)
    {
        // Membership is read once for the whole loop.
        var isChrJoined = Target.IsJoinedSchool();
        base.GetSpecialInteractions(interactions);
        foreach (var id in MapInteractionModel.Instance.GlobalInteractionList)
        {
            var info = MapInteractionModel.Instance.GetSpecialInteraction(id);
            // Global character interactions apply to outsiders, and player interactions apply to
            // school members.
            if ((info.IsAttachType(InteractionGlobalAttachType.Character) && !isChrJoined) || (info.IsAttachType(InteractionGlobalAttachType.Player) && isChrJoined))
            {
                if (!info.CanShow())
                {
                    continue;
                }
                // Every bit of the current state must be allowed, as with general interactions.
                if ((info.AvailableState & State) == State)
                {
                    interactions.Add(id);
                }
            }
        }
    }

    /// <summary>
    /// Picks martial skills for the character by skill type. equipDict keeps the skill with the
    /// most level points for each type, and alterDict keeps a second skill with an effect. Only
    /// slots whose choice differs are equipped again. Example: skills A at 80 and B at 120 of one
    /// type, both with effects, equip B and keep A as second.
    /// </summary>
    public void AutoEquipMartials()
    {
        Character chr = Target;
        // Both dictionaries come from a pool and go back at the end, so they must not be kept.
        Dictionary<int, KeyValuePair<float, string>> equipDict = DictionaryPool<int, KeyValuePair<float, string>>.Get();
        Dictionary<int, KeyValuePair<float, string>> alterDict = DictionaryPool<int, KeyValuePair<float, string>>.Get();
        float maxAttackValue = 0;
        foreach (var p in chr.MartialSkills)
        {
            MartialSkillData martialSkill = p.Value;
            MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialSkill.ID);
            if (skillInfo == null)
            {
                continue;
            }
            // Basic and non-auto skills are never chosen.
            if (MartialSkillModel.Instance.IsBasicSkill(skillInfo))
            {
                continue;
            }
            if (skillInfo.AvoidAutoEquip)
            {
                continue;
            }
            bool flag = skillInfo.HasSpecialEffect();
            // Level points are computed once per skill and reused for all of its types.
            float point = martialSkill.GetLevelPoint(chr);
            foreach (int type in skillInfo.TypeList)
            {
                bool hasEffect;
                // Qinggong never counts as having an effect, so it never fills an alternate slot.
                if (type == (int)MartialSkillType.Dodge)
                {
                    hasEffect = false;
                }
                else if (flag)
                {
                    hasEffect = true;
                }
                else
                {
                    // A skill without special effects counts as having an effect for a type only
                    // if it lists active moves for that type.
                    if (skillInfo.ActiveMovesListMap.TryGetValue(type, out List<int> moves) && moves.Count > 0)
                    {
                        hasEffect = true;
                    }
                    else
                    {
                        hasEffect = false;
                    }
                }
                MartialSkillTypeInfo martialTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(type);
                if (martialTypeInfo.IsAttackType)
                {
                    if (point > maxAttackValue)
                    {
                        maxAttackValue = point;
                    }
                }
                // equipDict keeps the best skill for each type by level points.
                if (!equipDict.TryGetValue(type, out KeyValuePair<float, string> preValue))
                {
                    // The first skill seen for a type becomes its best. Alternates come only from
                    // later skills.
                    preValue = new KeyValuePair<float, string>(point, martialSkill.ID);
                    equipDict[type] = preValue;
                }
                else
                {
                    //判断装备已有武功 如果类型不同则加入备选槽
                    if (point > preValue.Key)
                    {
                        // A displaced best goes to the alternate slot only if the new skill has an
                        // effect.
                        if (hasEffect)
                        {
                            alterDict[type] = preValue;
                        }
                        preValue = new KeyValuePair<float, string>(point, martialSkill.ID);
                        equipDict[type] = preValue;
                    }
                    else if (hasEffect)
                    {
                        //比较备选中的武功 哪个更好
                        if (!alterDict.TryGetValue(type, out KeyValuePair<float, string> alterVal) || point > alterVal.Key)
                        {
                            // A skill that did not beat the best still takes the alternate slot if
                            // it has an effect and beats the current alternate.
                            alterDict[type] = new KeyValuePair<float, string>(point, martialSkill.ID);
                        }
                    }
                }
            }
        }
        // The second-slot dictionary is created only when alternates exist, and it is read only
        // when alterDict has that type.
        if (alterDict.Count > 0 && chr.SecondEquipMartials == null)
        {
            chr.SecondEquipMartials = new Dictionary<int, string>();
        }
        // Types without a candidate keep their current skills.
        for (int i = 0; i < (int)MartialSkillType.Count; i++)
        {
            if (equipDict.TryGetValue(i, out KeyValuePair<float, string> newValue))
            {
                //如果原有武功不同则替换
                if (!chr.EquipMartials.TryGetValue(i, out string oldValue) || oldValue != newValue.Value)
                {
                    // Called only when the chosen skill differs from the equipped one, so
                    // unchanged slots are left alone.
                    chr.EquipMartialSkill(i, newValue.Value);
                }
            }
            //有备选技能的才替换
            if (alterDict.TryGetValue(i, out newValue))
            {
                //如果原有武功不同则替换
                if (!chr.SecondEquipMartials.TryGetValue(i, out string oldValue) || oldValue != newValue.Value)
                {
                    // SecondEquipMartials exists here, because alterDict having this type means it
                    // was created above.
                    chr.EquipSecondMartialSkill(i, newValue.Value);
                }
            }
        }

        DictionaryPool<int, KeyValuePair<float, string>>.Recycle(equipDict);
        DictionaryPool<int,KeyValuePair<float, string>>.Recycle(alterDict);

    }

    /// <summary>
    /// Chooses the best item for each equipment slot below Tool from what is worn and what is in
    /// the character's backpack. Non-weapons are chosen by item value. Weapons are chosen by the
    /// preference level of their attack type, with value deciding within 50 points. Chosen items
    /// are equipped, and null entries unequip their slot.
    /// </summary>
    public void AutoEquipItem()
    {
        Character chr = Target;
        Dictionary<int, int> equipValue = DictionaryPool<int, int>.Get();
        Dictionary<int, ItemData> equipDatas = DictionaryPool<int, ItemData>.Get();
        // Maps a weapon subtype to the level of the character's best skill of the matching attack
        // type.
        Dictionary<int, float> martialPref = DictionaryPool<int, float>.Get();
        //获取武功偏好
        for (int typeIdx = 0; typeIdx < (int)MartialSkillType.Count; typeIdx++)
        {
            // Only attack types give a weapon preference.
            MartialSkillTypeInfo typeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(typeIdx);
            if (!typeInfo.IsAttackType)
            {
                continue;
            }
            MartialSkillData MartialData = chr.GetMartialSkillByType(typeIdx, true);
            float martialPoint = MartialData.GetLevelPoint(chr);
            // Preference is keyed by weapon subtype and holds the level of the best skill of that
            // attack type.
            martialPref[typeInfo.WeaponSubType] = martialPoint;
        }

        //获取已装备物品的值作为参考
        for (int i = 0; i < (int)EquipmentPosition.Tool; i++)
        {
            if (chr.TryGetEquipItem(i, out ItemData itemData) && ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
            {
                if (i == (int)EquipmentPosition.Armor && chr.LikeNaked())
                {
                    // Armor is removed at once for characters that like being naked.
                    chr.UnEquipItem(i, true);
                }
                else if (Extension.IsMatchGender(itemInfo.GenderFlag, chr.GetGender()))
                {
                    int value = itemInfo.GetProperty(ItemProperty.Value);
                    equipValue[i] = value;
                    equipDatas[i] = itemData;
                }
                else
                {
                    // A worn item of the wrong gender counts as value 0 with no item, so it is
                    // unequipped unless something replaces it.
                    equipValue[i] = 0;
                    equipDatas[i] = null;
                }
            }
            else if (i == (int)EquipmentPosition.Weapon)
            {
                // An empty weapon slot still gets an entry, so the weapon comparison below can
                // read it.
                equipValue[i] = 0;
                equipDatas[i] = null;
            }
        }

        // Read-only access: a character without a backpack is judged only on what it wears.
        List<int> chrBackpackList = GetBackpackList(true);
        if (chrBackpackList != null)
        {
            for (int i = 0; i < chrBackpackList.Count; i++)
            {
                int id = chrBackpackList[i];
                ItemData data = ItemModel.Instance.GetItemDataByID(id);

                if (ItemModel.Instance.TryGetItemInfo(data?.InfoID, out ItemInfo info) && info.Type == (int)ItemType.Equipment)
                {
                    // The slot is derived from the item's subtype.
                    int pos = ItemModel.Instance.GetEquipPosBySubType(info.SubType);
                    if (pos == (int)EquipmentPosition.Armor && chr.LikeNaked())
                    {
                        continue;
                    }
                    if (!Extension.IsMatchGender(info.GenderFlag, chr.GetGender()))
                    {
                        continue;
                    }
                    // Items with durability 0 or less are never chosen.
                    int endurance = data.GetProperty(ItemProperty.Durability, true);
                    if (endurance <= 0)
                    {
                        continue;
                    }
                    int value = info.GetProperty(ItemProperty.Value);
                    if (pos != (int)EquipmentPosition.Weapon)
                    {
                        // Worn items were entered earlier, so a backpack item must beat their
                        // value.
                        bool flag = equipValue.TryGetValue(pos, out int oldValue);
                        if(!flag)
                        {
                            // An empty slot counts as -1, so any usable item with value 0 or more
                            // fills it.
                            oldValue = -1;
                        }
                        if (value > oldValue)
                        {
                            equipValue[pos] = value;
                            equipDatas[pos] = data;
                        }
                    }
                    else
                    {
                        // Weapons whose subtype has no preference are skipped.
                        if (!martialPref.TryGetValue(info.SubType, out float selfPrefVal))
                        {
                            continue;
                        }
                        equipValue.TryGetValue(pos, out int oldValue);
                        // The indexer read works because the Weapon slot always has an entry from
                        // the first loop.
                        ItemData oldData = equipDatas[pos];
                        float oldPrefVal;
                        if (oldData == null)
                        {
                            // An empty weapon slot compares against the preference stored under
                            // the Armor subtype, which is 0 when that key is missing.
                            martialPref.TryGetValue((int)ItemSubType.Armor, out oldPrefVal);
                        }
                        else
                        {
                            // The worn weapon's preference is looked up by its subtype. A subtype
                            // with no preference compares as 0.
                            ItemModel.Instance.TryGetItemInfo(oldData.InfoID, out ItemInfo oldInfo);
                            martialPref.TryGetValue(oldInfo.SubType, out oldPrefVal);
                        }
                        // Within 50 preference points, the more valuable weapon wins. Example:
                        // preferences 120 and 100 with values 500 and 300 switch to the value-500
                        // weapon.
                        if (Mathf.Abs(selfPrefVal - oldPrefVal) <= 50 && value > oldValue)
                        {
                            equipValue[pos] = value;
                            equipDatas[pos] = data;
                        }
                        //特判 比弱者装备好很多的武功则替换
                        else if (selfPrefVal - oldPrefVal > 50)
                        {
                            equipValue[pos] = value;
                            equipDatas[pos] = data;
                        }
                    }
                }
            }
        }

        // Null entries unequip the slot. An item that is already worn is equipped again.
        foreach (var kv in equipDatas)
        {
            if (kv.Value != null)
            {
                // PersonalBackpack tells EquipItem where the chosen item is stored.
                chr.EquipItem(kv.Value, ItemStorageType.PersonalBackpack, true);
            }
            else
            {
                chr.UnEquipItem(kv.Key, true);
            }
        }

        DictionaryPool<int, float>.Recycle(martialPref);
        DictionaryPool<int, ItemData>.Recycle(equipDatas);
        DictionaryPool<int, int>.Recycle(equipValue);
    }

    /// <summary>
    /// Decides whether this character can be recruited. Members and missing characters never can,
    /// nor can random members of a family. Otherwise the character info's CanEnroll flag decides,
    /// with the info looked up by this entity's InfoID.
    /// </summary>
    private bool CanEnroll()
    {
        Character chr = Target;
        if (chr == null)
        {
            return false;
        }
        if (chr.IsJoinedSchool())
        {
            return false;
        }
        CharacterInfo info = CharacterModel.Instance.GetChrInfoByID(InfoID);
        if (info != null)
        {
            // Idle-man alliance members skip the family check and go straight to the info flag.
            if (chr.Alliance != AllianceModel.Instance.mGameData.IdleManAllianceID)
            {
                AllianceData allianceData = AllianceModel.Instance.GetAllianceData(chr.Alliance);
                AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(chr.Alliance);
                // Random members of a family cannot be recruited.
                if (allianceInfo.IsFamily && allianceData != null && allianceData.RandomEntityIDList.Contains(ID))
                {
                    return false;
                }
            }

            // Otherwise recruitment follows the character info's CanEnroll flag. Without info, it
            // is never allowed.
            return info.CanEnroll;
        }
        else
        {
            return false;
        }
    }
}
