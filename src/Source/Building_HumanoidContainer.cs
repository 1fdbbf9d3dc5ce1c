/*
 * Holds one pawn inside a building and tracks a capture through two references: heldPawn is the
 * pawn currently inside, and targetPawn is the pawn the player wants inside. GetContainmentState
 * turns those two into Empty, Capturing, Occupied or Releasing, and the gizmos, inspect text and
 * selection overlay all branch on that state. SetTargetPawn only records intent and refreshes the
 * pawns' containable comps. SetHeldPawn does the physical side: it adds or removes the
 * EHC_Contained hediff and pins the pawn to the container's cell. TickRare checks the held pawn
 * against the footprint bounds that SpawnSetup computes, and drops the pawn from the container
 * once it stands outside them.
 */
using System.Collections.Generic;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace HumanoidContainment
{
    /// <summary>
    /// Startup static construction fetches the icon textures below once, after game content has
    /// loaded.
    /// </summary>
    [StaticConstructorOnStartup]
    public class Building_HumanoidContainer : Building, IRoofCollapseAlert
    {
        private static readonly Texture2D CaptureIcon = ContentFinder<Texture2D>.Get("UI/Buttons/Plus");

        private static readonly Texture2D ReleaseIcon = ContentFinder<Texture2D>.Get("UI/Buttons/Minus");

        private static readonly Texture2D CancelIcon = ContentFinder<Texture2D>.Get("UI/Designators/Cancel");

        /// <summary>
        /// Footprint extents in map cells, inclusive at both ends. They are not saved because
        /// SpawnSetup rebuilds them on every spawn, including after a load.
        /// </summary>
        [Unsaved] private FloatRange boundsX;
        [Unsaved] private FloatRange boundsZ;

        /// <summary>
        /// Game tick of the last SetHeldPawn call, used by the inspect string to show how long the
        /// current pawn has been held. It starts at -1, but a save without the key loads as 0.
        /// </summary>
        private int lastHeldChangeTick = -1;

        /// <summary>
        /// Public so the clipboard gizmos and settings UI can read and overwrite it. It is
        /// deep-saved with the building.
        /// </summary>
        public ContainerSettings settings = new ContainerSettings();

        /// <summary>
        /// Pawn physically inside. Change it only through SetHeldPawn so the hediff, bed and comp
        /// side effects stay in step.
        /// </summary>
        private Pawn heldPawn;

        /// <summary>
        /// Pawn the container should hold. Null while held is set means the player asked for
        /// release.
        /// </summary>
        private Pawn targetPawn;

        private bool isChangingMap;

        public Pawn HeldPawn => heldPawn;

        /// <summary>
        /// Replaces the held pawn and stamps the change tick before anything else. The new pawn is
        /// set up before the old one is torn down, so the old pawn's comp update already sees the
        /// new heldPawn. Passing null releases without a replacement, as DeSpawn and TickRare do.
        /// </summary>
        public void SetHeldPawn(Pawn pawn)
        {
            var oldPawn = heldPawn;
            heldPawn = pawn;
            lastHeldChangeTick = Find.TickManager.TicksGame;

            if (pawn != null)
            {
                // Lord becomes null and breaks pawn jobs, need to remove the lord.
                var lord = pawn.GetLord();
                lord?.Notify_PawnLost(pawn, PawnLostCondition.ChangedFaction);

                // Remove bed ownership.
                pawn.ownership?.UnclaimBed();

                // Update containable comps.
                pawn.TryGetComp<CompContainableHumanoid>()?.UpdateContainer(this);

                // Lower vitals and disable actions.
                pawn.health?.AddHediff(HCDefOf.EHC_Contained);

                // Make sure that pawn is in the same cell as container.
                CenterPawnIfNeeded(pawn);
            }

            // Runs after heldPawn already points away from this pawn, so its comp refresh sees it
            // as no longer held.
            if (oldPawn != null)
            {
                // Update containable comps.
                oldPawn.TryGetComp<CompContainableHumanoid>()?.UpdateContainer(this);

                // Recover vitals and re-enable actions.
                var containedHediff = oldPawn.health?.hediffSet?.GetFirstHediffOfDef(HCDefOf.EHC_Contained);
                // Null when the pawn has no health tracker, no hediff set, or no such hediff.
                if (containedHediff != null)
                {
                    oldPawn.health.RemoveHediff(containedHediff);
                }
            }
        }

        /// <summary>
        /// Records which pawn the container should hold; null means nobody. No pawn state changes
        /// here beyond calling UpdateContainer on both the new and the previous target's comps.
        /// </summary>
        public void SetTargetPawn(Pawn pawn)
        {
            var oldPawn = targetPawn;
            targetPawn = pawn;

            if (pawn != null)
            {
                // Update containable comps.
                pawn.TryGetComp<CompContainableHumanoid>()?.UpdateContainer(this);
            }

            if (oldPawn != null)
            {
                // Update containable comps.
                oldPawn.TryGetComp<CompContainableHumanoid>()?.UpdateContainer(this);
            }
        }

        /// <summary>
        /// True for the held or targeted pawn, but only while the container still exists and is on
        /// the same map as the pawn. A pending target stops counting while the container is
        /// forbidden to the player; a held pawn still counts.
        /// </summary>
        public bool IsRelatedTo(Pawn pawn)
        {
            if (pawn == null)
            {
                return false;
            }

            if (Destroyed)
            {
                return false;
            }

            if (pawn.MapHeld != MapHeld)
            {
                return false;
            }

            if (pawn == targetPawn && this.IsForbidden(Faction.OfPlayer))
            {
                return false;
            }

            return pawn == heldPawn || pawn == targetPawn;
        }

        /// <summary>
        /// Held and target both null gives Empty. Held null with a target gives Capturing. A held
        /// pawn with no target gives Releasing. Both set and equal gives Occupied.
        /// </summary>
        public ContainmentState GetContainmentState()
        {
            if (heldPawn != null)
            {
                if (targetPawn != null)
                {
                    if (heldPawn == targetPawn)
                    {
                        return ContainmentState.Occupied;
                    }
                    else
                    {
                        // Both set but different is inconsistent. The method logs a warning,
                        // clears the target and still reports Occupied, so even this getter can
                        // change state.
                        Log.Warning("Container has different held pawn (" + heldPawn.LabelShortCap +
                                    ") and target pawn (" + targetPawn.LabelShortCap + ")!");
                        SetTargetPawn(null);
                        return ContainmentState.Occupied;
                    }
                }
                else
                {
                    return ContainmentState.Releasing;
                }
            }
            else
            {
                if (targetPawn != null)
                {
                    return ContainmentState.Capturing;
                }
                else
                {
                    return ContainmentState.Empty;
                }
            }
        }

        /// <summary>
        /// Forwards the warning to the held pawn itself and to each of its comps that implements
        /// IRoofCollapseAlert. Their answers are ignored, and the container itself always answers
        /// None.
        /// </summary>
        public RoofCollapseResponse Notify_OnBeforeRoofCollapse()
        {
            if (heldPawn == null)
            {
                return RoofCollapseResponse.None;
            }

            if (heldPawn is IRoofCollapseAlert alert)
            {
                alert.Notify_OnBeforeRoofCollapse();
            }

            foreach (var comp in heldPawn.GetComps<IRoofCollapseAlert>())
            {
                comp.Notify_OnBeforeRoofCollapse();
            }

            return RoofCollapseResponse.None;
        }


        /// <summary>
        /// Compares only x and z, so a differing y alone does not move the pawn. If either position
        /// is Invalid, the method does nothing.
        /// </summary>
        private void CenterPawnIfNeeded(Pawn heldPawn)
        {
            IntVec3 pos = Position;
            if (pos == IntVec3.Invalid)
            {
                return;
            }

            IntVec3 posHeld = heldPawn.Position;
            if (posHeld == IntVec3.Invalid)
            {
                return;
            }

            if (posHeld.x != pos.x || posHeld.z != pos.z)
            {
                heldPawn.Position = pos;
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            IntVec3 pos = Position;
            // Uses integer halves. A size of 1 gives 1/2 = 0, so the bounds are [x, x]. A size of
            // 3 gives [x-1, x+1].
            boundsX = new FloatRange(pos.x - def.size.x / 2, pos.x + def.size.x / 2);
            boundsZ = new FloatRange(pos.z - def.size.z / 2, pos.z + def.size.z / 2);
        }

        /// <summary>
        /// Appends the held pawn's own menu options when someone is inside. Otherwise it offers the
        /// selected pawn a way to climb in itself.
        /// </summary>
        public override IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selectedPawn)
        {
            foreach (var option in base.GetFloatMenuOptions(selectedPawn))
            {
                yield return option;
            }

            if (heldPawn != null)
            {
                foreach (var option in heldPawn.GetFloatMenuOptions(selectedPawn))
                {
                    yield return option;
                }
            }
            else
            {
                // Also shown while another capture is pending, and choosing it overwrites that
                // target with the selected pawn. The target is set before the enter job is
                // ordered.
                var option = new FloatMenuOption("HumanoidContainment.CaptureSelf".Translate(), () =>
                {
                    SetTargetPawn(selectedPawn);
                    selectedPawn.jobs.TryTakeOrderedJob(
                        JobMaker.MakeJob(HCDefOf.EHC_SelfEnterContainer, this), JobTag.Misc);
                });

                yield return FloatMenuUtility.DecoratePrioritizedTask(option, selectedPawn, this);
            }
        }

        public override string GetInspectString()
        {
            StringBuilder result = new StringBuilder();
            var existingText = base.GetInspectString();
            if (!existingText.NullOrEmpty())
            {
                result.AppendLine(existingText);
            }

            result.Append("Contains".Translate()).Append(": ");
            if (heldPawn != null)
            {
                var name = heldPawn.NameShortColored.CapitalizeFirst();
                // Ticks elapsed since the last hold change, formatted as a readable period.
                var time = GenDate.ToStringTicksToPeriod(Find.TickManager.TicksGame - lastHeldChangeTick);
                result.Append(name)
                    .Append(' ')
                    .Append('(')
                    .Append(time)
                    .Append(')');
            }
            else
            {
                result.Append("Nobody".Translate().CapitalizeFirst());
            }

            // In dev mode a second line shows the raw state, which is handy when checking the
            // transitions below.
            if (Prefs.DevMode)
            {
                result.AppendLine()
                    .Append("State: ")
                    .Append(GetContainmentState());
            }

            return result.ToString();
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }

            // Each state gets exactly one command that moves it to the next or previous state.
            switch (GetContainmentState())
            {
                case ContainmentState.Empty:
                    yield return new Command_Action
                    {
                        defaultLabel = "HumanoidContainment.Capture".Translate(),
                        defaultDesc = "HumanoidContainment.CaptureDesc".Translate(),
                        icon = CaptureIcon,
                        hotKey = KeyBindingDefOf.Misc2,
                        action = delegate { ContainmentUtility.TargetPawnForHumanoidContainer(this); }
                    };
                    break;
                case ContainmentState.Capturing:
                    yield return new Command_Action
                    {
                        defaultLabel = "Cancel".Translate(),
                        defaultDesc = "HumanoidContainment.CancelCaptureDesc".Translate(targetPawn),
                        icon = CancelIcon,
                        hotKey = KeyBindingDefOf.Misc3,
                        action = delegate { SetTargetPawn(heldPawn); }
                    };
                    break;
                case ContainmentState.Occupied:
                    yield return new Command_Action
                    {
                        defaultLabel = "HumanoidContainment.Release".Translate(),
                        defaultDesc = "HumanoidContainment.ReleaseDesc".Translate(heldPawn),
                        icon = ReleaseIcon,
                        hotKey = KeyBindingDefOf.Misc2,
                        action = delegate { SetTargetPawn(null); }
                    };
                    break;
                case ContainmentState.Releasing:
                    yield return new Command_Action
                    {
                        defaultLabel = "Cancel".Translate(),
                        defaultDesc = "HumanoidContainment.CancelReleaseDesc".Translate(heldPawn),
                        icon = CancelIcon,
                        hotKey = KeyBindingDefOf.Misc3,
                        action = delegate { SetTargetPawn(heldPawn); }
                    };
                    break;
            }

            // Copy and paste buttons act on this container's settings through the shared
            // clipboard.
            foreach (var copyPasteGizmo in ContainerSettingsClipboard.CopyPasteGizmosFor(settings))
            {
                yield return copyPasteGizmo;
            }
        }

        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            // WillReplace skips the cleanup, so the pawn keeps its hediff and comp link while the
            // building is swapped. Any other despawn clears both references, which removes the
            // hediff and refreshes the comps.
            if (mode != DestroyMode.WillReplace)
            {
                SetHeldPawn(null);
                SetTargetPawn(null);
            }

            base.DeSpawn(mode);
        }

        public override void DrawExtraSelectionOverlays()
        {
            base.DrawExtraSelectionOverlays();

            // Draws the line only while a capture is pending, that is while the target is not yet
            // inside.
            if (targetPawn != null && heldPawn != targetPawn)
            {
                GenDraw.DrawLineBetween(this.TrueCenter(), targetPawn.TrueCenter());
            }
        }

        public override void TickRare()
        {
            base.TickRare();

            if (heldPawn != null)
            {
                IntVec3 pos = heldPawn.Position;
                // Skips the check while the held pawn has no valid position.
                if (pos == IntVec3.Invalid)
                {
                    return;
                }

                // Free held pawn if they are not in border of container.
                if (pos.x < boundsX.min || pos.x > boundsX.max || pos.z < boundsZ.min || pos.z > boundsZ.max)
                {
                    // targetPawn is left as it was. An Occupied container whose pawn walked out
                    // therefore becomes Capturing for that same pawn.
                    Messages.Message("HumanoidContainment.LeftContainer".Translate(heldPawn),
                        MessageTypeDefOf.NeutralEvent,
                        false);
                    SetHeldPawn(null);
                }
                else
                {
                    // Fix position due to strange behaviour of pawns with LayDown job.
                    if (heldPawn.CurJobDef == HCDefOf.EHC_StayInCell || heldPawn.CurJobDef == JobDefOf.LayDown)
                    {
                        CenterPawnIfNeeded(heldPawn);
                    }
                }
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // Missing from a save, the tick loads as 0 rather than the -1 the field starts with.
            Scribe_Values.Look(ref lastHeldChangeTick, "lastHeldChangeTick", 0);
            Scribe_References.Look(ref heldPawn, "heldPawn");
            Scribe_References.Look(ref targetPawn, "targetPawn");
            Scribe_Values.Look(ref isChangingMap, "isChangingMap");
            Scribe_Deep.Look(ref settings, "settings");
            // Keeps settings non-null when a save has no settings node.
            settings ??= new ContainerSettings();
        }
    }
}
