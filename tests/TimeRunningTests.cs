/*
 * Runs game time forward with a fixed one-second frame and checks that days pass, the map's date
 * follows, and the GameUpdate and Time.OnDayChanged events fire. It then checks that setting
 * TimeStop freezes the game clock. The listeners, frame length, time scale and stop flag are all
 * restored in finally, so later tests see the game as it was.
 */
using System;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class TimeRunningTests
{
    public TimeRunningTests(BootedGame game) { }

    [Fact]
    public void RunningTimePassesDaysAndBroadcastsGameUpdate()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var time = TimeModel.Instance;
        int startQuarters = time.mUserData.TotalQuarters;
        int startDays = time.TotalDays;
        int gameUpdates = 0, dayChanges = 0;
        Action onUpdate = () => gameUpdates++;
        // onDay adds the event's day difference, so a jump of several days at once still matches
        // TotalDays.
        Action<int> onDay = diff => dayChanges += diff;
        EventDispatcher.AddListener("GameUpdate", onUpdate);
        EventDispatcher.AddListener("Time.OnDayChanged", onDay);
        float frame = Engine.FrameDeltaTime;
        int stop = time.TimeStop, scale = time.PlayerTimeScale;
        Engine.ClearLog();
        try
        {
            Engine.FrameDeltaTime = 1f;  // 1 real second a frame, TimeScale game seconds each
            time.PlayerTimeScale = 1;
            time.TimeStop = 0;
            Assert.True(time.Running());
            // an autosave falling due pauses the game while its background task writes: frames leave that task time
            Assert.True(Engine.RunUntil(() => dayChanges > 0, 1000, 1));
            // The day of the month: TotalDays 31 gives (30 % 30) + 1 = 1, and TotalDays 30 gives
            // 29 + 1 = 30, so the date text must end with 季, that day and 日.
            Assert.EndsWith("季" + ((time.TotalDays - 1) % 30 + 1) + "日", BootedGame.Panel<PanelMap>().DateText.text); // the map shows the new day
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
            Assert.True(gameUpdates > 0);
            Assert.True(time.mUserData.TotalQuarters > startQuarters);
            Assert.Equal(startDays + dayChanges, time.TotalDays);
            // stopped time does not move
            time.TimeStop = 1;
            double now = time.mUserData.mGameNow;
            Engine.RunFrames(3);
            Assert.Equal(now, time.mUserData.mGameNow);
        }
        finally
        {
            time.TimeStop = stop;
            time.PlayerTimeScale = scale;
            Engine.FrameDeltaTime = frame;
            EventDispatcher.RemoveListener("GameUpdate", onUpdate);
            EventDispatcher.RemoveListener("Time.OnDayChanged", onDay);
        }
    }
}
