/*
 * Keeps a configured hediff on whoever carries this gene: every checkInterval ticks it checks the
 * pawn and adds a new instance of the extension's hediffDef if none is present. The hediff and the
 * interval come from a DefModExtension set on the gene def in XML.
 */
using UnityEngine;
using Verse;

namespace MarySue;

public class GeneExtension_Fairy : DefModExtension
{
    // 供 XML 中 modExtension 赋值的字段
    public HediffDef hediffDef;
    public int checkInterval = 2500; //间隔
}

public class Gene_Fairy : Gene
{
    private int nextCheckTick = 0;

    public override void Tick()
    {
        // 从 def 上取扩展数据
        var ext = this.def.GetModExtension<GeneExtension_Fairy>();
        int interval = ext.checkInterval;

        base.Tick(); // 保底

        //判断是否为空
        if (pawn == null) return;

        //时间检查
        if (Find.TickManager.TicksGame < nextCheckTick) return;

        // The next check is scheduled before hediffDef is validated, so a missing def logs its
        // error once per interval instead of every tick.
        nextCheckTick = Find.TickManager.TicksGame + interval;

        var hediffDef = ext.hediffDef; //hediff定义
        if (hediffDef == null)
        {
            Log.Error("MarySue: 需要指定hediff!");
            return;
        }

        if (pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef) == null)
        {
            var instance = HediffMaker.MakeHediff(hediffDef, pawn);
            pawn.health.AddHediff(instance);
        }
    }
}
