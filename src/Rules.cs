/*
 * Keeps the plug-in's figures and texts as pure functions of plain names, flags and counts, so
 * they can be checked without a running game. Kind maps a model name to one of the eight service
 * kinds and FullyStaffed decides whether a building counts. The remaining members turn counts read
 * from game state into bonuses, marker names, descriptions and icon names.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obmevik.ServiceOverhaul
{
    static class Rules
    {
        /// <summary>
        /// Kind returns the first entry that matches, so a kind missing from this list never gets a
        /// marker, description or bonus.
        /// </summary>
        internal static readonly string[] Kinds = { "Bath House", "Feast Hall", "Tea Doctor", "Academy", "Monastery", "Forum", "Market", "Tavern" };
        static readonly string[] complexFoods = { "Biscuits", "Jerky", "Pickled Goods", "Pie", "Porridge", "Skewers", "Paste", "Pierogi" };
        static readonly Dictionary<string, string> descriptions = new Dictionary<string, string>
        {
            ["Bath House"] = "While fully staffed: villagers work 25% longer between breaks.",
            ["Feast Hall"] = "While fully staffed: villagers with 2 / 3+ complex foods work 25% / 50% longer between breaks and get +3 / +6 Resolve; complex foods yield +0.5.",
            ["Tea Doctor"] = "While fully staffed: villagers with 2 / 3+ complex foods get +15% / +30% production crit chance.",
            ["Academy"] = "While fully staffed: +3% global crit chance per completed Dangerous glade event and +5% per Forbidden one; glade events are worked 40% faster.",
            ["Monastery"] = "While fully staffed: +1 global Resolve per 10 cysts burned.",
            ["Forum"] = "While fully staffed: camps yield +1, and goods that can be burned yield +0.5 elsewhere.",
            ["Market"] = "While fully staffed: farms and the Greenhouse and Clay Pit workshops yield +1.",
            ["Tavern"] = "While fully staffed: newcomers arrive 50% more often and bring twice the goods.",
        };

        /// <summary>
        /// 'Hallowed Tavern' gives 'Tavern', while a name that matches no kind, such as Shrine,
        /// gives null.
        /// </summary>
        internal static string Kind(string modelName) => Kinds.FirstOrDefault(kind => modelName == kind || modelName == "Hallowed " + kind);
        /// <summary>
        /// Workers above the workplace count still count as fully staffed.
        /// </summary>
        internal static bool FullyStaffed(bool finished, bool sleeping, int workers, int workplaces) => finished && !sleeping && workers >= workplaces;
        internal static bool IsComplexFood(string goodName) => complexFoods.Contains(goodName);
        /// <summary>
        /// 0 or 1 foods give tier 0, 2 foods give tier 1, and 3 or more give tier 2.
        /// </summary>
        internal static int FoodTier(int foods) => foods < 2 ? 0 : foods == 2 ? 1 : 2;
        internal static float AcademyCrit(int dangerous, int forbidden) => .03f * dangerous + .05f * forbidden;
        internal static int MonasteryResolve(int cystsBurned) => cystsBurned / 10;
        /// <summary>
        /// With 23 cysts this reads +2 Resolve with the next point in 7, and an exact multiple such
        /// as 20 reads next in 10, not 0.
        /// </summary>
        internal static string MonasteryProgress(int cystsBurned) => $"Expected gain: +{MonasteryResolve(cystsBurned)} Resolve. Next point in {10 - cystsBurned % 10} cysts.";
        /// <summary>
        /// Bath House plus a Feast Hall tier of 2 gives 0.25 + 0.5 = 0.75.
        /// </summary>
        internal static float IntervalBonus(bool bathHouse, bool feastHall, int foods) => (bathHouse ? .25f : 0) + (feastHall ? .25f * FoodTier(foods) : 0);
        internal static string EffectName(string kind) => "Fully Staffed " + kind;
        /// <summary>
        /// An unknown kind gives null.
        /// </summary>
        internal static string Description(string kind) => descriptions.GetValueOrDefault(kind);
        /// <summary>
        /// 'Bath House' gives 'Icon_Service_BathHouse'.
        /// </summary>
        internal static string EffectIconName(string kind) => "Icon_Service_" + kind.Replace(" ", "");
    }
}
