/*
 * Gives a pawn the stay-in-cell job when the container named by its containable comp holds that
 * same pawn, and otherwise gives no job.
 */
using Verse;
using Verse.AI;

namespace HumanoidContainment
{
    public class JobGiver_StayInContainer : ThinkNode_JobGiver
    {
        protected override Job TryGiveJob(Pawn pawn)
        {
            var container = pawn.TryGetComp<CompContainableHumanoid>()?.Container;
            if (container?.HeldPawn != pawn)
            {
                return null;
            }

            return JobMaker.MakeJob(HCDefOf.EHC_StayInCell, container);
        }
    }
}
