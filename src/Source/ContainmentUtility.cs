/*
 * Lets the player pick a pawn on the map for a container to capture. CanCapture is the single
 * eligibility check, and the targeter uses it three ways: to highlight hovered pawns, to accept or
 * refuse a click, and to pick the cursor label and icon. It checks again when a pawn is chosen,
 * before calling SetTargetPawn. Choosing a target only records it on the container; no job starts
 * here.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using Text = Verse.Text;

namespace HumanoidContainment
{
    [StaticConstructorOnStartup]
    public static class ContainmentUtility
    {
        private static readonly Texture2D ContainIcon = ContentFinder<Texture2D>.Get("UI/Commands/LoadTransporter");

        private static readonly Texture2D CancelIcon = ContentFinder<Texture2D>.Get("UI/Designators/Cancel");

        /// <summary>
        /// Checks, in order, mental state, presence of the containable comp, and whether that comp
        /// already reports a container; the first failure sets tooltip to the reason. relatedPos is
        /// set only for an already contained pawn, to that container's draw position.
        /// </summary>
        public static bool CanCapture(Pawn pawn, out string tooltip, out Vector3? relatedPos)
        {
            if (pawn.InMentalState)
            {
                tooltip = "HumanoidContainment.InMentalState".Translate();
                relatedPos = null;
                return false;
            }

            if (!pawn.TryGetComp<CompContainableHumanoid>(out var containableComp))
            {
                tooltip = "HumanoidContainment.NoComp".Translate();
                relatedPos = null;
                return false;
            }

            var container = containableComp.Container;
            if (container != null)
            {
                tooltip = "HumanoidContainment.AlreadyContained".Translate();
                relatedPos = container.DrawPos;
                return false;
            }

            tooltip = "HumanoidContainment.Capturable".Translate(pawn);
            relatedPos = null;
            return true;
        }

        public static void TargetPawnForHumanoidContainer(Building_HumanoidContainer container)
        {
            var targeter = Find.Targeter;
            var targetingParameters = TargetingParameters.ForPawns();
            // Targeting is limited to pawns. The callbacks after the select action are the
            // highlight, the validity filter and the cursor drawing defined below.
            targeter.BeginTargeting(targetingParameters,
                delegate(LocalTargetInfo target)
                {
                    var pawn = target.Pawn;
                    if (pawn == null)
                    {
                        return;
                    }

                    // Checked again on selection so that a refused pawn produces a reject-input
                    // message with the reason.
                    if (!CanCapture(pawn, out var tooltip, out var _))
                    {
                        if (!tooltip.NullOrEmpty())
                        {
                            Messages.Message(tooltip, MessageTypeDefOf.RejectInput, false);
                        }

                        return;
                    }

                    container.SetTargetPawn(pawn);
                },
                HandleHighlight,
                IsValidTarget,
                null,
                null,
                BaseContent.ClearTex,
                true,
                OnGuiAction);
            SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();
            // This return ends the method body; the local functions below run only as targeter
            // callbacks.
            return;

            void HandleHighlight(LocalTargetInfo target)
            {
                Pawn pawn = target.Pawn;
                if (pawn != null && CanCapture(pawn, out _, out _))
                {
                    GenDraw.DrawTargetHighlight(target);
                }
            }

            bool IsValidTarget(LocalTargetInfo target)
            {
                var pawn = target.Pawn;
                return pawn != null && CanCapture(pawn, out _, out _);
            }

            // Draws a hint over empty ground. Over a pawn that cannot be taken, it draws
            // CanCapture's reason with the cancel icon. Over an eligible pawn, it draws the
            // capturable text with the contain icon.
            void OnGuiAction(LocalTargetInfo target)
            {
                string tooltip;
                Texture2D icon;
                var pawn = target.Pawn;
                if (pawn == null)
                {
                    tooltip = "HumanoidContainment.CaptureDescShort".Translate();
                    icon = CancelIcon;
                }
                else if (!CanCapture(pawn, out tooltip, out _))
                {
                    icon = CancelIcon;
                }
                else
                {
                    icon = ContainIcon;
                }

                // Offsets the label up by one text line so it sits above the attached icon.
                Widgets.MouseAttachedLabel(tooltip, 0f, -Text.LineHeight);
                GenUI.DrawMouseAttachment(icon);
            }
        }
    }
}
