/*
 * Postfixes RimWorld's death and downed thought generation. When a humanlike pawn of the Fairy
 * xenotype dies, a MarySue_DeathHappyThought about her is queued for all colonists. Downed events
 * and other xenotypes are left untouched. A startup static constructor applies this patch alone, so
 * that it runs once per death beside the other startup class's patch.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace MarySue
{
    [HarmonyPatch(typeof(PawnDiedOrDownedThoughtsUtility), "GetThoughts")]
    public static class Patch_GetThoughts
    {
        [HarmonyPostfix]
        public static void AddHappyThoughtForFairyDeath(Pawn victim, DamageInfo? dinfo, PawnDiedOrDownedThoughtsKind thoughtsKind, List<IndividualThoughtToAdd> outIndividualThoughts, List<ThoughtToAddToAll> outAllColonistsThoughts)
        {
            if (thoughtsKind != PawnDiedOrDownedThoughtsKind.Died) return;

            if (!victim.RaceProps.Humanlike) return;

            if (victim.genes?.Xenotype != MarySueDefOf.Fairy) return;

            // A DefOf field stays null when its def is absent. ErrorOnce with a fixed key keeps
            // repeated deaths from flooding the log.
            if (MarySueDefOf.MarySue_DeathHappyThought == null)
            {
                Log.ErrorOnce("MarySue_DeathHappyThought not found", 1193048);
                return;
            }

            outAllColonistsThoughts.Add(new ThoughtToAddToAll(MarySueDefOf.MarySue_DeathHappyThought, victim));
        }
    }

    [StaticConstructorOnStartup]
    public class ModInitializer
    {
        static ModInitializer()
        {
            var harmony = new Harmony("MarySueRace.DeathPatch");
            harmony.CreateClassProcessor(typeof(Patch_GetThoughts)).Patch();
        }
    }
}
