// Stand-in for the game's pawns (Verse): not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse;

public enum Gender { None, Male, Female }

public enum DevelopmentalStage { Adult }

public class Pawn : ThingWithComps
{
    public PawnKindDef kindDef;
    public Name Name;
    public Gender gender;
    public Faction Faction;
    public bool Dead;
    public Corpse Corpse;
    public Pawn_HealthTracker health;
    public Pawn_GeneTracker genes;
    public Pawn_ApparelTracker apparel;
    public Pawn_AbilityTracker abilities;
    public Pawn_SkillTracker skills = new();
    public Pawn_AgeTracker ageTracker = new();
    public List<ThoughtToAddToAll> memories = new();

    public Pawn()
    {
        health = new Pawn_HealthTracker(this);
        genes = new Pawn_GeneTracker(this);
        apparel = new Pawn_ApparelTracker(this);
        abilities = new Pawn_AbilityTracker(this);
    }

    public RaceProperties RaceProps => def.race;
    public override string LabelShort => Name?.ToStringShort ?? def.label;
    public string NameShortColored => LabelShort;

    public void SetFaction(Faction newFaction) => Faction = newFaction;

    protected override void Tick()
    {
        base.Tick();
        ageTracker.AgeBiologicalTicks++;
        ageTracker.AgeChronologicalTicks++;
        genes.GenesListForReading.ForEach(gene => gene.Tick());
    }

    public void Kill(DamageInfo? dinfo)
    {
        if (Dead) return;
        Dead = true;
        Log.Message($"{LabelShort} dies");
        PawnDiedOrDownedThoughtsUtility.TryGiveThoughts(this, dinfo, PawnDiedOrDownedThoughtsKind.Died);
        var map = Map;
        if (map != null)
        {
            DeSpawn();
            Corpse = (Corpse)ThingMaker.MakeThing(ThingDef.Named("Corpse"));
            Corpse.InnerPawn = this;
            GenSpawn.Spawn(Corpse, Position, map);
        }
        foreach (var hediff in health.hediffSet.hediffs.ToList())
            hediff.comps.ForEach(comp => comp.Notify_PawnDied(dinfo));
    }
}

public class Pawn_HealthTracker
{
    public HediffSet hediffSet;

    public Pawn_HealthTracker(Pawn pawn) { hediffSet = new HediffSet(pawn); }

    public void AddHediff(Hediff hediff) => hediffSet.AddDirect(hediff);
    public void RemoveAllHediffs() => hediffSet.hediffs.Clear();
}

public class HediffSet
{
    private readonly Pawn pawn;
    public List<Hediff> hediffs = new();

    public HediffSet(Pawn pawn) { this.pawn = pawn; }

    public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.Find(h => h.def == def);

    /// <summary>
    /// A hediff whose def is already present is appended as a second entry here. The game's
    /// AddDirect first tries to merge it into the existing one.
    /// </summary>
    public void AddDirect(Hediff hediff)
    {
        hediff.pawn = pawn;
        hediffs.Add(hediff);
    }
}

public class Hediff : IExposable
{
    public HediffDef def;
    public Pawn pawn;
    public List<HediffComp> comps = new();

    public T TryGetComp<T>() where T : HediffComp => comps.OfType<T>().FirstOrDefault();

    internal void InitializeComps() => comps = CompProperties.MakeComps<HediffComp>(def.comps, (comp, props) => { comp.parent = this; comp.props = (HediffCompProperties)props; });

    public virtual void ExposeData()
    {
        Scribe_Values.Look(ref def, "def");
        if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
    }
}

public class HediffCompProperties : CompProperties { }

public class HediffComp
{
    public Hediff parent;
    public HediffCompProperties props;

    public virtual void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null) { }
}

public static class HediffMaker
{
    public static Hediff MakeHediff(HediffDef def, Pawn pawn)
    {
        var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
        hediff.def = def;
        hediff.pawn = pawn;
        hediff.InitializeComps();
        return hediff;
    }
}

public class Gene
{
    public GeneDef def;
    public Pawn pawn;

    public virtual void Tick() { }
}

public class Pawn_GeneTracker
{
    private readonly Pawn pawn;

    public Pawn_GeneTracker(Pawn pawn) { this.pawn = pawn; }

    public XenotypeDef Xenotype { get; private set; }
    public List<Gene> GenesListForReading { get; } = new();

    /// <summary>
    /// Every listed gene counts here, while the game's HasActiveGene skips genes that are not
    /// active.
    /// </summary>
    public bool HasActiveGene(GeneDef geneDef) => GenesListForReading.Any(g => g.def == geneDef);

    /// <summary>
    /// The xenogene flag is ignored, so xenogenes and endogenes share one list here, where the game
    /// keeps them apart.
    /// </summary>
    public Gene AddGene(GeneDef geneDef, bool xenogene)
    {
        var gene = (Gene)Activator.CreateInstance(geneDef.geneClass);
        gene.def = geneDef;
        gene.pawn = pawn;
        GenesListForReading.Add(gene);
        return gene;
    }

    public void SetXenotype(XenotypeDef xenotype)
    {
        Xenotype = xenotype;
        xenotype.genes.ForEach(geneDef => AddGene(geneDef, true));
    }
}

public class Pawn_ApparelTracker
{
    private readonly Pawn pawn;

    public Pawn_ApparelTracker(Pawn pawn) { this.pawn = pawn; }

    public List<Apparel> WornApparel { get; } = new();

    /// <summary>
    /// Both flags are ignored and nothing is taken off. The game removes worn apparel that cannot
    /// be worn alongside the new piece.
    /// </summary>
    public void Wear(Apparel newApparel, bool dropReplacedApparel = true, bool locked = false)
    {
        WornApparel.Add(newApparel);
        newApparel.Wearer = pawn;
    }
}

public class Pawn_AgeTracker
{
    public long AgeBiologicalTicks;
    public long AgeChronologicalTicks;
}

public abstract class Name
{
    public abstract string ToStringShort { get; }
}

public class NameSingle : Name
{
    private readonly string name;

    public NameSingle(string name) { this.name = name; }

    public override string ToStringShort => name;
    public override string ToString() => name;
}

public class NameTriple : Name
{
    private readonly string first, nick, last;

    public NameTriple(string first, string nick, string last) { this.first = first; this.nick = nick; this.last = last; }

    public override string ToStringShort => nick;
    public override string ToString() => $"{first} '{nick}' {last}";

    // "First 'Nick' Last", or plain words.
    public static NameTriple FromString(string rawName)
    {
        var parts = rawName.Split('\'');
        if (parts.Length == 3) return new NameTriple(parts[0].Trim(), parts[1], parts[2].Trim());
        var words = rawName.Split(' ');
        return new NameTriple(words[0], words[0], words.Length > 1 ? words[words.Length - 1] : "");
    }
}

public enum PawnGenerationContext { NonPlayer, PlayerStarter }

public class PawnGenerationRequest
{
    /// <summary>
    /// Only the kind, faction, ages, gender and forced xenotype are kept, and every other argument
    /// is ignored.
    /// </summary>
    public PawnGenerationRequest(PawnKindDef kind, Faction faction = null, PawnGenerationContext context = PawnGenerationContext.NonPlayer,
        RimWorld.Planet.PlanetTile? tile = null, bool forceGenerateNewPawn = false, bool allowDead = false, bool allowDowned = false,
        bool canGeneratePawnRelations = true, float colonistRelationChanceFactor = 1f, float? fixedBiologicalAge = null,
        float? fixedChronologicalAge = null, Gender? fixedGender = null, bool forceNoIdeo = false, bool forceNoBackstory = false,
        bool forbidAnyTitle = false, DevelopmentalStage developmentalStages = DevelopmentalStage.Adult, XenotypeDef forcedXenotype = null)
    {
        KindDef = kind;
        Faction = faction;
        FixedBiologicalAge = fixedBiologicalAge;
        FixedChronologicalAge = fixedChronologicalAge;
        FixedGender = fixedGender;
        ForcedXenotype = forcedXenotype;
    }

    public PawnKindDef KindDef { get; }
    public Faction Faction { get; }
    public float? FixedBiologicalAge { get; }
    public float? FixedChronologicalAge { get; }
    public Gender? FixedGender { get; }
    public XenotypeDef ForcedXenotype { get; }
}

public static class PawnGenerator
{
    private static readonly string[] FirstNames = { "Ann", "Bea", "Cai", "Dora", "Eli", "Finn", "Gale", "Hana" };
    private static readonly string[] LastNames = { "Moss", "Reed", "Stone", "Vale", "Wren" };

    public static Pawn GeneratePawn(PawnGenerationRequest request)
    {
        var kind = request.KindDef;
        var pawn = (Pawn)ThingMaker.MakeThing(kind.race);
        pawn.kindDef = kind;
        pawn.SetFaction(request.Faction);
        pawn.gender = request.FixedGender ?? (Rand.Chance(0.5f) ? Gender.Male : Gender.Female);
        float age = request.FixedBiologicalAge ?? Rand.RangeInclusive(18, 50);
        pawn.ageTracker.AgeBiologicalTicks = (long)(age * GenDate.TicksPerYear);
        pawn.ageTracker.AgeChronologicalTicks = (long)((request.FixedChronologicalAge ?? age) * GenDate.TicksPerYear);
        if (request.ForcedXenotype != null) pawn.genes.SetXenotype(request.ForcedXenotype);
        var first = FirstNames.RandomElement();
        pawn.Name = new NameTriple(first, first, LastNames.RandomElement());
        foreach (var skillDef in DefDatabase<SkillDef>.AllDefs)
            pawn.skills.skills.Add(new SkillRecord { def = skillDef, Level = Rand.RangeInclusive(0, 12) });
        var stuffs = DefDatabase<ThingDef>.AllDefs.Where(d => d.isStuff).ToList();
        foreach (var apparelDef in kind.apparelRequired)
        {
            var worn = (Apparel)ThingMaker.MakeThing(apparelDef, apparelDef.madeFromStuff ? stuffs.RandomElement() : null);
            worn.TryGetComp<CompQuality>()?.SetQuality((QualityCategory)Rand.RangeInclusive(0, 6), null);
            pawn.apparel.Wear(worn);
        }
        kind.abilities.ForEach(pawn.abilities.GainAbility);
        return pawn;
    }
}
