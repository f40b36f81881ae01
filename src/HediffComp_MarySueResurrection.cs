/*
 * When a pawn with this hediff dies, her corpse is swapped for a MarySueCorpse marker that holds
 * her snapshot and the resurrection countdown. The comp makes the marker and fills it from the
 * corpse with autoResurrectDelayTicks. It then places the marker near the pawn's position and
 * makes the real corpse vanish.
 */
using RimWorld;
using System;
using Verse;

namespace MarySue;

public class HediffCompProperties_MarySueResurrection : HediffCompProperties
{
    public int autoResurrectDelayTicks = 7500; // 自动复活延迟
    public int resurrectDelayTicks = 250; // 手动选择复苏后的延迟

    public HediffCompProperties_MarySueResurrection()
    {
        compClass = typeof(HediffComp_MarySueResurrection);
    }
}

public class HediffComp_MarySueResurrection : HediffComp
{
    private HediffCompProperties_MarySueResurrection Props => (HediffCompProperties_MarySueResurrection)props;

    public override void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
    {
        base.Notify_PawnDied(dinfo, culprit);

        Pawn pawn = parent.pawn;
        // No corpse, or one that is not spawned on a map, gives no Map here. In that case the comp
        // logs an error and does nothing else, so a normal corpse remains.
        Map map = pawn.Corpse?.Map;

        if (map == null)
        {
            Log.Error(string.Format("MarySue: {0} died and corpse didn`t have map.", pawn.Name));
            return;
        }

        //记录数据
        var corpseThing = ThingMaker.MakeThing(ThingDef.Named("MarySueCorpse"));
        if (corpseThing is Thing_MarySueCorpse marySueCorpse)
        {
            try
            {
                // This must run before the corpse is destroyed below, because it reads the pawn
                // through the corpse. An exception is only logged, and the marker is still placed.
                marySueCorpse.SetPawnData(pawn.Corpse, Props.autoResurrectDelayTicks);
            }
            catch (Exception ex)
            {
                Log.Error("MarySue: SetPawnData时出错: " + ex.Message + "\n" + ex.ToString());
            }
        }

        // 放置模拟用尸体
        GenPlace.TryPlaceThing(
            corpseThing,
            pawn.Position,
            map,
            ThingPlaceMode.Near
        );

        //清除尸体
        if (pawn.Corpse != null)
        {
            Log.Message("MarySue: 清除尸体");
            pawn.Corpse.Destroy(DestroyMode.Vanish);
        }
        return;
    }
}
