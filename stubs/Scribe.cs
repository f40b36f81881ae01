// Stand-in for the game's saving and loading (Verse): not the game. A save is an XML file of the map's
// things but pawns and corpses, which stay on the map across a load.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
namespace Verse;

public interface IExposable
{
    void ExposeData();
}

public enum LoadSaveMode { Inactive, Saving, LoadingVars }

public enum LookMode { Value, Deep }

public static class Scribe
{
    public static LoadSaveMode mode;
    internal static XElement curNode;

    public static void SaveMap(Map map, string path)
    {
        mode = LoadSaveMode.Saving;
        curNode = new XElement("things");
        Saved(map).ForEach(thing => WriteDeep("thing", thing));
        curNode.Save(path);
        mode = LoadSaveMode.Inactive;
    }

    public static void LoadMap(Map map, string path)
    {
        Saved(map).ForEach(thing => thing.DeSpawn());
        mode = LoadSaveMode.LoadingVars;
        var things = XElement.Load(path).Elements().Select(ReadDeep<Thing>).ToList();
        mode = LoadSaveMode.Inactive;
        things.ForEach(thing => GenSpawn.Spawn(thing, thing.Position, map));
    }

    private static List<Thing> Saved(Map map) => map.things.Where(thing => thing is not Pawn and not Corpse).ToList();

    internal static void WriteDeep(string label, IExposable obj)
    {
        var parent = curNode;
        curNode = new XElement(label, new XAttribute("Class", obj.GetType().FullName));
        parent.Add(curNode);
        obj.ExposeData();
        curNode = parent;
    }

    internal static T ReadDeep<T>(XElement node)
    {
        var obj = (IExposable)Activator.CreateInstance(GenTypes.GetTypeInAnyAssembly(node.Attribute("Class").Value));
        var parent = curNode;
        curNode = node;
        obj.ExposeData();
        curNode = parent;
        return (T)obj;
    }

    internal static string ValueToString(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
}

public static class Scribe_Values
{
    /// <summary>
    /// Defs pass through Scribe_Values here and are read back by defName. The game logs an error
    /// for a Def given to Scribe_Values and expects Scribe_Defs instead.
    /// </summary>
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        if (Scribe.mode == LoadSaveMode.Saving && value != null)
            Scribe.curNode.Add(new XElement(label, Scribe.ValueToString(value)));
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            var node = Scribe.curNode.Element(label);
            value = node == null ? defaultValue : (T)ParseHelper.FromString(node.Value, typeof(T));
        }
    }
}

public static class Scribe_Collections
{
    public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
    {
        if (Scribe.mode == LoadSaveMode.Saving && list != null)
        {
            var parent = Scribe.curNode;
            Scribe.curNode = new XElement(label);
            parent.Add(Scribe.curNode);
            foreach (var item in list)
                if (lookMode == LookMode.Deep) Scribe.WriteDeep("li", (IExposable)item);
                else Scribe.curNode.Add(new XElement("li", Scribe.ValueToString(item)));
            Scribe.curNode = parent;
        }
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
            list = Scribe.curNode.Element(label)?.Elements("li")
                .Select(li => lookMode == LookMode.Deep ? Scribe.ReadDeep<T>(li) : (T)ParseHelper.FromString(li.Value, typeof(T)))
                .ToList();
    }
}
