/*
 * Keeps the held pawn in a job that never completes, turning it each tick to face the container's
 * rotation setting. It ends once the container no longer holds this pawn, and
 * JobGiver_StayInContainer hands it out.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace HumanoidContainment
{
    public class JobDriver_StayInCell : JobDriver
    {
        private const TargetIndex ContainerIndex = TargetIndex.A;

        private Building_HumanoidContainer Container => job.GetTarget(ContainerIndex).Thing as Building_HumanoidContainer;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Nothing is reserved; only the fail condition ties this job to the container.
            return true;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOn(() => { return Container?.HeldPawn != pawn; });

            yield return new Toil
            {
                tickAction = delegate { pawn.Rotation = Rot4.FromIntVec3(Container.settings.Rotation); },
                defaultCompleteMode = ToilCompleteMode.Never
            };
        }
    }
}
