// Stand-in for the game's own code (the Eremite namespaces): only the models, state and services
// the plug-in reads or patches, each doing the game's plain part. The host (example/) fills them.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters;
using Eremite.Characters.Villagers;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Model.State;
using Eremite.Services;
using UnityEngine;

namespace Eremite.Model
{
    public class NamedModel : ScriptableObject { public string Name => name; }
    public class GoodModel : NamedModel { public bool canBeBurned; }
    public class NeedModel : NamedModel { public GoodModel referenceGood; public NamedModel category; public ResolveEffectModel effect; }
    public class ModelTag { }
    public struct Good { public string name; public float amount; }
    public class RecipeModel { public string producedGood; public string GetProducedGood() => producedGood; }
    public enum DangerLevel { None, Dangerous, Forbidden }
    public enum EffectRarity { Common }

    public class Settings
    {
        public NeedModel[] Needs;
        public GoodModel[] Goods;
        public ResolveEffectModel[] resolveEffects;
        public InstitutionModel[] Institutions;
        public RelicModel[] Relics;
        Dictionary<string, GoodModel> goods;
        Dictionary<string, RelicModel> relics;

        public void SetUpContent()
        {
            goods = Goods.ToDictionary(good => good.Name);
            relics = Relics.ToDictionary(relic => relic.Name);
        }
        public GoodModel GetGood(string name) => goods[name];
        public RelicModel GetRelic(string name) => relics[name];
    }
}

namespace Eremite.Model.Effects
{
    public enum EffectContextType { Institution }

    public class EffectModel : NamedModel
    {
        public string label;
        public EffectRarity rarity;
        public string DisplayName => Name;
        public string Description => "";
        /// <summary>
        /// Applying or removing an effect does nothing in this stub, so the name lists alone show
        /// what is active, whereas in the game these calls change game state.
        /// </summary>
        public void Apply(EffectContextType context, string contextModel, int contextId) { }
        public void Remove(EffectContextType context, string contextModel, int contextId) { }
    }

    public class CompositeEffectModel : EffectModel
    {
        public bool isPerk, frameColorByPositive, forceHideOnHUD;
        public EffectModel[] rewards, blockedBy;
        public ModelTag[] usabilityTags;
        public Sprite overrideIcon;
        public void SetIsPositive(bool positive) { }
        public string GetTooltipFootnote() => null;
    }

    public class ResolveEffectModel : NamedModel { }

    public class InstitutionEffectModel
    {
        public EffectModel effect;
        public int minWorkers;
        public string Name => effect.Name;
    }
}

namespace Eremite.Model.State
{
    public class VillagerState { public readonly List<string> needsfulfilled = new List<string>(); }
    public class InstitutionState { public bool isSleeping; public readonly HashSet<string> appliedEffects = new HashSet<string>(); }
    public class RelicResolvedState { public string model; public bool isGladeEvent; }
    public class GameStats { public int cystsBurned; public readonly List<RelicResolvedState> relicsResolved = new List<RelicResolvedState>(); }
    public class BuildingsEffectsState { public readonly List<string> activeInstitutionsEffects = new List<string>(); }
}

namespace Eremite.Buildings
{
    public class BuildingModel : NamedModel { public Sprite icon; }
    public class FarmModel : BuildingModel { }
    public class InstitutionModel : BuildingModel { public int WorkplacesCount; public InstitutionEffectModel[] activeEffects; }
    public class RelicModel : BuildingModel { public bool isGladeEvent; public DangerLevel dangerLevel; }

    public class Building
    {
        public BuildingModel BuildingModel;
        public string ModelName => BuildingModel.Name;
    }
    public class Camp : Building { }
    public class Relic : Building { public RelicModel model => (RelicModel)BuildingModel; }

    public class Institution : Building
    {
        public int id, workers;
        public bool finished;
        public readonly InstitutionState state = new InstitutionState();
        public InstitutionModel model => (InstitutionModel)BuildingModel;
        public bool IsFinished() => finished;
        public int CountWorkers() => workers;
    }
}

namespace Eremite.Characters
{
    public class Actor { public bool CanCritProduction; }
}

namespace Eremite.Characters.Villagers
{
    public class Villager : Actor
    {
        public readonly VillagerState state = new VillagerState();
        /// <summary>
        /// Fixed at 60 s in this stub whatever the villager, whereas in the game the break interval
        /// varies with the villager and active effects.
        /// </summary>
        public float GetNeedsInterval() => 60f;
    }
}

namespace Eremite.Controller
{
    public class MainController
    {
        public static MainController Instance;
        public Settings Settings;
    }

    public class GameController
    {
        public static GameController Instance;
        public static bool IsGameActive => Instance != null;
        public IGameServices GameServices;
    }
}

namespace Eremite.Services
{
    public interface IGameServices
    {
        bool Loaded { get; }
        BuildingsService BuildingsService { get; }
        StateService StateService { get; }
        VillagersService VillagersService { get; }
        InstitutionsService InstitutionsService { get; }
        IHostilityService HostilityService { get; }
        EffectsService EffectsService { get; }
        ResolveService ResolveService { get; }
    }

    public class GameServices : IGameServices
    {
        public bool Loaded { get; set; }
        public BuildingsService BuildingsService { get; } = new BuildingsService();
        public StateService StateService { get; } = new StateService();
        public VillagersService VillagersService { get; } = new VillagersService();
        public InstitutionsService InstitutionsService { get; }
        public IHostilityService HostilityService { get; } = new HostilityService();
        public EffectsService EffectsService { get; } = new EffectsService();
        public ResolveService ResolveService { get; } = new ResolveService();
        public GameServices() { InstitutionsService = new InstitutionsService(StateService); }
    }

    public class BuildingsService { public readonly Dictionary<int, Institution> Institutions = new Dictionary<int, Institution>(); }
    public class VillagersService { public readonly Dictionary<string, List<Villager>> Races = new Dictionary<string, List<Villager>>(); }

    public class StateService
    {
        public readonly GameStats Stats = new GameStats();
        public readonly BuildingsEffectsState BuildingsEffects = new BuildingsEffectsState();
    }

    public class InstitutionsService
    {
        readonly StateService state;
        public InstitutionsService(StateService state) { this.state = state; }

        public bool ShouldBeActiveFor(Institution institution) => institution.IsFinished() && !institution.state.isSleeping && institution.CountWorkers() > 0;
        public void WorkerJoined(Institution institution) => Check(institution);
        public void WorkerLeft(Institution institution) => Check(institution);

        void Check(Institution institution)
        {
            bool active = ShouldBeActiveFor(institution);
            foreach (InstitutionEffectModel effect in institution.model.activeEffects)
                if (active && institution.CountWorkers() >= effect.minWorkers) Apply(effect, institution);
                else Remove(effect, institution);
        }

        void Apply(InstitutionEffectModel effect, Institution institution)
        {
            if (!institution.state.appliedEffects.Add(effect.Name)) return;
            state.BuildingsEffects.activeInstitutionsEffects.Add(effect.Name);
            effect.effect.Apply(EffectContextType.Institution, institution.ModelName, institution.id);
        }

        void Remove(InstitutionEffectModel effect, Institution institution)
        {
            if (!institution.state.appliedEffects.Remove(effect.Name)) return;
            state.BuildingsEffects.activeInstitutionsEffects.Remove(effect.Name);
            effect.effect.Remove(EffectContextType.Institution, institution.ModelName, institution.id);
        }
    }

    public class EffectsService
    {
        /// <summary>
        /// The relic time and both newcomer rates are fixed in this stub, whereas the game's values
        /// depend on active effects.
        /// </summary>
        public float GetRelicWorkingTime(Relic relic) => 100f;
        public float GetNewcomersIntervalRate() => 1f;
        public float GetNewcomersGoodsRate() => 1f;
    }

    public class ResolveService
    {
        /// <summary>
        /// Every race gets 10 in this stub, whereas in the game Resolve varies with needs and
        /// effects.
        /// </summary>
        public float GetResolveFor(string race) => 10f;
    }

    public enum HostilitySource { Tavern }

    public interface IHostilityService
    {
        void SetSource(HostilitySource source, int amount);
        int GetSourceAmount(HostilitySource source);
    }

    public class HostilityService : IHostilityService
    {
        readonly Dictionary<HostilitySource, int> amounts = new Dictionary<HostilitySource, int>();
        public void SetSource(HostilitySource source, int amount) => amounts[source] = amount;
        public int GetSourceAmount(HostilitySource source) => amounts.GetValueOrDefault(source);
    }

    public static class ProductionCalculator
    {
        /// <summary>
        /// The crit chance and production factor are fixed in this stub, whereas the game's
        /// calculator weighs the building, the actor and active effects.
        /// </summary>
        public static float GetExtraProductionChance(Actor actor) => .05f;
        public static float GetProductionFactor(Building building, RecipeModel recipe) => 1f;
        public static float GetResult(Building building, Good baseProduction) => baseProduction.amount * GetProductionFactor(building, null);
    }
}
