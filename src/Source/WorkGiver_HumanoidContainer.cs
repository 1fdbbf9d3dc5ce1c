/*
 * Offers work on spawned pawns whose containable comp names a container related to them. When both
 * the pawn and the container can be reserved, a capturing container yields a capture job on the
 * pawn and the container, and a releasing one yields a release job on the container alone.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace HumanoidContainment
{
    public class WorkGiver_HumanoidContainer : WorkGiver_Scanner
    {
        public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
        {
            return pawn.Map.mapPawns.AllPawnsSpawned;
        }

        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            var container = t.TryGetComp<CompContainableHumanoid>()?.Container;
            // `t == pawn` stops a worker from capturing or releasing itself, and `!= true` also
            // rejects a thing with no comp or no container.
            if (container?.IsRelatedTo(t as Pawn) != true || t == pawn || !pawn.CanReserve(t) || !pawn.CanReserve(container))
            {
                return null;
            }

            switch (container.GetContainmentState())
            {
                case ContainmentState.Capturing:
                    return JobMaker.MakeJob(HCDefOf.EHC_Capture, t, container);
                case ContainmentState.Releasing:
                    return JobMaker.MakeJob(HCDefOf.EHC_Release, container);
                default:
                    return null;
            }
        }
    }
}
