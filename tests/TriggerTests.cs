/*
 * Builds script functions from JSON in the layout that trigger files use and runs them through the
 * trigger and function models. A trigger whose comparison holds runs an action that stores a value
 * in the global cache. Adding a failing second condition makes the check false, and a float
 * comparison is executed directly. The trigger, the cache entry and the context are removed or
 * recycled in finally, so the shared game keeps no test data.
 */
using LitJson;
using Xunit;

[Collection("Game")]
public class TriggerTests
{
    readonly BootedGame game;
    public TriggerTests(BootedGame game) { this.game = game; }

    // A script function in the layout trigger files keep (CustomFunction.Export / Convert):
    // each argument is "fields": [ValueType, ParamIndex, SortIdx] and its "value".
    internal static CustomFunction Function(string json) => CustomFunction.Convert(JsonMapper.ToObject<JsonData>(json));

    /// <summary>
    /// CompareInts fills CompareValue's three arguments in ParamIndex order 0, 1, 2, each with
    /// ValueType 1; CompareInts(5, Greater, 3) gives the values 5, Greater's int value, and 3.
    /// </summary>
    static CustomFunction CompareInts(int left, CompareType type, int right) => Function(
        "{\"FuncType\":\"CompareValue\",\"ArgList\":[" +
        "{\"fields\":[1,0,0],\"value\":" + left + "}," +
        "{\"fields\":[1,1,0],\"value\":" + (int)type + "}," +
        "{\"fields\":[1,2,0],\"value\":" + right + "}]}");

    [Fact]
    public void TriggerChecksAComparisonConditionAndRunsItsAction()
    {
        Assert.True(game.DataLoaded);
        TriggerModel triggers = SingletonMonoBehaviour<TriggerModel>.Instance;
        const string key = "TriggerTests.result";
        Trigger trigger = triggers.CreateTrigger("TriggerTests.Trigger", 0);
        Assert.NotNull(trigger);
        trigger.mConditions.Add(CompareInts(5, CompareType.Greater, 3));
        // CacheGlobalObj(key string, value int): an action writing to the trigger model's global cache.
        trigger.mActions.Add(Function(
            "{\"FuncType\":\"CacheGlobalObj\",\"ArgList\":[" +
            "{\"fields\":[3,0,0],\"value\":\"" + key + "\"}," +
            "{\"fields\":[1,1,0],\"value\":42}]}"));

        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        try
        {
            // This check finds the trigger by its name, while the later one passes the trigger
            // object itself.
            Assert.True(triggers.CheckCondition("TriggerTests.Trigger", false, context));
            triggers.ExecuteAction(trigger, context);
            Assert.Equal(42, triggers.GetCacheObj(key));

            // 5 < 3 fails, and the conditions are joined by AND.
            trigger.mConditions.Add(CompareInts(5, CompareType.Less, 3));
            Assert.False(triggers.CheckCondition(trigger, false, context));

            // A float comparison straight through FunctionModel.Execute.
            FunctionReturnData result = SingletonMonoBehaviour<FunctionModel>.Instance.Execute(Function(
                "{\"FuncType\":\"CompareFloat\",\"ArgList\":[" +
                "{\"fields\":[2,0,0],\"value\":2.5}," +
                "{\"fields\":[1,1,0],\"value\":" + (int)CompareType.LessOrEqual + "}," +
                "{\"fields\":[2,2,0],\"value\":2.5}]}"), context);
            Assert.True(result.BoolValue);
            // The return data goes back to the function model once its BoolValue has been read.
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(result);
        }
        finally
        {
            triggers.RemoveCacheObj(key);
            triggers.GetAllTriggers().Remove("TriggerTests.Trigger");
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }
}
