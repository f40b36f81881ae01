// Stand-in for the game's defs and their loading (Verse): not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Verse;

[AttributeUsage(AttributeTargets.Class)]
public class StaticConstructorOnStartup : Attribute { }

public class Def
{
    public string defName;
    public string label;
    public List<DefModExtension> modExtensions;

    public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
    public override string ToString() => defName;
}

public class DefModExtension { }

public class ThingDef : Def
{
    public Type thingClass = typeof(Thing);
    public List<CompProperties> comps = new();
    public RaceProperties race;
    public ProjectileProperties projectile;
    public bool madeFromStuff;
    public bool isStuff;

    public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
}

public class RaceProperties
{
    public bool humanlike;

    public bool Humanlike => humanlike;
}

public class ProjectileProperties
{
    public DamageDef damageDef;
    public float damageAmountBase;
}

public class PawnKindDef : Def
{
    public ThingDef race;
    public List<ThingDef> apparelRequired = new();
    public List<RimWorld.AbilityDef> abilities = new();

    public static PawnKindDef Named(string defName) => DefDatabase<PawnKindDef>.GetNamed(defName);
}

public class HediffDef : Def
{
    public Type hediffClass = typeof(Hediff);
    public List<HediffCompProperties> comps = new();
    public bool isBad = true;
}

public class DamageDef : Def { }

public static class DefDatabase<T> where T : Def
{
    private static readonly List<T> defsList = new();

    public static IEnumerable<T> AllDefs => defsList;

    public static void Add(T def) => defsList.Add(def);

    public static T GetNamedSilentFail(string defName) => defsList.Find(d => d.defName == defName);

    public static T GetNamed(string defName, bool errorOnFail = true)
    {
        var def = GetNamedSilentFail(defName);
        if (def == null && errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
        return def;
    }
}

public static class GenDefDatabase
{
    public static Def GetDef(Type defType, string defName, bool errorOnFail = true) =>
        (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamed").Invoke(null, new object[] { defName, errorOnFail });

    internal static void Add(Def def) => typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
}

public static class GenTypes
{
    /// <summary>
    /// An unknown name throws here, whereas the game's GetTypeInAnyAssembly returns null.
    /// </summary>
    public static Type GetTypeInAnyAssembly(string name) => AppDomain.CurrentDomain.GetAssemblies()
        .Select(a => a.GetType(name) ?? a.GetType("Verse." + name) ?? a.GetType("RimWorld." + name))
        .FirstOrDefault(t => t != null) ?? throw new ArgumentException("Could not find a type named " + name);
}

public static class ParseHelper
{
    public static object FromString(string text, Type type)
    {
        if (type == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(text);
        if (type.IsEnum) return Enum.Parse(type, text);
        if (typeof(Def).IsAssignableFrom(type)) return GenDefDatabase.GetDef(type, text);
        if (type.IsPrimitive || type == typeof(string)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        Log.Error($"Cannot read a {type.Name} from \"{text}\".");
        return null;
    }
}

public static class DirectXmlToObject
{
    private static readonly List<Action> crossRefs = new();

    public static object ObjectFromXml(XElement node, Type type)
    {
        var className = node.Attribute("Class")?.Value;
        if (className != null) type = GenTypes.GetTypeInAnyAssembly(className);
        var obj = Activator.CreateInstance(type);
        foreach (var child in node.Elements())
        {
            var field = type.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null) Log.Error($"XML error: {type.Name} has no field {child.Name.LocalName}.");
            else Read(child, field.FieldType, value => field.SetValue(obj, value));
        }
        return obj;
    }

    private static void Read(XElement node, Type type, Action<object> set)
    {
        if (typeof(Def).IsAssignableFrom(type)) crossRefs.Add(() => set(GenDefDatabase.GetDef(type, node.Value)));
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(type);
            foreach (var li in node.Elements("li"))
            {
                int index = list.Add(null);
                Read(li, type.GetGenericArguments()[0], value => list[index] = value);
            }
            set(list);
        }
        else if (type.IsClass && type != typeof(string) && type != typeof(Type)) set(ObjectFromXml(node, type));
        else set(ParseHelper.FromString(node.Value, type));
    }

    public static void ResolveCrossRefs()
    {
        crossRefs.ForEach(resolve => resolve());
        crossRefs.Clear();
    }
}

public static class PlayDataLoader
{
    public static void LoadAllPlayData(params string[] modFolders)
    {
        var assemblies = new List<Assembly> { typeof(Def).Assembly };
        foreach (var folder in modFolders)
        {
            var about = Path.Combine(folder, "About", "About.xml");
            if (File.Exists(about)) Log.Message("Loading mod " + XDocument.Load(about).Root.Element("name")?.Value);
            var assemblyFolder = Path.Combine(folder, "Assemblies");
            if (Directory.Exists(assemblyFolder))
                foreach (var file in Directory.GetFiles(assemblyFolder, "*.dll"))
                    assemblies.Add(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(file)) ?? Assembly.LoadFrom(file));
            var defsFolder = Path.Combine(folder, "Defs");
            if (Directory.Exists(defsFolder))
                foreach (var file in Directory.GetFiles(defsFolder, "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
                    foreach (var node in XDocument.Load(file).Root.Elements())
                        GenDefDatabase.Add((Def)DirectXmlToObject.ObjectFromXml(node, GenTypes.GetTypeInAnyAssembly(node.Name.LocalName)));
        }
        DirectXmlToObject.ResolveCrossRefs();

        var types = assemblies.SelectMany(a => a.GetTypes()).ToList();
        foreach (var type in types.Where(t => t.IsDefined(typeof(RimWorld.DefOf))))
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                field.SetValue(null, GenDefDatabase.GetDef(field.FieldType, field.Name, false));
        foreach (var type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
    }
}
