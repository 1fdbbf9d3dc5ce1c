// Stand-in for RimWorld 1.5 (Verse), not the game: what this mod calls, loading, ticking and saving in memory.
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using RimWorld;
global using UnityEngine;
global using Verse;
global using Verse.AI;
global using Verse.AI.Group;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Verse;

public record struct IntVec3(int x, int y, int z)
{
    public static IntVec3 North => new(0, 0, 1);
    public static IntVec3 East => new(1, 0, 0);
    public static IntVec3 South => new(0, 0, -1);
    public static IntVec3 West => new(-1, 0, 0);
    public static IntVec3 Invalid => new(-1000, -1000, -1000);
}

public record struct IntVec2(int x, int z);

public record struct FloatRange(float min, float max);

public record struct Rot4(IntVec3 FacingCell)
{
    public static Rot4 FromIntVec3(IntVec3 offset) => new(offset);
}

public record struct LocalTargetInfo(Thing Thing)
{
    public Pawn Pawn => Thing as Pawn;
    public static implicit operator LocalTargetInfo(Thing thing) => new(thing);
}

public record struct TaggedString(string RawText)
{
    public TaggedString CapitalizeFirst() => RawText.CapitalizeFirst();
    public override string ToString() => RawText;
    public static implicit operator string(TaggedString taggedString) => taggedString.RawText;
    public static implicit operator TaggedString(string str) => new(str);
}

public record struct NamedArgument(object arg)
{
    public static implicit operator NamedArgument(Thing value) => new(value);
}

public enum DestroyMode { Vanish, WillReplace, Deconstruct }

public enum ThingPlaceMode { Direct }

public enum GameFont { Small }

public enum RoofCollapseResponse { None }

public enum LoadSaveMode { Inactive, Saving, LoadingVars }

public class StaticConstructorOnStartup : Attribute;

public class UnsavedAttribute : Attribute;

public interface IExposable
{
    void ExposeData();
}

public interface ILoadReferenceable;

public interface IRoofCollapseAlert
{
    RoofCollapseResponse Notify_OnBeforeRoofCollapse();
}

public class Def
{
    public string defName;
}

public class ThingDef : Def
{
    public Type thingClass;
    public IntVec2 size = new(1, 1);
    public List<CompProperties> comps = [];
    public List<Type> inspectorTabs;
}

public class JobDef : Def
{
    public Type driverClass;
}

public class ThinkTreeDef : Def
{
    public ThinkNode thinkRoot;
}

public class HediffDef : Def;

public class SoundDef : Def;

public class KeyBindingDef : Def;

public class MessageTypeDef : Def;

public class ReservationLayerDef : Def;

public static class KeyBindingDefOf
{
    public static KeyBindingDef Misc2, Misc3, Misc4, Misc5;
}

public static class DefDatabase<T> where T : Def
{
    public static IEnumerable<T> AllDefs => LoadedModManager.defs.OfType<T>();
    /// <summary>
    /// A missing defName throws InvalidOperationException from First; RimWorld's GetNamed logs an
    /// error and returns null.
    /// </summary>
    public static T GetNamed(string defName) => AllDefs.First(def => def.defName == defName);
}

public static class GenTypes
{
    public static Type GetTypeInAnyAssembly(string typeName) => AppDomain.CurrentDomain.GetAssemblies()
        .SelectMany(a => new[] { typeName, "Verse." + typeName, "RimWorld." + typeName }.Select(n => a.GetType(n)))
        .FirstOrDefault(type => type != null) ?? throw new InvalidOperationException("Could not resolve type " + typeName);
}

public class ModContentPack
{
    public string Name;
}

public static class LoadedModManager
{
    internal static List<Def> defs = [];
    private const string CoreDefs = "<Defs><ThingDef><defName>Human</defName><thingClass>Verse.Pawn</thingClass><comps /></ThingDef></Defs>";

    // As RimWorld: About, Assemblies, Defs, Patches, DefOfs, Keyed, then the Mod.
    public static Mod LoadMod(string rootDir)
    {
        var content = new ModContentPack { Name = Xml(rootDir, "About/About.xml").DocumentElement["name"].InnerText };
        var types = Directory.GetFiles(Path.Combine(rootDir, "Assemblies"), "*.dll").Select(Assembly.LoadFrom)
            .SelectMany(a => a.GetTypes()).ToList();
        var doc = new XmlDocument();
        doc.LoadXml(CoreDefs);
        Elements(rootDir, "Defs").ToList().ForEach(def => doc.DocumentElement.AppendChild(doc.ImportNode(def, true)));
        // Each patch is applied as an add, whatever its Class: the children of its value go under
        // every node its xpath selects. RimWorld also has remove, replace, insert and other
        // operations, chosen by the Class attribute.
        foreach (var operation in Elements(rootDir, "Patches"))
        {
            foreach (var target in doc.SelectNodes(operation["xpath"].InnerText).OfType<XmlNode>())
            {
                Children(operation["value"]).ToList().ForEach(value => target.AppendChild(doc.ImportNode(value, true)));
            }
        }

        defs.AddRange(Children(doc.DocumentElement).Select(def => (Def)Parse(def, GenTypes.GetTypeInAnyAssembly(def.Name))));
        foreach (var field in types.Where(type => type.IsDefined(typeof(DefOf))).SelectMany(type => type.GetFields()))
        {
            var def = defs.FirstOrDefault(d => d.defName == field.Name && field.FieldType.IsInstanceOfType(d));
            if (def == null)
            {
                Log.Warning("Failed to find " + field.FieldType.Name + " named " + field.Name);
            }

            field.SetValue(null, def);
        }

        Elements(rootDir, "Languages/English/Keyed").ToList().ForEach(key => Translator.keyed[key.Name] = key.InnerText);
        return (Mod)Activator.CreateInstance(types.First(type => type.IsSubclassOf(typeof(Mod))), content);
    }

    private static XmlDocument Xml(string rootDir, string file)
    {
        var doc = new XmlDocument();
        doc.Load(Path.Combine(rootDir, file));
        return doc;
    }

    private static IEnumerable<XmlElement> Children(XmlNode node) => node.ChildNodes.OfType<XmlElement>();

    private static IEnumerable<XmlElement> Elements(string rootDir, string folder) => Directory
        .GetFiles(Path.Combine(rootDir, folder), "*.xml", SearchOption.AllDirectories)
        .SelectMany(file => Children(Xml(rootDir, file).DocumentElement));

    private static object Parse(XmlNode node, Type type)
    {
        type = node.Attributes["Class"] is XmlAttribute cls ? GenTypes.GetTypeInAnyAssembly(cls.Value) : type;
        return type == typeof(string) ? node.InnerText
            : type == typeof(Type) ? GenTypes.GetTypeInAnyAssembly(node.InnerText.Trim())
            : Fill(Activator.CreateInstance(type), node);
    }

    private static object Fill(object obj, XmlNode node)
    {
        foreach (var child in Children(node))
        {
            if (obj is IList list)
            {
                list.Add(Parse(child, obj.GetType().GetGenericArguments()[0]));
            }
            else if (obj.GetType().GetField(child.Name) is FieldInfo field)
            {
                field.SetValue(obj, Parse(child, field.FieldType));
            }
        }

        return obj;
    }
}

public static class Translator
{
    internal static Dictionary<string, string> keyed = [];

    public static TaggedString Translate(this string key, params NamedArgument[] args) =>
        string.Format(keyed.TryGetValue(key, out var text) ? text : key, args.Select(a => a.arg).ToArray());
}

public static class GenText
{
    public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);
    public static string CapitalizeFirst(this string str) => str.NullOrEmpty() ? str : char.ToUpper(str[0]) + str.Substring(1);
}

public static class Log
{
    public static void Warning(string text) => Console.WriteLine("Warning: " + text);
}

public static class Prefs
{
    public static bool DevMode;
}

public abstract class ModSettings : IExposable
{
    internal static Dictionary<Type, Dictionary<string, object>> files = [];
    public virtual void ExposeData() { }
    /// <summary>
    /// Settings go to an in-memory tree keyed by settings type, not to a file as in RimWorld, so
    /// they last only as long as the process.
    /// </summary>
    public void Write() => files[GetType()] = Scribe.Save(this);
}

public abstract class Mod(ModContentPack content)
{
    private ModSettings modSettings;
    public ModContentPack Content => content;

    public T GetSettings<T>() where T : ModSettings, new()
    {
        if (modSettings == null && ModSettings.files.TryGetValue(typeof(T), out var file))
        {
            Scribe.Load(modSettings = new T(), file);
        }

        return (T)(modSettings ??= new T());
    }

    public virtual void WriteSettings() => modSettings?.Write();
    public virtual string SettingsCategory() => "";
    public virtual void DoSettingsWindowContents(Rect inRect) { }
}

public static class Scribe
{
    public static LoadSaveMode mode;
    private static Dictionary<string, object> node;
    // ExposeData writes into, and reads from, a tree of labels in memory.
    public static Dictionary<string, object> Save(IExposable obj) => Run(obj, new(), LoadSaveMode.Saving);
    public static void Load(IExposable obj, Dictionary<string, object> tree) => Run(obj, tree, LoadSaveMode.LoadingVars);

    private static Dictionary<string, object> Run(IExposable obj, Dictionary<string, object> tree, LoadSaveMode newMode)
    {
        var (oldNode, oldMode) = (node, mode);
        (node, mode) = (tree, newMode);
        obj?.ExposeData();
        (node, mode) = (oldNode, oldMode);
        return tree;
    }

    internal static void Look<T>(ref T value, string label, T defaultValue)
    {
        if (mode == LoadSaveMode.Saving)
        {
            node[label] = value;
        }
        else if (mode == LoadSaveMode.LoadingVars)
        {
            value = node.TryGetValue(label, out var saved) ? (T)saved : defaultValue;
        }
    }
}

public static class Scribe_Values
{
    /// <summary>
    /// Saving stores the value even when it equals defaultValue; RimWorld leaves such a value out
    /// unless forceSave is set.
    /// </summary>
    public static void Look<T>(ref T value, string label, T defaultValue = default) =>
        Scribe.Look(ref value, label, defaultValue);
}

public static class Scribe_References
{
    /// <summary>
    /// The object itself is stored and handed back, not its load ID, so a load yields the same
    /// instance; RimWorld saves an ID and resolves it to an object after loading.
    /// </summary>
    public static void Look<T>(ref T refee, string label) where T : ILoadReferenceable =>
        Scribe.Look(ref refee, label, default);
}

public static class Scribe_Deep
{
    public static void Look<T>(ref T target, string label) where T : IExposable, new()
    {
        var tree = Scribe.mode == LoadSaveMode.Saving ? Scribe.Save(target) : null;
        Scribe.Look(ref tree, label, null);
        if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            Scribe.Load(target = tree == null ? default : new T(), tree);
        }
    }
}

public class CompProperties
{
    public Type compClass;
}

public class ThingComp
{
    public ThingWithComps parent;
    public virtual void PostExposeData() { }
    public virtual IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn) => [];
}

public static class ThingCompUtility
{
    public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
    public static bool TryGetComp<T>(this Thing thing, out T comp) where T : ThingComp => (comp = thing.TryGetComp<T>()) != null;
}

public class Thing : IExposable, ILoadReferenceable
{
    public ThingDef def;
    public IntVec3 Position;
    public Rot4 Rotation;
    public Map Map;
    public bool Destroyed;
    public bool forbidden;
    internal Pawn carrier;
    public bool Spawned => Map != null;
    public Map MapHeld => Map ?? carrier?.MapHeld;
    public Vector3 DrawPos => new(Position.x, Position.y, Position.z);
    public virtual string LabelShort => def.defName;
    public string LabelShortCap => LabelShort.CapitalizeFirst();
    public override string ToString() => LabelShort;
    public virtual void SpawnSetup(Map map, bool respawningAfterLoad) => (Map = map).things.Add(this);

    public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
    {
        Map.things.Remove(this);
        Map = null;
    }

    public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
    {
        if (Spawned)
        {
            DeSpawn(mode);
        }

        Destroyed = true;
    }

    public virtual void Tick() { }
    public virtual void TickRare() { }
    /// <summary>
    /// Saves nothing of the thing itself; RimWorld's Thing saves its def, ID, position and other
    /// state here.
    /// </summary>
    public virtual void ExposeData() { }
    public virtual string GetInspectString() => "";
    public virtual IEnumerable<Gizmo> GetGizmos() => [];
    public virtual IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) => [];
    public virtual void DrawExtraSelectionOverlays() { }
}

public class ThingWithComps : Thing
{
    public List<ThingComp> AllComps = [];
    public T GetComp<T>() where T : ThingComp => AllComps.OfType<T>().FirstOrDefault();
    public IEnumerable<T> GetComps<T>() => AllComps.OfType<T>();
    public override void ExposeData() => AllComps.ForEach(comp => comp.PostExposeData());

    public override IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) =>
        AllComps.SelectMany(comp => comp.CompFloatMenuOptions(selPawn));
}

public class Building : ThingWithComps;

public class Pawn : ThingWithComps
{
    public string Name;
    public Faction Faction;
    public bool InMentalState;
    public Pawn_HealthTracker health = new();
    public Pawn_Ownership ownership = new();
    public Pawn_JobTracker jobs => field ??= new Pawn_JobTracker(this);
    public Pawn_CarryTracker carryTracker => field ??= new Pawn_CarryTracker(this);
    public override string LabelShort => Name;
    public TaggedString NameShortColored => Name;
    public bool IsColonist => Faction == Faction.OfPlayer;
    public Job CurJob => jobs.curJob;
    public JobDef CurJobDef => CurJob?.def;
    public override void Tick() => jobs.JobTrackerTick();
}

public class Pawn_CarryTracker(Pawn pawn)
{
    public Thing CarriedThing;

    public void TryStartCarry(Thing item)
    {
        item.DeSpawn();
        (CarriedThing, item.carrier) = (item, pawn);
    }

    /// <summary>
    /// Ignores mode and always returns true; RimWorld's drop can fail and return false.
    /// </summary>
    public bool TryDropCarriedThing(IntVec3 dropLoc, ThingPlaceMode mode, out Thing resultingThing)
    {
        (resultingThing, CarriedThing) = (CarriedThing, null);
        resultingThing.carrier = null;
        GenSpawn.Spawn(resultingThing, dropLoc, pawn.Map);
        return true;
    }
}

public class Hediff
{
    public HediffDef def;
}

public class HediffSet
{
    public List<Hediff> hediffs = [];
    public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.Find(hediff => hediff.def == def);
}

public class Pawn_HealthTracker
{
    public HediffSet hediffSet = new();

    public Hediff AddHediff(HediffDef def)
    {
        var hediff = new Hediff { def = def };
        hediffSet.hediffs.Add(hediff);
        return hediff;
    }

    public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        var thing = (ThingWithComps)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        thing.AllComps.AddRange(def.comps.Select(props => (ThingComp)Activator.CreateInstance(props.compClass)));
        thing.AllComps.ForEach(comp => comp.parent = thing);

        return thing;
    }
}

public static class GenSpawn
{
    public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
    {
        newThing.Position = loc;
        newThing.SpawnSetup(map, false);
        return newThing;
    }
}

public static class GenThing
{
    public static Vector3 TrueCenter(this Thing t) => t.DrawPos;
}

public class Map
{
    public List<Thing> things = [];
    public List<Lord> lords = [];
    public List<(Pawn claimant, Thing target, Job job)> reservations = [];
    public MapPawns mapPawns => new(this);
}

public class MapPawns(Map map)
{
    public IReadOnlyList<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
}

public class TickManager
{
    public int TicksGame;

    public void DoSingleTick()
    {
        TicksGame++;
        // Every spawned thing gets Tick each tick, and all of them get TickRare together when
        // TicksGame is a multiple of 250, whatever the def's tickerType. RimWorld ticks a thing by
        // its tickerType and spreads rare ticks across the interval.
        foreach (var thing in Find.CurrentMap.things.ToList().Where(thing => thing.Spawned))
        {
            thing.Tick();
            if (TicksGame % 250 == 0)
            {
                thing.TickRare();
            }
        }
    }
}

public static class Find
{
    public static Map CurrentMap;
    public static TickManager TickManager = new();
    public static WindowStack WindowStack = new();
    public static Targeter Targeter = new();
    public static Selector Selector = new();
}

public static class Messages
{
    public static List<string> shown = [];
    /// <summary>
    /// Only records the text; RimWorld shows it on screen.
    /// </summary>
    public static void Message(string text, MessageTypeDef def, bool historical = true) => shown.Add(text);
}

public class Window;

public class WindowStack
{
    public List<Window> Windows = [];
    public void Add(Window window) => Windows.Add(window);
}

public class FloatMenu(List<FloatMenuOption> options) : Window
{
    public List<FloatMenuOption> options = options;
}

public class FloatMenuOption(string label, Action action)
{
    public string Label = label;
    public Action action = action;
}

public class Gizmo
{
    public bool disabled;
    /// <summary>
    /// The reason is ignored; RimWorld keeps it as disabledReason for the tooltip.
    /// </summary>
    public void Disable(string reason = null) => disabled = true;
}

public class Command_Action : Gizmo
{
    public string defaultLabel;
    public string defaultDesc;
    public Texture2D icon;
    public KeyBindingDef hotKey;
    public Action action;
}

public abstract class ITab
{
    public string labelKey;
    protected Vector2 size;
    protected Thing SelThing => Find.Selector.SingleSelectedThing;
    protected abstract void FillTab();
    public void DoTabGUI() => FillTab();
}

public class Listing_Standard
{
    public bool maxOneColumn;
    public float CurHeight;
    public void Begin(Rect rect) { }
    public void End() { }
    public void Gap(float gapHeight) => CurHeight += gapHeight;

    public bool ButtonTextLabeledPct(string label, string buttonLabel, float labelPct, TextAnchor anchor = TextAnchor.MiddleLeft,
        string highlightTag = null, string tooltip = null, Texture2D labelIcon = null) => Widgets.Clicked(label);
}

public static class Widgets
{
    // The host sets the label of the button that the next draw clicks.
    public static string clickedLabel;
    internal static bool Clicked(string label) => label == clickedLabel && (clickedLabel = null) == null;
    public static void MouseAttachedLabel(string label, float xOffset, float yOffset) { }
}

public static class Text
{
    public static GameFont Font;
    public static float LineHeight => 22f;
}

public static class GenUI
{
    /// <summary>
    /// Returns the rect unchanged; RimWorld shrinks it by margin on every side.
    /// </summary>
    public static Rect ContractedBy(this Rect rect, float margin) => rect;
    public static void DrawMouseAttachment(Texture2D icon) { }
}

public static class GenDraw
{
    public static void DrawLineBetween(Vector3 A, Vector3 B) { }
    public static void DrawTargetHighlight(LocalTargetInfo targ) { }
}

public static class ContentFinder<T> where T : class
{
    /// <summary>
    /// Always null, so icons stay null; RimWorld returns the loaded asset and gives null, with an
    /// error, only for a missing path.
    /// </summary>
    public static T Get(string itemPath) => null;
}

public static class BaseContent
{
    public static Texture2D ClearTex;
}
