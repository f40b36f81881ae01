/*
 * A marker thing that stands in for a dead pawn and, after a countdown, spawns a rebuilt copy of
 * her as a player colonist. SetPawnData must run first: it snapshots the dead pawn's name, gender,
 * ages, worn apparel, hediffs, gene def names and skill levels, then arms the countdown. Tick
 * counts down and calls Resurrect at zero. Resurrect generates a new MarySue_Colonist pawn with
 * the Fairy xenotype and reapplies the snapshot with fixed skill offsets. It then spawns the pawn
 * on the marker's cell and destroys the marker. ExposeData carries the snapshot and the countdown
 * across saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace MarySue;

public class Thing_MarySueCorpse : ThingWithComps
{
    //复苏数据保存
    private List<string> allGeneDefNames = new List<string>();
    /// <summary>
    /// Levels are stored in the order of the dead pawn's skill list, and Resurrect maps them back
    /// by index. The new pawn's skill list must therefore have the same order.
    /// </summary>
    private List<int> skillLevels = new List<int>();
    private List<Passion> skillPassions = new List<Passion>();
    /// <summary>
    /// These are references to the dead pawn's own Apparel objects. Resurrect reads only their def,
    /// stuff and quality to make new items.
    /// </summary>
    private List<Apparel> originalApparel = new List<Apparel>();
    /// <summary>
    /// These are references to the dead pawn's hediff objects, and Resurrect inserts these same
    /// objects into the new pawn.
    /// </summary>
    private List<Hediff> originalHediff = new List<Hediff>();
    private string pawnName;
    /// <summary>
    /// Not written by ExposeData, so after a load it is null and Resurrect names the pawn with a
    /// NameSingle built from pawnName.
    /// </summary>
    private NameTriple nameTriple;
    private Gender gender;
    private long ageBiologicalTicks;
    private long ageChronologicalTicks;
    private string factionDefName;
    /// <summary>
    /// Assigned only inside Resurrect and not saved.
    /// </summary>
    private PawnKindDef kind;

    //复苏设施 技能偏移
    private Dictionary<SkillDef, int> skillOffsets = new()
    {
        { SkillDefOf.Shooting, -8 },
        { SkillDefOf.Melee, 4 },
        { SkillDefOf.Artistic, 4 },
        { SkillDefOf.Mining, 8 },
        { SkillDefOf.Animals, 8 },
    };

    /// <summary>
    /// -1 means no countdown is armed. SetPawnData sets it to the delay, and Tick lowers it once
    /// per tick while it is above zero. Example: a delay of 7500 fires Resurrect on the 7500th tick
    /// after the marker starts ticking.
    /// </summary>
    private int ticksUntilResurrect = -1;
    /// <summary>
    /// Set only after the new pawn has spawned. Once true, Tick, Resurrect and the inspect text all
    /// stop acting.
    /// </summary>
    private bool resurrected = false;

    /// <summary>
    /// Snapshots the pawn inside corpse and arms the countdown with delayTicks. Without this call
    /// ticksUntilResurrect stays -1, and Tick never reaches Resurrect.
    /// </summary>
    public void SetPawnData(Corpse corpse, int delayTicks)
    {
        Pawn pawn = corpse.InnerPawn;

        // 保存复苏数据
        pawnName = pawn.Name?.ToString() ?? "";
        // Parsed from the name's string form rather than copied from pawn.Name.
        nameTriple = NameTriple.FromString(pawnName);
        gender = pawn.gender;
        ageBiologicalTicks = pawn.ageTracker.AgeBiologicalTicks;
        ageChronologicalTicks = pawn.ageTracker.AgeChronologicalTicks;
        factionDefName = pawn.Faction?.def.defName;
        ticksUntilResurrect = delayTicks;

        //保存服饰
        try
        {
            // Each list is cleared before filling, so calling this again replaces the snapshot
            // instead of appending to it. The apparel and hediff loops are each wrapped on their
            // own, so a failure in one still lets the rest of the snapshot run.
            originalApparel.Clear();
            foreach (var apparel in pawn.apparel.WornApparel)
            {
                originalApparel.Add(apparel);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"MarySue: 1遍历服饰时出错: {ex.Message}\n{ex.StackTrace}");
        }

        //保存hediff
        try
        {
            originalHediff.Clear();
            foreach (var hediff in pawn.health.hediffSet.hediffs)
            {
                originalHediff.Add(hediff);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"MarySue: 遍历hediff时出错: {ex.Message}\n{ex.StackTrace}");
        }

        //生成基因列表
        allGeneDefNames.Clear();
        // Without a gene tracker the name list stays empty, and the rebuilt pawn keeps only the
        // genes from generation.
        if (pawn.genes != null)
        {
            foreach (var gene in pawn.genes.GenesListForReading)
            {
                allGeneDefNames.Add(gene.def.defName);
            }
        }
        else
        {
            Log.Warning("MarySue: 没有找到基因!");
        }

        //技能列表
        skillLevels.Clear();
        skillPassions.Clear();
        // Without skills both lists stay empty. Resurrect's length check then skips restoring
        // skills altogether.
        if (pawn.skills != null)
        {
            foreach (var skill in pawn.skills.skills)
            {
                skillLevels.Add(skill.Level);
                skillPassions.Add(skill.passion);
            }
        }
    }

    protected override void Tick()
    {
        base.Tick();

        if (resurrected) return;
        // The countdown is never re-armed here. If Resurrect returns early at zero, the marker
        // stays in place and its inspect text shows the "soon" line.
        if (ticksUntilResurrect > 0)
        {
            ticksUntilResurrect--;
            if (ticksUntilResurrect <= 0)
            {
                this.Resurrect();
            }
        }
    }

    private void Resurrect()
    {
        Log.Message("Resurrect: 开始");
        if (resurrected) return;
        if (Map == null) return;

        // A missing xenotype only logs a warning, and generation then runs with forcedXenotype
        // null.
        var xeno = DefDatabase<XenotypeDef>.GetNamedSilentFail("Fairy");
        if (xeno == null)
        {
            Log.Warning("MarySue: 没发现异种");
        }

        kind = PawnKindDef.Named("MarySue_Colonist");
        if (kind == null)
        {
            Log.Error($"未能找到 PawnKindDef: MarySue_Colonist");
            return;
        }

        // 复活并生成角色
        var request = new PawnGenerationRequest(
            kind,
            Faction.OfPlayer,
            PawnGenerationContext.PlayerStarter,
            null,
            forceGenerateNewPawn: true,
            allowDead: false,
            allowDowned: false,
            canGeneratePawnRelations: false,
            colonistRelationChanceFactor: 0f,
            fixedBiologicalAge: ageBiologicalTicks / (float)GenDate.TicksPerYear,
            fixedChronologicalAge: ageChronologicalTicks / (float)GenDate.TicksPerYear,
            fixedGender: gender,
            forceNoIdeo: false,
            forceNoBackstory: false,
            forbidAnyTitle: false,
            developmentalStages: DevelopmentalStage.Adult,
            forcedXenotype: xeno
        );

        // The request takes ages in years, so the saved ticks are divided by 3,600,000 ticks per
        // year. For example, 75,600,000 ticks gives 21 years. The exact tick values are written
        // back right after generation.
        var newPawn = PawnGenerator.GeneratePawn(request);

        // 设置属性
        if (nameTriple != null)
            newPawn.Name = nameTriple;
        else if (!string.IsNullOrEmpty(pawnName))
            newPawn.Name = new NameSingle(pawnName);
        newPawn.ageTracker.AgeBiologicalTicks = ageBiologicalTicks;
        newPawn.ageTracker.AgeChronologicalTicks = ageChronologicalTicks;
        newPawn.SetFaction(Faction.OfPlayer);

        // 技能复原
        if (newPawn.skills != null && skillLevels.Count == newPawn.skills.skills.Count)
        {
            // Levels are copied by index only when both skill lists have the same length. An empty
            // snapshot or a different skill list leaves the generated levels as they are.
            for (int i = 0; i < newPawn.skills.skills.Count; i++)
            {
                var skillDef = newPawn.skills.skills[i].def;
                // Skills listed in skillOffsets get a fixed shift on top of the saved level. For
                // example, Shooting 10 becomes 2, Mining 5 becomes 13 and Melee 6 becomes 10.
                // Every other skill keeps its saved level.
                int offset = skillOffsets.ContainsKey(skillDef) ? skillOffsets[skillDef] : 0;
                int newLevel = skillLevels[i] + offset;
                newPawn.skills.skills[i].Level = newLevel;
            }
        }


        if (newPawn.apparel != null)
        {
            // Generated apparel is removed first so that only the recreated set is worn. The loop
            // runs over a copy because destroying a worn item takes it out of WornApparel.
            newPawn.apparel.WornApparel
                .ToList()
                .ForEach(apparel => apparel.Destroy(DestroyMode.Vanish));
            Log.Message("MarySue: 已清除复制体自带的服饰");
        }

        // 穿上原服饰
        if (originalApparel == null)
        {
            Log.Warning("MarySue: 原角色没穿衣服");
        }

        foreach (var apparel in originalApparel)
        {
            if (apparel == null)
            {
                Log.Warning($"MarySue: 原角色服饰 {apparel?.def?.defName ?? "null"} 无效，跳过复制");
                continue;
            }

            // Items with no material are made from the def alone.
            var apparelDef = apparel.def;
            var material = apparel.Stuff;
            Apparel newApparel = null;
            if (material == null)
            {
                Log.Message($"MarySue: 服饰 {apparelDef.defName} stuff不存在");
                newApparel = (Apparel)ThingMaker.MakeThing(apparelDef);
            }
            else
            {
                newApparel = (Apparel)ThingMaker.MakeThing(apparelDef, material);
            }

            if (newApparel == null)
            {
                Log.Warning($"MarySue: 无法生成服饰 {apparelDef.defName} 因为服饰不存在");
                continue;
            }
            
            // Quality is copied only when the original had one and the new item has a CompQuality.
            // Otherwise the new item keeps the quality it was made with.
            if (apparel.TryGetQuality(out QualityCategory quality))
            {
                var compQuality = newApparel.TryGetComp<CompQuality>();
                if (compQuality != null)
                    compQuality.SetQuality(quality, ArtGenerationContext.Colony);
            }
            else
            {
                Log.Message($"MarySue: 新生成的服饰 {newApparel.def.defName} 没有 CompQuality，无法设置品质");

            }


            newPawn.apparel.Wear(newApparel, dropReplacedApparel: false, locked: false);
        }

        // 添加基因
        foreach (var geneDefName in allGeneDefNames)
        {
            var geneDef = DefDatabase<GeneDef>.GetNamedSilentFail(geneDefName);
            if (geneDef == null)
            {
                Log.Warning($"MarySue: 未能找到基因定义 {geneDefName}");
                continue;
            }

            // Genes that are already active, such as those of the forced xenotype, are skipped so
            // they are not added twice. The rest are added as xenogenes.
            if (newPawn.genes.HasActiveGene(geneDef)) continue;

            newPawn.genes.AddGene(geneDef, true);
        }

        //清除原血脉的hediff
        newPawn.health.RemoveAllHediffs();
        Log.Warning("MarySue: 已移除所有hediff");

        if (originalApparel == null)
        {
            Log.Warning("MarySue: 原角色没有hediff");
        }

        //添加被复制体的hediff
        foreach (var hediff in originalHediff)
        {
            // All generated hediffs were removed just before, so the pawn ends up with exactly the
            // saved hediffs whose def is not flagged isBad. AddDirect inserts the dead pawn's
            // Hediff objects themselves, not new ones.
            if (hediff.def.isBad) continue;
            if (hediff.def == null) continue;
            newPawn.health.hediffSet.AddDirect(hediff);
        }

        // 复苏体落地
        GenSpawn.Spawn(newPawn, Position, Map);
        Messages.Message($"{newPawn.NameShortColored} 复苏，她重新加入了殖民地！", new LookTargets(newPawn), MessageTypeDefOf.PositiveEvent);
        // Marked as done before Destroy, so nothing on this marker tries to resurrect again.
        resurrected = true;
        Destroy();
    }

    /// <summary>
    /// Adds a countdown line while ticks remain and a "soon" line at exactly zero. An unarmed
    /// marker (-1) or one already resurrected shows only the base text.
    /// </summary>
    public override string GetInspectString()
    {
        string baseText = base.GetInspectString();
        if (!resurrected && ticksUntilResurrect > 0)
        {
            string countdownText = $"自动复活倒计时: {ticksUntilResurrect.ToStringTicksToPeriod()}";
            // The newline is added only when the base text is not empty, so the text never starts
            // with a blank line.
            baseText = string.IsNullOrEmpty(baseText) ? countdownText : (baseText + "\n" + countdownText);
        }
        else if (!resurrected && ticksUntilResurrect == 0)
        {
            string soonText = "即将复活...";
            baseText = string.IsNullOrEmpty(baseText) ? soonText : (baseText + "\n" + soonText);
        }
        return baseText;
    }

    /// <summary>
    /// kind, nameTriple and skillOffsets are not written. kind is set again in Resurrect and
    /// skillOffsets comes from its initializer. A save without ticksUntilResurrect loads as -1, an
    /// unarmed marker.
    /// </summary>
    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref pawnName, "pawnName");
        Scribe_Values.Look(ref gender, "gender");
        Scribe_Values.Look(ref ageBiologicalTicks, "ageBiologicalTicks");
        Scribe_Values.Look(ref ageChronologicalTicks, "ageChronologicalTicks");
        Scribe_Values.Look(ref factionDefName, "factionDefName");
        Scribe_Collections.Look(ref allGeneDefNames, "allGeneDefNames", LookMode.Value);
        Scribe_Collections.Look(ref skillLevels, "skillLevels", LookMode.Value);
        Scribe_Collections.Look(ref skillPassions, "skillPassions", LookMode.Value);
        Scribe_Collections.Look(ref originalHediff, "originalHediff", LookMode.Deep);
        Scribe_Collections.Look(ref originalApparel, "originalApparel", LookMode.Deep);
        Scribe_Values.Look(ref ticksUntilResurrect, "ticksUntilResurrect", -1);
        Scribe_Values.Look(ref resurrected, "resurrected", false);
    }
}
