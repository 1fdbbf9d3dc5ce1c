/*
 * Job in which a pawn carries another pawn into a humanoid container. With both reserved, the pawn
 * fetches the target unless it already carries it, hauls it to the container, waits while a roping
 * sound plays, then drops it on the container cell and passes it to the container.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace HumanoidContainment
{
    public class JobDriver_Capture : JobDriver
    {
        private const TargetIndex TargetPawnIndex = TargetIndex.A;

        private const TargetIndex ContainerIndex = TargetIndex.B;

        public const int ContainDurationTicks = 300;

        private Pawn TargetPawn => job.GetTarget(TargetPawnIndex).Thing as Pawn;

        private Building_HumanoidContainer Container => job.GetTarget(ContainerIndex).Thing as Building_HumanoidContainer;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            bool success = pawn.Reserve(TargetPawn, job, 1, -1, null, errorOnFailed);
            // The container is reserved only if the target reservation succeeded; either failure
            // keeps the job from starting.
            return success && pawn.Reserve(Container, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDestroyedOrNull(TargetPawnIndex);
            this.FailOnDespawnedNullOrForbidden(ContainerIndex);
            this.FailOnAggroMentalStateAndHostile(TargetPawnIndex);

            // Fail conditions are checked throughout the job, so the capture aborts as soon as the
            // container stops capturing or is gone.
            this.FailOn(() => { return Container?.GetContainmentState() != ContainmentState.Capturing; });

            this.FailOn(() => { return Container?.IsRelatedTo(TargetPawn) != true; });

            if (pawn.carryTracker.CarriedThing != TargetPawn)
            {
                yield return Toils_Goto.GotoThing(TargetPawnIndex, PathEndMode.OnCell);
            }

            yield return Toils_Haul.StartCarryThing(TargetPawnIndex);
            yield return Toils_Goto.GotoThing(ContainerIndex, PathEndMode.ClosestTouch);

            // 300 ticks is five seconds at normal game speed.
            var wait = Toils_General.WaitWith(ContainerIndex, ContainDurationTicks, true);
            wait.PlaySustainerOrSound(SoundDefOf.Roping, 1f);
            yield return wait;

            yield return Toils_General.Do(delegate
            {
                // Direct placement puts the target exactly on the container's cell before the
                // container takes it.
                pawn.carryTracker.TryDropCarriedThing(Container.Position, ThingPlaceMode.Direct, out _);
                Container.SetHeldPawn(TargetPawn);
            });
        }
    }
}
