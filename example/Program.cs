// The example host: loads the stand-in core and the mod folder as the game does, then runs commands from
// stdin or the file given.
using RimWorld;
using Verse;

// Loads the core and mod defs, sets the player faction and the current map, then reads commands
// one line at a time. Each line is echoed and run through Run, where Named, ThingNamed, PawnNamed
// and Cell turn words into defs, things and cells. An exception in one command is printed, and the
// next line still runs.
var root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
PlayDataLoader.LoadAllPlayData(Path.Combine(root, "stubs", "Core"), root);
// This must be set before any spawn, because thoughts about a death go only to pawns of this
// faction.
Faction.OfPlayer = new Faction(DefDatabase<FactionDef>.GetNamed("PlayerColony"));
// The tick manager ticks the things of Find.CurrentMap, so this must be set before any tick
// command.
var map = Find.CurrentMap = new Map(50);

var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
string line;
while ((line = input.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine("> " + line);
    // An exception wrapped in another, as reflection calls throw them, is shown by its inner
    // message.
    try { Run(words); }
    catch (Exception ex) { Console.WriteLine("error: " + (ex.InnerException ?? ex).Message); }
}

void Run(string[] w)
{
    switch (w[0])
    {
        case "spawn":
            // A name that is not a pawn kind spawns a plain thing (spawn <def> x,z). A pawn also
            // takes one name word and an optional xenotype word.
            var kind = DefDatabase<PawnKindDef>.GetNamedSilentFail(w[1]);
            if (kind == null)
            {
                GenSpawn.Spawn(ThingMaker.MakeThing(Named<ThingDef>(w[1])), Cell(w[2]), map);
                break;
            }
            var xenotype = w.Length > 4 ? Named<XenotypeDef>(w[4]) : null;
            var pawn = PawnGenerator.GeneratePawn(new PawnGenerationRequest(kind, Faction.OfPlayer, forcedXenotype: xenotype));
            pawn.Name = NameTriple.FromString(w[3]);
            GenSpawn.Spawn(pawn, Cell(w[2]), map);
            break;
        case "hediff": PawnNamed(w[1]).health.AddHediff(HediffMaker.MakeHediff(Named<HediffDef>(w[2]), PawnNamed(w[1]))); break;
        case "gene": PawnNamed(w[1]).genes.AddGene(Named<GeneDef>(w[2]), true); break;
        // A count of zero or less runs no tick.
        case "tick": for (int i = int.Parse(w[1]); i > 0; i--) Find.TickManager.DoSingleTick(); break;
        case "kill": PawnNamed(w[1]).Kill(null); break;
        case "damage": ThingNamed(w[1]).TakeDamage(new DamageInfo(Named<DamageDef>("Bullet"), float.Parse(w[2]))); break;
        case "cast":
            // A target with a comma is read as a cell, and anything else as a thing's label. An
            // ability the pawn lacks makes First throw.
            PawnNamed(w[1]).abilities.abilities.First(a => a.def.defName == w[2]).Activate(w[3].Contains(',') ? new LocalTargetInfo(Cell(w[3])) : new LocalTargetInfo(ThingNamed(w[3])), default);
            break;
        case "list": map.things.ForEach(thing => Console.WriteLine(Describe(thing))); break;
        case "save": Scribe.SaveMap(map, w[1]); break;
        case "load": Scribe.LoadMap(map, w[1]); break;
        default: Console.WriteLine($"unknown command {w[0]}"); break;
    }
}

T Named<T>(string defName) where T : Def => DefDatabase<T>.GetNamedSilentFail(defName) ?? throw new ArgumentException($"no {typeof(T).Name} named {defName}");
Thing ThingNamed(string name) => map.things.Find(t => t.LabelShort == name) ?? throw new ArgumentException($"nothing named {name} on the map");
Pawn PawnNamed(string name) => ThingNamed(name) as Pawn ?? throw new ArgumentException($"{name} is not a pawn");
// "3,4" gives the cell (3, 0, 4), and y is always 0.
IntVec3 Cell(string text) => new(int.Parse(text.Split(',')[0]), 0, int.Parse(text.Split(',')[1]));

string Describe(Thing thing)
{
    var text = $"{thing.LabelShort} [{thing.def}] at {thing.Position}, hit points {thing.HitPoints} {thing.GetInspectString()}";
    if (thing is not Pawn p) return text;
    string Join<T>(IEnumerable<T> items) => string.Join(", ", items);
    return text + $"\n  xenotype {p.genes.Xenotype}, genes: {Join(p.genes.GenesListForReading.Select(g => g.def))}"
        + $"\n  hediffs: {Join(p.health.hediffSet.hediffs.Select(h => h.def))}; skills: {Join(p.skills.skills.Select(s => $"{s.def} {s.Level}"))}"
        + $"\n  apparel: {Join(p.apparel.WornApparel.Select(a => $"{a.def} of {a.Stuff}, {a.TryGetComp<CompQuality>()?.Quality}"))}; abilities: {Join(p.abilities.abilities.Select(a => a.def))}"
        + $"\n  memories: {Join(p.memories)}";
}
