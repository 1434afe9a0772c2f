/*
 * Checks the pure figures in Rules directly, with no game or plug-in loaded.
 */
using System.Linq;
using Obmevik.ServiceOverhaul;
using Xunit;

public class RulesTests
{
    [Fact]
    public void KindNamesServiceModelsAndTheirHallowedCopies()
    {
        Assert.Equal("Bath House", Rules.Kind("Bath House"));
        Assert.Equal("Tavern", Rules.Kind("Hallowed Tavern"));
        Assert.Null(Rules.Kind("Shrine"));
    }

    [Fact]
    public void FullyStaffedNeedsFinishedAwakeAndEveryWorkplace()
    {
        Assert.True(Rules.FullyStaffed(true, false, 3, 3));
        Assert.False(Rules.FullyStaffed(false, false, 3, 3));
        Assert.False(Rules.FullyStaffed(true, true, 3, 3));
        Assert.False(Rules.FullyStaffed(true, false, 2, 3));
    }

    [Fact]
    public void BonusFiguresFollowTheirTiers()
    {
        // Counts 1, 2 and 3 land in tiers 0, 1 and 2.
        Assert.Equal(new[] { 0, 1, 2 }, new[] { 1, 2, 3 }.Select(Rules.FoodTier));
        // 2 × 0.03 + 0.05 = 0.11.
        Assert.Equal(.11f, Rules.AcademyCrit(2, 1), 4);
        // 19 cysts give 1 point, and 20 cysts give 2.
        Assert.Equal(new[] { 1, 2 }, new[] { 19, 20 }.Select(Rules.MonasteryResolve));
        // At an exact multiple the next point is a full 10 cysts away.
        Assert.Equal("Expected gain: +2 Resolve. Next point in 10 cysts.", Rules.MonasteryProgress(20));
        // 0.25 from Bath House plus 0.25 for the Feast Hall's tier 1.
        Assert.Equal(.5f, Rules.IntervalBonus(true, true, 2));
        // Tier 2 alone gives 0.5 without the Bath House.
        Assert.Equal(.5f, Rules.IntervalBonus(false, true, 3));
        Assert.Equal(.25f, Rules.IntervalBonus(true, false, 3));
    }
}
