/*
 * Adds Harmony patches that make the game's service buildings (institutions) give their effects
 * only when every workplace is filled, and that add extra bonuses while a building type is active.
 * When Settings.SetUpContent runs, Runtime.Configure sorts needs and goods into food and clothing
 * sets, rewrites each covered institution model's effects, and adds a marker effect whose name,
 * description and tooltip come from patches. The static Runtime class holds the shared state: the
 * Configured flag, the marker map and a set of active kinds cached for one frame. The Update loop
 * calls Reconcile every quarter second of real time. The postfixes on crit chance, production
 * factor, Resolve, break interval, glade event time and newcomer rates all read that cached set,
 * and every patch does nothing until Configure has succeeded.
 */
using BepInEx;
using BepInEx.Logging;
using Eremite;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Model.State;
using Eremite.Services;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Obmevik.ServiceOverhaul
{
    [BepInPlugin(Id, "Stronger Service Buildings", "1.0.1")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the BepInEx plugin GUID and as the Harmony instance id.
        /// </summary>
        public const string Id = "obmevik.serviceoverhaul";
        /// <summary>
        /// Static so that Runtime and the static patch classes can log through the plugin's logger.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Measured in Time.unscaledTime, so the refresh rate does not change when the game is
        /// paused or sped up.
        /// </summary>
        float nextRefresh;
        bool showStatus;

        void Awake()
        {
            Log = Logger;
            // PatchAll applies every class marked [HarmonyPatch] in this assembly.
            new Harmony(Id).PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo("Stronger Service Buildings 1.0.1 loaded. F9 shows staffing and bonus status.");
        }

        void Update()
        {
            // Keyboard.current is null when no keyboard is present, so the check comes before
            // reading the F9 key.
            if (Keyboard.current != null && Keyboard.current.f9Key.wasPressedThisFrame)
                showStatus = !showStatus;
            // Limits Reconcile to about four runs per real second, because it cycles workers on
            // every covered institution.
            if (Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + 0.25f;
            if (Runtime.Ready) Runtime.Reconcile();
        }

        void OnGUI()
        {
            if (!showStatus) return;
            // OnGUI can run several times in one frame; because Active caches per Time.frameCount,
            // those runs share one institution scan.
            string[] rows = Rules.Kinds.Select(k => k + ": " + (Runtime.Active(k) ? "ACTIVE" : "requires full staffing")).ToArray();
            GUI.Box(new Rect(16, 130, 460f, 365f), "Stronger Service Buildings — F9 to close");
            GUI.Label(new Rect(30f, 158f, 430f, 330f), string.Join("\n", rows) +
                $"\n\nAcademy: +{Runtime.AcademyBonus() * 100:0.##}% global crit\nMonastery: +{Runtime.MonasteryBonus()} Global Resolve\nOne bonus per type; normal and Hallowed copies share it.");
        }
    }

    static class Runtime
    {
        /// <summary>
        /// Maps each marker effect made by Configure to its kind name; the display, tooltip and
        /// persistence patches use membership in this map to recognise their own effects.
        /// </summary>
        internal static readonly Dictionary<EffectModel, string> Markers = new Dictionary<EffectModel, string>();
        /// <summary>
        /// Bath House effects taken out of the models, keyed by name, so that saves which still
        /// list them as active can be cleaned up in Reconcile.
        /// </summary>
        static readonly Dictionary<string, EffectModel> removedBathEffects = new Dictionary<string, EffectModel>();
        /// <summary>
        /// Models already rewritten; a repeated Configure skips them so their effects are not
        /// rewritten or given a marker twice.
        /// </summary>
        static readonly HashSet<InstitutionModel> configured = new HashSet<InstitutionModel>();
        internal static readonly HashSet<string> FoodNeeds = new HashSet<string>();
        internal static readonly HashSet<string> ComplexGoods = new HashSet<string>();
        internal static readonly HashSet<ResolveEffectModel> ClothingEffects = new HashSet<ResolveEffectModel>();
        internal static bool Configured;
        /// <summary>
        /// -1 never equals a real frame count, so Invalidate forces the next Active call to rescan.
        /// </summary>
        static int cachedFrame = -1;
        static readonly HashSet<string> active = new HashSet<string>();
        /// <summary>
        /// The game services instance on which saved Bath House effects were last cleaned; a
        /// different instance, such as after loading, runs the cleanup again.
        /// </summary>
        static IGameServices migratedGame;
        /// <summary>
        /// Null forces the Tavern hostility refresh on the first Reconcile for each game.
        /// </summary>
        static bool? previousTavern;

        internal static Settings Settings => MainController.Instance?.Settings;
        /// <summary>
        /// Null whenever no game is active, which makes Ready false.
        /// </summary>
        internal static IGameServices Game => GameController.IsGameActive ? GameController.Instance?.GameServices : null;
        internal static bool Ready => Game?.Loaded == true;

        internal static void Invalidate() { cachedFrame = -1; }

        internal static bool Active(string kind)
        {
            if (!Ready || !Configured) return false;
            // Scans every institution at most once per frame unless Invalidate has reset
            // cachedFrame.
            if (cachedFrame != Time.frameCount)
            {
                active.Clear();
                foreach (Institution institution in Game.BuildingsService.Institutions.Values)
                {
                    // Rules.Kind gives null for institutions this plugin does not cover, so those
                    // never mark a kind active.
                    string name = Rules.Kind(institution.model.Name);
                    if (name != null && Rules.FullyStaffed(institution.IsFinished(), institution.state.isSleeping, institution.CountWorkers(), institution.model.WorkplacesCount))
                        active.Add(name);
                }
                cachedFrame = Time.frameCount;
            }
            return active.Contains(kind);
        }

        /// <summary>
        /// Must finish without throwing for Configured to become true; ConfigurePatch restores the
        /// original models when it throws.
        /// </summary>
        internal static void Configure(Settings settings)
        {
            FoodNeeds.Clear(); ComplexGoods.Clear(); ClothingEffects.Clear();
            foreach (NeedModel need in settings.Needs)
            {
                GoodModel good = need.referenceGood;
                if (good != null && Rules.IsComplexFood(good.Name)) { FoodNeeds.Add(need.Name); ComplexGoods.Add(good.Name); }
                // A need counts as clothing by either of two names or by its category, and its
                // Resolve effect is collected.
                if (need.Name == "Clothes" || need.Name == "Boots" || need.category?.Name == "Clothing")
                    ClothingEffects.Add(need.effect);
            }
            foreach (GoodModel good in settings.Goods)
                if (Rules.IsComplexFood(good.Name)) ComplexGoods.Add(good.Name);
            foreach (ResolveEffectModel effect in settings.resolveEffects)
                if (effect.Name == "SE Storm Clothes - Resolve Status") ClothingEffects.Add(effect);
            // An empty food or clothing set means the content did not match, so the whole overhaul
            // is abandoned instead of running partly.
            if (FoodNeeds.Count == 0 || ClothingEffects.Count == 0)
                throw new InvalidOperationException("Need classification failed; check the game version.");

            // Every kind in Rules.Kinds needs at least one institution model, otherwise Configure
            // fails.
            foreach (string kind in Rules.Kinds)
                if (!settings.Institutions.Any(m => Rules.Kind(m.Name) == kind))
                    throw new InvalidOperationException("Missing institution: " + kind);
            // Several loaded sprites can share a name, so they are grouped and the first one is
            // kept to avoid duplicate dictionary keys.
            Dictionary<string, Sprite> sprites = Resources.FindObjectsOfTypeAll<Sprite>().GroupBy(sprite => sprite.name).ToDictionary(group => group.Key, group => group.First());
            var markersByKind = new Dictionary<string, EffectModel>();
            // Reverse lookup so that a second Configure run reuses existing markers instead of
            // creating new ones.
            foreach (KeyValuePair<EffectModel, string> marker in Markers) markersByKind[marker.Value] = marker.Key;
            foreach (InstitutionModel model in settings.Institutions)
            {
                string kind = Rules.Kind(model.Name);
                // HashSet.Add returns false for a model already rewritten, which skips it.
                if (kind == null || !configured.Add(model)) continue;
                var effects = model.activeEffects;
                Plugin.Log.LogInfo($"Model {model.Name}: {model.WorkplacesCount} workers; original effects: {string.Join(", ", effects.Select(e => e.Name))}");
                // Every original effect now needs all workplaces filled; with WorkplacesCount 3,
                // an effect that once needed 1 worker now needs 3.
                var rewritten = effects.Select(e => new InstitutionEffectModel { effect = e.effect, minWorkers = model.WorkplacesCount }).ToList();
                // ToArray takes a snapshot because the loop removes items from the list it
                // filters.
                if (kind == "Bath House")
                    foreach (InstitutionEffectModel removed in rewritten.Where(e => e.Name == "Institution Slower Leaving").ToArray())
                    {
                        removedBathEffects[removed.Name] = removed.effect;
                        rewritten.Remove(removed);
                    }
                // Only kinds that have a description get a marker effect.
                if (Rules.Description(kind) != null)
                {
                    EffectModel display;
                    if (!markersByKind.TryGetValue(kind, out display))
                    {
                        var composite = ScriptableObject.CreateInstance<CompositeEffectModel>();
                        composite.name = IdFor(kind);
                        composite.isPerk = false;
                        composite.SetIsPositive(true); composite.frameColorByPositive = true;
                        // Empty arrays instead of nulls for the composite's rewards, blockers and
                        // tags.
                        composite.rewards = new EffectModel[0]; composite.blockedBy = new EffectModel[0]; composite.usabilityTags = new ModelTag[0];
                        string iconName = Rules.EffectIconName(kind);
                        // If the named sprite is missing, the building's own icon is used and a
                        // warning is logged.
                        if (iconName != null && sprites.TryGetValue(iconName, out Sprite icon))
                        {
                            composite.overrideIcon = icon;
                            Plugin.Log.LogInfo($"Effect icon for {kind}: {iconName}");
                        }
                        else
                        {
                            composite.overrideIcon = model.icon;
                            Plugin.Log.LogWarning($"Effect icon {iconName} unavailable; using {model.Name}'s building icon.");
                        }
                        // Label and rarity come from the model's last original effect; a model
                        // with no effects gets a null label and Common rarity.
                        composite.label = effects.LastOrDefault()?.effect.label;
                        composite.rarity = effects.LastOrDefault()?.effect.rarity ?? EffectRarity.Common;
                        composite.forceHideOnHUD = true;
                        display = composite;
                        Markers[display] = kind;
                        markersByKind[kind] = display;
                    }
                    // The marker is attached like a real effect at full staffing;
                    // DisplayEffectPersistencePatch keeps Apply and Remove from ever running for
                    // it.
                    rewritten.Add(new InstitutionEffectModel { effect = display, minWorkers = model.WorkplacesCount });
                }
                model.activeEffects = rewritten.ToArray();
            }
            Plugin.Log.LogInfo($"Configured {configured.Count} service models, {FoodNeeds.Count} food needs, {ComplexGoods.Count} complex foods, {ClothingEffects.Count} clothing Resolve effects.");
            Configured = true;
        }
        /// <summary>
        /// For example, "Bath House" becomes "obmevik.serviceoverhaul.display.BathHouse".
        /// </summary>
        static string IdFor(string kind) => "obmevik.serviceoverhaul.display." + kind.Replace(" ", "");

        /// <summary>
        /// Gives the footnote text for a marker's tooltip, or null for kinds without progress text
        /// or before the game is ready.
        /// </summary>
        internal static string TooltipProgress(string kind)
        {
            if (!Ready || !Configured) return null;
            if (kind == "Monastery") return Rules.MonasteryProgress(Game.StateService.Stats.cystsBurned);
            if (kind == "Academy")
            {
                CountCompletedEvents(out int dangerous, out int forbidden);
                // With 2 Dangerous and 1 Forbidden events the text reads "+11%" (3·2 + 5·1).
                return $"Expected gain: +{3 * dangerous + 5 * forbidden}%. Events: {dangerous}/{forbidden}.";
            }
            if (kind == "Feast Hall" || kind == "Tea Doctor")
            {
                int well = 0, hearty = 0;
                foreach (var members in Game.VillagersService.Races.Values)
                    foreach (Villager villager in members)
                    {
                        // Only tiers 1 and 2 are counted; villagers with any other tier are left
                        // out.
                        int tier = Rules.FoodTier(FoodCount(villager));
                        if (tier == 1) well++; else if (tier == 2) hearty++;
                    }
                return $"Villagers (2 / 3+ foods): {well} / {hearty}.";
            }
            return null;
        }

        /// <summary>
        /// Counts only resolved glade events, split by danger level; other danger levels are
        /// ignored.
        /// </summary>
        static void CountCompletedEvents(out int dangerous, out int forbidden)
        {
            dangerous = 0; forbidden = 0;
            foreach (RelicResolvedState state in Game.StateService.Stats.relicsResolved)
            {
                if (!state.isGladeEvent) continue;
                var relic = Settings.GetRelic(state.model);
                if (relic.dangerLevel == DangerLevel.Dangerous) dangerous++;
                else if (relic.dangerLevel == DangerLevel.Forbidden) forbidden++;
            }
        }

        /// <summary>
        /// A null villager, state or fulfilled-needs list counts as 0; otherwise it counts the
        /// fulfilled needs that are in FoodNeeds.
        /// </summary>
        internal static int FoodCount(Villager v) => v?.state?.needsfulfilled == null ? 0 : v.state.needsfulfilled.Count(FoodNeeds.Contains);
        internal static float AcademyBonus() { if (!Active("Academy")) return 0; CountCompletedEvents(out int d, out int f); return Rules.AcademyCrit(d, f); }
        internal static int MonasteryBonus() => Active("Monastery") ? Rules.MonasteryResolve(Game.StateService.Stats.cystsBurned) : 0;
        /// <summary>
        /// Gives 3 Resolve per food tier, so tier 2 gives 6.
        /// </summary>
        internal static int PersonalResolve(Villager v) => Active("Feast Hall") ? 3 * Rules.FoodTier(FoodCount(v)) : 0;
        internal static float RaceResolve(string race)
        {
            if (!Ready || !Game.VillagersService.Races.TryGetValue(race, out var members) || members.Count == 0) return 0;
            // Adds the Monastery bonus to the race's average personal Resolve; two villagers at
            // tiers 0 and 2 average 3.
            return MonasteryBonus() + (float)members.Average(v => PersonalResolve(v));
        }
        internal static float YieldBonus(Building building, string goodName)
        {
            if (building == null || !Ready) return 0;
            float bonus = 0; bool camp = building is Camp;
            // With Forum active, camps gain 1 and other buildings gain 0.5 only for goods that can
            // be burned.
            if (Active("Forum")) bonus += camp ? 1f : (Settings.GetGood(goodName).canBeBurned ? .5f : 0);
            if (Active("Feast Hall") && ComplexGoods.Contains(goodName)) bonus += .5f;
            // With Market active, farms and the two named workshops gain 1.
            if (Active("Market") && (building.BuildingModel is FarmModel || building.ModelName == "Greenhouse Workshop" || building.ModelName == "Clay Pit Workshop")) bonus += 1;
            return bonus;
        }

        /// <summary>
        /// Runs from Plugin.Update; it needs Configured, and Ready is checked by the caller.
        /// </summary>
        internal static void Reconcile()
        {
            if (!Configured) return;
            Invalidate();
            IGameServices game = Game;
            // The saved Bath House cleanup and the Tavern reset run once for each new game
            // services instance.
            if (!ReferenceEquals(migratedGame, game))
            {
                foreach (KeyValuePair<string, EffectModel> old in removedBathEffects)
                {
                    if (game.StateService.BuildingsEffects.activeInstitutionsEffects.Contains(old.Key))
                    {
                        old.Value.Remove(EffectContextType.Institution, "Bath House", 0);
                        game.StateService.BuildingsEffects.activeInstitutionsEffects.Remove(old.Key);
                        Plugin.Log.LogInfo("Removed saved Bath House effect: " + old.Key);
                    }
                }
                migratedGame = game;
                previousTavern = null;
            }
            // Each covered institution goes through WorkerLeft and then WorkerJoined, so its
            // effects are processed again under the patched staffing rule; both calls also clear
            // the cache through StaffingInvalidationPatch.
            foreach (Institution institution in game.BuildingsService.Institutions.Values)
                if (Rules.Kind(institution.model.Name) != null)
                {
                    game.InstitutionsService.WorkerLeft(institution);
                    game.InstitutionsService.WorkerJoined(institution);
                }
            bool tavern = Active("Tavern");
            // The Tavern hostility source is set again to its own current amount only when the
            // Tavern's active state changes.
            if (previousTavern != tavern)
            {
                IHostilityService hostility = game.HostilityService;
                hostility.SetSource(HostilitySource.Tavern, hostility.GetSourceAmount(HostilitySource.Tavern));
                previousTavern = tavern;
            }
        }
    }

    /// <summary>
    /// Runs after Settings.SetUpContent at the lowest priority, so other postfixes on it run first.
    /// </summary>
    [HarmonyPatch(typeof(Settings), "SetUpContent")]
    static class ConfigurePatch
    {
        [HarmonyPostfix, HarmonyPriority(Priority.Last)]
        static void Postfix(Settings __instance)
        {
            // Keeps the original effect arrays before Configure replaces them, so a failure can
            // put them back.
            var original = __instance.Institutions.ToDictionary(m => m, m => m.activeEffects);
            try { Runtime.Configure(__instance); }
            catch (Exception error)
            {
                Runtime.Configured = false;
                foreach (var old in original) old.Key.activeEffects = old.Value;
                Plugin.Log.LogError("Service overhaul disabled; original service models restored. " + error);
            }
        }
    }

    /// <summary>
    /// For covered institutions the game's activation check is replaced by the full-staffing rule,
    /// and the original method is skipped; other institutions use the game's logic.
    /// </summary>
    [HarmonyPatch(typeof(InstitutionsService), nameof(InstitutionsService.ShouldBeActiveFor))]
    static class StaffingPatch
    {
        static bool Prefix(Institution institution, ref bool __result)
        {
            if (!Runtime.Configured || Rules.Kind(institution.model.Name) == null) return true;
            __result = Rules.FullyStaffed(institution.IsFinished(), institution.state.isSleeping, institution.CountWorkers(), institution.model.WorkplacesCount);
            return false;
        }
    }

    [HarmonyPatch]
    static class DisplayEffectPersistencePatch
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(InstitutionsService), "Apply");
            yield return AccessTools.Method(typeof(InstitutionsService), "Remove");
        }

        /// <summary>
        /// Returning false skips Apply and Remove for marker effects, so markers stay display-only
        /// and never take effect.
        /// </summary>
        static bool Prefix(InstitutionEffectModel effect) => !Runtime.Markers.ContainsKey(effect.effect);
    }

    /// <summary>
    /// Gives markers their name from Rules.EffectName; any other effect uses the game's getter.
    /// </summary>
    [HarmonyPatch(typeof(EffectModel), "get_DisplayName")]
    static class DisplayNamePatch
    {
        static bool Prefix(EffectModel __instance, ref string __result)
        {
            if (!Runtime.Markers.TryGetValue(__instance, out string kind)) return true;
            __result = Rules.EffectName(kind);
            return false;
        }
    }

    /// <summary>
    /// Marker tooltips show live progress from Runtime.TooltipProgress instead of the game's
    /// footnote.
    /// </summary>
    [HarmonyPatch(typeof(CompositeEffectModel), "GetTooltipFootnote")]
    static class TooltipProgressPatch
    {
        static bool Prefix(CompositeEffectModel __instance, ref string __result)
        {
            if (!Runtime.Markers.TryGetValue(__instance, out string kind)) return true;
            __result = Runtime.TooltipProgress(kind);
            return false;
        }
    }

    /// <summary>
    /// Marker descriptions come from Rules.Description.
    /// </summary>
    [HarmonyPatch(typeof(EffectModel), "get_Description")]
    static class DescriptionPatch
    {
        static bool Prefix(EffectModel __instance, ref string __result)
        {
            if (!Runtime.Markers.TryGetValue(__instance, out string kind)) return true;
            __result = Rules.Description(kind);
            return false;
        }
    }

    [HarmonyPatch]
    static class StaffingInvalidationPatch
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(InstitutionsService), nameof(InstitutionsService.WorkerJoined));
            yield return AccessTools.Method(typeof(InstitutionsService), nameof(InstitutionsService.WorkerLeft));
        }

        /// <summary>
        /// Clears the per-frame cache before any staffing change, so Active rescans on its next
        /// call.
        /// </summary>
        static void Prefix() => Runtime.Invalidate();
    }

    [HarmonyPatch(typeof(Villager), nameof(Villager.GetNeedsInterval))]
    static class BreakIntervalPatch
    {
        /// <summary>
        /// Scales the needs interval by one plus the bonus; a bonus of 0.2 turns 100 into 120.
        /// </summary>
        static void Postfix(Villager __instance, ref float __result) => __result *= 1 + Rules.IntervalBonus(Runtime.Active("Bath House"), Runtime.Active("Feast Hall"), Runtime.FoodCount(__instance));
    }
    [HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator.GetExtraProductionChance))]
    static class CritPatch
    {
        static void Postfix(Eremite.Characters.Actor actor, ref float __result)
        {
            // Actors that cannot crit on production keep the game's chance unchanged.
            if (actor == null || !actor.CanCritProduction) return;
            __result += Runtime.AcademyBonus();
            // Tea Doctor adds 0.15 per food tier, so a tier 2 villager gains 0.30.
            if (actor is Villager v && Runtime.Active("Tea Doctor")) __result += .15f * Rules.FoodTier(Runtime.FoodCount(v));
        }
    }
    [HarmonyPatch]
    static class ProductionContextPatch
    {
        /// <summary>
        /// ThreadStatic gives each thread its own value, so production calculations on different
        /// threads do not mix output goods.
        /// </summary>
        [ThreadStatic] internal static string OutputGood;
        static IEnumerable<MethodBase> TargetMethods()
        {
            // Patches every overload of GetResult declared on ProductionCalculator.
            return AccessTools.GetDeclaredMethods(typeof(ProductionCalculator)).Where(m => m.Name == nameof(ProductionCalculator.GetResult));
        }
        /// <summary>
        /// __state saves the outer value so that nested GetResult calls restore it; the Finalizer
        /// runs even when the method throws.
        /// </summary>
        static void Prefix(Eremite.Model.Good baseProduction, out string __state) { __state = OutputGood; OutputGood = baseProduction.name; }
        static void Finalizer(string __state) { OutputGood = __state; }
    }
    [HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator.GetProductionFactor))]
    static class YieldPatch
    {
        static void Postfix(Building building, RecipeModel recipe, ref float __result)
        {
            // Outside GetResult, the recipe's produced good is used instead; with no good known,
            // no bonus is added.
            string output = ProductionContextPatch.OutputGood ?? recipe?.GetProducedGood();
            if (output != null) __result += Runtime.YieldBonus(building, output);
        }
    }
    /// <summary>
    /// RaceResolve adds 0 when the game is not ready or the race has no villagers.
    /// </summary>
    [HarmonyPatch(typeof(ResolveService), nameof(ResolveService.GetResolveFor))]
    static class ResolvePatch
    {
        /// <summary>
        /// Adds the Monastery bonus and the race's average Feast Hall Resolve.
        /// </summary>
        static void Postfix(string race, ref float __result) => __result += Runtime.RaceResolve(race);
    }
    [HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetRelicWorkingTime))]
    static class EventSpeedPatch
    {
        /// <summary>
        /// With Academy active, glade event work takes 1/1.4 of the time, so 70 seconds becomes 50.
        /// </summary>
        static void Postfix(Relic relic, ref float __result) { if (relic.model.isGladeEvent && Runtime.Active("Academy")) __result /= 1.4f; }
    }
    [HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetNewcomersIntervalRate))]
    static class NewcomerSpeedPatch
    {
        /// <summary>
        /// Multiplies the newcomer interval rate by 1.5 while the Tavern is active.
        /// </summary>
        static void Postfix(ref float __result) { if (Runtime.Active("Tavern")) __result *= 1.5f; }
    }
    [HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetNewcomersGoodsRate))]
    static class NewcomerGoodsPatch
    {
        /// <summary>
        /// Doubles the newcomer goods rate while the Tavern is active.
        /// </summary>
        static void Postfix(ref float __result) { if (Runtime.Active("Tavern")) __result *= 2f; }
    }
}
