/*
 * A targeted ability effect that fires a fan of projectiles from the caster. burstShotCount
 * projectiles are spawned on the caster's cell. The middle one is launched at the targeted thing.
 * Each of the others is launched at a cell range away from the caster, along the line to the
 * target turned by a random angle.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace MarySue;

public class CompProperties_AbilityMarySue : CompProperties_AbilityEffect
{
    public ThingDef bulletDef;              // 要发射的抛射物
    public int burstShotCount;              // 连射次数（包含中心一发）
    public float scatterRadiusDegrees;      // 随机角度（默认25度）
    public float range;                     //发射射弹的距离

    public CompProperties_AbilityMarySue()
    {
        scatterRadiusDegrees = 25f;
        this.compClass = typeof(CompAbilityEffect_MarySue);
    }
}
// 射击逻辑
public class CompAbilityEffect_MarySue : CompAbilityEffect
{
    public new CompProperties_AbilityMarySue Props => (CompProperties_AbilityMarySue)props;

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);

        Pawn shooter = parent.pawn;
        if (shooter == null) return;

        Thing targetThing = target.Thing;
        // Only a thing target fires anything; a target that is just a cell produces no shots.
        if (targetThing == null) return;

        Vector3 targetPos = target.Cell.ToVector3Shifted();
        Vector3 shooterPos = shooter.DrawPos;

        Map map = shooter.Map;
        int count = Props.burstShotCount;
        // Integer division picks the middle shot. With 5 shots, index 2 aims at the target and
        // indices 0, 1, 3 and 4 scatter. With 4 shots, index 2 is the aimed one.
        int centerIndex = count / 2;
        float scatterRadiusDeg = Props.scatterRadiusDegrees;

        for (int i = 0; i < count; i++)
        {
            // 创建 projectile
            Projectile projectile = (Projectile)ThingMaker.MakeThing(Props.bulletDef);
            GenSpawn.Spawn(projectile, shooterPos.ToIntVec3(), map);

            LocalTargetInfo launchTarget;

            // 中心那发命中目标
            if (i == centerIndex)
            {
                launchTarget = new LocalTargetInfo(targetThing);
            }
            else
            {
                // 其余随机偏移 25° 落点
                float angleOffset = ((Rand.Value - 0.5f) * scatterRadiusDeg) * Mathf.Deg2Rad;

                Vector3 dir = (targetThing.DrawPos - shooterPos).normalized;
                // The turn is about the vertical axis, so the direction stays flat on the map.
                Vector3 newDir = Quaternion.Euler(0, angleOffset * Mathf.Rad2Deg, 0) * dir;

                // The scatter point is measured range cells from the caster, not from the target,
                // so stray shots can end short of the target or beyond it.
                var newPos = shooterPos + newDir * Props.range;
                IntVec3 scatterCell = newPos.ToIntVec3();

                launchTarget = new LocalTargetInfo(scatterCell);

            }

            projectile.Launch(shooter, shooterPos, launchTarget, launchTarget, ProjectileHitFlags.All);

        }

    }
}
