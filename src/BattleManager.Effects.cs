/*
 * Plays and tracks everything the battle shows around its fighters, on the same BattleManager as
 * the turn logic. Animation effects are queued as DOTween sequences in mEffectSequences. Script
 * effects are played under an id in three maps (waiting coroutines, native objects, pooled FX
 * players), so one RemovePlayingEffect can stop them at any stage. Terrain effects live in
 * mTerrainEffects and are linked both ways with their grid cell through TerrainEffectId. Auras,
 * formations and mirror images are per-battle tables that ClearBattle empties, and
 * KillAllEffectSequences with ClearTerrainEffects must run before the entities are cleared.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SpriteTrail;
using UnityEngine;

/// <summary>
/// The battle's shows and lasting effects: animation and script effects, projectiles, terrain
/// effects, auras, formations (ZhenFa), mirror images and the camera.
/// </summary>
public partial class BattleManager
{
    /// <summary>
    /// Id of the last script effect handed out by TakeEffectID, set even when the effect then fails
    /// to spawn, so a script can still stop it by that id.
    /// </summary>
    public int LastPlayedEffectID = -1;
    /// <summary>
    /// Id of the last terrain effect laid by CreateTerrainEffectInCell; it is not reset when that
    /// effect is removed.
    /// </summary>
    public int LastCreatedTerrainEffectId = -1;
    /// <summary>
    /// Auras applied in this battle: entity id to the auras it radiates.
    /// </summary>
    public Dictionary<int, List<CompoundKey>> AppliedAuras = new Dictionary<int, List<CompoundKey>>();

    /// <summary>
    /// Counter for effect ids that no trigger supplied; it only grows.
    /// </summary>
    private int mNextEffectID;
    private int mNextTerrainEffectID;
    /// <summary>
    /// Script effects by id; native ones are destroyed and custom ones go back to FXPool in
    /// RemovePlayingEffect.
    /// </summary>
    private readonly Dictionary<int, GameObject> mPlayingNativeEffects = new Dictionary<int, GameObject>();
    private readonly Dictionary<int, EditableFXPlayer> mPlayingCustomEffects = new Dictionary<int, EditableFXPlayer>();
    /// <summary>
    /// Script effects still waiting for their delay, keyed by the id QueueDelayedEffect handed out;
    /// the coroutine removes its own entry when it wakes.
    /// </summary>
    private readonly Dictionary<int, Coroutine> mDelayedEffects = new Dictionary<int, Coroutine>();
    /// <summary>
    /// Pending delayed animation effects; each removes itself on completion, and
    /// KillAllEffectSequences kills whatever is left.
    /// </summary>
    private readonly List<Sequence> mEffectSequences = new List<Sequence>();
    /// <summary>
    /// Terrain effect id to instance; a cell points back at its instance through TerrainEffectId.
    /// </summary>
    private readonly Dictionary<int, TerrainEffectInstance> mTerrainEffects = new Dictionary<int, TerrainEffectInstance>();

    /// <summary>
    /// One map per team, indexed by team number, so only teams 0 and 1 can hold formation data.
    /// </summary>
    private readonly Dictionary<string, ZhenFaData>[] mZhenFaDataMaps = { new Dictionary<string, ZhenFaData>(), new Dictionary<string, ZhenFaData>() };
    /// <summary>
    /// Formation overrides set before the battle, by team and by character id; TryGetZhenFaID reads
    /// the character one first.
    /// </summary>
    private Dictionary<int, string> mTeamZhenFaMap = new Dictionary<int, string>();
    private Dictionary<int, string> mChrZhenFaMap = new Dictionary<int, string>();
    /// <summary>
    /// Image character id to the character it copies; a later SetMirrorImage for the same image
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<int, MirrorImageData> mMirrorImageMap = new Dictionary<int, MirrorImageData>();

    #region Animation effects

    /// <summary>
    /// Plays the effects of the acting entity's animation: those shown at the hit when atHit is
    /// set, the others otherwise, each after its delay (in milliseconds).
    /// </summary>
    public void PlayEffects(BattleEntityView view, BattleAction action, List<BattleEffectConfig> effectList, bool atHit = false)
    {
        // Each config is checked against atHit, so calling this once before and once at the hit
        // plays every effect exactly once.
        foreach (BattleEffectConfig config in effectList)
        {
            if (config.PlayAtHit != atHit)
                continue;
            // The lambdas below capture this local rather than the loop variable.
            BattleEffectConfig effect = config;
            // Every target-anchored position plays one copy per target, so a move hitting three
            // fighters shows the effect three times.
            if (effect.PositionType == BattleEffectPosition.Target || effect.PositionType == BattleEffectPosition.TargetUp
                || effect.PositionType == BattleEffectPosition.TargetMiddle || effect.PositionType == BattleEffectPosition.TargetDown
                || effect.PositionType == BattleEffectPosition.TargetBottomSlot)
            {
                foreach (BattleEntity target in action.Targets)
                {
                    // Targets whose view is gone are skipped without an effect.
                    BattleEntityView targetView = GetEntityViewByID(target.ID);
                    if (targetView != null)
                        AddEffectSequence(effect.Delay * 0.001f, () => PlayEffect(effect, view.AnimPlayer, targetView.AnimPlayer, action.CastPoint));
                }
            }
            else
            {
                // Self-anchored and cast point effects play once, with no target player.
                AddEffectSequence(effect.Delay * 0.001f, () => PlayEffect(effect, view.AnimPlayer, null, action.CastPoint));
            }
        }
    }

    /// <summary>
    /// The preview of an animation: effects at the hit wait for the wind-up (in milliseconds).
    /// </summary>
    public void PlayEffects(EditableAnimPlayer player, EditableAnimPlayer enemy, List<BattleEffectConfig> effectList, int preAtkDuration)
    {
        foreach (BattleEffectConfig config in effectList)
        {
            BattleEffectConfig effect = config;
            // For example Delay 100 on an effect at the hit with a 400 ms wind-up waits 0.5
            // seconds; effects not at the hit wait only 0.1.
            float delay = (effect.Delay + (effect.PlayAtHit ? preAtkDuration : 0)) * 0.001f;
            AddEffectSequence(delay, () => PlayEffect(effect, player, enemy, Vector2Int.zero));
        }
    }

    private void AddEffectSequence(float delay, TweenCallback callback)
    {
        // A zero or negative delay runs the callback at once and keeps nothing to kill later.
        if (delay <= 0f)
        {
            callback();
            return;
        }
        Sequence sequence = DOTween.Sequence();
        sequence.InsertCallback(delay, callback);
        // The sequence leaves the list once it has fired, so the list holds only pending ones.
        sequence.OnComplete(() => mEffectSequences.Remove(sequence));
        mEffectSequences.Add(sequence);
    }

    /// <summary>
    /// Stops every pending animation effect and every script effect still waiting; effects already
    /// playing are left to ClearPlayingEffects.
    /// </summary>
    public void KillAllEffectSequences()
    {
        foreach (Sequence sequence in mEffectSequences)
        {
            sequence.Kill();
        }
        // Cleared after the loop rather than during it, so the list is not changed while iterated.
        mEffectSequences.Clear();
        foreach (var pair in mDelayedEffects)
        {
            if (pair.Value != null)
                StopCoroutine(pair.Value);
        }
        mDelayedEffects.Clear();
    }

    private void PlayEffect(BattleEffectConfig config, EditableAnimPlayer self, EditableAnimPlayer target, Vector2Int castPoint)
    {
        // Config durations are milliseconds: 1500 gives 1.5 seconds; zero or less falls back to 2
        // seconds.
        float duration = config.Duration > 0 ? config.Duration * 0.001f : 2f;
        switch ((BattleEditableAssetType)config.Type)
        {
            case BattleEditableAssetType.NativeFX:
                EditableAssetsManager.GetNativeFX(config.Name, out NativeFX nativeFX);
                // A missing asset plays nothing, silently.
                if (nativeFX == null || nativeFX.Prefab == null)
                    return;
                GameObject go = Instantiate(nativeFX.Prefab);
                PlaceEffect(go.transform, config.PositionType, self, target, castPoint);
                // Native effects are destroyed by Unity after the duration; FX players go back to
                // the pool through a delayed sequence instead.
                Destroy(go, duration);
                break;
            case BattleEditableAssetType.FX:
                EditableAssetsManager.GetFX(config.Name, out FXData fxData);
                if (fxData == null)
                    return;
                EditableFXPlayer player = EditableAssetsManager.FXPool.Get();
                player.Init();
                PlaceEffect(player.PlayerTrans, config.PositionType, self, target, castPoint);
                player.PlayAnim(fxData);
                player.IsPlaying = true;
                // The recycle rides on mEffectSequences, so KillAllEffectSequences cancels it and
                // the player then stays out of the pool until ClearPlayingEffects or the pool
                // itself deals with it.
                AddEffectSequence(duration, () => EditableAssetsManager.FXPool.Recycle(player));
                break;
            case BattleEditableAssetType.Audio:
                AnimAudio audio = EditableAssetsManager.GetAudio(config.Name);
                if (audio != null)
                    AudioManager.Instance.PlayUniqueAudio(audio.Audio);
                break;
        }
    }

    /// <summary>
    /// Parents the effect to a slot on the target, or on self when there is no target or the
    /// position is self-anchored, and zeroes its local position.
    /// </summary>
    private void PlaceEffect(Transform effect, BattleEffectPosition position, EditableAnimPlayer self, EditableAnimPlayer target, Vector2Int castPoint)
    {
        Transform parent;
        switch (position)
        {
            case BattleEffectPosition.TargetUp:
            case BattleEffectPosition.Target:
                // Without a target the hit slot of self stands in, so previews and self-played
                // effects still show somewhere.
                parent = target != null ? target.UpHurtSlotTrans : self.HitEffectSlotTrans;
                break;
            case BattleEffectPosition.TargetMiddle:
                parent = target != null ? target.MiddleHurtSlotTrans : self.HitEffectSlotTrans;
                break;
            case BattleEffectPosition.TargetDown:
                parent = target != null ? target.DownHurtSlotTrans : self.HitEffectSlotTrans;
                break;
            case BattleEffectPosition.TargetBottomSlot:
                parent = target != null ? target.EnvEffectSlotTrans : self.EnvEffectSlotTrans;
                break;
            case BattleEffectPosition.SelfBottomSlot:
                parent = self.EnvEffectSlotTrans;
                break;
            case BattleEffectPosition.CastPoint:
                // The cast point is a grid position; when it has no cell the effect falls back to
                // self's hit slot.
                parent = mGrid.TryGetCell(castPoint, out var cell) ? cell.transform : self.HitEffectSlotTrans;
                break;
            default:
                parent = self.HitEffectSlotTrans;
                break;
        }
        // A prefab that lacks the chosen slot still gets a parent: the player's own transform.
        if (parent == null)
            parent = self.transform;
        // worldPositionStays is false so the effect takes the slot's space before being moved to
        // its origin.
        effect.SetParent(parent, false);
        effect.localPosition = Vector3.zero;
        // Effects face the way their owner faces.
        effect.localScale = self.transform.localScale;
    }

    #endregion

    #region Script effects

    /// <summary>
    /// A non-negative trigger id is used as given, letting a script address the effect later; a
    /// negative one draws the next counter value.
    /// </summary>
    private int TakeEffectID(int triggerID)
    {
        int id = triggerID >= 0 ? triggerID : mNextEffectID++;
        LastPlayedEffectID = id;
        return id;
    }

    /// <summary>
    /// A native effect on an entity; the angle turns it about the view axis.
    /// </summary>
    public void PlayNativeEffectOnEntityByTrigger(int triggerID, EditableAnimPlayer player, NativeFX nativeFX, BattleEffectPosition position, float angle)
    {
        // The id is taken before the null checks, so LastPlayedEffectID changes even when nothing
        // plays.
        int id = TakeEffectID(triggerID);
        if (nativeFX == null || nativeFX.Prefab == null || player == null)
            return;
        GameObject go = Instantiate(nativeFX.Prefab);
        // The player is passed as both self and target, so target positions resolve to its own
        // hurt slots.
        PlaceEffect(go.transform, position, player, player, Vector2Int.zero);
        go.transform.localEulerAngles = new Vector3(0f, 0f, angle);
        // Any effect already under this id is stopped first, so replaying a trigger replaces
        // rather than stacks.
        RemovePlayingEffect(id);
        // No timer: this object stays until RemovePlayingEffect or ClearPlayingEffects.
        mPlayingNativeEffects[id] = go;
    }

    public void PlayNativeEffectOnEntity(EditableAnimPlayer player, NativeFX nativeFX, BattleEffectPosition position, float duration)
    {
        if (nativeFX == null || nativeFX.Prefab == null || player == null)
            return;
        GameObject go = Instantiate(nativeFX.Prefab);
        PlaceEffect(go.transform, position, player, player, Vector2Int.zero);
        // The duration here is in seconds, as Destroy takes it, unlike the millisecond config
        // durations.
        Destroy(go, duration);
    }

    public void PlayCustomEffectOnEntityByTrigger(int triggerID, EditableAnimPlayer player, FXData fxData, BattleEffectPosition position)
    {
        int id = TakeEffectID(triggerID);
        if (fxData == null || player == null)
            return;
        EditableFXPlayer fxPlayer = EditableAssetsManager.FXPool.Get();
        fxPlayer.Init();
        PlaceEffect(fxPlayer.PlayerTrans, position, player, player, Vector2Int.zero);
        fxPlayer.PlayAnim(fxData);
        fxPlayer.IsPlaying = true;
        RemovePlayingEffect(id);
        mPlayingCustomEffects[id] = fxPlayer;
    }

    public void PlayNativeEffectAtPointByTrigger(int triggerID, NativeFX nativeFX, Vector3 position, float angle)
    {
        int id = TakeEffectID(triggerID);
        if (nativeFX == null || nativeFX.Prefab == null)
            return;
        GameObject go = Instantiate(nativeFX.Prefab);
        // Parented to the battle root first, then placed by world position, so the point is in
        // scene space.
        go.transform.SetParent(mBattleRoot, false);
        go.transform.position = position;
        go.transform.localEulerAngles = new Vector3(0f, 0f, angle);
        RemovePlayingEffect(id);
        mPlayingNativeEffects[id] = go;
    }

    public void PlayCustomEffectAtPointByTrigger(int triggerID, FXData fxData, Vector3 position)
    {
        int id = TakeEffectID(triggerID);
        if (fxData == null)
            return;
        EditableFXPlayer fxPlayer = EditableAssetsManager.FXPool.Get();
        fxPlayer.Init();
        fxPlayer.PlayerTrans.SetParent(mBattleRoot, false);
        fxPlayer.PlayerTrans.position = position;
        fxPlayer.PlayAnim(fxData);
        fxPlayer.IsPlaying = true;
        RemovePlayingEffect(id);
        mPlayingCustomEffects[id] = fxPlayer;
    }

    /// <summary>
    /// A script effect on an entity, played after the delay (in seconds) under an id that is
    /// handed out now.
    /// </summary>
    public void AddDelayedEffect(bool isNative, int entityID, string effectName, BattleEffectPosition position, float delay, float angle)
    {
        // The id is taken inside QueueDelayedEffect, so LastPlayedEffectID names this effect as
        // soon as this returns.
        QueueDelayedEffect(new DelayedEffectSpawnData
        {
            IsNativeEffect = isNative,
            SpawnOnEntity = true,
            SpawnTargetID = entityID,
            EffectName = effectName,
            Position = position,
            Delay = delay,
            Duration = angle
        });
    }

    /// <summary>
    /// A script effect on a cell, played after the delay (in seconds).
    /// </summary>
    public void AddDelayedEffect(bool isNative, int cellID, string effectName, float delay, float angle = 0f)
    {
        QueueDelayedEffect(new DelayedEffectSpawnData
        {
            IsNativeEffect = isNative,
            SpawnOnEntity = false,
            SpawnTargetID = cellID,
            EffectName = effectName,
            Delay = delay,
            Duration = angle
        });
    }

    private void QueueDelayedEffect(DelayedEffectSpawnData data)
    {
        // A fresh counter id is always used here; delayed effects never take a trigger id.
        data.ID = TakeEffectID(-1);
        mDelayedEffects[data.ID] = StartCoroutine(SpawnDelayedEffect(data));
    }

    private IEnumerator SpawnDelayedEffect(DelayedEffectSpawnData data)
    {
        // Runs on this MonoBehaviour, so StopCoroutine in RemovePlayingEffect or
        // KillAllEffectSequences cancels it before it spawns.
        yield return new WaitForSeconds(data.Delay);
        // Removed before spawning so a later RemovePlayingEffect with this id finds no stale
        // coroutine.
        mDelayedEffects.Remove(data.ID);
        // A battle that exited during the wait spawns nothing.
        if (BattleState != BattleState.Exited)
        {
            data.Spawn();
        }
    }

    /// <summary>
    /// Stops a script effect by the id it was played under, whether it still waits or plays.
    /// </summary>
    public void RemovePlayingEffect(int effectID)
    {
        // Checks all three maps, since an id can be waiting, native or custom depending on how it
        // was played.
        if (mDelayedEffects.TryGetValue(effectID, out var coroutine))
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            mDelayedEffects.Remove(effectID);
        }
        if (mPlayingNativeEffects.TryGetValue(effectID, out var go))
        {
            if (go != null)
                Destroy(go);
            mPlayingNativeEffects.Remove(effectID);
        }
        if (mPlayingCustomEffects.TryGetValue(effectID, out var player))
        {
            // Pool players are recycled, not destroyed, so their objects are reused by later
            // effects.
            EditableAssetsManager.FXPool.Recycle(player);
            mPlayingCustomEffects.Remove(effectID);
        }
    }

    /// <summary>
    /// Stops every native and custom script effect; waiting ones are handled by
    /// KillAllEffectSequences.
    /// </summary>
    private void ClearPlayingEffects()
    {
        using (ListPool<int>.Block(out var ids))
        {
            // Keys are copied into a pooled list first because RemovePlayingEffect removes entries
            // from the dictionaries being enumerated.
            ids.AddRange(mPlayingNativeEffects.Keys);
            ids.AddRange(mPlayingCustomEffects.Keys);
            foreach (int id in ids)
                RemovePlayingEffect(id);
        }
    }

    #endregion

    #region Hit effects, projectiles, trail, shake and camera

    public Transform GenerateHitEffect() => GenerateEffect("HitEffect.prefab");

    public Transform GenerateParryEffect() => GenerateEffect("ParryEffect.prefab");

    /// <summary>
    /// Always returns a transform under the battle root: if the prefab cannot be loaded, an empty
    /// object named after it stands in.
    /// </summary>
    private Transform GenerateEffect(string prefab)
    {
        GameObject go = Singleton<ResourcesManager>.Instance.GetInstance(prefab, string.Empty) as GameObject;
        if (go == null)
            go = new GameObject(prefab);
        go.transform.SetParent(mBattleRoot, false);
        return go.transform;
    }

    /// <summary>
    /// Launches the move's projectile from the caster at the target.
    /// </summary>
    public ProjectileView Projectile(int entityID, int targetID, Projectile projectile)
    {
        EditableFXPlayer fxPlayer = null;
        GameObject go;
        // Type follows BattleEditableAssetType: a native prefab or an editor effect.
        if (projectile.Type == (int)BattleEditableAssetType.FX)
        {
            EditableAssetsManager.GetFX(projectile.Name, out FXData fxData);
            // The FX player is put under an empty holder, so the projectile view moves the holder
            // and the pooled player rides along.
            go = new GameObject("Projectile");
            fxPlayer = EditableAssetsManager.FXPool.Get();
            fxPlayer.Init();
            fxPlayer.PlayerTrans.SetParent(go.transform, false);
            fxPlayer.PlayAnim(fxData);
            fxPlayer.IsPlaying = true;
        }
        else
        {
            EditableAssetsManager.GetNativeFX(projectile.Name, out NativeFX nativeFX);
            // A missing native prefab still yields an empty object, so a projectile view is always
            // returned.
            go = nativeFX != null && nativeFX.Prefab != null ? Instantiate(nativeFX.Prefab) : new GameObject("Projectile");
        }
        return LaunchProjectile(go, entityID, targetID, projectile.Speed, fxPlayer);
    }

    /// <summary>
    /// Launches the weapon's own projectile, a native prefab, at the default speed.
    /// </summary>
    public ProjectileView Projectile(int entityID, int targetID, string prefabName)
    {
        EditableAssetsManager.GetNativeFX(prefabName, out NativeFX nativeFX);
        GameObject go = nativeFX != null && nativeFX.Prefab != null ? Instantiate(nativeFX.Prefab) : new GameObject("Projectile");
        return LaunchProjectile(go, entityID, targetID, 0f, null);
    }

    /// <summary>
    /// Reuses a ProjectileView already on the prefab or adds one, then hands it the caster entity,
    /// target id, speed and any FX player to manage.
    /// </summary>
    private ProjectileView LaunchProjectile(GameObject go, int entityID, int targetID, float speed, EditableFXPlayer fxPlayer)
    {
        go.transform.SetParent(mBattleRoot, false);
        ProjectileView view = go.GetComponent<ProjectileView>();
        if (view == null)
            view = go.AddComponent<ProjectileView>();
        view.Init(GetEntityByID(entityID), targetID, speed, fxPlayer);
        return view;
    }

    /// <summary>
    /// Shows the move's trail behind the fighter, or hides it when move is null or has none.
    /// </summary>
    public void SetTail(BattleEntityView view, MartialMoveInfo move)
    {
        // Fighters whose view has no trail component are left untouched.
        if (view == null || view.mSpriteTrail == null)
            return;
        TrailPreset preset = null;
        if (move != null && !string.IsNullOrEmpty(move.TrailPreset))
        {
            // The preset is loaded through ResourcesManager and cast; a wrong type or missing
            // asset gives null and hides the trail.
            preset = Singleton<ResourcesManager>.Instance.GetInstance(move.TrailPreset, string.Empty) as TrailPreset;
        }
        if (preset == null)
        {
            view.mSpriteTrail.DisableTrail();
            return;
        }
        view.mSpriteTrail.SetTrailPreset(preset);
        view.mSpriteTrail.EnableTrail();
    }

    /// <summary>
    /// Shakes the battle camera for a moment.
    /// </summary>
    public void Shake()
    {
        mRTSCamera.DoShake();
    }

    /// <summary>
    /// The camera follows the target, or stays where it is when target is null.
    /// </summary>
    public void SetCameraTarget(Transform target)
    {
        if (target == null)
        {
            mRTSCamera.ResetTarget();
        }
        else
        {
            mRTSCamera.SetTarget(target);
        }
    }

    #endregion

    #region Terrain effects

    /// <summary>
    /// Both terrain lookups report false rather than throwing when an id is unknown.
    /// </summary>
    public bool TryGetTerrainEffectInstance(int id, out TerrainEffectInstance instance)
    {
        return mTerrainEffects.TryGetValue(id, out instance);
    }

    public bool TryGetTerrainEffectIdByCellId(int cellID, out int effectID)
    {
        effectID = -1;
        // The cell's id must still be in the map, so an id left on a cell by a removed instance
        // reads as no effect.
        if (mGrid.TryGetCell(cellID, out var cell) && cell.TerrainEffectId >= 0 && mTerrainEffects.ContainsKey(cell.TerrainEffectId))
        {
            effectID = cell.TerrainEffectId;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Lays the effect on the cell, replacing the one there. A positive turn count limits it to
    /// the owner's next turns; -1 keeps it until removed.
    /// </summary>
    public void CreateTerrainEffectInCell(BattleEntity owner, int cellID, CompoundKey templateID, int turn)
    {
        // A missing cell or template lays nothing and leaves any existing effect in place.
        if (!mGrid.TryGetCell(cellID, out var cell))
            return;
        if (!SingletonMonoBehaviour<BattleModel>.Instance.TryGetTerrainEffectTemplate(templateID, out var template))
            return;
        // Each cell holds at most one terrain effect; the old one is removed before the new one is
        // made.
        RemoveTerrainEffectInstanceByCellId(cellID);

        // For example turn 2 laid on the owner's turn 3 gives EndTurn 5; turn 0 or -1 gives an
        // effect with no end turn.
        TerrainEffectInstance instance = new TerrainEffectInstance
        {
            ID = mNextTerrainEffectID++,
            TemplateID = templateID,
            OwnerID = owner.ID,
            CellID = cellID,
            IsTimeLimited = turn > 0,
            EndTurn = turn > 0 ? owner.CurrentTurn + turn : -1,
            Duration = turn
        };
        // An instance is kept even with no visual, so effects can act without showing anything.
        if (!string.IsNullOrEmpty(template.VisualEffectName))
        {
            if (template.IsNativeFX)
            {
                EditableAssetsManager.GetNativeFX(template.VisualEffectName, out NativeFX nativeFX);
                if (nativeFX != null && nativeFX.Prefab != null)
                {
                    instance.NativeEffectObj = Instantiate(nativeFX.Prefab);
                    instance.NativeEffectObj.transform.SetParent(cell.transform, false);
                }
            }
            else
            {
                EditableAssetsManager.GetFX(template.VisualEffectName, out FXData fxData);
                if (fxData != null)
                {
                    instance.CustomEffectPlayer = EditableAssetsManager.FXPool.Get();
                    instance.CustomEffectPlayer.Init();
                    instance.CustomEffectPlayer.PlayerTrans.SetParent(cell.transform, false);
                    instance.CustomEffectPlayer.PlayAnim(fxData);
                    instance.CustomEffectPlayer.IsPlaying = true;
                }
            }
        }
        // The map, LastCreatedTerrainEffectId and the cell back-reference are all set together,
        // after any visual is made.
        mTerrainEffects[instance.ID] = instance;
        LastCreatedTerrainEffectId = instance.ID;
        cell.TerrainEffectId = instance.ID;
    }

    /// <summary>
    /// Unknown ids are ignored, so removal can be called twice safely in the sense of doing nothing
    /// the second time.
    /// </summary>
    public void RemoveTerrainEffectInstanceById(int id)
    {
        if (!mTerrainEffects.TryGetValue(id, out var instance))
            return;
        mTerrainEffects.Remove(id);
        if (instance.NativeEffectObj != null)
            Destroy(instance.NativeEffectObj);
        if (instance.CustomEffectPlayer != null)
            EditableAssetsManager.FXPool.Recycle(instance.CustomEffectPlayer);
        // The cell is cleared only if it still points at this instance, so a newer effect laid
        // there later keeps its link.
        if (mGrid.TryGetCell(instance.CellID, out var cell) && cell.TerrainEffectId == id)
            cell.TerrainEffectId = -1;
    }

    public void RemoveTerrainEffectInstanceByCellId(int cellID)
    {
        if (TryGetTerrainEffectIdByCellId(cellID, out int id))
            RemoveTerrainEffectInstanceById(id);
    }

    /// <summary>
    /// Appends matching ids to result without clearing it first, so callers pass an empty list.
    /// </summary>
    public void GetTerrainEffectsByTypeAndOwner(int ownerID, CompoundKey templateID, List<int> result)
    {
        foreach (var pair in mTerrainEffects)
        {
            if (pair.Value.OwnerID == ownerID && pair.Value.TemplateID.Equals(templateID))
                result.Add(pair.Key);
        }
    }

    /// <summary>
    /// At the end of the owner's turn its turn-limited effects that reached their last turn go.
    /// </summary>
    public void UpdateTrunLimitedTerrainEffectsDuration(BattleEntity owner)
    {
        // Ids are gathered first because removal changes mTerrainEffects while it is being
        // enumerated.
        using (ListPool<int>.Block(out var ids))
        {
            foreach (var pair in mTerrainEffects)
            {
                // With EndTurn 5 the effect goes when the owner's current turn reaches 5 or more;
                // effects without a limit are never removed here.
                if (pair.Value.IsTimeLimited && pair.Value.OwnerID == owner.ID && owner.CurrentTurn >= pair.Value.EndTurn)
                    ids.Add(pair.Key);
            }
            foreach (int id in ids)
                RemoveTerrainEffectInstanceById(id);
        }
    }

    /// <summary>
    /// On the owner's death only turn-limited effects go; effects laid with no limit stay on the
    /// field.
    /// </summary>
    public void RemoveTrunLimitedTerrainEffectsOnOwnerDie(BattleEntity owner)
    {
        using (ListPool<int>.Block(out var ids))
        {
            foreach (var pair in mTerrainEffects)
            {
                if (pair.Value.IsTimeLimited && pair.Value.OwnerID == owner.ID)
                    ids.Add(pair.Key);
            }
            foreach (int id in ids)
                RemoveTerrainEffectInstanceById(id);
        }
    }

    private void ClearTerrainEffects()
    {
        using (ListPool<int>.Block(out var ids))
        {
            ids.AddRange(mTerrainEffects.Keys);
            foreach (int id in ids)
                RemoveTerrainEffectInstanceById(id);
        }
        // Playing script effects are cleared with the terrain, so ClearBattle reaches both through
        // this one call.
        ClearPlayingEffects();
    }

    #endregion

    #region Auras

    /// <summary>
    /// An aura is recorded once per entity; every call, even a duplicate, refreshes the auras of
    /// all living entities.
    /// </summary>
    public void ApplyAura(int entityID, CompoundKey auraID)
    {
        if (!AppliedAuras.TryGetValue(entityID, out var auras))
        {
            auras = new List<CompoundKey>();
            AppliedAuras[entityID] = auras;
        }
        if (!auras.Contains(auraID))
            auras.Add(auraID);
        RefreshAuras();
    }

    public void RemoveAura(int entityID, CompoundKey auraID)
    {
        // Refreshes only when the aura was really there; the emptied list stays in the map.
        if (AppliedAuras.TryGetValue(entityID, out var auras) && auras.Remove(auraID))
            RefreshAuras();
    }

    public bool TryGetAuras(int entityID, out List<CompoundKey> auras)
    {
        // An entity whose list became empty reports no auras.
        return AppliedAuras.TryGetValue(entityID, out auras) && auras.Count > 0;
    }

    /// <summary>
    /// Every living entity recomputes its auras, because one change can affect any fighter in
    /// range.
    /// </summary>
    private void RefreshAuras()
    {
        foreach (var pair in mEntities)
        {
            if (pair.Value.IsAlive)
                pair.Value.UpdateAuras();
        }
    }

    #endregion

    #region ZhenFa

    public void SetTeamZhenFa(int team, string zhenFaID) => mTeamZhenFaMap[team] = zhenFaID;

    public void SetChrZhenFa(int chrID, string zhenFaID) => mChrZhenFaMap[chrID] = zhenFaID;

    /// <summary>
    /// The formation an entity belongs to: set for its character, else for its team, else the one
    /// its character knows.
    /// </summary>
    public bool TryGetZhenFaID(BattleEntity entity, out string zhenFaID)
    {
        // A character setting beats the team setting, which beats the formation the character
        // itself knows; a character with no info gets a null id.
        if (!mChrZhenFaMap.TryGetValue(entity.Chr.ID, out zhenFaID) && !mTeamZhenFaMap.TryGetValue(entity.Team, out zhenFaID))
        {
            zhenFaID = entity.Chr.Info?.ZhenfaId;
        }
        // The out value is set even when false is returned, so callers check the result.
        return SingletonMonoBehaviour<BattleModel>.Instance.GetZhenFa(zhenFaID) != null;
    }

    /// <summary>
    /// Creates the entry on first use, with an empty member list; team must be 0 or 1 to index the
    /// maps.
    /// </summary>
    public ZhenFaData GetZhenFaData(int team, string zhenFaID)
    {
        var map = mZhenFaDataMaps[team];
        if (!map.TryGetValue(zhenFaID, out var data))
        {
            data = new ZhenFaData { ID = zhenFaID, Team = team, EntityIDList = new List<int>() };
            map[zhenFaID] = data;
        }
        return data;
    }

    /// <summary>
    /// Gathers the members of each formation at the start of the battle.
    /// </summary>
    public void ApplyZhenFa()
    {
        // Old data is dropped first, so membership always reflects the entities now alive.
        ClearZhenFaData();
        foreach (var pair in mEntities)
        {
            if (!pair.Value.IsAlive || !TryGetZhenFaID(pair.Value, out var zhenFaID))
                continue;
            ZhenFaData data = GetZhenFaData(pair.Value.Team, zhenFaID);
            data.EntityIDList.Add(pair.Key);
            // Marking each formation lets the UpdateZhenFa call below refresh exactly those that
            // gained members.
            data.UpdateMark = true;
        }
        UpdateZhenFa();
    }

    /// <summary>
    /// Refreshes every formation whose members changed.
    /// </summary>
    public void UpdateZhenFa()
    {
        // Only formations marked since the last refresh are processed, and each unmarks itself.
        foreach (var map in mZhenFaDataMaps)
        {
            foreach (var pair in map)
            {
                if (pair.Value.UpdateMark)
                    UpdateZhenFa(pair.Value);
            }
        }
    }

    /// <summary>
    /// A formation with at least its fewest members alive gives its modifier to them and its enemy
    /// modifier to the other side; below that both are taken away.
    /// </summary>
    public void UpdateZhenFa(ZhenFaData data)
    {
        // Unmarked first, so an unknown formation is not retried on every refresh.
        data.UpdateMark = false;
        ZhenFa zhenFa = SingletonMonoBehaviour<BattleModel>.Instance.GetZhenFa(data.ID);
        if (zhenFa == null)
            return;
        // Dead or removed members leave the list for good; they do not rejoin if revived.
        data.EntityIDList.RemoveAll(id => GetEntityByID(id) == null || !GetEntityByID(id).IsAlive);
        // For example MinChrCount 3 with four members stays active after one death and is taken
        // away after the second.
        bool active = data.EntityIDList.Count >= zhenFa.MinChrCount;
        foreach (var pair in mEntities)
        {
            BattleEntity entity = pair.Value;
            if (!entity.IsAlive)
                continue;
            // Members get ModifierID, every living fighter of the other team gets EnemyModifierID,
            // and teammates outside the formation get nothing.
            bool member = entity.Team == data.Team && data.EntityIDList.Contains(entity.ID);
            bool enemy = entity.Team != data.Team;
            string modifierID = member ? zhenFa.ModifierID : (enemy ? zhenFa.EnemyModifierID : null);
            if (string.IsNullOrEmpty(modifierID))
                continue;
            // The has check keeps repeated refreshes from adding the modifier twice or removing
            // one that was never there.
            bool has = entity.Chr.HasModifier(modifierID);
            if (active && !has)
                entity.Chr.AddModifier(-1, modifierID, entity.CurrentTurn, -1, 1);
            else if (!active && has)
                entity.Chr.RemoveModifier(modifierID, true);
        }
    }

    private void ClearZhenFaData()
    {
        foreach (var map in mZhenFaDataMaps)
            map.Clear();
    }

    #endregion

    #region Mirror image

    /// <summary>
    /// The image character (first) fights as a copy of the original one (second) in the next
    /// battle.
    /// </summary>
    public void SetMirrorImage(int imageChrID, int originalChrID, bool reset = true, int equipFlag = 0)
    {
        // reset both turns AutoSet on and CopyKnowledge off; without it knowledge is copied and
        // nothing is set automatically.
        mMirrorImageMap[imageChrID] = new MirrorImageData
        {
            TargetID = originalChrID,
            CopyKnowledge = !reset,
            EquipFlag = equipFlag,
            AutoSet = reset
        };
    }

    /// <summary>
    /// Runs in EnterBattle after every side is placed; pairs whose image or original character is
    /// missing are skipped.
    /// </summary>
    private void ApplyMirrorImages()
    {
        foreach (var pair in mMirrorImageMap)
        {
            // Works on characters, not entities, so the copy lasts beyond the battle unless
            // something else restores it.
            Character image = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(pair.Key);
            Character original = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(pair.Value.TargetID);
            if (image == null || original == null)
                continue;
            // The image fights with the original's attributes, life and inner force.
            for (var type = CharacterPropertyType.LvLi; type <= CharacterPropertyType.MP; type++)
            {
                image.SetStatRawValue(type, original.GetCurrentValue(type));
            }
        }
    }

    #endregion
}
