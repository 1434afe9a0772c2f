/*
 * Drives the plug-in through Host exactly as the example does, then checks what it does to the
 * game: its load line and Harmony patch, the rewrite of institution models in SetUpContent, the
 * staffing rule, the periodic refresh, the F9 panel, the markers, and each building's bonus as
 * seen through the patched game methods. The plug-in is loaded once, with its console output kept
 * for the load test. Each test then starts a fresh game and runs one refresh, so bonuses match the
 * starting staffing. All tests share Host's statics, which is why parallel runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Services;
using HarmonyLib;
using Obmevik.ServiceOverhaul;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test joins the plug-in as the example does: loaded once, then fresh content and a loaded game.
public class PluginTests
{
    static readonly string loadLog;
    /// <summary>
    /// The static constructor runs once before the first test, so Awake and its log line happen a
    /// single time for the whole class.
    /// </summary>
    static PluginTests() => loadLog = Capture(Host.Load);
    GameServices game => Host.Game;

    public PluginTests()
    {
        Host.Start();
        // One refresh makes the plug-in apply the starting staffing before any test reads a bonus.
        Refresh();
    }

    /// <summary>
    /// The console is restored in finally, so a throwing action cannot leave later output captured.
    /// </summary>
    static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    static void Refresh()
    {
        // Added on top of the frame's own 0.1 s, so 0.35 s passes, which is more than the quarter
        // second a recheck waits for.
        Time.unscaledTime += .25f;
        Host.Frame();
    }

    // Changes staffing as the game does, through the institutions service.
    static void Staff(string name, int workers)
    {
        Institution institution = Host.Institution(name);
        // An unchanged count goes through WorkerJoined. Both service calls run the same staffing
        // check.
        bool left = workers < institution.workers;
        institution.workers = workers;
        if (left) Host.Game.InstitutionsService.WorkerLeft(institution);
        else Host.Game.InstitutionsService.WorkerJoined(institution);
    }

    static Building Named(string name) => new Building { BuildingModel = new BuildingModel { name = name } };

    [Fact]
    public void AwakePatchesTheGameAndLogsTheLoadedLine()
    {
        Assert.Contains("Stronger Service Buildings 1.0.1 loaded.", loadLog);
        Assert.Contains(Plugin.Id, Harmony.GetPatchInfo(AccessTools.Method(typeof(Settings), "SetUpContent")).Owners);
    }

    [Fact]
    public void SetUpContentRewritesEachServiceModelOnce()
    {
        InstitutionModel Model(string name) => Host.Settings.Institutions.First(model => model.Name == name);
        foreach (InstitutionModel model in Host.Settings.Institutions.Where(model => model.Name != "Shrine"))
        {
            // Every effect of a service model now needs all workplaces, which is 2 here, while
            // Shrine is no kind and keeps its own figures.
            Assert.All(model.activeEffects, effect => Assert.Equal(model.WorkplacesCount, effect.minWorkers));
            Assert.IsType<CompositeEffectModel>(model.activeEffects.Last().effect);
        }
        Assert.Equal(1, Model("Shrine").activeEffects.Single().minWorkers);
        // The saved Slower Leaving effect is gone from Bath House, and the marker is appended
        // under its display name.
        Assert.Equal(new[] { "Bath House Bonus", "obmevik.serviceoverhaul.display.BathHouse" }, Model("Bath House").activeEffects.Select(effect => effect.Name));
        // A Hallowed copy shares the very marker object of its base kind.
        Assert.Same(Model("Feast Hall").activeEffects.Last().effect, Model("Hallowed Feast Hall").activeEffects.Last().effect);
        Assert.Equal("Icon_Service_BathHouse", ((CompositeEffectModel)Model("Bath House").activeEffects.Last().effect).overrideIcon.name);
        // Forum has no Icon_Service_Forum sprite, so its marker falls back to the model's own
        // icon.
        Assert.Equal("Forum Icon", ((CompositeEffectModel)Model("Forum").activeEffects.Last().effect).overrideIcon.name);

        // Running the setup a second time must not add another marker.
        Host.Settings.SetUpContent();
        Assert.Equal(2, Model("Bath House").activeEffects.Length);
    }

    [Fact]
    public void ContentLackingAKindOrAComplexFoodLeavesEveryModelAsItWas()
    {
        // One spoil drops the Tavern kind, and the other drops Biscuits, Pie and Porridge so that
        // no complex food is left.
        foreach (Action<Settings> spoil in new Action<Settings>[] {
            settings => settings.Institutions = settings.Institutions.Where(model => model.Name != "Tavern").ToArray(),
            settings => settings.Needs = settings.Needs.Where(need => !Rules.IsComplexFood(need.Name)).ToArray() })
        {
            Settings settings = Host.Content();
            spoil(settings);
            var before = settings.Institutions.ToDictionary(model => model, model => model.activeEffects);
            // Pointed at the spoiled copy so that this copy is the content SetUpContent works on.
            MainController.Instance.Settings = settings;
            settings.SetUpContent();
            // Same, not Equal, so even a rebuilt array with equal contents would fail.
            Assert.All(settings.Institutions, model => Assert.Same(before[model], model.activeEffects));
            Assert.DoesNotContain(Rules.Kinds, Runtime.Active);
        }
    }

    [Fact]
    public void AServiceInstitutionCountsOnlyWhenFinishedAwakeAndFullyStaffed()
    {
        InstitutionsService service = game.InstitutionsService;
        Institution bathHouse = Host.Institution("Bath House");
        // Bath House has 2 of 2 workers, so it counts.
        Assert.True(service.ShouldBeActiveFor(bathHouse));
        // Tea Doctor has only 1 of 2 workers, so it does not count, even though the stub's own
        // rule needs just one worker.
        Assert.False(service.ShouldBeActiveFor(Host.Institution("Tea Doctor")));
        // Shrine is not a service kind, so the game's one-worker rule still holds for it.
        Assert.True(service.ShouldBeActiveFor(Host.Institution("Shrine")));
        bathHouse.state.isSleeping = true;
        Assert.False(service.ShouldBeActiveFor(bathHouse));
    }

    [Fact]
    public void RefreshRechecksStaffingEveryQuarterSecondAndStripsTheSavedBathEffectOncePerGame()
    {
        var active = game.StateService.BuildingsEffects.activeInstitutionsEffects;
        // Start put this effect in, and the constructor's refresh has already stripped it.
        Assert.DoesNotContain("Institution Slower Leaving", active);
        active.Add("Institution Slower Leaving");
        // Set directly without telling the service, so only the plug-in's recheck can notice the
        // change.
        Host.Institution("Feast Hall").workers = 1;
        // A bare frame adds only 0.1 s, which is too soon for a recheck, so the bonus stays.
        Host.Frame();
        Assert.Contains("Feast Hall Bonus", active);
        Refresh();
        Assert.DoesNotContain("Feast Hall Bonus", active);
        // Re-added after the first strip, it survives, because stripping happens once per game.
        Assert.Contains("Institution Slower Leaving", active);
    }

    [Fact]
    public void F9ShowsAndHidesThePanel()
    {
        // The panel starts hidden, so OnGUI prints nothing.
        Assert.Empty(Capture(() => Host.Send("OnGUI")));
        Host.Frame(f9: true);
        string panel = Capture(() => Host.Send("OnGUI"));
        // Tea Doctor has 1 of 2 workers, which is why it shows as needing full staffing.
        Assert.Contains("Bath House: ACTIVE\nFeast Hall: ACTIVE\nTea Doctor: requires full staffing", panel);
        // 11% comes from two Dangerous events and one Forbidden event, and +2 from 23 cysts.
        Assert.Contains("Academy: +11% global crit\nMonastery: +2 Global Resolve", panel);
        Host.Frame(f9: true);
        Assert.Empty(Capture(() => Host.Send("OnGUI")));
    }

    [Fact]
    public void MarkersShowTheirNameDescriptionAndProgressAndAreNeverApplied()
    {
        CompositeEffectModel Marker(string kind) => (CompositeEffectModel)Host.Settings.Institutions.First(model => model.Name == kind).activeEffects.Last().effect;
        Assert.Equal("Fully Staffed Monastery", Marker("Monastery").DisplayName);
        Assert.Contains("+1 global Resolve per 10 cysts burned", Marker("Monastery").Description);
        // 23 cysts give 23 / 10 = 2, and 10 - 3 = 7 cysts to the next point.
        Assert.Equal("Expected gain: +2 Resolve. Next point in 7 cysts.", Marker("Monastery").GetTooltipFootnote());
        Assert.Equal("Expected gain: +11%. Events: 2/1.", Marker("Academy").GetTooltipFootnote());
        // Two villagers have exactly 2 foods (one Human, one Beaver) and only one Human has 3.
        Assert.Equal("Villagers (2 / 3+ foods): 2 / 1.", Marker("Tea Doctor").GetTooltipFootnote());
        Assert.Null(Marker("Forum").GetTooltipFootnote());
        // Ordinary effects keep their plain names and so are not markers.
        Assert.Equal("Bath House Bonus", Host.Settings.Institutions[0].activeEffects[0].effect.DisplayName);

        Staff("Bath House", 1);
        Refresh();
        Staff("Bath House", 2);
        Refresh();
        Assert.Contains("Bath House Bonus", game.StateService.BuildingsEffects.activeInstitutionsEffects);
        // No marker ever enters the active list, even after staffing drops and returns.
        Assert.DoesNotContain(game.StateService.BuildingsEffects.activeInstitutionsEffects, name => name.StartsWith("obmevik"));
    }

    [Fact]
    public void BathHouseAndFeastHallStretchTheBreakInterval()
    {
        // With Bath House and Feast Hall both full, a 3-food villager waits 60 × (1 + 0.25 + 0.5)
        // = 105 s.
        Assert.Equal(105, Host.Villager(3).GetNeedsInterval());
        Staff("Bath House", 1);
        // With Bath House at 1 of 2 workers only the Feast Hall part is left: 60 × 1.5 = 90 s.
        Assert.Equal(90, Host.Villager(3).GetNeedsInterval());
    }

    [Fact]
    public void AcademyAndTeaDoctorRaiseCritChance()
    {
        // The stub's 0.05 plus the Academy's 0.11 gives 0.16, and Tea Doctor at 1 of 2 adds
        // nothing.
        Assert.Equal(.16f, ProductionCalculator.GetExtraProductionChance(Host.Villager(3)), 4);
        // A new villager cannot crit production and has no foods, and it keeps the plain 0.05
        // without even the Academy's global part.
        Assert.Equal(.05f, ProductionCalculator.GetExtraProductionChance(new Eremite.Characters.Villagers.Villager()));
        Staff("Tea Doctor", 2);
        // With Tea Doctor full, a 3+-food villager adds 0.30, so 0.16 + 0.30 = 0.46.
        Assert.Equal(.46f, ProductionCalculator.GetExtraProductionChance(Host.Villager(3)), 4);
    }

    [Fact]
    public void ForumFeastHallAndMarketRaiseYield()
    {
        Staff("Market", 2);
        // Biscuits are a complex food, so the Feast Hall's +0.5 makes the factor 1.5 and the
        // result 10 × 1.5 = 15.
        Assert.Equal(15, ProductionCalculator.GetResult(Named("Bakery"), new Good { name = "Biscuits", amount = 10 }));
        float Factor(Building building, string good) => ProductionCalculator.GetProductionFactor(building, new RecipeModel { producedGood = good });
        Assert.Equal(1, Factor(Named("Bakery"), "Grain"));
        // A null recipe gets no bonus at all.
        Assert.Equal(1, ProductionCalculator.GetProductionFactor(Named("Bakery"), null));
        // Any Camp gets the Forum's +1 whatever the good.
        Assert.Equal(2, Factor(new Camp { BuildingModel = new BuildingModel() }, "Grain"));
        // Wood can be burned, so outside a camp it gets the Forum's +0.5.
        Assert.Equal(1.5f, Factor(Named("Bakery"), "Wood"));
        Assert.Equal(2, Factor(new Building { BuildingModel = new FarmModel() }, "Grain"));
        Assert.Equal(2, Factor(Named("Greenhouse Workshop"), "Grain"));
        Assert.Equal(2, Factor(Named("Clay Pit Workshop"), "Grain"));
    }

    [Fact]
    public void AcademySpeedsUpGladeEventsOnly()
    {
        // Worked 40% faster means the stub's 100 s divided by 1.4, about 71.4 s.
        Assert.Equal(100 / 1.4f, game.EffectsService.GetRelicWorkingTime(new Relic { BuildingModel = Host.Settings.Relics[0] }));
        // Ruins is not a glade event, so its time stays at 100 s.
        Assert.Equal(100, game.EffectsService.GetRelicWorkingTime(new Relic { BuildingModel = Host.Settings.Relics[2] }));
    }

    [Fact]
    public void TavernRaisesNewcomerRates()
    {
        // Tavern starts fully staffed, so newcomers come 1.5 times as often and bring twice the
        // goods.
        Assert.Equal(1.5f, game.EffectsService.GetNewcomersIntervalRate());
        Assert.Equal(2, game.EffectsService.GetNewcomersGoodsRate());
        Staff("Tavern", 1);
        Assert.Equal(1, game.EffectsService.GetNewcomersIntervalRate());
    }

    [Fact]
    public void MonasteryAndFeastHallRaiseEachRacesResolve()
    {
        game.VillagersService.Races["Foxes"] = new();
        // Humans get 15, that is the stub's 10, plus 2 from the Monastery's 23 cysts, plus 3 that
        // leaves once Feast Hall is understaffed.
        Assert.Equal(15, game.ResolveService.GetResolveFor("Humans"));
        // A race with no villagers, or one not listed at all, keeps the stub's 10 with no bonus.
        Assert.Equal(10, game.ResolveService.GetResolveFor("Foxes"));
        Assert.Equal(10, game.ResolveService.GetResolveFor("Lizards"));
        Staff("Feast Hall", 1);
        Assert.Equal(12, game.ResolveService.GetResolveFor("Humans"));
    }
}
