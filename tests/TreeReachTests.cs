using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class TreeReachTests
{
    public TreeReachTests(BootedGame game) { }

    // Job 33, the behaviour trees: with game time running from a new game, the disciples' tree reaches
    // every one of its tasks at school (a garden standing for the visit), and the NPCs of the shipped
    // maps (MapEntityAI) meet encounters, eat, sleep, work, walk and travel between their maps, with
    // no error.
    [Fact]
    public void GameTimeReachesEveryDiscipleTaskAndTheNpcsNeeds()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var trees = Singleton<MapEntityAIManager>.Instance.AIDataMap;
        foreach (var task in trees.Values.SelectMany(d => d.AITree.FindTasks<Task>()))
            task.NodeData.ExecutionStatus = TaskStatus.Inactive;
        var disciple = trees.Values.First(d => d.EntityAI.AIType == EntityAIType.Disciple).AITree.FindTasks<Task>()
            .Where(t => t is not ParentTask).Select(t => t.GetType().Name).ToHashSet();
        var needs = new[] { "EAIActionEncounter:Success", "EAIActionEat:Success", "EAIActionSleep:Success", "EAIActionMoveTo:Success", "EAIActionTravel:Success",
            "EAIActionWork:Success" };
        var reached = new HashSet<string>();
        var maps = new HashSet<string>();
        bool Reached(params string[] tasks)
        {
            foreach (var data in trees.Values)
            {
                var ai = data.EntityAI;
                if (ai.AIType == EntityAIType.Entity && ai.Running)
                    maps.Add(MapEntityModel.Instance.GetEntityData(ai.EntityID).LocationID);
                foreach (var task in data.AITree.FindTasks<Task>().Where(t => t.NodeData.ExecutionStatus != TaskStatus.Inactive))
                    reached.Add(ai.AIType == EntityAIType.Disciple ? task.GetType().Name : task.GetType().Name + ":" + task.NodeData.ExecutionStatus);
            }
            return tasks.All(reached.Contains);
        }
        var model = BuildingModel.Instance;
        BuildingData garden = null;
        Engine.ClearLog();
        try
        {
            // No garden yet: a disciple who draws entertainment has nothing to do and walks around.
            Assert.True(BuildingTests.RunTime(() => Reached("DAIActionWalkAround"), 1000));
            garden = BuildingTests.Build((int)BuildingType.Garden, "25");
            Assert.True(BuildingTests.RunTime(() => Reached(disciple.Concat(needs).ToArray()), 6000),
                string.Join(" ", disciple.Concat(needs).Except(reached)));
            Assert.True(maps.Count >= 2);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            if (garden != null)
            {
                Assert.True(BuildingTests.RunTime(() => !model.mUserData.constructingBuildings.Contains(garden.ID), 10));
                model.RemoveBuilding(garden.ID);
            }
        }
    }
}
