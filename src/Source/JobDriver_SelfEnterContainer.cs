/*
 * Runs the job in which a pawn reserves a capturing container, steps onto its cell and makes
 * itself the held pawn. The job fails if the container is despawned, null or forbidden, stops
 * capturing, or is not related to this pawn.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace HumanoidContainment
{
    public class JobDriver_SelfEnterContainer : JobDriver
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

            this.FailOn(() => { return Container?.GetContainmentState() != ContainmentState.Capturing; });

            // `!= true` also fails the job when Container is null, since `?.` then gives null
            // rather than false.
            this.FailOn(() => { return Container?.IsRelatedTo(pawn) != true; });

            yield return Toils_Goto.GotoThing(ContainerIndex, PathEndMode.OnCell);
            yield return Toils_General.Do(delegate { Container.SetHeldPawn(pawn); });
        }
    }
}
