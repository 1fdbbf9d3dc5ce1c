/*
 * Keeps the default rotation in a static field. The settings drawer updates it through a callback,
 * and ExposeData saves and loads it, falling back to south.
 */
using Verse;

namespace HumanoidContainment
{
    public class Settings : ModSettings
    {
        public static IntVec3 DefaultRotation = IntVec3.South;

        public static void Draw(Listing_Standard listing)
        {
            ContainerSettings.Draw(listing, DefaultRotation, newRotation => { DefaultRotation = newRotation; });
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref DefaultRotation, "DefaultRotation", IntVec3.South);
        }
    }
}
