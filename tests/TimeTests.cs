using System;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class TimeTests
{
    public TimeTests(BootedGame game) { }

    [Fact]
    public void AddedQuartersAdvanceTheCalendar()
    {
        NewGameSetup.EnsureGameLoaded();
        var time = TimeModel.Instance;
        int quarters = time.mUserData.TotalQuarters;
        int day = time.mUserData.GameDateTime.Days;
        int dateUpdates = 0;
        Action onDate = () => dateUpdates++;
        EventDispatcher.AddListener("Main.UpdateDate", onDate);
        try
        {
            time.AddTime(4 * 24); // one day of quarters
        }
        finally { EventDispatcher.RemoveListener("Main.UpdateDate", onDate); }
        Assert.Equal(day % 30 + 1, time.mUserData.GameDateTime.Days);
        Assert.Equal(1, dateUpdates);
    }
}
