/*
 * Keeps one clipboard shared by every container through static state. Copy stores a copy of the
 * given settings and sets the copied flag; PasteInto copies the stored values into the target.
 * CopyPasteGizmosFor builds the two command buttons for one container's settings. Each button
 * plays a click sound before calling Copy or PasteInto.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace HumanoidContainment
{
    [StaticConstructorOnStartup]
    public class ContainerSettingsClipboard
    {
        private static readonly Texture2D CopySettings = ContentFinder<Texture2D>.Get("UI/Commands/CopySettings");

        private static readonly Texture2D PasteSettings = ContentFinder<Texture2D>.Get("UI/Commands/PasteSettings");

        /// <summary>
        /// Never cleared once set, so paste stays enabled for the rest of the run after the first
        /// copy.
        /// </summary>
        private static bool copied = false;

        /// <summary>
        /// Owned by this class. Values move in and out only through CopyFrom, so later edits to a
        /// container do not change what was copied.
        /// </summary>
        private static readonly ContainerSettings clipboard = new ContainerSettings();

        public static bool HasCopiedSettings => copied;

        public static void Copy(ContainerSettings s)
        {
            clipboard.CopyFrom(s);
            // Set after the copy, so the paste button enables only once the clipboard holds real
            // values.
            copied = true;
            Messages.Message(
                "HumanoidContainment.ContainerSettingsCopiedToClipboard".Translate(),
                MessageTypeDefOf.NeutralEvent,
                historical: false);
        }

        public static void PasteInto(ContainerSettings s)
        {
            s.CopyFrom(clipboard);
            Messages.Message(
                "HumanoidContainment.ContainerSettingsPastedFromClipboard".Translate(),
                MessageTypeDefOf.NeutralEvent,
                historical: false);
        }

        public static IEnumerable<Gizmo> CopyPasteGizmosFor(ContainerSettings s)
        {
            yield return new Command_Action
            {
                icon = CopySettings,
                defaultLabel = "HumanoidContainment.CommandCopySettingsLabel".Translate(),
                defaultDesc = "HumanoidContainment.CommandCopySettingsDesc".Translate(),
                action = delegate
                {
                    SoundDefOf.Tick_High.PlayOneShotOnCamera();
                    Copy(s);
                },
                hotKey = KeyBindingDefOf.Misc4
            };
            Command_Action pasteCommand = new Command_Action
            {
                icon = PasteSettings,
                defaultLabel = "HumanoidContainment.CommandPasteSettingsLabel".Translate(),
                defaultDesc = "HumanoidContainment.CommandPasteSettingsDesc".Translate(),
                action = delegate
                {
                    SoundDefOf.Tick_High.PlayOneShotOnCamera();
                    PasteInto(s);
                },
                hotKey = KeyBindingDefOf.Misc5
            };
            // The paste button is disabled rather than left out, so it still appears before
            // anything has been copied.
            if (!HasCopiedSettings)
            {
                pasteCommand.Disable();
            }

            yield return pasteCommand;
        }
    }
}
