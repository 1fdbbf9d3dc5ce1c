// The host's part, as RimWorld would do it, on the stand-in in stubs/.
using RimWorld;
using Verse;

// Defs are looked up by name from here on, so loading the mod comes first.
var mod = LoadedModManager.LoadMod(Path.GetFullPath("src"));
Console.WriteLine("Settings category: " + mod.SettingsCategory());
var map = Find.CurrentMap = new Map();
var container = GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("EHC_HumanoidContainer")), new IntVec3(5, 0, 5), map);
Console.WriteLine(container.GetInspectString());
var human = DefDatabase<ThingDef>.GetNamed("Human");
var (colonist, visitor) = ((Pawn)ThingMaker.MakeThing(human), (Pawn)ThingMaker.MakeThing(human));
(colonist.Name, colonist.Faction, visitor.Name) = ("Colonist", Faction.OfPlayer, "Visitor");
GenSpawn.Spawn(colonist, new IntVec3(1, 0, 1), map);
GenSpawn.Spawn(visitor, new IntVec3(9, 0, 9), map);
// Runs the container's first action gizmo. Find.Targeter.action is set only by BeginTargeting,
// which stores the callback without waiting for a click, so the next line calls it with the
// visitor as the chosen target.
container.GetGizmos().OfType<Command_Action>().First().action();
Find.Targeter.action(visitor);
// The loop ends only once the container's inspect string contains the visitor's name, so it never
// ends if that name never appears.
while (!container.GetInspectString().Contains(visitor.Name))
{
    Find.TickManager.DoSingleTick();
}

Console.WriteLine(container.GetInspectString());
