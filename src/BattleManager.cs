/*
 * Owns the lifecycle of a single battle and the data it runs on. TryPrepareBattle records both
 * sides and stops the world clock, EnterBattle turns characters into pooled BattleEntity objects
 * on the hex grid with views, StartBattle hands over to the turn state machine, and Over, Exit or
 * ForceToExit lead to ClearBattle, which undoes all of it and restarts the clock. The BattleState
 * field tracks that lifecycle separately from the machine's turn states, and most public methods
 * check it before acting. Position lists, formations, preset cells and initial modifiers are set
 * before entering and consumed by EnterBattle; pooled result and effect objects and two
 * description buffers serve the turn logic.
 */
using System.Collections.Generic;
using ByTheTale.StateMachine;
using RTS_Cam;
using UnityEngine;

/// <summary>
/// Runs one battle at a time: it is prepared by TryPrepareBattle, entered from the prepare panel,
/// started by the battle panel, and its own state machine then hands the turns to the entities
/// until CheckOver or a common action ends it. Init builds the hex grid once at load.
/// </summary>
public partial class BattleManager : MachineBehaviour
{
    /// <summary>
    /// Created on first access of Instance and kept across scene loads; nothing here ever clears
    /// it.
    /// </summary>
    private static BattleManager mInstance;

    public static BattleManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject go = new GameObject("BattleManager");
                DontDestroyOnLoad(go);
                mInstance = go.AddComponent<BattleManager>();
            }
            return mInstance;
        }
    }

    // 格子半径, 间隔, 半宽, 半高
    private const float GridRadius = 0.5f;
    /// <summary>
    /// Grid shape handed to BattleGrid in Init; the grid runs from -GridHalfHeight to
    /// GridHalfHeight rows.
    /// </summary>
    private const float GridSpacing = 0.05f;
    private const int GridHalfWidth = 6;
    private const int GridHalfHeight = 3;

    public BattleGrid mGrid;
    /// <summary>
    /// Enemy-side stand positions in doubled coordinates, front line first; the player side is
    /// the same list mirrored across x.
    /// </summary>
    public List<Vector2Int> mEntityDoublePosList;
    /// <summary>
    /// Keyed by entity id, which restarts at 0 each battle, not by character id; GetEntityByChrID
    /// scans it for that.
    /// </summary>
    public Dictionary<int, BattleEntity> mEntities;
    /// <summary>
    /// Views share their entity's id; ClearEntities destroys them while the entities go back to
    /// mEntityPool.
    /// </summary>
    private Dictionary<int, BattleEntityView> mEntityViews;
    private Dictionary<int, BattleTeamData> mTeams;
    /// <summary>
    /// Reset entities waiting for reuse by CreateEntity, so battles after the first allocate no new
    /// entities.
    /// </summary>
    private Stack<BattleEntity> mEntityPool;
    /// <summary>
    /// Parent of the grid, camera, views, projectiles and effects placed at points.
    /// </summary>
    private Transform mBattleRoot;

    public Camera SceneCamera;
    public RTS_Camera mRTSCamera;
    public FxPreviewRoot FxPreviewRoot;
    public MartialPreviewRoot MartialPreviewRoot;

    /// <summary>
    /// Lifecycle state (Exited, Started, Over), kept apart from the machine states added in
    /// AddStates; Exited means no battle is running.
    /// </summary>
    public BattleState BattleState = BattleState.Exited;
    /// <summary>
    /// -1 means no entity is acting; it is reset on enter, over and clear.
    /// </summary>
    public int CurrentEntityID = -1;
    public List<int> NextActEntityIDs = new List<int>();
    public List<int> DeadEntityIDList = new List<int>();
    public List<int> PlayerChrIDList = new List<int>();
    public bool Paused;
    public float PlaySpeed = 1f;
    public bool IsEntityActing;
    public bool IsTimeout;
    public bool IgnoreTimeLimit;
    public bool mAutoBattle;
    public bool mForceAutoBattle;
    public bool mAlreadyAutoBattle;
    public int ExpMultiple = 1;
    public int PotentialMultiple = 1;
    public int LastCreatedEntityID = -1;

    /// <summary>
    /// Created once in Init and reset, not replaced, for every battle, so listeners holding it see
    /// later battles.
    /// </summary>
    private BattleData mBattleData;
    private int mNextEntityID;
    private ulong mPlayerFormationModID;
    /// <summary>
    /// -1 means no formation: the player layout then comes from the saved user data.
    /// </summary>
    private int mPlayerFormationID = -1;
    private ulong mEnemyFormationModID;
    private int mEnemyFormationID = -1;
    /// <summary>
    /// Character id to axial cell set by SetCharacterPos; it overrides the computed position and is
    /// cleared once EnterBattle has used it.
    /// </summary>
    private Dictionary<int, Vector2Int> mPresetChrPosMap = new Dictionary<int, Vector2Int>();
    /// <summary>
    /// Modifiers to add when a character enters; applied and cleared in EnterBattle, so they last
    /// one battle.
    /// </summary>
    private Dictionary<int, string> mChrInitialModifierMap = new Dictionary<int, string>();
    private List<KeyValuePair<BattleEntity, ItemData>> mBrokenEquipmentList = new List<KeyValuePair<BattleEntity, ItemData>>();

    /// <summary>
    /// Main text of the current action, plus a second buffer for text after the hit that
    /// ShowBattleRecord appends below it.
    /// </summary>
    private readonly System.Text.StringBuilder mBattleDesc = new System.Text.StringBuilder();
    private readonly System.Text.StringBuilder mBattleDescAfterHit = new System.Text.StringBuilder();

    private readonly Stack<PerformModifier> mPerformModifierPool = new Stack<PerformModifier>();
    private readonly Stack<ReceivedDamageData> mDamageDataPool = new Stack<ReceivedDamageData>();
    private readonly Stack<BattleActionResultData> mResultDataPool = new Stack<BattleActionResultData>();
    private readonly Stack<AttackEffectSet> mAttackEffectSetPool = new Stack<AttackEffectSet>();
    private readonly Stack<DefenceEffectSet> mDefenceEffectSetPool = new Stack<DefenceEffectSet>();

    /// <summary>
    /// Team data: the ids of the entities of one side.
    /// </summary>
    public class BattleTeamData
    {
        /// <summary>
        /// Team index, 0 for the player side and 1 for the enemy side throughout this class.
        /// </summary>
        public int Team;
        public List<int> Entities = new List<int>();
    }

    /// <summary>
    /// Turn flow states; the machine starts in BattleStateNotStart and ClearBattle returns it
    /// there.
    /// </summary>
    public override void AddStates()
    {
        AddState<BattleStateNotStart>();
        AddState<BattleStatePrepare>();
        AddState<BattleStateInit>();
        AddState<BattleStateIdle>();
        AddState<BattleStateCommandMove>();
        AddState<BattleStateMove>();
        AddState<BattleStateCommandAction>();
        AddState<BattleStateCommandScope>();
        AddState<BattleStateAttack>();
        AddState<BattleStateOver>();
        SetInitialState<BattleStateNotStart>();
    }

    /// <summary>
    /// Called once by GlobalManager.Load: builds the grid, its cells and the stand positions.
    /// </summary>
    public void Init()
    {
        // Each side also gets an empty team entry, so mTeams[team] lookups in CreateEntity never
        // miss for valid teams.
        mEntities = new Dictionary<int, BattleEntity>();
        mEntityViews = new Dictionary<int, BattleEntityView>();
        mTeams = new Dictionary<int, BattleTeamData>();
        mEntityPool = new Stack<BattleEntity>();
        mBattleData = new BattleData
        {
            Players = new List<int>(),
            Enemies = new List<int>(),
            Result = BattleResult.PlayerLose
        };
        for (int team = 0; team < (int)BattleTeam.Count; team++)
        {
            mTeams[team] = new BattleTeamData { Team = team };
        }

        mBattleRoot = new GameObject("BattleRoot").transform;
        mBattleRoot.SetParent(transform, false);

        mGrid = new BattleGrid(GridRadius, GridSpacing, GridHalfWidth, GridHalfHeight);
        Transform gridRoot = new GameObject("Grid").transform;
        gridRoot.SetParent(mBattleRoot, false);
        // Walks every row and every doubled column; skipping mismatched parity leaves one cell per
        // real hex.
        for (int y = -mGrid.HalfHeight; y <= mGrid.HalfHeight; y++)
        {
            for (int dx = mGrid.DoubledXMin; dx <= mGrid.DoubledXMax; dx++)
            {
                // Doubled coordinates only exist where x and y have the same parity.
                if (((dx - y) & 1) != 0)
                {
                    continue;
                }
                Vector2Int axial = mGrid.DoubledCoord2Axial(new Vector2Int(dx, y));
                GameObject cellGo = new GameObject("Cell");
                cellGo.AddComponent<SpriteRenderer>();
                BattleGridCell cell = cellGo.AddComponent<BattleGridCell>();
                cell.ID = mGrid.GetCellID(axial);
                cell.AxialPos = axial;
                cell.CubePos = BattleGrid.Axial2Cube(axial);
                cell.Neighbors = new List<int>();
                cell.EntityId = -1;
                cell.TerrainEffectId = -1;
                cell.PosIndex = -1;
                cell.Parent = -1;
                cellGo.name = "Cell_" + cell.ID;
                cellGo.transform.SetParent(gridRoot, false);
                Vector2 pos = mGrid.GetTransPos(axial);
                cellGo.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
                cell.SetState(BattleGridCellState.Normal);
                // Both lookups are filled: axial position to id and id to cell.
                mGrid.CellIDMap[axial] = cell.ID;
                mGrid.CellDict[cell.ID] = cell;
            }
        }
        // Neighbours are linked only after the loop, once every cell is in CellDict for
        // TryGetNeighbourCell to find.
        foreach (var pair in mGrid.CellDict)
        {
            for (int dir = 0; dir < 6; dir++)
            {
                if (mGrid.TryGetNeighbourCell(pair.Value, dir, 1, out var neighbour))
                {
                    pair.Value.Neighbors.Add(neighbour.ID);
                }
            }
        }

        // Three columns of five on the enemy side, front column first, middle row first.
        mEntityDoublePosList = new List<Vector2Int>();
        // Middle row first, then alternating outward.
        int[] rows = { 0, -1, 1, -2, 2 };
        for (int column = 0; column < 3; column++)
        {
            foreach (int y in rows)
            {
                // Rows of odd parity shift one doubled column: column 0 gives x 2 for rows 0, 2
                // and -2 and x 3 for rows 1 and -1, keeping each point on a cell.
                int dx = 2 * (column + 1) + (y & 1);
                mEntityDoublePosList.Add(new Vector2Int(dx, y));
            }
        }

        GameObject cameraGo = new GameObject("BattleCamera");
        cameraGo.transform.SetParent(mBattleRoot, false);
        SceneCamera = cameraGo.AddComponent<Camera>();
        SceneCamera.orthographic = true;
        // An orthographic camera at z -10 looks toward the grid drawn at z 0.
        SceneCamera.transform.position = new Vector3(0, 0, -10);
        mRTSCamera = cameraGo.AddComponent<RTS_Camera>();
        // Kept off outside battles; EnterBattle enables it and ClearBattle disables it.
        mRTSCamera.enabled = false;

        // Preview roots are optional: a missing prefab leaves the field null.
        GameObject fxPreviewGo = Singleton<ResourcesManager>.Instance.GetInstance("FxPreviewRoot.prefab", string.Empty) as GameObject;
        if (fxPreviewGo != null)
        {
            fxPreviewGo.transform.SetParent(transform, false);
            FxPreviewRoot = fxPreviewGo.GetComponent<FxPreviewRoot>();
        }
        GameObject martialPreviewGo = Singleton<ResourcesManager>.Instance.GetInstance("MartialPreviewRoot.prefab", string.Empty) as GameObject;
        if (martialPreviewGo != null)
        {
            martialPreviewGo.transform.SetParent(transform, false);
            MartialPreviewRoot = martialPreviewGo.GetComponent<MartialPreviewRoot>();
            // The preview players only play animations; their fighter state machines stay off, as
            // the animation editor does for its own player.
            foreach (EditableAnimPlayer player in new[] { MartialPreviewRoot.Player, MartialPreviewRoot.Enemy })
            {
                if (player != null && player.EntityView != null)
                    player.EntityView.enabled = false;
            }
        }

        // The manager starts with no battle, ready for TryPrepareBattle.
        BattleState = BattleState.Exited;
    }

    #region Prepare, enter, start, over and exit

    public bool TryPrepareBattle(BattleType type, BattleSettings settings, List<int> players, List<int> enemies)
    {
        // The short form passes no mod id and no battle id, so battles prepared this way fire no
        // start event.
        return TryPrepareBattle(type, 0UL, null, settings, players, enemies);
    }

    /// <summary>
    /// Records the two sides and opens the prepare panel; fails while another battle is set or
    /// running, or when a side is empty.
    /// </summary>
    public bool TryPrepareBattle(BattleType type, ulong modID, string battleID, BattleSettings settings, List<int> players, List<int> enemies)
    {
        // Setted is checked as well as the state, so a battle still in its prepare panel also
        // blocks a new one.
        if (mBattleData.Setted || BattleState != BattleState.Exited)
        {
            return false;
        }
        if (players == null || enemies == null || players.Count == 0 || enemies.Count == 0)
        {
            return false;
        }

        // Reset before setting the flag and lists, so players and enemies from an earlier battle
        // do not remain.
        mBattleData.Reset();
        mBattleData.Setted = true;
        mBattleData.Type = type;
        mBattleData.ModId = modID;
        mBattleData.BattleID = battleID;
        mBattleData.Settings = settings;
        mBattleData.Result = BattleResult.PlayerLose;
        mBattleData.Players.AddRange(players);
        mBattleData.Enemies.AddRange(enemies);
        // The world clock stands while a battle is set: its time tick refills every character's HP and MP.
        SingletonMonoBehaviour<TimeModel>.Instance.TimeStop++;

        ChangeState<BattleStatePrepare>();
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.BattlePrepare);
        return true;
    }

    public BattleType GetBattleType() => mBattleData.Type;

    public List<int> GetBattlePlayers() => mBattleData.Players;

    public List<int> GetBattleEnemies() => mBattleData.Enemies;

    /// <summary>
    /// True only when every flag in settings is set; passing zero always gives true.
    /// </summary>
    public bool IsBattleSettingsContains(BattleSettings settings) => (mBattleData.Settings & settings) == settings;

    public BattleResult GetBattleResult() => mBattleData.Result;

    public void SetBattleResult(BattleResult result) => mBattleData.Result = result;

    public void SetIgnoreTimeLimit(bool ignore) => IgnoreTimeLimit = ignore;

    /// <summary>
    /// Either the player's own choice or a forced auto battle counts.
    /// </summary>
    public bool IsAutoBattle() => mAutoBattle || mForceAutoBattle;

    public void ForceAutoBattle(bool force)
    {
        mForceAutoBattle = force;
        // Listeners such as the battle panel are told so they can reflect the forced mode.
        EventDispatcher.Broadcast("Battle.ForceAutoBattle", force);
    }

    /// <summary>
    /// Places both sides on the grid and opens the battle panel, which starts the battle.
    /// </summary>
    public void EnterBattle()
    {
        // Clears anything left by an earlier battle before placing new fighters.
        ClearEntities();
        DeadEntityIDList.Clear();
        NextActEntityIDs.Clear();
        PlayerChrIDList.Clear();
        CurrentEntityID = -1;
        IsEntityActing = false;
        IsTimeout = false;
        Paused = false;
        mAlreadyAutoBattle = false;
        mBattleDesc.Clear();
        mBattleDescAfterHit.Clear();
        // The grid is cleared and its cell states reset before entities are added to it.
        mGrid.Clear();
        mGrid.RestState();
        mRTSCamera.enabled = true;

        List<Vector2Int> playerPosList = GetPlayerPosList();
        List<Vector2Int> enemyPosList = GetEnemyPosList();
        // Player i takes position i of the layout; a character that cannot be found is skipped and
        // its position stays empty.
        for (int i = 0; i < mBattleData.Players.Count; i++)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mBattleData.Players[i]);
            if (chr == null)
                continue;
            PlayerChrIDList.Add(chr.ID);
            // Players beyond the layout take a free cell of their side; a preset cell overrides
            // either.
            Vector2Int pos = i < playerPosList.Count ? playerPosList[i] : GetFreeGridPos(0);
            CreateEntity(chr, 0, GetPresetPos(chr.ID, pos), false);
        }
        for (int i = 0; i < mBattleData.Enemies.Count; i++)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mBattleData.Enemies[i]);
            if (chr == null)
                continue;
            Vector2Int pos = i < enemyPosList.Count ? enemyPosList[i] : GetFreeGridPos(1);
            CreateEntity(chr, 1, GetPresetPos(chr.ID, pos), false);
        }
        // Mirror images copy attributes onto the image characters only after both sides are on the
        // field.
        ApplyMirrorImages();
        foreach (var pair in mChrInitialModifierMap)
        {
            BattleEntity entity = GetEntityByChrID(pair.Key);
            // Characters with an initial modifier but no entity in this battle are skipped.
            entity?.Chr.AddModifier(pair.Value, -1, 1);
        }
        mChrInitialModifierMap.Clear();
        mPresetChrPosMap.Clear();

        // Started here, before the panel opens, so calls made while it opens see a running battle.
        BattleState = BattleState.Started;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Battle);
    }

    /// <summary>
    /// Called by the battle panel once its listeners are in place.
    /// </summary>
    public void StartBattle()
    {
        // Each entity placed by EnterBattle is announced now, when the panel can receive it;
        // summoned ones announce themselves in AddSummonedEntity.
        foreach (var pair in mEntities)
        {
            EventDispatcher.Broadcast("Battle.AddEntity", pair.Key);
        }
        ChangeState<BattleStateInit>();
    }

    public void TriggerBattleStartEvent()
    {
        // The battle id names the events of scripted battles; unnamed battles fire none.
        if (string.IsNullOrEmpty(mBattleData.BattleID))
        {
            return;
        }
        // The context is taken from the pool and given back after the trigger runs.
        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.BattleData, mBattleData);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleStartEventWithID, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    /// <summary>
    /// True in every state but Started, including before any battle and after exit.
    /// </summary>
    public bool IsOver => BattleState != BattleState.Started;

    /// <summary>
    /// A side with no living entity loses; the player side is checked first, so a double knock
    /// out is a loss.
    /// </summary>
    public void CheckOver()
    {
        // Guards against a second result once the battle is already over or exited.
        if (BattleState != BattleState.Started)
        {
            return;
        }
        if (GetAliveEntityCount(0, -1) == 0)
        {
            SetBattleResult(BattleResult.PlayerLose);
            Over();
        }
        else if (GetAliveEntityCount(1, -1) == 0)
        {
            SetBattleResult(BattleResult.PlayerWin);
            Over();
        }
    }

    public void ForceBattleOver(BattleResult result)
    {
        // The flag travels in the battle data handed to the end listeners; Over still returns if
        // the battle is not running.
        mBattleData.ForceOver = true;
        SetBattleResult(result);
        Over();
    }

    public void Over()
    {
        // Only a running battle can end, so Over runs once per battle however many callers reach
        // it.
        if (BattleState != BattleState.Started)
        {
            return;
        }
        BattleState = BattleState.Over;
        CurrentEntityID = -1;
        // Dead entities are included, so every fighter gets its battle-over effects and injuries.
        foreach (var pair in mEntities)
        {
            pair.Value.TriggerModifierEffect(CustomFunctionType.ModifierBattleOver);
            pair.Value.TriggerItemEffect(CustomFunctionType.ItemBattleEnd);
            pair.Value.AddInjury();
        }
        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleOver, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        // Move and cast scopes are hidden before switching to the over state.
        HideMoveScope();
        HideCastScope();
        ChangeState<BattleStateOver>();
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.BattleOver);
    }

    /// <summary>
    /// Leaves the battle from the result panel: the result is handed to the listeners, then the
    /// field is cleared.
    /// </summary>
    public void Exit()
    {
        // Exit is ignored when no battle is running, so TimeStop is decremented at most once.
        if (BattleState == BattleState.Exited)
        {
            return;
        }
        // Battle-only modifiers go before the listeners see the end.
        RemoveAllInBattleModifiers();
        EventDispatcher.Broadcast("Battle.OnBattleEnd", mBattleData);
        // The exit events read the result, so they go before the data is reset.
        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.BattleData, mBattleData);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleEvent, context);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleEventWithoutID, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        ClearBattle();
    }

    /// <summary>
    /// Leaves a running, or only prepared, battle without a result (loading a save, ending the
    /// game).
    /// </summary>
    public void ForceToExit()
    {
        // A battle that is only prepared still has Setted true while the state is Exited, so it is
        // cleared too.
        if (BattleState == BattleState.Exited && !mBattleData.Setted)
        {
            return;
        }
        RemoveAllInBattleModifiers();
        // Both panels that can be open at this point are closed; the battle panel closes in
        // ClearBattle.
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.BattlePrepare);
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.BattleOver);
        ClearBattle();
    }

    private void ClearBattle()
    {
        // Balances the increment in TryPrepareBattle and lets the world clock run again.
        SingletonMonoBehaviour<TimeModel>.Instance.TimeStop--;
        // Delayed effects stop first, then terrain and playing effects, so nothing spawns on the
        // field being cleared.
        KillAllEffectSequences();
        ClearTerrainEffects();
        // Entities go back to the pool after their effects are gone.
        ClearEntities();
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Battle);
        mGrid.Clear();
        mGrid.RestState();
        mRTSCamera.enabled = false;
        // Resetting the battle data frees TryPrepareBattle for the next battle.
        mBattleData.Reset();
        mBrokenEquipmentList.Clear();
        AppliedAuras.Clear();
        ClearZhenFaData();
        mTeamZhenFaMap.Clear();
        mChrZhenFaMap.Clear();
        mMirrorImageMap.Clear();
        PlayerChrIDList.Clear();
        DeadEntityIDList.Clear();
        NextActEntityIDs.Clear();
        CurrentEntityID = -1;
        // Multipliers, forced auto battle and layouts are set around TryPrepareBattle for one
        // battle only.
        ExpMultiple = 1;
        PotentialMultiple = 1;
        mForceAutoBattle = false;
        IgnoreTimeLimit = false;
        Paused = false;
        mPlayerFormationID = -1;
        mEnemyFormationID = -1;
        BattleState = BattleState.Exited;
        // The turn machine goes back to its initial state after the lifecycle state is Exited.
        ChangeState<BattleStateNotStart>();
    }

    /// <summary>
    /// Battle-only modifiers go, and characters summoned into the battle leave with it.
    /// </summary>
    private void RemoveAllInBattleModifiers()
    {
        foreach (var pair in mEntities)
        {
            // Runs on every entity, dead or alive, before the pool resets them.
            pair.Value.Chr?.RemoveModifierAfterBattle();
            if (pair.Value.IsSummoned && pair.Value.Chr != null)
            {
                // Summoned characters are taken out of the character model, as they existed only
                // for this battle.
                SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(pair.Value.Chr.ID, false);
            }
        }
    }

    #endregion

    #region Positions and formations

    private List<Vector2Int> GetPlayerPosList()
    {
        List<Vector2Int> list = new List<Vector2Int>();
        // A formation layout is used only when a player formation was set and the model knows it.
        BattleFormation formation = mPlayerFormationID >= 0 ? SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(mPlayerFormationModID, mPlayerFormationID) : null;
        if (formation != null && formation.PosList != null)
        {
            list.AddRange(formation.PosList);
        }
        else
        {
            BattleUserData userData = SingletonMonoBehaviour<BattleModel>.Instance.mUserData;
            // Invasion battles use the saved defender layout, all others the traveler layout;
            // missing user data gives neither.
            List<Vector2Int> saved = mBattleData.Type == BattleType.Invade ? userData?.DefenderPosList : userData?.TravelerPosList;
            if (saved != null)
            {
                list.AddRange(saved);
            }
        }
        // Players beyond the saved layout stand on the mirrored enemy positions.
        foreach (Vector2Int doublePos in mEntityDoublePosList)
        {
            // Mirroring negates the doubled x: enemy point (2, 0) becomes player point (-2, 0)
            // before conversion to axial.
            Vector2Int axial = mGrid.DoubledCoord2Axial(new Vector2Int(-doublePos.x, doublePos.y));
            if (!list.Contains(axial))
            {
                list.Add(axial);
            }
        }
        return list;
    }

    private List<Vector2Int> GetEnemyPosList()
    {
        List<Vector2Int> list = new List<Vector2Int>();
        // The enemy side has no saved layout: a formation, then the default positions.
        BattleFormation formation = mEnemyFormationID >= 0 ? SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(mEnemyFormationModID, mEnemyFormationID) : null;
        if (formation != null && formation.PosList != null)
        {
            list.AddRange(formation.PosList);
        }
        foreach (Vector2Int doublePos in mEntityDoublePosList)
        {
            Vector2Int axial = mGrid.DoubledCoord2Axial(doublePos);
            if (!list.Contains(axial))
            {
                list.Add(axial);
            }
        }
        return list;
    }

    /// <summary>
    /// A preset cell set with SetCharacterPos wins over the computed one.
    /// </summary>
    private Vector2Int GetPresetPos(int chrID, Vector2Int defaultPos)
    {
        if (mPresetChrPosMap.TryGetValue(chrID, out var pos))
        {
            return pos;
        }
        return defaultPos;
    }

    /// <summary>
    /// The n-th position of a side (0 player, 1 enemy) for the character, as the battle will place
    /// it.
    /// </summary>
    public Vector2Int GetNextGridPos(int team, int chrID)
    {
        // Uses the same lists as EnterBattle, so it predicts where the character will stand.
        List<int> chrIDs = team == 0 ? mBattleData.Players : mBattleData.Enemies;
        List<Vector2Int> posList = team == 0 ? GetPlayerPosList() : GetEnemyPosList();
        // A character not yet listed is placed as the next one: with three players listed it gets
        // index 3.
        int index = chrIDs.IndexOf(chrID);
        if (index < 0)
        {
            index = chrIDs.Count;
        }
        if (index >= posList.Count)
        {
            // Clamped to the last position, which is safe because both lists always hold the
            // defaults.
            index = posList.Count - 1;
        }
        return GetPresetPos(chrID, posList[index]);
    }

    /// <summary>
    /// A free cell on the side of the team, searched from the front line outwards.
    /// </summary>
    private Vector2Int GetFreeGridPos(int team)
    {
        // First the side's ordered positions, front line first, looking for one whose cell exists
        // and is empty.
        List<Vector2Int> posList = team == 0 ? GetPlayerPosList() : GetEnemyPosList();
        foreach (Vector2Int pos in posList)
        {
            if (mGrid.TryGetCell(pos, out var cell) && cell.EntityId < 0)
            {
                return pos;
            }
        }
        foreach (var pair in mGrid.CellDict)
        {
            BattleGridCell cell = pair.Value;
            // Then any available cell on the side: negative doubled x for players, positive for
            // enemies; the middle column belongs to neither.
            bool onSide = team == 0 ? mGrid.Axial2DoubledCoord(cell.AxialPos).x < 0 : mGrid.Axial2DoubledCoord(cell.AxialPos).x > 0;
            if (onSide && cell.IsAvailable())
            {
                return cell.AxialPos;
            }
        }
        // With nothing free the first position is returned even if occupied, so callers check the
        // cell themselves.
        return posList[0];
    }

    /// <summary>
    /// Side 0 sets the enemy formation and side 1 the player formation of the next battle.
    /// </summary>
    public void SetBattleFormation(ulong modID, int formationID, int side)
    {
        if (side == 0)
        {
            mEnemyFormationModID = modID;
            mEnemyFormationID = formationID;
        }
        else
        {
            mPlayerFormationModID = modID;
            mPlayerFormationID = formationID;
        }
    }

    /// <summary>
    /// Puts a character of the next battle on the cell with the given id.
    /// </summary>
    public void SetCharacterPos(int chrID, int cellID)
    {
        // An unknown cell id is ignored and the character keeps its computed position.
        if (mGrid.TryGetCell(cellID, out var cell))
        {
            mPresetChrPosMap[chrID] = cell.AxialPos;
        }
    }

    public void UpdateEnemyPositions()
    {
        List<Vector2Int> enemyPosList = GetEnemyPosList();
        // Re-places enemies already on the field after the enemy formation changed; enemies beyond
        // the position list keep their cells.
        for (int i = 0; i < mBattleData.Enemies.Count && i < enemyPosList.Count; i++)
        {
            BattleEntity entity = GetEntityByChrID(mBattleData.Enemies[i]);
            if (entity == null)
                continue;
            // The old cell is freed only if it still records this entity.
            if (mGrid.TryGetCell(entity.GridPos, out var oldCell) && oldCell.EntityId == entity.ID)
            {
                oldCell.EntityId = -1;
            }
            entity.GridPos = GetPresetPos(entity.Chr.ID, enemyPosList[i]);
            mGrid.AddEntity(entity.GridPos, entity.ID);
            entity.ResetPos();
        }
    }

    public void SetChrInitialModifier(int chrID, string modifierID)
    {
        mChrInitialModifierMap[chrID] = modifierID;
    }

    #endregion

    #region Entities

    /// <summary>
    /// Builds the data and the view of one fighter and puts it on its cell.
    /// </summary>
    private BattleEntity CreateEntity(Character chr, int team, Vector2Int pos, bool summoned)
    {
        // A pooled entity is reused when available; every field that matters is set again below.
        BattleEntity entity = mEntityPool.Count > 0 ? mEntityPool.Pop() : NewEntity();
        // Ids count from 0 within a battle, since ClearEntities resets the counter.
        entity.ID = mNextEntityID++;
        entity.Chr = chr;
        entity.Team = team;
        entity.GridPos = pos;
        entity.IsAlive = true;
        entity.IsSummoned = summoned;
        entity.CurrentTurn = 0;
        entity.MurdererID = -1;
        entity.AliveHP = chr.GetCurrentValue(CharacterPropertyType.HP);
        // Players face right and enemies face left.
        entity.Forward = team == 0 ? EntityForward.Right : EntityForward.Left;
        entity.ForwardBeforeMoved = entity.Forward;
        entity.NextAutoRestTurn = 0;
        chr.GetEquipedActiveMoves(entity.EquipedActiveMovesList);
        entity.CurrentAction.Reset();
        // The action starts at the entity's own cell for both its action and cast point.
        entity.CurrentAction.ActionPoint = pos;
        entity.CurrentAction.CastPoint = pos;
        if (mGrid.TryGetCell(pos, out var cell))
        {
            entity.LastCellID = cell.ID;
        }
        mEntities[entity.ID] = entity;
        // mTeams[team] must exist; AddSummonedEntity checks that before calling.
        mTeams[team].Entities.Add(entity.ID);
        mGrid.AddEntity(pos, entity.ID);

        GameObject viewGo = Singleton<ResourcesManager>.Instance.GetInstance("BattleEntityView.prefab", string.Empty) as GameObject;
        // Without the view prefab an empty object with a bare view stands in.
        if (viewGo == null)
        {
            viewGo = new GameObject();
            viewGo.AddComponent<BattleEntityView>();
        }
        viewGo.name = "Entity_" + entity.ID;
        viewGo.transform.SetParent(mBattleRoot, false);
        // Registered under the entity id before Init, so the view can be found during setup.
        BattleEntityView view = viewGo.GetComponent<BattleEntityView>();
        mEntityViews[entity.ID] = view;
        view.Init(entity, entity.Forward);
        // Positioning and martial buffs come after the view exists, and shield value after the
        // buffs.
        entity.ResetPos();
        entity.InitMartialBattleBuffs();
        entity.UpdateShieldValue();
        LastCreatedEntityID = entity.ID;
        return entity;
    }

    /// <summary>
    /// Allocates every container once; CreateEntity assigns none of them, so pooled entities carry
    /// these through each reuse.
    /// </summary>
    private BattleEntity NewEntity()
    {
        return new BattleEntity
        {
            CurrentAction = new BattleAction(),
            CounterEntitySet = new HashSet<int>(),
            MartialMoveCDMap = new Dictionary<string, Dictionary<int, MoveCD>>(),
            CommonActionCDMap = new Dictionary<ulong, Dictionary<int, MoveCD>>(),
            EffectCDMap = new Dictionary<int, EffectCooldown>(),
            EffectTriggeredMap = new Dictionary<int, int>(),
            MartialMoveExtraMPMap = new Dictionary<string, Dictionary<int, int>>(),
            EquipedActiveMovesList = new List<KeyValuePair<string, int>>(),
            EquipedMartialBuffIds = new List<int>(),
            DamageMap = new Dictionary<int, int>(),
            TakenDamageMap = new Dictionary<string, int>(),
            MartialMoveDeactiveMap = new Dictionary<string, HashSet<int>>(),
            TempValueMap = new Dictionary<string, int>(),
            FloatTempValueMap = new Dictionary<string, float>(),
            RoundFlagMap = new Dictionary<string, int>(),
            ReceivedDamageMap = new Dictionary<int, ReceivedDamageData>(),
            ResultMap = new Dictionary<int, BattleActionResultData>(),
            PoisonCacheMap = new Dictionary<int, int>(),
            BattleTextValueMap = new Dictionary<int, int>(),
            PostModifierList = new List<PerformModifier>(),
            AuraModifierSourceCharacters = new Dictionary<string, List<int>>()
        };
    }

    private void ClearEntities()
    {
        // Nothing to clear before Init has built the dictionaries.
        if (mEntities == null)
        {
            return;
        }
        foreach (var pair in mEntityViews)
        {
            if (pair.Value != null)
            {
                // A destroyed view lives to the frame's end: deactivated, it runs no state on its reset entity.
                pair.Value.gameObject.SetActive(false);
                Destroy(pair.Value.gameObject);
            }
        }
        mEntityViews.Clear();
        foreach (var pair in mEntities)
        {
            // Result data goes back to its pool before the entity is reset.
            foreach (var result in pair.Value.ResultMap)
            {
                RecycleResultData(result.Value);
            }
            pair.Value.Reset();
            mEntityPool.Push(pair.Value);
        }
        mEntities.Clear();
        foreach (var pair in mTeams)
        {
            pair.Value.Entities.Clear();
        }
        // Entity ids restart at 0, so ids are only meaningful within one battle.
        mNextEntityID = 0;
    }

    /// <summary>
    /// A summoned fighter joins the given team on the given cell, or the first free cell of its
    /// side; it fails outside a running battle or when there is no room.
    /// </summary>
    public bool AddSummonedEntity(Character chr, int team, BattleGridCell cell = null)
    {
        // Only a running battle accepts summons, and the team must have an entry in mTeams.
        if (BattleState != BattleState.Started || chr == null || !mTeams.ContainsKey(team))
        {
            return false;
        }
        Vector2Int pos;
        if (cell != null)
        {
            if (!cell.IsAvailable())
                return false;
            pos = cell.AxialPos;
        }
        else
        {
            pos = GetFreeGridPos(team);
            // GetFreeGridPos can return an occupied cell, so availability is checked again here.
            if (!mGrid.TryGetCell(pos, out var freeCell) || !freeCell.IsAvailable())
                return false;
        }
        BattleEntity entity = CreateEntity(chr, team, pos, true);
        // Announced at once, as the panel is already listening during a battle.
        EventDispatcher.Broadcast("Battle.AddEntity", entity.ID);
        return true;
    }

    public Dictionary<int, BattleEntity> GetEntityMap() => mEntities;

    /// <summary>
    /// Returns null both before Init and for unknown ids.
    /// </summary>
    public BattleEntity GetEntityByID(int id)
    {
        if (mEntities != null && mEntities.TryGetValue(id, out var entity))
        {
            return entity;
        }
        return null;
    }

    public bool TryGetBattleEntity(int id, out BattleEntity entity)
    {
        entity = GetEntityByID(id);
        return entity != null;
    }

    public BattleEntityView GetEntityViewByID(int id)
    {
        if (mEntityViews != null && mEntityViews.TryGetValue(id, out var view))
        {
            return view;
        }
        return null;
    }

    public BattleEntity GetEntityByChrID(int chrID)
    {
        if (mEntities == null)
            return null;
        // Linear scan returning the first entity with that character; null when the character is
        // not fighting.
        foreach (var pair in mEntities)
        {
            if (pair.Value.Chr != null && pair.Value.Chr.ID == chrID)
            {
                return pair.Value;
            }
        }
        return null;
    }

    public Vector3 GetTransPostion(int entityID)
    {
        BattleEntityView view = GetEntityViewByID(entityID);
        // An entity without a view reports the origin.
        return view != null ? view.transform.position : Vector3.zero;
    }

    public BattleTeamData GetTeamData(int team)
    {
        mTeams.TryGetValue(team, out var data);
        return data;
    }

    /// <summary>
    /// The list-filling helpers append without clearing, so callers pass an empty list.
    /// </summary>
    public void GetAllEntities(List<BattleEntity> list)
    {
        foreach (var pair in mEntities)
        {
            list.Add(pair.Value);
        }
    }

    public void GetEntityList(int team, List<BattleEntity> list)
    {
        foreach (var pair in mEntities)
        {
            if (pair.Value.Team == team)
            {
                list.Add(pair.Value);
            }
        }
    }

    public void GetAliveEntityList(int team, List<BattleEntity> list)
    {
        foreach (var pair in mEntities)
        {
            if (pair.Value.Team == team && pair.Value.IsAlive)
            {
                list.Add(pair.Value);
            }
        }
    }

    /// <summary>
    /// Living entities of the team other than the one with exceptID.
    /// </summary>
    public int GetAliveEntityCount(int team, int exceptID)
    {
        int count = 0;
        foreach (var pair in mEntities)
        {
            if (pair.Value.Team == team && pair.Value.IsAlive && pair.Key != exceptID)
            {
                count++;
            }
        }
        return count;
    }

    public BattleEntity GetMaxHPAliveEntity(int team, int exceptID)
    {
        BattleEntity result = null;
        // Starts below any HP, so the first living candidate is always taken; ties keep the first
        // found and no candidate gives null.
        int maxHP = int.MinValue;
        foreach (var pair in mEntities)
        {
            BattleEntity entity = pair.Value;
            if (entity.Team != team || !entity.IsAlive || pair.Key == exceptID)
                continue;
            int hp = entity.Chr.GetCurrentValue(CharacterPropertyType.HP);
            if (hp > maxHP)
            {
                maxHP = hp;
                result = entity;
            }
        }
        return result;
    }

    /// <summary>
    /// Whether the character fights in the current battle, on either side.
    /// </summary>
    public bool IsBattleEntity(int chrID)
    {
        // Reads the recorded sides, so it is true as soon as the battle is prepared, even before
        // entities exist.
        if (BattleState == BattleState.Exited && !mBattleData.Setted)
        {
            return false;
        }
        return mBattleData.Players.Contains(chrID) || mBattleData.Enemies.Contains(chrID);
    }

    /// <summary>
    /// Whether the character fights against the player in the current battle.
    /// </summary>
    public bool IsBattleEnemy(int chrID)
    {
        if (BattleState == BattleState.Exited && !mBattleData.Setted)
        {
            return false;
        }
        return mBattleData.Enemies.Contains(chrID);
    }

    #endregion

    #region Battle description

    public void AppendBattleDesc(string desc)
    {
        if (string.IsNullOrEmpty(desc))
            return;
        // Entries are separated by newlines, with none before the first.
        if (mBattleDesc.Length > 0)
            mBattleDesc.Append('\n');
        mBattleDesc.Append(desc);
    }

    public void AppendBattleDesc(BattleEntity attacker, BattleEntity defender, string desc)
    {
        AppendBattleDesc(FormatBattleDesc(attacker, defender, desc));
    }

    public void AppendBattleDescAfterHit(string desc)
    {
        if (string.IsNullOrEmpty(desc))
            return;
        if (mBattleDescAfterHit.Length > 0)
            mBattleDescAfterHit.Append('\n');
        mBattleDescAfterHit.Append(desc);
    }

    public void AppendBattleDescAfterHit(BattleEntity attacker, BattleEntity defender, string desc)
    {
        AppendBattleDescAfterHit(FormatBattleDesc(attacker, defender, desc));
    }

    /// <summary>
    /// Fills the attacker and defender names and weapons into a description.
    /// </summary>
    public string FormatBattleDesc(BattleEntity attacker, BattleEntity defender, string desc)
    {
        if (string.IsNullOrEmpty(desc))
            return desc;
        // A pooled builder is used and given back after the result string is made.
        var sb = Custom.Util.GetStringBuilder();
        sb.Append(desc);
        sb.ReplaceParam("Attacker", attacker?.Chr?.GetName());
        sb.ReplaceParam("Defender", defender?.Chr?.GetName());
        sb.ReplaceParam("AtkWeapon", attacker?.Chr?.GetWeaponName());
        sb.ReplaceParam("DefWeapon", defender?.Chr?.GetWeaponName());
        string result = sb.ToString();
        Custom.Util.RecycleStringBuiler(sb);
        return result;
    }

    public void AppendDamageMsg(BattleDamageType damageType, BattleEntity entity, int damage)
    {
        // The damage type maps to a text type and then to a text; types without text add nothing.
        BattleTextInfo textInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextType(damageType));
        if (textInfo != null)
        {
            AppendBattleDescAfterHit(textInfo.GetBattleMsg(entity.Chr.GetName(), damage));
        }
    }

    public void AppendParryMsg(BattleEntity attackEntity, BattleEntity targetEntity)
    {
        // The four parry texts depend on whether the target has an item in equip slot 0 and
        // whether the attacker's move is a hidden skill.
        bool armed = targetEntity.Chr.TryGetEquipItem(0, out _);
        bool hidden = attackEntity.CurrentAction.AtkMoveInfo != null && attackEntity.CurrentAction.AtkMoveInfo.SkillType == (int)MartialSkillType.Hidden;
        BattleModel model = SingletonMonoBehaviour<BattleModel>.Instance;
        string msg = armed ? (hidden ? model.GetWeaponParryHiddenMsg() : model.GetWeaponParryMsg()) : (hidden ? model.GetUnarmedParryHiddenMsg() : model.GetUnarmedParryMsg());
        AppendBattleDesc(attackEntity, targetEntity, msg);
    }

    /// <summary>
    /// One of the texts for inner force that got through, for the attacker's current target.
    /// </summary>
    public void AppendForceEffectMsg(BattleEntity attackEntity)
    {
        // Random.Range with integers excludes the upper bound, so any index from 0 to Length-1 can
        // be drawn.
        string textID = ConstText.BattleForceDamage[Random.Range(0, ConstText.BattleForceDamage.Length)];
        AppendBattleDescAfterHit(Singleton<LocalizationManager>.Instance.GetText(textID));
    }

    /// <summary>
    /// One of the texts for inner force that was resisted; hidden weapons have their own.
    /// </summary>
    public void AppendForceResistMsg(BattleEntity attackEntity)
    {
        bool hidden = attackEntity.CurrentAction.AtkMoveInfo != null && attackEntity.CurrentAction.AtkMoveInfo.SkillType == (int)MartialSkillType.Hidden;
        string[] texts = hidden ? ConstText.BattleHiddenForceDefence : ConstText.BattleForceDefence;
        AppendBattleDescAfterHit(Singleton<LocalizationManager>.Instance.GetText(texts[Random.Range(0, texts.Length)]));
    }

    /// <summary>
    /// Sends what was described since the last record to the battle panel.
    /// </summary>
    public void ShowBattleRecord()
    {
        // After-hit text is merged into the main buffer as its last line, so the record reads in
        // order.
        if (mBattleDescAfterHit.Length > 0)
        {
            AppendBattleDesc(mBattleDescAfterHit.ToString());
            mBattleDescAfterHit.Clear();
        }
        // Nothing is sent for an empty record.
        if (mBattleDesc.Length == 0)
            return;
        EventDispatcher.Broadcast("Battle.AddRecord", mBattleDesc.ToString());
        mBattleDesc.Clear();
    }

    /// <summary>
    /// As ShowBattleRecord, with the names of the blow filled in.
    /// </summary>
    public void ShowBattleRecord(string attacker, string defender, string atkWeapon, string defWeapon, string bodyPart)
    {
        // Parameters are replaced in the main buffer only, before the after-hit text is merged in.
        mBattleDesc.ReplaceParam("Attacker", attacker);
        mBattleDesc.ReplaceParam("Defender", defender);
        mBattleDesc.ReplaceParam("AtkWeapon", atkWeapon);
        mBattleDesc.ReplaceParam("DefWeapon", defWeapon);
        mBattleDesc.ReplaceParam("BodyPart", bodyPart);
        ShowBattleRecord();
    }

    #endregion

    #region Pools

    /// <summary>
    /// Pool getters reuse a returned object when one is waiting and make a new one otherwise.
    /// </summary>
    public PerformModifier GetPerformModifier() => mPerformModifierPool.Count > 0 ? mPerformModifierPool.Pop() : new PerformModifier();

    public void RecyclePerformModifier(PerformModifier modifier)
    {
        if (modifier == null)
            return;
        // Only these three fields are cleared on return; the getter relies on that.
        modifier.InfoID = null;
        modifier.Duration = 0;
        modifier.Stack = 0;
        mPerformModifierPool.Push(modifier);
    }

    public ReceivedDamageData GetReceivedDamageData() => mDamageDataPool.Count > 0 ? mDamageDataPool.Pop() : new ReceivedDamageData();

    public void RecycleDamageData(ReceivedDamageData data)
    {
        if (data == null)
            return;
        data.Reset();
        mDamageDataPool.Push(data);
    }

    public BattleActionResultData GetResultData()
    {
        if (mResultDataPool.Count > 0)
            return mResultDataPool.Pop();
        // Reset clears these lists in place, so a new result carries them from the start.
        return new BattleActionResultData
        {
            PostTargetModifierList = new List<PerformModifier>(),
            IndependentWaigongDamageFactors = new List<float>(),
            IndependentNeigongDamageFactors = new List<float>()
        };
    }

    public void RecycleResultData(BattleActionResultData data)
    {
        if (data == null)
            return;
        data.Reset();
        mResultDataPool.Push(data);
    }

    public AttackEffectSet GetAttackEffectSet()
    {
        if (mAttackEffectSetPool.Count > 0)
            return mAttackEffectSetPool.Pop();
        return new AttackEffectSet { EffectList = new List<AttackEffect>() };
    }

    /// <summary>
    /// Unlike the other recycle methods this one has no null check, so it must receive a real set.
    /// </summary>
    public void RecycleAttackEffectSet(AttackEffectSet effectSet)
    {
        effectSet.Type = 0;
        effectSet.IntID = 0;
        effectSet.MartialSkill = null;
        effectSet.EffectList.Clear();
        mAttackEffectSetPool.Push(effectSet);
    }

    public DefenceEffectSet GetDefenceEffectSet()
    {
        if (mDefenceEffectSetPool.Count > 0)
            return mDefenceEffectSetPool.Pop();
        return new DefenceEffectSet { EffectList = new List<DefenceEffect>() };
    }

    public void RecycleDefenceEffectSet(DefenceEffectSet effectSet)
    {
        effectSet.Type = 0;
        effectSet.IntID = 0;
        effectSet.MartialSkill = null;
        effectSet.EffectList.Clear();
        mDefenceEffectSetPool.Push(effectSet);
    }

    #endregion

    #region Broken equipment

    public void RecordBrokentEquipment(BattleEntity entity, ItemData itemData)
    {
        // The same item from the same entity is recorded once, however often it breaks during an
        // action.
        foreach (var pair in mBrokenEquipmentList)
        {
            if (pair.Key == entity && pair.Value == itemData)
                return;
        }
        mBrokenEquipmentList.Add(new KeyValuePair<BattleEntity, ItemData>(entity, itemData));
    }

    /// <summary>
    /// Broken equipment recorded during the last action is taken off its owner.
    /// </summary>
    public void ProcessBrokenEquipment()
    {
        foreach (var pair in mBrokenEquipmentList)
        {
            // Entries whose entity lost its character are skipped, yet still cleared below.
            if (pair.Key.Chr == null)
                continue;
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EquipmentBroken, pair.Key.Chr.GetName(), pair.Value.GetName());
            EventDispatcher.Broadcast("Battle.AddRecord", msg);
            // The record is sent before the item is taken off, so the message names the item.
            pair.Key.Unequip(pair.Value);
        }
        // Cleared after processing, so each action starts with an empty list.
        mBrokenEquipmentList.Clear();
    }

    #endregion
}
