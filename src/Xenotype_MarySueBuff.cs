/*
 * Gives pawns a chance to avoid damage. A Harmony prefix on Thing.TakeDamage adds up dodgeChance
 * over every hediff on the pawn that has a HediffComp_FairyDanceInspire. On a successful roll it
 * sets the damage amount to zero and shows "Miss" above the pawn. The comp only exposes its
 * properties to the prefix, and a startup static constructor applies that prefix alone, so each hit
 * rolls the dodge once.
 */
using HarmonyLib;
using RimWorld;
using System;
using UnityEngine;
using Verse;

namespace MarySue
{
    // ==================== HediffCompProperties ====================
    public class HediffCompProperties_FairyDanceInspire : HediffCompProperties
    {
        public float dodgeChance = 0.2f; // 闪避率，20%

        public HediffCompProperties_FairyDanceInspire() =>
            compClass = typeof(HediffComp_FairyDanceInspire);
    }

    // ==================== HediffComp_FairyDanceInspire ====================
    public class HediffComp_FairyDanceInspire : HediffComp
    {
        public HediffCompProperties_FairyDanceInspire Props =>
            (HediffCompProperties_FairyDanceInspire)props;
    }

    // ==================== Harmony Patch: Thing.TakeDamage ====================
    [HarmonyPatch(typeof(Thing), nameof(Thing.TakeDamage))]
    public static class Patch_ThingTakeDamage
    {
        // 注意：Prefix 参数使用 ref 以允许修改 dinfo
        public static void Prefix(Thing __instance, ref DamageInfo dinfo)
        {
            try
            {
                // Only pawns can dodge; every other thing takes its damage unchanged.
                if (!(__instance is Pawn pawn)) return;

                float totalDodgeChance = 0;
                var hediffs = pawn.health.hediffSet.hediffs;
                for (int i = 0; i < hediffs.Count; i++)
                {
                    var comp = hediffs[i].TryGetComp<HediffComp_FairyDanceInspire>();
                    if (comp != null)
                    {
                        // Chances stack: two such hediffs at 0.2 each give 0.4. Rand.Value stays
                        // below 1, so a total of 1 or more dodges every hit.
                        totalDodgeChance += comp.Props.dodgeChance;
                    }
                }

                if (totalDodgeChance > 0 && Rand.Chance(totalDodgeChance))
                {
                    Log.Message($"[闪避] {pawn.NameShortColored} 成功闪避了来自 {dinfo.Instigator?.LabelShort ?? "未知"} 的 {dinfo.Amount} 点伤害");

                    // TakeDamage still runs afterwards, but with an amount of zero.
                    dinfo.SetAmount(0f);

                    if (pawn.Map != null)
                    {
                        MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "Miss", Color.white);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged here and not thrown, so the original TakeDamage still
                // runs with the damage it received.
                Log.Error($"闪避补丁异常: {ex}\n实例: {__instance}, 伤害信息: {dinfo}");
            }
        }
    }

    [StaticConstructorOnStartup]
    public static class DodgePatch
    {
        static DodgePatch()
        {
            var harmony = new Harmony("MarySueRace.DodgePatch");
            harmony.CreateClassProcessor(typeof(Patch_ThingTakeDamage)).Patch();
        }
    }
}
