// Starts the stand-in game once for all tests, as the example does.
using RimWorld;
using Verse;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MarySue.Tests;

/// <summary>
/// Shared helpers over static game state and one run-wide log, which is why parallel test runs are
/// turned off above.
/// </summary>
public static class Host
{
    static Host()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
        PlayDataLoader.LoadAllPlayData(Path.Combine(root, "stubs", "Core"), root);
        Faction.OfPlayer = new Faction(DefDatabase<FactionDef>.GetNamed("PlayerColony"));
    }

    /// <summary>
    /// Each test gets a fresh 50-cell map, which becomes the current map that Spawn and Tick use.
    /// </summary>
    public static Map NewMap() => Find.CurrentMap = new Map(50);

    public static Pawn Spawn(string kind, int x, int z, XenotypeDef xenotype = null) => (Pawn)GenSpawn.Spawn(
        PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDef.Named(kind), Faction.OfPlayer, forcedXenotype: xenotype)),
        new IntVec3(x, 0, z), Find.CurrentMap);

    public static void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
    }

    /// <summary>
    /// Counts over the whole run's log, so callers subtract an earlier count.
    /// </summary>
    public static int LogCount(string text) => Log.Lines.Count(line => line.Contains(text));
}
