// Stand-in for RimWorld 1.5 (namespace RimWorld), not the game: what this mod calls.
namespace RimWorld;

public class DefOf : Attribute;

public static class DefOfHelper
{
    public static void EnsureInitializedInCtor(Type defOf) { }
}

public static class MessageTypeDefOf
{
    public static MessageTypeDef NeutralEvent, RejectInput;
}

public static class SoundDefOf
{
    public static SoundDef Tick_High, Tick_Tiny, Roping;
}

public static class JobDefOf
{
    public static JobDef LayDown;
}

public class Faction
{
    public static readonly Faction OfPlayer = new();
}

public class Pawn_Ownership
{
    public Thing OwnedBed;

    public bool UnclaimBed()
    {
        OwnedBed = null;
        return true;
    }
}

public static class ForbidUtility
{
    /// <summary>
    /// The faction argument is ignored here; RimWorld reports things as forbidden only to the
    /// player faction.
    /// </summary>
    public static bool IsForbidden(this Thing t, Faction faction) => t.forbidden;
    public static void SetForbidden(this Thing t, bool value) => t.forbidden = value;
}

public static class GenDate
{
    public static string ToStringTicksToPeriod(this int numTicks) => (numTicks / 2500f).ToString("0.##") + " hours";
}

public static class FloatMenuUtility
{
    public static FloatMenuOption DecoratePrioritizedTask(FloatMenuOption option, Pawn pawn, LocalTargetInfo target) => option;
}

public class WorkGiverDef : Def
{
    public Type giverClass;
    public WorkGiver_Scanner Worker => field ??= (WorkGiver_Scanner)Activator.CreateInstance(giverClass);
}

public abstract class WorkGiver_Scanner
{
    public virtual IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn) => [];
    public virtual bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false) => JobOnThing(pawn, t, forced) != null;
    public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
}

public class Selector
{
    public Thing SingleSelectedThing;
}

public class TargetingParameters
{
    public static TargetingParameters ForPawns() => new();
}

public class Targeter
{
    public Action<LocalTargetInfo> action;
    public Func<LocalTargetInfo, bool> targetValidator;

    /// <summary>
    /// Only stores the action and validator, calling neither; RimWorld enters targeting mode and
    /// runs the action when the player clicks a valid target.
    /// </summary>
    public void BeginTargeting(TargetingParameters targetParams, Action<LocalTargetInfo> action, Action<LocalTargetInfo> highlightAction,
        Func<LocalTargetInfo, bool> targetValidator, Pawn caster = null, Action actionWhenFinished = null, Texture2D mouseAttachment = null,
        bool playSoundOnAction = true, Action<LocalTargetInfo> onGuiAction = null) =>
        (this.action, this.targetValidator) = (action, targetValidator);
}
