/*
 * Shows a unified task as a grid of hosted editors, one per layout container, under the unified
 * task's tool bar. Initialize binds the view model and subscribes to the document's load event and
 * the view model's property changes. It then starts the view model, which hosts each container's
 * document and raises the load event once that is done. Each of these events rebuilds the grid
 * from the current layout. OnCleanup removes the subscriptions and the layout observer.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The editor of a unified task: the hosted editors of its containers laid out as its layout says, under the tool bar
    /// commands of the unified task.
    /// </summary>
    public partial class UnifiedTaskView : DocumentEditControl
    {
        public UnifiedTaskView()
        {
            InitializeComponent();
        }

        private UnifiedTaskViewModel UnifiedTaskViewModel => (UnifiedTaskViewModel)ViewModel;

        /// <inheritdoc />
        public override void CreateCommandContentForDocument(ICommandPresentationContext context, NationalInstruments.Shell.Document document)
        {
            base.CreateCommandContentForDocument(context, document);
            // Commands are added left to right, and each separator closes a group: edit workspace,
            // then data capture and export, then pin map and site filter, then outputs, small
            // panels and API guide.
            TaskCommandUtility.AddEditWorkspaceToolBarCommand(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddToolbarSeparator(context, ShellToolBar.LeftGroupCommand);
            TaskCommandUtility.AddDataCaptureToolBarCommands(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddExportTestStandConfigurationFileCommand(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddToolbarSeparator(context, ShellToolBar.LeftGroupCommand);
            TaskCommandUtility.AddActivePinMapLabel(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddActivePinMapTextBox(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddSiteFilterToolBarCommand(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddSiteFilterIndicatorToolBarCommand(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddToolbarSeparator(context, ShellToolBar.LeftGroupCommand);
            TaskCommandUtility.AddStopAllOutputsToolBarCommand(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddToggleSmallPanelsToolBarCommand(context, UnifiedTaskViewModel);
            TaskCommandUtility.AddShowApiGuideCommand(context, UnifiedTaskViewModel);
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();
            // EditSite must be set before the view model's Initialize, because hosting the
            // containers passes it to every hosted document.
            UnifiedTaskViewModel.EditSite = EditSite;
            ViewModel.BindToView(this);
            DataContext = ViewModel;
            ((UnifiedTaskDocument)Document).DocumentLoaded += OnLayoutChanged;
            UnifiedTaskViewModel.PropertyChanged += OnViewModelPropertyChanged;
            UnifiedTaskViewModel.Initialize();
        }

        /// <inheritdoc />
        protected override void OnCleanup()
        {
            base.OnCleanup();
            ((UnifiedTaskDocument)Document).DocumentLoaded -= OnLayoutChanged;
            UnifiedTaskViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            // Without this, container additions and removals would still reach the document after
            // the editor is gone.
            UnifiedTaskViewModel.LayoutInformation.Observer = null;
        }

        /// <summary>
        /// Any property change rebuilds the grid, not only changes to LayoutInformation or
        /// SmallPanelsVisible.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) => OnLayoutChanged(sender, e);

        /// <summary>
        /// Lays the hosted editors out again, as the layout and the small panels' visibility now say.
        /// </summary>
        private void OnLayoutChanged(object sender, EventArgs e)
        {
            // The old grid is cleared first because the new grid places the same hosted editor
            // visuals again, and a WPF element can have only one parent.
            if (LayoutContent.Content is Grid oldLayout)
            {
                LayoutBuilder.ClearLayout(oldLayout);
            }
            LayoutContent.Content = new TaskLayoutBuilder(UnifiedTaskViewModel).ConstructLayout(UnifiedTaskViewModel.LayoutInformation);
        }
    }
}
