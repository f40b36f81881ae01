/*
 * Tests Gene_Fairy's periodic check. After checkInterval ticks a fairy carries one hediff of the
 * extension's def. Once her hediffs are cleared, two more intervals give it back exactly once.
 * When no hediffDef is set, the check only logs, at most once per interval.
 */
using RimWorld;
using Verse;

namespace MarySue.Tests;

public class GeneTests
{
    [Fact]
    public void FairyGene_AddsItsHediffAndGivesItBackOnceWhenRemoved()
    {
        Host.NewMap();
        var fairy = Host.Spawn("MarySue_Colonist", 5, 5, MarySueDefOf.Fairy);
        var extension = Assert.Single(fairy.genes.GenesListForReading).def.GetModExtension<GeneExtension_Fairy>();

        Host.Tick(extension.checkInterval);
        Assert.Single(fairy.health.hediffSet.hediffs, h => h.def == extension.hediffDef);

        fairy.health.RemoveAllHediffs();
        // Two intervals give the check two chances; Assert.Single shows the second added no
        // duplicate.
        Host.Tick(extension.checkInterval * 2);
        Assert.Single(fairy.health.hediffSet.hediffs, h => h.def == extension.hediffDef);
    }

    [Fact]
    public void GeneWithoutHediffDef_LogsOncePerIntervalNotEveryTick()
    {
        Host.NewMap();
        var pawn = Host.Spawn("Colonist", 5, 5);
        var extension = new GeneExtension_Fairy { checkInterval = 100 };
        pawn.genes.AddGene(new GeneDef { defName = "TestGene", geneClass = typeof(Gene_Fairy), modExtensions = new() { extension } }, true);
        int before = Host.LogCount("需要指定hediff");

        Host.Tick(250);

        // Three messages in 250 ticks, rather than 250, show the log fires per interval and not
        // per tick.
        Assert.Equal(3, Host.LogCount("需要指定hediff") - before);
        Assert.Empty(pawn.health.hediffSet.hediffs);
    }
}
