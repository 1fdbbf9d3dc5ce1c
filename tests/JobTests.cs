/*
 * Drives the mod through the in-memory game. A static constructor loads the mod's XML, assemblies
 * and keyed strings once. Each test then makes a fresh current map, spawns containers and humans
 * on it, and acts through gizmos, targeter callbacks, float menus and settings buttons. It then
 * advances game ticks and checks hediffs, messages and container state. TicksGame, Messages.shown
 * and the mod settings are static and carry over from test to test, so tests tick fixed amounts
 * and read only the newest message.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI.Group;
using Xunit;

namespace HumanoidContainment.Tests;

public class JobTests
{
    private static readonly Mod Mod;

    /// <summary>
    /// xUnit builds a new instance per test, so each test ticks only the things on its own map.
    /// </summary>
    private readonly Map map = Find.CurrentMap = new Map();

    /// <summary>
    /// The path climbs from the build output folder to the mod's src folder; the defs and DefOf
    /// fields loaded here are shared by every test.
    /// </summary>
    static JobTests() => Mod = LoadedModManager.LoadMod(Path.Combine(AppContext.BaseDirectory, "../../../../src"));

    /// <summary>
    /// Containers stand at (x, 0, 5), so a test with two of them passes different x values, such as
    /// 5 and 7.
    /// </summary>
    private Building_HumanoidContainer Container(int x = 5) => (Building_HumanoidContainer)GenSpawn.Spawn(
        ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("EHC_HumanoidContainer")), new IntVec3(x, 0, 5), map);

    private Pawn Human(string name, Faction faction = null, ThingDef def = null)
    {
        var pawn = (Pawn)ThingMaker.MakeThing(def ?? DefDatabase<ThingDef>.GetNamed("Human"));
        (pawn.Name, pawn.Faction) = (name, faction);
        // Every human spawns at (1, 0, 1), off any container's cell, so entering a container shows
        // up as a change of Position.
        return (Pawn)GenSpawn.Spawn(pawn, new IntVec3(1, 0, 1), map);
    }

    /// <summary>
    /// Sets the target and then the held pawn directly, giving an occupied container without
    /// running any capture job.
    /// </summary>
    private (Building_HumanoidContainer, Pawn) Held()
    {
        var (container, pawn) = (Container(), Human("Visitor"));
        container.SetTargetPawn(pawn);
        container.SetHeldPawn(pawn);
        return (container, pawn);
    }

    /// <summary>
    /// TicksGame is never reset between tests, so the rare tick on multiples of 250 lands at a
    /// different point in each run; any 250 consecutive ticks hold exactly one.
    /// </summary>
    private static void Tick(int ticks) => Enumerable.Range(0, ticks).ToList().ForEach(_ => Find.TickManager.DoSingleTick());

    /// <summary>
    /// Single throws unless exactly one action gizmo carries the label, so a missing or doubled
    /// button fails the test.
    /// </summary>
    private static void Click(Thing thing, string label) =>
        thing.GetGizmos().OfType<Command_Action>().Single(gizmo => gizmo.defaultLabel == label).action();

    /// <summary>
    /// The stub's labeled button reports a click only for the label set here, and only once; the
    /// menu that draw opens is read as the last window pushed.
    /// </summary>
    private static List<FloatMenuOption> ClickRotation(Action draw)
    {
        Widgets.clickedLabel = "Rotation";
        draw();
        return ((FloatMenu)Find.WindowStack.Windows.Last()).options;
    }

    private static bool Contained(Pawn pawn) => pawn.health.hediffSet.GetFirstHediffOfDef(HCDefOf.EHC_Contained) != null;

    private static Building_HumanoidContainer ContainerOf(Pawn pawn) => pawn.GetComp<CompContainableHumanoid>().Container;

    /// <summary>
    /// Added by hand to a pawn, it counts roof collapse warnings and offers one float menu option,
    /// so tests can see what a container passes on to the pawn it holds.
    /// </summary>
    private class AlertComp : ThingComp, IRoofCollapseAlert
    {
        public int alerts;

        public RoofCollapseResponse Notify_OnBeforeRoofCollapse()
        {
            alerts++;
            return RoofCollapseResponse.None;
        }

        public override IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn) => [new FloatMenuOption("Talk", null)];
    }

    [Fact]
    public void Load_ConstructsModWithDefsPatchAndKeyed()
    {
        Assert.Equal("Humanoid Containment", Mod.SettingsCategory());
        Assert.NotNull(Human("Ann").GetComp<CompContainableHumanoid>());
    }

    [Fact]
    public void ModSettings_RotationChoiceIsTakenByNewContainersAndSaved()
    {
        var options = ClickRotation(() => Mod.DoSettingsWindowContents(new Rect()));
        Assert.Equal(["North", "East", "South", "West"], options.Select(option => option.Label));
        // Option 1 of North, East, South, West picks East, which a container built afterwards
        // takes.
        options[1].action();
        Assert.Equal(IntVec3.East, Container().settings.Rotation);
        Mod.WriteSettings();
        Settings.DefaultRotation = IntVec3.North;
        // A new instance of the mod reads back the settings written above, which restores East
        // after DefaultRotation was set to North.
        Activator.CreateInstance(Mod.GetType(), Mod.Content);
        Assert.Equal(IntVec3.East, Settings.DefaultRotation);
    }

    [Fact]
    public void ContainerSettings_TabSetsRotationAndCopyPasteCarriesIt()
    {
        var (source, other) = (Container(5), Container(7));
        Assert.True(other.GetGizmos().OfType<Command_Action>().Last().disabled);
        Find.Selector.SingleSelectedThing = source;
        ClickRotation(((ITab)Activator.CreateInstance(source.def.inspectorTabs[0])).DoTabGUI)[3].action();
        Assert.NotEqual(IntVec3.West, other.settings.Rotation);
        Click(source, "Copy settings");
        Click(other, "Paste settings");
        Assert.Equal(IntVec3.West, other.settings.Rotation);
    }

    [Fact]
    public void Inspect_ShowsNobodyOrHeldPawnWithTimeAndStateInDevMode()
    {
        Assert.Equal("Contains: Nobody", Container().GetInspectString());
        var (container, _) = Held();
        // 2500 ticks make one in-game hour, the figure the inspect string shows.
        Tick(2500);
        Prefs.DevMode = true;
        Assert.Equal("Contains: Visitor (1 hours)\nState: Occupied", container.GetInspectString());
        Prefs.DevMode = false;
    }

    [Fact]
    public void Capture_RefusedClickMessagesThenColonistCarriesTargetIn()
    {
        var (container, colonist) = (Container(), Human("Colonist", Faction.OfPlayer));
        var (visitor, raging) = (Human("Visitor"), Human("Raging"));
        map.lords.Add(new Lord { ownedPawns = { visitor } });
        visitor.ownership.OwnedBed = colonist;
        raging.InMentalState = true;

        Click(container, "Capture");
        // A pawn whose def has no comps, and a pawn already held by another container, are both
        // refused as targets.
        Assert.False(Find.Targeter.targetValidator(Human("Plain", null, new ThingDef { thingClass = typeof(Pawn) })));
        Assert.False(Find.Targeter.targetValidator(Held().Item2));
        Find.Targeter.action(raging);
        Assert.Equal("In a mental state.", Messages.shown.Last());
        Find.Targeter.action(visitor);
        Click(container, "Cancel");
        Assert.Null(ContainerOf(visitor));
        Click(container, "Capture");
        Find.Targeter.action(visitor);
        // After 300 ticks the colonist is carrying the visitor; one more tick puts the visitor
        // into the container.
        Tick(300);
        Assert.Same(visitor, colonist.carryTracker.CarriedThing);
        Tick(1);
        Assert.True(Contained(visitor) && visitor.GetLord() == null && visitor.ownership.OwnedBed == null);
        Assert.Same(container, ContainerOf(visitor));
        Assert.True(visitor.Spawned && visitor.Position == container.Position);
    }

    [Fact]
    public void Container_ForbiddenTargetGetsNoWorkAndMismatchedTargetIsDropped()
    {
        var (capturing, target) = (Container(7), Human("Target"));
        var colonist = Human("Colonist", Faction.OfPlayer);
        capturing.SetTargetPawn(target);
        capturing.SetForbidden(true);
        Tick(1);
        Assert.Null(colonist.CurJob);
        capturing.SetForbidden(false);
        Tick(1);
        Assert.Same(HCDefOf.EHC_Capture, colonist.CurJobDef);

        var (container, _) = Held();
        // Targeting a pawn from an occupied container leaves it occupied and links no container to
        // that pawn.
        container.SetTargetPawn(target);
        Assert.Equal(ContainmentState.Occupied, container.GetContainmentState());
        Assert.Null(ContainerOf(target));
    }

    [Fact]
    public void Release_ColonistFreesHeldPawnAndCancelKeepsIt()
    {
        var (container, visitor) = Held();
        Human("Colonist", Faction.OfPlayer);
        Click(container, "Release");
        Click(container, "Cancel");
        Assert.Equal(ContainmentState.Occupied, container.GetContainmentState());
        Click(container, "Release");
        Tick(300);
        Assert.True(Contained(visitor));
        Tick(1);
        Assert.Equal(ContainmentState.Empty, container.GetContainmentState());
        Assert.False(Contained(visitor) || ContainerOf(visitor) != null);
    }

    [Fact]
    public void Removal_DestroyFreesHeldAndTargetButReplaceDoesNot()
    {
        var (replaced, kept) = Held();
        // WillReplace keeps the pawn contained, while Deconstruct and the default Vanish below
        // free both held and targeted pawns.
        replaced.Destroy(DestroyMode.WillReplace);
        Assert.True(Contained(kept));
        var (destroyed, held) = Held();
        var (capturing, target) = (Container(7), Human("Target"));
        capturing.SetTargetPawn(target);
        destroyed.Destroy(DestroyMode.Deconstruct);
        capturing.Destroy();
        Assert.False(Contained(held));
        Assert.Null(ContainerOf(held) ?? ContainerOf(target));
    }

    [Fact]
    public void SaveLoad_KeepsHeldPawnTargetTimeSettingsAndLink()
    {
        var (container, pawn) = Held();
        container.settings.Rotation = IntVec3.West;
        Tick(2500);
        var loaded = (Building_HumanoidContainer)ThingMaker.MakeThing(container.def);
        Scribe.Load(loaded, Scribe.Save(container));
        Assert.Equal(ContainmentState.Occupied, loaded.GetContainmentState());
        Assert.Equal(IntVec3.West, loaded.settings.Rotation);
        Assert.Equal(container.GetInspectString(), loaded.GetInspectString());
        var loadedPawn = (Pawn)ThingMaker.MakeThing(pawn.def);
        Scribe.Load(loadedPawn, Scribe.Save(pawn));
        Assert.Same(container, ContainerOf(loadedPawn));
        Scribe.Load(loaded, new());
        Assert.NotNull(loaded.settings);
    }

    [Fact]
    public void Holding_StaysFacingRotationHearsRoofAndIsFreedOutside()
    {
        var (container, pawn) = Held();
        container.settings.Rotation = IntVec3.East;
        Tick(2);
        Assert.Equal(IntVec3.East, pawn.Rotation.FacingCell);
        var alert = new AlertComp();
        pawn.AllComps.Add(alert);
        container.Notify_OnBeforeRoofCollapse();
        Assert.Equal(1, alert.alerts);
        pawn.Position = new IntVec3(9, 0, 9);
        // The pawn now stands off the container's cell; the next rare tick releases it and posts a
        // message.
        Tick(250);
        Assert.Null(container.HeldPawn);
        Assert.Equal("Visitor left the container.", Messages.shown.Last());
    }

    [Fact]
    public void SelfEnter_SelectedColonistEntersAndOccupiedOffersHeldPawnsOptions()
    {
        var (container, colonist) = (Container(), Human("Colonist", Faction.OfPlayer));
        Assert.Single(container.GetFloatMenuOptions(colonist)).action();
        Assert.Equal(container.Position, colonist.Position);
        colonist.AllComps.Add(new AlertComp());
        // The colonist now sits in the container, so another pawn's menu shows only the held
        // pawn's comp option.
        Assert.Equal("Talk", Assert.Single(container.GetFloatMenuOptions(Human("Other"))).Label);
    }
}
