// Stand-in for the game's things, map and ticking (Verse): not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse;

public enum DestroyMode { Vanish }

public enum ThingPlaceMode { Near }

public enum ProjectileHitFlags { All }

public struct IntVec3
{
    public int x, y, z;

    public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

    public Vector3 ToVector3Shifted() => new(x + 0.5f, y, z + 0.5f);
    public override string ToString() => $"({x}, {y}, {z})";
}

public static class Vector3Utility
{
    public static IntVec3 ToIntVec3(this Vector3 v) => new((int)Math.Floor(v.x), 0, (int)Math.Floor(v.z));
}

public struct LocalTargetInfo
{
    private readonly Thing thing;
    private readonly IntVec3 cell;

    public LocalTargetInfo(Thing thing) { this.thing = thing; cell = default; }
    public LocalTargetInfo(IntVec3 cell) { thing = null; this.cell = cell; }

    public Thing Thing => thing;
    public IntVec3 Cell => thing?.Position ?? cell;
}

public class Map
{
    public readonly int Size;
    public readonly List<Thing> things = new();

    public Map(int size) { Size = size; }
}

public static class Find
{
    public static TickManager TickManager = new();
    public static Map CurrentMap;
}

public class TickManager
{
    public int TicksGame { get; private set; }

    public void DoSingleTick()
    {
        TicksGame++;
        // Every spawned thing ticks on every tick here, with none of the game's ticker types or
        // tick intervals.
        foreach (var thing in Find.CurrentMap.things.ToList().Where(t => t.Spawned)) thing.DoTick();
    }
}

public class Thing : IExposable
{
    public ThingDef def;
    public ThingDef Stuff;
    public IntVec3 Position;
    public Map Map;
    public int HitPoints = 100;
    public bool Destroyed;

    public bool Spawned => Map != null;
    public virtual string LabelShort => def.label;
    public virtual Vector3 DrawPos => Position.ToVector3Shifted();

    protected virtual void Tick() { }
    internal void DoTick() => Tick();

    public virtual string GetInspectString() => "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(DamageInfo dinfo)
    {
        // Damage comes straight off hit points, rounded, with no armor or damage worker. A pawn
        // loses these hit points too and dies at zero, where the game damages its body parts
        // instead.
        HitPoints -= (int)Math.Round(dinfo.Amount);
        Log.Message($"{LabelShort} takes {dinfo}, hit points now {HitPoints}");
        if (HitPoints > 0) return;
        if (this is Pawn pawn) pawn.Kill(dinfo);
        else Destroy();
    }

    public void DeSpawn()
    {
        Map.things.Remove(this);
        Map = null;
    }

    public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
    {
        Destroyed = true;
        if (Spawned) DeSpawn();
    }

    public virtual void ExposeData()
    {
        Scribe_Values.Look(ref def, "def");
        Scribe_Values.Look(ref Stuff, "stuff");
        Scribe_Values.Look(ref Position.x, "x");
        Scribe_Values.Look(ref Position.z, "z");
    }
}

public class CompProperties
{
    public Type compClass;

    internal static List<T> MakeComps<T>(IEnumerable<CompProperties> allProps, Action<T, CompProperties> init) =>
        allProps.Select(props =>
        {
            var comp = (T)Activator.CreateInstance(props.compClass);
            init(comp, props);
            return comp;
        }).ToList();
}

public class ThingComp
{
    public ThingWithComps parent;
    public CompProperties props;

    public virtual void PostExposeData() { }
}

public class ThingWithComps : Thing
{
    public List<ThingComp> comps = new();

    public T TryGetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

    internal void InitializeComps() => comps = CompProperties.MakeComps<ThingComp>(def.comps, (comp, props) => { comp.parent = this; comp.props = props; });

    public override void ExposeData()
    {
        base.ExposeData();
        if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
        comps.ForEach(comp => comp.PostExposeData());
    }
}

public class Apparel : ThingWithComps
{
    public Pawn Wearer;

    public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
    {
        Wearer?.apparel.WornApparel.Remove(this);
        Wearer = null;
        base.Destroy(mode);
    }
}

public class Corpse : ThingWithComps
{
    public Pawn InnerPawn;

    public override string LabelShort => $"{def.label} of {InnerPawn.LabelShort}";
}

public class Projectile : ThingWithComps
{
    public Thing launcher;
    public LocalTargetInfo usedTarget;

    /// <summary>
    /// The origin, the intended target and the hit flags are ignored.
    /// </summary>
    public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags)
    {
        this.launcher = launcher;
        this.usedTarget = usedTarget;
    }

    protected override void Tick()
    {
        base.Tick();
        // The projectile lands on its first tick after spawning, with no flight, while the game
        // moves it toward the target over many ticks.
        var hit = usedTarget.Thing ?? Map.things.FirstOrDefault(t => t is Pawn && t.Position.Equals(usedTarget.Cell));
        Log.Message($"{LabelShort} lands at {usedTarget.Cell} on {hit?.LabelShort ?? "nothing"}");
        if (hit != null && hit.Spawned) hit.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, launcher));
        Destroy();
    }
}

public struct DamageInfo
{
    public DamageInfo(DamageDef def, float amount, Thing instigator = null)
    {
        Def = def;
        Amount = amount;
        Instigator = instigator;
    }

    public DamageDef Def { get; }
    public float Amount { get; private set; }
    public Thing Instigator { get; }

    public void SetAmount(float amount) => Amount = amount;
    public override string ToString() => $"{Amount} {Def} damage from {Instigator?.LabelShort ?? "nobody"}";
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
    {
        var thing = (Thing)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        thing.Stuff = stuff;
        (thing as ThingWithComps)?.InitializeComps();
        return thing;
    }
}

public static class GenSpawn
{
    public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
    {
        // No bounds or already-spawned check is made here, while the game logs an error for
        // either.
        newThing.Position = loc;
        newThing.Map = map;
        map.things.Add(newThing);
        return newThing;
    }
}

public static class GenPlace
{
    // The nearest free cell, by rings around center.
    public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
    {
        var cells = Enumerable.Range(0, map.Size * map.Size).Select(i => new IntVec3(i % map.Size, 0, i / map.Size))
            .Where(cell => !map.things.Any(t => t is not Pawn && t.Position.Equals(cell))).ToList();
        if (cells.Count == 0) return false;
        GenSpawn.Spawn(thing, cells.OrderBy(cell => Math.Max(Math.Abs(cell.x - center.x), Math.Abs(cell.z - center.z))).First(), map);
        return true;
    }
}

public static class GenCollection
{
    public static T RandomElement<T>(this IList<T> list) => list[Rand.RangeInclusive(0, list.Count - 1)];
}

public static class GenDate
{
    public const int TicksPerYear = 3600000;

    public static string ToStringTicksToPeriod(this int numTicks)
    {
        int days = numTicks / 60000;
        float hours = numTicks % 60000 / 2500f;
        return days > 0 ? $"{days} days {hours:0.0} hours" : $"{hours:0.0} hours";
    }
}

public static class Rand
{
    private static System.Random random = new();

    public static int Seed { set => random = new System.Random(value); }
    public static float Value => (float)random.NextDouble();

    public static bool Chance(float chance) => Value < chance;
    public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);
}

public static class Log
{
    public static readonly List<string> Lines = new();
    private static readonly HashSet<int> usedKeys = new();

    public static void Message(string text) => Write(text);
    public static void Warning(string text) => Write("Warning: " + text);
    public static void Error(string text) => Write("Error: " + text);

    public static void ErrorOnce(string text, int key)
    {
        if (usedKeys.Add(key)) Error(text);
    }

    private static void Write(string line)
    {
        Lines.Add(line);
        Console.WriteLine(line);
    }
}

// No renderer: a mote is logged.
public static class MoteMaker
{
    public static void ThrowText(Vector3 loc, Map map, string text, Color color) => Log.Message($"[mote] \"{text}\" at {loc}");
}

public class LookTargets
{
    public LookTargets(Thing thing) { }
}
