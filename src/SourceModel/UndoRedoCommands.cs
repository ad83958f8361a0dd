/*
 * Defines the Edit-menu Undo and Redo shell commands for task documents, plus a helper that binds
 * Ctrl+Z and Ctrl+Y to them in a WPF input binding collection. Each command's execute and
 * can-execute handlers resolve the undo/redo service of the active document through
 * GetUndoRedoService. The commands therefore act on whichever document is active when they are
 * invoked.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.PlatformFramework;
using NationalInstruments.PlatformFramework.Resources;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A collection of the document commands and their associated behavior 
    /// </summary>
    public static class UndoRedoCommands
    {
        private static void OnUndo(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // A null service, for example when no document is active, makes the call a no-op.
            GetUndoRedoService(site)?.Undo();
        }

        private static bool CanUndo(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Reports false rather than throwing when no undo service is found, so the command
            // can't execute.
            return GetUndoRedoService(site)?.CanUndo ?? false;
        }

        private static void OnRedo(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            GetUndoRedoService(site)?.Redo();
        }

        private static bool CanRedo(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return GetUndoRedoService(site)?.CanRedo ?? false;
        }

        private static IUndoRedo GetUndoRedoService(DocumentEditSite site)
        {
            // Walks active document, envoy, definition, file and its referencing envoy; a null at
            // any link passes null on to UndoRedo.GetUndoRedoService.
            return UndoRedo.GetUndoRedoService(site.ActiveDocument?.Envoy?.Definition?.File?.ReferencingEnvoy);
        }

        /// <summary>
        /// Both commands are static, so each is built once, with its images loaded, when the class
        /// is first used; the shell shortcut set here is separate from the WPF binding added in
        /// InitializeUndoRedoCommandBindings.
        /// </summary>
        public static readonly ICommandEx UndoCommand = new ShellRelayCommand(OnUndo, CanUndo)
        {
            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:Undo",
            LabelTitle = LocalizedStrings.DocumentCommands_Undo,
            LargeImageSource = ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "SourceModel/Shell/Images/Undo_32x32.png"),
            SmallImageSource = ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "SourceModel/Shell/Images/Undo_16x16.png"),
            MenuParent = MenuPathCommands.EditMenu,
            Shortcut = new ShellKeyGesture(Key.Z, PlatformModifierKeys.Control),
            Weight = .1,
        };

        public static readonly ICommandEx RedoCommand = new ShellRelayCommand(OnRedo, CanRedo)
        {
            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:Redo",
            LabelTitle = LocalizedStrings.DocumentCommands_Redo,
            LargeImageSource = ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "SourceModel/Shell/Images/Redo_32x32.png"),
            SmallImageSource = ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "SourceModel/Shell/Images/Redo_16x16.png"),
            MenuParent = MenuPathCommands.EditMenu,
            Shortcut = new ShellKeyGesture(Key.Y, PlatformModifierKeys.Control),
            Weight = .12,
        };

        /// <summary>
        /// Call once per binding collection; each call adds another pair of bindings.
        /// </summary>
        public static void InitializeUndoRedoCommandBindings(InputBindingCollection inputBindings)
        {
            inputBindings.Add(new InputBinding(UndoCommand, new KeyGesture(Key.Z, ModifierKeys.Control)));
            inputBindings.Add(new InputBinding(RedoCommand, new KeyGesture(Key.Y, ModifierKeys.Control)));
        }
    }
}
