// The start. Host does the host's part and no more: as BepInEx does, it creates the plug-in and calls
// its Awake; as the game does, it sets up content, loads a game and runs frames. The tests share it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Services;
using Obmevik.ServiceOverhaul;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Host
{
    /// <summary>
    /// Load sets Plugin, and Start sets Settings and Game. The example and the tests read these
    /// shared statics, so each Start replaces the whole game.
    /// </summary>
    public static Plugin Plugin;
    public static Settings Settings;
    public static GameServices Game;
    /// <summary>
    /// Content gives every model two workplaces, so these four start with one worker and below full
    /// staffing, while every other institution starts with both.
    /// </summary>
    static readonly string[] partlyStaffed = { "Tea Doctor", "Market", "Hallowed Feast Hall", "Shrine" };

    public static void Load()
    {
        Plugin = new Plugin();
        // Frame writes through Keyboard.current on every frame, so the keyboard is created here,
        // once, before any frame runs.
        Keyboard.current = new Keyboard();
        Send("Awake");
    }

    /// <summary>
    /// Finds a non-public instance method by name and calls it with no arguments, the way Unity
    /// delivers Awake, Update and OnGUI. A name with no such method makes GetMethod return null,
    /// and the call then throws.
    /// </summary>
    public static void Send(string message) => typeof(Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null);

    /// <summary>
    /// Builds fresh content on every call, so the tests can spoil one copy without touching the
    /// game's.
    /// </summary>
    public static Settings Content()
    {
        // Each model has two workplaces and ends its effect list with a '<name> Bonus' effect that
        // needs one worker. For Bath House the list is Institution Slower Leaving, then Bath House
        // Bonus.
        static InstitutionModel Institution(string name, params string[] effects) => new InstitutionModel
        {
            name = name, WorkplacesCount = 2, icon = new Sprite { name = name + " Icon" },
            activeEffects = effects.Append(name + " Bonus").Select(effect => new InstitutionEffectModel { effect = new EffectModel { name = effect }, minWorkers = 1 }).ToArray(),
        };
        // Only Wood can be burned, and that is the property the Forum's 'elsewhere' bonus keys on.
        GoodModel[] goods = new[] { "Biscuits", "Pie", "Porridge", "Meat", "Grain", "Wood" }.Select(good => new GoodModel { name = good, canBeBurned = good == "Wood" }).ToArray();
        // First throws if the good is missing, so a need can only name one of the six goods above.
        NeedModel Food(string good) => new NeedModel { name = good, referenceGood = goods.First(model => model.Name == good) };
        // These two icons carry the names Rules.EffectIconName builds for Bath House and Academy.
        // No other kind has one, and the tests expect Forum's marker to keep its model icon
        // instead.
        new Sprite { name = "Icon_Service_BathHouse" };
        new Sprite { name = "Icon_Service_Academy" };
        // Biscuits, Pie and Porridge are complex foods in Rules, but Meat is not. Bath House is
        // put first, so it is Institutions[0]. Relics[0] is a Dangerous glade event, while Ruins
        // is no glade event.
        return new Settings
        {
            Goods = goods,
            Needs = new[] { Food("Biscuits"), Food("Pie"), Food("Porridge"), Food("Meat"),
                new NeedModel { name = "Coats", category = new NamedModel { name = "Clothing" }, effect = new ResolveEffectModel { name = "Coats - Resolve" } } },
            resolveEffects = new[] { new ResolveEffectModel { name = "SE Storm Clothes - Resolve Status" } },
            Institutions = new[] { "Feast Hall", "Tea Doctor", "Academy", "Monastery", "Forum", "Market", "Tavern", "Hallowed Feast Hall", "Shrine" }
                .Select(name => Institution(name)).Prepend(Institution("Bath House", "Institution Slower Leaving")).ToArray(),
            Relics = new[] { ("Dangerous Event", DangerLevel.Dangerous, true), ("Forbidden Event", DangerLevel.Forbidden, true), ("Ruins", DangerLevel.Dangerous, false) }
                .Select(relic => new RelicModel { name = relic.Item1, dangerLevel = relic.Item2, isGladeEvent = relic.Item3 }).ToArray(),
        };
    }

    // Sets up the content and loads a game, as the game does at its start.
    public static void Start()
    {
        Settings = Content();
        // MainController.Instance holds these settings before SetUpContent runs, and the tests
        // repoint it the same way before calling SetUpContent on spoiled content.
        MainController.Instance = new MainController { Settings = Settings };
        // Builds the name lookups used by GetGood and GetRelic, and a duplicate name would make
        // ToDictionary throw.
        Settings.SetUpContent();
        Game = new GameServices { Loaded = true };
        foreach (InstitutionModel model in Settings.Institutions)
        {
            // Ids follow the order of Settings.Institutions, from 0 for Bath House to 9 for
            // Shrine.
            int id = Game.BuildingsService.Institutions.Count;
            Game.BuildingsService.Institutions[id] = new Institution { id = id, BuildingModel = model, finished = true, workers = partlyStaffed.Contains(model.Name) ? 1 : 2 };
        }
        // Humans have villagers with 0, 2 and 3 complex foods and Beavers have one with 2, so two
        // villagers sit in the 2-food tier and one in the 3+ tier.
        Game.VillagersService.Races["Humans"] = new[] { 0, 2, 3 }.Select(Villager).ToList();
        Game.VillagersService.Races["Beavers"] = new List<Villager> { Villager(2) };
        // 23 cysts give the Monastery +2 Resolve, with the next point 7 cysts away.
        Game.StateService.Stats.cystsBurned = 23;
        // Two Dangerous glade events and one Forbidden one make the Academy figure 2 × 3% + 5% =
        // 11%. Ruins is resolved but is no glade event.
        foreach (string relic in new[] { "Dangerous Event", "Dangerous Event", "Forbidden Event", "Ruins" })
            Game.StateService.Stats.relicsResolved.Add(new Eremite.Model.State.RelicResolvedState { model = relic, isGladeEvent = relic != "Ruins" });
        // Stands for an effect carried in from a save, and the tests expect it to be gone after
        // the first refresh.
        Game.StateService.BuildingsEffects.activeInstitutionsEffects.Add("Institution Slower Leaving");
        // Set last, so GameController.IsGameActive turns true only once the services are filled.
        GameController.Instance = new GameController { GameServices = Game };
    }

    /// <summary>
    /// Take keeps at most three foods, so any count above 3 gives the same villager as 3.
    /// CanCritProduction is on so that crit bonuses can apply.
    /// </summary>
    public static Villager Villager(int foods)
    {
        var villager = new Villager { CanCritProduction = true };
        villager.state.needsfulfilled.AddRange(new[] { "Biscuits", "Pie", "Porridge" }.Take(foods));
        return villager;
    }

    /// <summary>
    /// First throws when no institution has that model name.
    /// </summary>
    public static Institution Institution(string name) => Game.BuildingsService.Institutions.Values.First(institution => institution.ModelName == name);

    /// <summary>
    /// Each frame adds 0.1 s of unscaled time before Update. The F9 flag holds for this frame only,
    /// because the next call sets it again.
    /// </summary>
    public static void Frame(bool f9 = false)
    {
        Keyboard.current.f9Key.wasPressedThisFrame = f9;
        Time.frameCount++;
        Time.unscaledTime += .1f;
        Send("Update");
    }
}

static class Program
{
    static void Main()
    {
        Host.Load();
        Host.Start();
        // F9 on the first frame opens the panel that Show prints through OnGUI.
        Host.Frame(f9: true);
        Host.Frame();
        Show();
        Institution feastHall = Host.Institution("Feast Hall");
        // The count is lowered first and the service told afterwards, as the game does, so the
        // service sees the new count.
        feastHall.workers--;
        Host.Game.InstitutionsService.WorkerLeft(feastHall);
        Console.WriteLine("\nOne worker left the Feast Hall.");
        Host.Frame();
        Host.Frame();
        Show();
    }

    static void Show()
    {
        Host.Send("OnGUI");
        // The marker is each model's last effect when that effect is a CompositeEffectModel.
        // Distinct prints the marker shared by Feast Hall and Hallowed Feast Hall only once.
        foreach (CompositeEffectModel marker in Host.Settings.Institutions.Select(model => model.activeEffects.Last().effect).OfType<CompositeEffectModel>().Distinct())
            Console.WriteLine($"Marker {marker.DisplayName}: {marker.Description} {marker.GetTooltipFootnote()}");
        foreach (var race in Host.Game.VillagersService.Races)
            Console.WriteLine($"{race.Key}: Resolve {Host.Game.ResolveService.GetResolveFor(race.Key)}");
        foreach (Villager villager in Host.Game.VillagersService.Races["Humans"])
            Console.WriteLine($"Villager with {villager.state.needsfulfilled.Count} foods: break every {villager.GetNeedsInterval()} s, crit chance {ProductionCalculator.GetExtraProductionChance(villager):0.##}");
        // Feeds a base amount of 10 through the production result.
        float Produce(Building building, string good) => ProductionCalculator.GetResult(building, new Good { name = good, amount = 10 });
        // Clay Pit Workshop is one of the buildings named in the Market's description.
        var workshop = new Building { BuildingModel = new BuildingModel { name = "Clay Pit Workshop" } };
        Console.WriteLine($"10 produced: Wood at a camp {Produce(new Camp(), "Wood")}, Grain at a farm {Produce(new Building { BuildingModel = new FarmModel() }, "Grain")}, " +
            $"Biscuits at the Clay Pit Workshop {Produce(workshop, "Biscuits")}; its Biscuits recipe factor {ProductionCalculator.GetProductionFactor(workshop, new RecipeModel { producedGood = "Biscuits" })}");
        // Relics[0] is the Dangerous glade event, the kind the Academy speeds up.
        var gladeEvent = new Relic { BuildingModel = Host.Settings.Relics[0] };
        Console.WriteLine($"Glade event working time: {Host.Game.EffectsService.GetRelicWorkingTime(gladeEvent):0.#} s; newcomer interval rate {Host.Game.EffectsService.GetNewcomersIntervalRate()}, goods rate {Host.Game.EffectsService.GetNewcomersGoodsRate()}");
    }
}
