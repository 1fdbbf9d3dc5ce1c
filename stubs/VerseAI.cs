// Stand-in for RimWorld 1.5 (Verse.AI), not the game: jobs run their toils in order, with no pathfinding.
namespace Verse.AI;

public enum TargetIndex { A, B }

public enum PathEndMode { OnCell, ClosestTouch }

public enum JobTag { Misc }

public enum ToilCompleteMode { Instant, Delay, Never }

public class Job
{
    public JobDef def;
    public LocalTargetInfo targetA;
    public LocalTargetInfo targetB;
    public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : targetB;
}

public static class JobMaker
{
    public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB = default) =>
        new Job { def = def, targetA = targetA, targetB = targetB };
}

public class Toil
{
    public Pawn actor;
    public Action initAction;
    public Action tickAction;
    public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
    public int defaultDuration;
}

public abstract class JobDriver
{
    public Pawn pawn;
    public Job job;
    private readonly List<Func<bool>> failConditions = [];
    private List<Toil> toils;
    private int curToilIndex = -1;
    private int ticksLeftThisToil;
    public abstract bool TryMakePreToilReservations(bool errorOnFailed);
    protected abstract IEnumerable<Toil> MakeNewToils();
    public void AddFailCondition(Func<bool> newFailCondition) => failConditions.Add(newFailCondition);

    internal void SetupToils()
    {
        toils = MakeNewToils().ToList();
        ReadyForNextToil();
    }

    internal void DriverTick()
    {
        var toil = toils[curToilIndex];
        if (failConditions.Any(failed => failed()))
        {
            pawn.jobs.EndCurrentJob();
            return;
        }

        toil.tickAction?.Invoke();
        if (toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0)
        {
            ReadyForNextToil();
        }
    }

    public void ReadyForNextToil()
    {
        if (++curToilIndex >= toils.Count || failConditions.Any(failed => failed()))
        {
            pawn.jobs.EndCurrentJob();
            return;
        }

        var toil = toils[curToilIndex];
        (toil.actor, ticksLeftThisToil) = (pawn, toil.defaultDuration);
        toil.initAction?.Invoke();
        if (pawn.jobs.curDriver == this && toil.defaultCompleteMode == ToilCompleteMode.Instant)
        {
            ReadyForNextToil();
        }
    }
}

public class Pawn_JobTracker(Pawn pawn)
{
    public Job curJob;
    public JobDriver curDriver;

    public bool TryTakeOrderedJob(Job job, JobTag? tag = JobTag.Misc)
    {
        StartJob(job);
        return curJob == job;
    }

    public void StartJob(Job newJob)
    {
        EndCurrentJob();
        curJob = newJob;
        curDriver = (JobDriver)Activator.CreateInstance(newJob.def.driverClass);
        (curDriver.pawn, curDriver.job) = (pawn, newJob);
        if (curDriver.TryMakePreToilReservations(false))
        {
            curDriver.SetupToils();
        }
        else
        {
            EndCurrentJob();
        }
    }

    public void EndCurrentJob()
    {
        pawn.MapHeld?.reservations.RemoveAll(r => r.job == curJob);
        (curJob, curDriver) = (null, null);
    }

    // An idle pawn asks the think trees, then a colonist asks the work givers.
    public void JobTrackerTick()
    {
        var job = curJob != null ? null : DefDatabase<ThinkTreeDef>.AllDefs.Select(def => def.thinkRoot.Issue(pawn))
            .Concat((pawn.IsColonist ? DefDatabase<WorkGiverDef>.AllDefs : []).Select(def => def.Worker)
                .SelectMany(scanner => scanner.PotentialWorkThingsGlobal(pawn).Where(t => scanner.HasJobOnThing(pawn, t))
                    .Select(t => scanner.JobOnThing(pawn, t))))
            .FirstOrDefault(found => found != null);
        if (job != null)
        {
            StartJob(job);
        }
        else
        {
            curDriver?.DriverTick();
        }
    }
}

public abstract class ThinkNode
{
    internal abstract Job Issue(Pawn pawn);
}

public abstract class ThinkNode_JobGiver : ThinkNode
{
    protected abstract Job TryGiveJob(Pawn pawn);
    internal override Job Issue(Pawn pawn) => TryGiveJob(pawn);
}

public static class ToilFailConditions
{
    public static JobDriver FailOn(this JobDriver f, Func<bool> condition)
    {
        f.AddFailCondition(condition);
        return f;
    }

    public static JobDriver FailOnDestroyedOrNull(this JobDriver f, TargetIndex ind) =>
        f.FailOn(() => f.job.GetTarget(ind).Thing is not { Destroyed: false });

    public static JobDriver FailOnDespawnedNullOrForbidden(this JobDriver f, TargetIndex ind) =>
        f.FailOn(() => f.job.GetTarget(ind).Thing is not { Spawned: true, forbidden: false });

    /// <summary>
    /// Any mental state fails the job here, and hostility is not checked; RimWorld fails only on an
    /// aggressive mental state in a pawn hostile to the actor.
    /// </summary>
    public static JobDriver FailOnAggroMentalStateAndHostile(this JobDriver f, TargetIndex ind) =>
        f.FailOn(() => f.job.GetTarget(ind).Thing is Pawn { InMentalState: true });
}

public static class ReservationUtility
{
    public static bool CanReserve(this Pawn p, LocalTargetInfo target) =>
        !p.Map.reservations.Any(r => r.target == target.Thing && r.claimant != p);

    /// <summary>
    /// maxPawns, stackCount and layer are ignored, so a target is free only when no other pawn
    /// holds a reservation on it; RimWorld allows up to maxPawns claimants per layer.
    /// </summary>
    public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1,
        ReservationLayerDef layer = null, bool errorOnFailed = true)
    {
        var free = p.CanReserve(target);
        if (free)
        {
            p.Map.reservations.Add((p, target.Thing, job));
        }

        return free;
    }
}

public static class Toils_General
{
    public static Toil Do(Action action) => new Toil { initAction = action };

    /// <summary>
    /// Ignores the target and the progress-bar flag and gives a plain timed wait; RimWorld's
    /// version also turns the pawn to face the target and can show a progress bar.
    /// </summary>
    public static Toil WaitWith(TargetIndex targetInd, int ticks, bool useProgressBar = false) =>
        new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };

    internal static Toil ByActor(Action<Pawn> action)
    {
        var toil = new Toil();
        toil.initAction = () => action(toil.actor);
        return toil;
    }
}

public static class Toils_Goto
{
    // No pathfinding: the pawn is put at its destination at once.
    public static Toil GotoThing(TargetIndex ind, PathEndMode peMode) =>
        Toils_General.ByActor(actor => actor.Position = actor.CurJob.GetTarget(ind).Thing.Position);
}

public static class Toils_Haul
{
    public static Toil StartCarryThing(TargetIndex haulableInd) =>
        Toils_General.ByActor(actor => actor.carryTracker.TryStartCarry(actor.CurJob.GetTarget(haulableInd).Thing));
}

public static class ToilEffects
{
    /// <summary>
    /// Returns the toil unchanged, so no sound plays; RimWorld attaches the sound to the toil.
    /// </summary>
    public static Toil PlaySustainerOrSound(this Toil toil, SoundDef soundDef, float pitchFactor = 1f) => toil;
}
