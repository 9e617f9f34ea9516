/*
 * Checks LocalizationManager's string filling: Format puts arguments into numbered placeholders,
 * format specifiers included, and FormatTextID fetches a text by its ID before filling it.
 */
using Xunit;

[Collection("Game")]
public class LocalizationTests
{
    readonly BootedGame game;
    public LocalizationTests(BootedGame game) { this.game = game; }

    [Fact]
    public void FormatFillsPlaceholdersInTheirOrder()
    {
        var loc = Singleton<LocalizationManager>.Instance;
        Assert.Equal("dynamic_m1_7", loc.Format("dynamic_{0}_{1}", "m1", "7"));
        // Placeholders can appear in any order; {2} takes the third argument.
        Assert.Equal("c-b-a", loc.Format("{2}-{1}-{0}", "a", "b", "c"));
        Assert.Equal("x=3, y=4.50", loc.Format("x={0}, y={1:0.00}", 3, 4.5));
    }

    [Fact]
    public void FormatTextIdFillsTheTextOfThatId()
    {
        var loc = Singleton<LocalizationManager>.Instance;
        Assert.Equal("第一场，甲对乙。", loc.FormatTextID("1589", "甲", "乙")); // the shipped "第一场，{0}对{1}。" of a contest's first bout
    }
}
