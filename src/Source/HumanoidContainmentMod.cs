/*
 * Mod entry point that loads the saved Settings when constructed and draws them in the mod
 * settings window by passing Settings.Draw a Listing_Standard begun over the window rectangle.
 */
using UnityEngine;
using Verse;

namespace HumanoidContainment
{
    public class HumanoidContainment : Mod
    {
        public HumanoidContainment(ModContentPack content) : base(content)
        {
            GetSettings<Settings>();
        }

        public override string SettingsCategory()
        {
            return "HumanoidContainment.SettingsCategory".Translate();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            Settings.Draw(listing);

            listing.End();
        }
    }
}
