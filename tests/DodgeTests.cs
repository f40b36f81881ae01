/*
 * Tests the dodge from FairyDanceInspire hediff comps. A dodged hit writes a log line containing
 * "Miss", so misses are counted from the log. Chances of 0.5 and 0.5 add up to dodging every hit,
 * and 0.2 misses some hits. A pawn without the comp and a thing that is not a pawn never miss.
 */
using RimWorld;
using Verse;

namespace MarySue.Tests;

public class DodgeTests
{
    private static Pawn Dancer(params float[] dodgeChances)
    {
        var pawn = Host.Spawn("Colonist", 5, 5);
        foreach (var chance in dodgeChances)
            pawn.health.AddHediff(HediffMaker.MakeHediff(new HediffDef { comps = { new HediffCompProperties_FairyDanceInspire { dodgeChance = chance } } }, pawn));
        return pawn;
    }

    private static int Misses(Thing thing, int hits)
    {
        // Counting the rise from a before value keeps log lines from earlier tests out of the
        // result.
        int before = Host.LogCount("\"Miss\"");
        for (int i = 0; i < hits; i++) thing.TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Bullet"), 1));
        return Host.LogCount("\"Miss\"") - before;
    }

    [Fact]
    public void DodgeChancesSummingToOne_MissEveryHit()
    {
        Host.NewMap();
        var dancer = Dancer(0.5f, 0.5f);

        Assert.Equal(20, Misses(dancer, 20));
        // Full hit points show that a dodged hit does no damage at all.
        Assert.Equal(100, dancer.HitPoints);
    }

    [Fact]
    public void SmallDodgeChance_MissesSomeHits_WithoutDanceNothingMisses()
    {
        var map = Host.NewMap();
        // A fixed seed makes the run repeatable; 0.2 of 90 is 18 expected misses, and 4 to 40
        // leaves wide room.
        Rand.Seed = 1;
        Assert.InRange(Misses(Dancer(0.2f), 90), 4, 40);
        var cloth = GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named("Cloth")), new IntVec3(6, 0, 5), map);

        Assert.Equal(0, Misses(Dancer(), 10) + Misses(cloth, 10));
        // Ten 1-damage hits take the cloth from 100 to 90, so every one landed.
        Assert.Equal(90, cloth.HitPoints);
    }
}
