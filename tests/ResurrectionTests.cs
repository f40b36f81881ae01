/*
 * Tests a fairy's death and return. Her death leaves a Thing_MarySueCorpse marker within one cell
 * instead of a corpse. After 7500 ticks, shown as 3.0 hours, the marker gives way to her pawn at
 * its cell, in the player's faction. Her name, gender, ages, genes and apparel quality are kept,
 * while some skills are reset and the Cut is gone. The countdown survives a save and reload. A
 * fairy killed while unspawned logs an error and leaves neither corpse nor marker. Fairy() sets
 * every skill to 10 and adds a Cut, so Snapshot can show what the return changes.
 */
using RimWorld;
using Verse;

namespace MarySue.Tests;

public class ResurrectionTests
{
    private static Pawn Fairy()
    {
        var fairy = Host.Spawn("MarySue_Colonist", 10, 10, MarySueDefOf.Fairy);
        Host.Tick(1);
        fairy.health.AddHediff(HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed("Cut"), fairy));
        fairy.skills.skills.ForEach(skill => skill.Level = 10);
        fairy.apparel.WornApparel[0].TryGetComp<CompQuality>().SetQuality(QualityCategory.Masterwork, ArtGenerationContext.Colony);
        return fairy;
    }

    /// <summary>
    /// A single string of every trait that is compared, so one Assert.Equal reports any difference.
    /// </summary>
    private static string Snapshot(Pawn p) => $"{p.Name} {p.gender} {p.ageTracker.AgeBiologicalTicks} {p.ageTracker.AgeChronologicalTicks} {p.Faction.def} {p.genes.Xenotype} "
        + string.Join(",", p.genes.GenesListForReading.Select(g => g.def)) + " " + string.Join(",", p.skills.skills.Select(s => $"{s.def}{s.Level}"))
        + " " + string.Join(",", p.apparel.WornApparel.Select(a => $"{a.def}{a.Stuff}{a.TryGetComp<CompQuality>().Quality}"))
        + " " + string.Join(",", p.health.hediffSet.hediffs.Select(h => h.def));

    private static void AssertBack(Pawn dead, IntVec3 markerCell)
    {
        var map = Find.CurrentMap;
        Assert.Empty(map.things.OfType<Thing_MarySueCorpse>());
        var back = Assert.Single(map.things.OfType<Pawn>());
        Assert.Equal(markerCell, back.Position);
        Assert.Same(Faction.OfPlayer, back.Faction);
        // After return, Shooting 2, Melee 14, Mining 18, Animals 18 and Artistic 14 are expected,
        // with the Cut gone; everything else must match the dead pawn.
        var expected = Snapshot(dead).Replace("Shooting10", "Shooting2").Replace("Melee10", "Melee14").Replace("Mining10", "Mining18")
            .Replace("Animals10", "Animals18").Replace("Artistic10", "Artistic14").Replace(",Cut", "");
        Assert.Equal(expected, Snapshot(back));
    }

    [Fact]
    public void FairyDeath_LeavesACountingMarkerThatResurrectsHer()
    {
        var map = Host.NewMap();
        var fairy = Fairy();
        int messages = Host.LogCount("复苏，她重新加入了殖民地");

        fairy.Kill(null);

        Assert.Empty(map.things.OfType<Corpse>());
        var marker = Assert.Single(map.things.OfType<Thing_MarySueCorpse>());
        // The marker must sit in the 3x3 block around the death cell (10,10).
        Assert.True(Math.Abs(marker.Position.x - 10) <= 1 && Math.Abs(marker.Position.z - 10) <= 1);
        // At 2500 ticks an hour, 7500 ticks read as 3.0 hours.
        Assert.Equal("自动复活倒计时: 3.0 hours", marker.GetInspectString());
        Host.Tick(7500);
        AssertBack(fairy, marker.Position);
        Assert.Equal(1, Host.LogCount("复苏，她重新加入了殖民地") - messages);
    }

    [Fact]
    public void MarkerSavedAndLoadedMidCountdown_StillResurrectsHer()
    {
        var map = Host.NewMap();
        var fairy = Fairy();
        fairy.Kill(null);
        Host.Tick(100);
        var path = Path.GetTempFileName();

        Scribe.SaveMap(map, path);
        Scribe.LoadMap(map, path);
        var marker = Assert.Single(map.things.OfType<Thing_MarySueCorpse>());
        // 100 ticks before the save plus 7399 after is one short of 7500, so the marker must still
        // stand; the next tick finishes the countdown.
        Host.Tick(7399);
        Assert.Contains(marker, map.things);
        Host.Tick(1);

        AssertBack(fairy, marker.Position);
    }

    [Fact]
    public void DeathWithoutCorpse_LogsTheError()
    {
        var map = Host.NewMap();
        var fairy = Fairy();
        fairy.DeSpawn();
        int errors = Host.LogCount("corpse didn`t have map");

        fairy.Kill(null);

        // Exactly one new error line, as the death happens off the map.
        Assert.Equal(1, Host.LogCount("corpse didn`t have map") - errors);
        Assert.Null(fairy.Corpse);
        Assert.Empty(map.things.OfType<Thing_MarySueCorpse>());
    }
}
