/*
 * Static handles to this mod's job and hediff defs, filled in by the game's def loader, which
 * matches each field name to a def name.
 */
using RimWorld;
using Verse;

namespace HumanoidContainment
{
    [DefOf]
    public static class HCDefOf
    {
        public static JobDef EHC_Capture;

        public static JobDef EHC_Release;

        public static JobDef EHC_StayInCell;

        public static JobDef EHC_SelfEnterContainer;

        public static HediffDef EHC_Contained;

        static HCDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(HCDefOf));
        }
    }
}
