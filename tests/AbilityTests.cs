/*
 * Tests the colonist's fan-shot ability. Cast at a pawn, it puts five projectiles on the caster's
 * cell: the middle one aims at the pawn, and the rest aim at cells about the ability's range away,
 * spread around the line to the target. After one tick all of them are gone and the target has
 * lost 8 hit points. Cast at a bare cell, it fires nothing.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace MarySue.Tests;

public class AbilityTests
{
    [Fact]
    public void FanShotAtAPawn_FiresTheBurstWithTheMiddleShotAimedAndHitting()
    {
        var map = Host.NewMap();
        var caster = Host.Spawn("MarySue_Colonist", 20, 20);
        var target = Host.Spawn("Colonist", 25, 20);
        var ability = Assert.Single(caster.abilities.abilities);
        // The test reads range and scatterRadiusDegrees from the first comp to get the expected
        // shot geometry.
        var props = (CompProperties_AbilityMarySue)ability.def.comps[0];

        ability.Activate(new LocalTargetInfo(target), default);

        var shots = map.things.OfType<Projectile>().ToList();
        Assert.Equal(5, shots.Count);
        Assert.All(shots, shot => Assert.Equal(caster.Position, shot.Position));
        // Index 2 is the middle of the five shots.
        Assert.Same(target, shots[2].usedTarget.Thing);
        foreach (var shot in shots.Where((_, i) => i != 2))
        {
            Assert.Null(shot.usedTarget.Thing);
            // ToVector3Shifted gives the aimed cell's centre, so the distance from the caster
            // should match the range to within one cell.
            var toCell = shot.usedTarget.Cell.ToVector3Shifted() - caster.DrawPos;
            Assert.InRange(toCell.magnitude, props.range - 1f, props.range + 1f);
            // The target lies along +x from (20,20), so atan2 is the angle off that line; each
            // side shot must be within half the spread plus 5 degrees.
            Assert.InRange(Math.Abs(Math.Atan2(toCell.z, toCell.x)) * Mathf.Rad2Deg, 0, props.scatterRadiusDegrees / 2 + 5);
        }
        Host.Tick(1);
        Assert.Empty(map.things.OfType<Projectile>());
        // Pawns here start at 100 hit points, so the burst must take exactly 8.
        Assert.Equal(100 - 8, target.HitPoints);
    }

    [Fact]
    public void FanShotAtACell_FiresNothing()
    {
        var map = Host.NewMap();
        var caster = Host.Spawn("MarySue_Colonist", 20, 20);

        caster.abilities.abilities[0].Activate(new LocalTargetInfo(new IntVec3(25, 0, 20)), default);

        Assert.Empty(map.things.OfType<Projectile>());
    }
}
