/*
 * Pawn component that remembers the humanoid container it belongs to, keeping the link only when
 * that container says it is related to the parent pawn.
 */
using Verse;

namespace HumanoidContainment
{
    public class CompContainableHumanoid : ThingComp
    {
        private Building_HumanoidContainer container;

        public Building_HumanoidContainer Container => container;

        public void UpdateContainer(Building_HumanoidContainer container)
        {
            if (container.IsRelatedTo(parent as Pawn))
            {
                this.container = container;
            }
            else
            {
                this.container = null;
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // Saved as a reference, so the container itself must be saved elsewhere for the link
            // to load.
            Scribe_References.Look(ref container, "container");
        }
    }
}
