using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Xunit;

[Collection("Game")]
public class NpcAITests
{
    readonly BootedGame game;
    public NpcAITests(BootedGame game) { this.game = game; }

    [Fact]
    public void EntityTreeTakenFromThePoolRunsItsTasksWhenTicked()
    {
        Assert.True(game.DataLoaded);
        MapEntityAIManager manager = Singleton<MapEntityAIManager>.Instance;
        var pool = (Stack<MapEntityAIData>)typeof(MapEntityAIManager)
            .GetField("EntityAIStack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        Assert.NotEmpty(pool);

        // The tasks read the map entities' user data (follower and mate checks); a new game gives it.
        IModel entityModel = SingletonMonoBehaviour<MapEntityModel>.Instance;
        bool loadedHere = SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData == null;
        if (loadedHere)
            entityModel.LoadUserData(null, new List<ulong>(), new List<ulong>());

        // An NPC with no stamina, standing on a map without rest regions: its needs start with sleep.
        var chr = new Character { ID = 990001, Name = "tests3", Stats = new Dictionary<int, ICharacterStat>() };
        var entity = new CharacterEntity { ID = "tests3-npc", LocationID = "tests3-map", RegionID = "tests3-region" };
        MapEntityAIData data = null;
        try
        {
            // Taken for the entity the way AddEntityAI takes it (AddEntityAI itself needs the entity registered).
            data = (MapEntityAIData)typeof(MapEntityAIManager)
                .GetMethod("GenerateAIData", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(manager, new object[] { EntityAIType.Entity, entity, chr });
            Assert.True(data.Using);
            Assert.Equal("tests3-npc", data.EntityAI.EntityID);
            Assert.Same(entity, ((SharedAIData)data.AITree.GetVariable("AIData")).Value.AIEntity);

            // As LateGameUpdate ticks a runnable entity.
            var statusChanges = new List<string>();
            System.Action<string> onRefresh = id => { if (id == "tests3-npc") statusChanges.Add(data.EntityAI.Status.ToString()); };
            EventDispatcher.AddListener("Map.RefreshEntityItem", onRefresh);
            try
            {
                data.EntityAI.Running = true;
                BehaviorManager.instance.Tick(data.AITree);
            }
            finally
            {
                EventDispatcher.RemoveListener("Map.RefreshEntityItem", onRefresh);
            }

            // EAIConditionSleep chose where to rest (here, where it stands), EAIActionMoveTo found it
            // there, EAIActionSleep woke at once (0 of 0 stamina) and switched the status back.
            Assert.Equal("tests3-map", data.EntityAI.GetStringArgValue(AIArgType.MapID));
            Assert.Equal("tests3-region", data.EntityAI.GetStringArgValue(AIArgType.RegionID));
            Assert.Equal(new[] { AIStatus.Sleeping.ToString(), AIStatus.Normal.ToString() }, statusChanges);
            Assert.Equal(AIStatus.Normal, data.EntityAI.Status);
            Assert.Equal(TaskStatus.Success, data.AITree.ExecutionStatus);
        }
        finally
        {
            if (data != null)
            {
                // Back to the pool, as RemoveEntityAIData recycles it.
                manager.AIDataMap["tests3-npc"] = data;
                manager.RemoveEntityAIData("tests3-npc");
            }
            if (loadedHere)
                entityModel.UnloadUserData();
        }
    }
}
