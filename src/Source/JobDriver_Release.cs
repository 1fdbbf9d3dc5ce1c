/*
 * Runs the job in which a pawn reserves a releasing container, walks until it touches it, and
 * waits there for as many ticks as a capture takes. It then clears the container's held pawn. The
 * job ends early if the container is despawned, null or forbidden, or leaves the Releasing state.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace HumanoidContainment
{
    public class JobDriver_Release : JobDriver
    {
        private const TargetIndex ContainerIndex = TargetIndex.A;

        private Building_HumanoidContainer Container => job.GetTarget(ContainerIndex).Thing as Building_HumanoidContainer;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return pawn.Reserve(Container, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedNullOrForbidden(ContainerIndex);

            this.FailOn(() => { return Container?.GetContainmentState() != ContainmentState.Releasing; });

            yield return Toils_Goto.GotoThing(ContainerIndex, PathEndMode.ClosestTouch);
            yield return Toils_General.WaitWith(ContainerIndex, JobDriver_Capture.ContainDurationTicks, true);
            yield return Toils_General.Do(delegate { Container.SetHeldPawn(null); });
        }
    }
}
