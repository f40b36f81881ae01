// Stand-in for the game's RimWorld namespace: not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld;

[AttributeUsage(AttributeTargets.Class)]
public class DefOf : Attribute { }

public class XenotypeDef : Def
{
    public List<GeneDef> genes = new();
}

public class GeneDef : Def
{
    public Type geneClass = typeof(Gene);
}

public class ThoughtDef : Def
{
    public float durationDays;
    public List<ThoughtStage> stages;
}

public class ThoughtStage
{
    public string label;
    public float baseMoodEffect;
}

public class AbilityDef : Def
{
    public List<CompProperties_AbilityEffect> comps = new();
}

public class SkillDef : Def { }

public class MessageTypeDef : Def { }

public class FactionDef : Def { }

[DefOf]
public static class SkillDefOf
{
    public static SkillDef Shooting, Melee, Mining, Animals, Artistic;
}

[DefOf]
public static class MessageTypeDefOf
{
    public static MessageTypeDef PositiveEvent;
}

public enum QualityCategory { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }

public enum ArtGenerationContext { Colony }

public class CompQuality : ThingComp
{
    private QualityCategory qualityInt = QualityCategory.Normal;

    public QualityCategory Quality => qualityInt;

    /// <summary>
    /// The source is ignored here, while in the game a source also starts art generation on the
    /// thing.
    /// </summary>
    public void SetQuality(QualityCategory q, ArtGenerationContext? source) => qualityInt = q;
    public override void PostExposeData() => Scribe_Values.Look(ref qualityInt, "quality");
}

public static class QualityUtility
{
    public static bool TryGetQuality(this Thing t, out QualityCategory qc)
    {
        var comp = (t as ThingWithComps)?.TryGetComp<CompQuality>();
        qc = comp?.Quality ?? QualityCategory.Normal;
        return comp != null;
    }
}

public static class Messages
{
    /// <summary>
    /// The message is logged with its type's defName instead of shown on screen, and the look
    /// targets are ignored.
    /// </summary>
    public static void Message(string text, LookTargets lookTargets, MessageTypeDef def) => Log.Message($"[{def}] {text}");
}

public enum Passion { None, Minor, Major }

public class Faction
{
    public static Faction OfPlayer;
    public FactionDef def;

    public Faction(FactionDef def) { this.def = def; }
}

public class Pawn_SkillTracker
{
    public List<SkillRecord> skills = new();
}

public class SkillRecord
{
    public SkillDef def;
    public Passion passion;
    private int levelInt;

    public int Level
    {
        get => levelInt;
        set => levelInt = Math.Max(0, Math.Min(20, value));
    }
}

public class Pawn_AbilityTracker
{
    private readonly Pawn pawn;
    public List<Ability> abilities = new();

    public Pawn_AbilityTracker(Pawn pawn) { this.pawn = pawn; }

    public void GainAbility(AbilityDef def) => abilities.Add(new Ability(pawn, def));
}

public class Ability
{
    public Pawn pawn;
    public AbilityDef def;
    public List<CompAbilityEffect> comps;

    public Ability(Pawn pawn, AbilityDef def)
    {
        this.pawn = pawn;
        this.def = def;
        comps = CompProperties.MakeComps<CompAbilityEffect>(def.comps, (comp, props) => { comp.parent = this; comp.props = (CompProperties_AbilityEffect)props; });
    }

    /// <summary>
    /// Every effect comp applies at once and no cooldown is started, unlike the game's Activate.
    /// </summary>
    public void Activate(LocalTargetInfo target, LocalTargetInfo dest) => comps.ForEach(comp => comp.Apply(target, dest));
}

public class CompProperties_AbilityEffect : CompProperties { }

public class CompAbilityEffect
{
    public Ability parent;
    public CompProperties_AbilityEffect props;

    public CompProperties_AbilityEffect Props => props;

    public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest) { }
}

public enum PawnDiedOrDownedThoughtsKind { Died, Downed }

public class IndividualThoughtToAdd { }

public class ThoughtToAddToAll
{
    public ThoughtDef thoughtDef;
    public Pawn otherPawn;

    public ThoughtToAddToAll(ThoughtDef thoughtDef, Pawn otherPawn) { this.thoughtDef = thoughtDef; this.otherPawn = otherPawn; }

    public override string ToString() => $"{thoughtDef} about {otherPawn.LabelShort}";
}

public static class PawnDiedOrDownedThoughtsUtility
{
    public static void TryGiveThoughts(Pawn victim, DamageInfo? dinfo, PawnDiedOrDownedThoughtsKind thoughtsKind)
    {
        var individualThoughts = new List<IndividualThoughtToAdd>();
        var allColonistsThoughts = new List<ThoughtToAddToAll>();
        GetThoughts(victim, dinfo, thoughtsKind, individualThoughts, allColonistsThoughts);
        if (victim.Map == null) return;
        foreach (var colonist in victim.Map.things.OfType<Pawn>().Where(p => !p.Dead && p.Faction == Faction.OfPlayer && p.RaceProps.Humanlike))
            colonist.memories.AddRange(allColonistsThoughts);
    }

    // The thoughts of the game's own rules are not made here: mods add theirs by patching this method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void GetThoughts(Pawn victim, DamageInfo? dinfo, PawnDiedOrDownedThoughtsKind thoughtsKind,
        List<IndividualThoughtToAdd> outIndividualThoughts, List<ThoughtToAddToAll> outAllColonistsThoughts)
    {
    }
}
