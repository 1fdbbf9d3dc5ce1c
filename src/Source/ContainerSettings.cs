/*
 * Stores per-container options, currently a single facing direction kept as an IntVec3 and saved
 * with the building. The instance Draw shows the current value and writes a picked direction back
 * into Rotation. The static Draw works on any value by reporting the choice through a callback.
 * CopyFrom is what the clipboard uses to move values between containers.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace HumanoidContainment
{
    public class ContainerSettings : IExposable
    {
        /// <summary>
        /// Holds a unit cell offset; the menu offers only North, East, South and West.
        /// </summary>
        public IntVec3 Rotation = Settings.DefaultRotation;

        public void CopyFrom(ContainerSettings other)
        {
            Rotation = other.Rotation;
        }

        public void Draw(Listing_Standard listing)
        {
            Draw(listing, Rotation, newRotation => { Rotation = newRotation; });
        }

        public void ExposeData()
        {
            // A save without the key loads the default direction.
            Scribe_Values.Look(ref Rotation, "Rotation", Settings.DefaultRotation);
        }

        /// <summary>
        /// Draws a labelled button showing the current direction. Clicking it opens a float menu of
        /// the four cardinal offsets. Picking one only calls onRotationChange, so the caller
        /// decides where the value is stored.
        /// </summary>
        public static void Draw(Listing_Standard listing, IntVec3 rotation, Action<IntVec3> onRotationChange)
        {
            if (listing.ButtonTextLabeledPct(
                    "HumanoidContainment.Rotation".Translate(), TranslateRotation(rotation),
                    0.7f, TextAnchor.MiddleLeft, null,
                    "HumanoidContainment.RotationDesc".Translate())
               )
            {
                List<FloatMenuOption> options = new List<FloatMenuOption>();
                // foreach gives each lambda its own copy of value, so each option reports its own
                // direction.
                foreach (IntVec3 value in new List<IntVec3>
                         {
                             IntVec3.North,
                             IntVec3.East,
                             IntVec3.South,
                             IntVec3.West
                         })
                {
                    options.Add(new FloatMenuOption(
                        TranslateRotation(value),
                        delegate { onRotationChange(value); }
                    ));
                }

                Find.WindowStack.Add(new FloatMenu(options));
            }
        }

        /// <summary>
        /// Any value other than the four cardinals, including null, is shown as Unknown.
        /// </summary>
        private static string TranslateRotation(IntVec3? rotation)
        {
            if (rotation == IntVec3.North)
            {
                return "North".Translate();
            }

            if (rotation == IntVec3.South)
            {
                return "South".Translate();
            }

            if (rotation == IntVec3.East)
            {
                return "East".Translate();
            }

            if (rotation == IntVec3.West)
            {
                return "West".Translate();
            }

            return "Unknown".Translate().CapitalizeFirst();
        }
    }
}
