/*
 * Tests the thought that follows a fairy's death. Each other colonist gets exactly one
 * MarySue_DeathHappyThought memory naming her. A plain colonist's death, a downed fairy and a
 * fairy with a non-humanlike race give nobody anything. With the DefOf field set to null, two
 * fairy deaths add nothing and log the missing def only once.
 */
using RimWorld;
using Verse;

namespace MarySue.Tests;

public class DeathThoughtTests
{
    [Fact]
    public void FairyDeath_GivesEveryOtherColonistTheThought()
    {
        Host.NewMap();
        var colonists = new[] { Host.Spawn("Colonist", 7, 5), Host.Spawn("Colonist", 9, 5) };
        var fairy = Host.Spawn("MarySue_Colonist", 5, 5, MarySueDefOf.Fairy);

        fairy.Kill(null);

        // A memory's ToString is the thought's defName, then "about" and the other pawn's short
        // label.
        Assert.All(colonists, colonist => Assert.Equal($"MarySue_DeathHappyThought about {fairy.LabelShort}", Assert.Single(colonist.memories).ToString()));
    }

    [Fact]
    public void OtherDeaths_DownedFairiesAndNonHumanlikeFairies_GiveNothing()
    {
        Host.NewMap();
        var witness = Host.Spawn("Colonist", 7, 5);

        Host.Spawn("Colonist", 5, 5).Kill(null);
        PawnDiedOrDownedThoughtsUtility.TryGiveThoughts(Host.Spawn("MarySue_Colonist", 3, 5, MarySueDefOf.Fairy), null, PawnDiedOrDownedThoughtsKind.Downed);
        var animal = Host.Spawn("MarySue_Colonist", 1, 5, MarySueDefOf.Fairy);
        // The test name reads this bare def with default RaceProperties as a non-humanlike race.
        animal.def = new ThingDef { race = new RaceProperties() };
        animal.Kill(null);

        Assert.Empty(witness.memories);
    }

    [Fact]
    public void MissingThoughtDef_LogsOnceAndAddsNothing()
    {
        Host.NewMap();
        var witness = Host.Spawn("Colonist", 7, 5);
        var thought = MarySueDefOf.MarySue_DeathHappyThought;
        MarySueDefOf.MarySue_DeathHappyThought = null;
        Host.Spawn("MarySue_Colonist", 5, 5, MarySueDefOf.Fairy).Kill(null);
        Host.Spawn("MarySue_Colonist", 3, 5, MarySueDefOf.Fairy).Kill(null);
        // The static def is restored before any assert, so a failing check cannot leave it null
        // for later tests, which share it.
        MarySueDefOf.MarySue_DeathHappyThought = thought;

        Assert.Empty(witness.memories);
        // Two deaths but one log line: the warning is expected once, not once per death.
        Assert.Equal(1, Host.LogCount("MarySue_DeathHappyThought not found"));
    }
}
