/*
 * Checks that start-up fills the MarySueDefOf fields and that Harmony holds one prefix on
 * Thing.TakeDamage and one postfix on PawnDiedOrDownedThoughtsUtility.GetThoughts.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace MarySue.Tests;

public class StartupTests
{
    [Fact]
    public void Startup_FillsTheDefOfsAndAppliesEachPatchOnce()
    {
        Host.NewMap();

        Assert.Equal("Fairy", MarySueDefOf.Fairy.defName);
        Assert.Equal("MarySue_DeathHappyThought", MarySueDefOf.MarySue_DeathHappyThought.defName);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Thing), nameof(Thing.TakeDamage))).Prefixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(PawnDiedOrDownedThoughtsUtility), "GetThoughts")).Postfixes);
    }
}
