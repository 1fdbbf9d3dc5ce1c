/*
 * Inspector tab for a selected humanoid container that draws the container's own settings inside a
 * padded listing, then resizes the tab to fit them.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Text = Verse.Text;

namespace HumanoidContainment
{
    public class ITab_ContainedHumanoid : ITab
    {
        private const float Width = 280f;

        public ITab_ContainedHumanoid()
        {
            labelKey = "HumanoidContainment.ContainerTab";
        }

        protected override void FillTab()
        {
            Text.Font = GameFont.Small;
            Rect content = new Rect(0f, 0f, size.x, size.y).ContractedBy(10f);
            Listing_Standard listing = new Listing_Standard { maxOneColumn = true };
            listing.Begin(content);
            listing.Gap(Text.LineHeight);
            {
                ((Building_HumanoidContainer) SelThing).settings.Draw(listing);
            }
            listing.End();
            // Height is measured after drawing, so the size takes effect on a later draw; the
            // extra 20 covers the 10 of padding on each side.
            size = new Vector2(Width, listing.CurHeight + 20f);
        }
    }
}
