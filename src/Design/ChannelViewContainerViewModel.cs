/*
 * Keeps a two-valued channel view mode (tile or table) in an enum attribute and builds the
 * matching WPF control lazily, exposing it as ActiveControl. It also builds the document's toolbar
 * commands, which depend on the instrument view model's supported view types, capture and
 * recording support, and the current mode, plus the configuration pane content for the selected
 * channels. Initialize hands selection, redraw and refresh delegates to the instrument view model,
 * and each of them does nothing unless this document is the active one. InstrumentViewModel must
 * be set before Initialize runs and before command content is built. After FinalizeViewModel
 * clears it, the control getters return null and the channel commands report that they cannot
 * execute.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Design;
using NationalInstruments.FeatureToggles;
using NationalInstruments.InstrumentFramework.Document.Design.Minimal;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.Core;
using NationalInstruments.MocCommon;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides the channel view container view model.
    /// </summary>
    public sealed class ChannelViewContainerViewModel : BaseDocumentEditControlViewModel, IProvideCommandContent, IChainedService, IWeightedService, IFinalizeViewModelObserver
    {
        /// <summary>
        /// Constants describing the supported channel views.
        /// </summary>
        public enum ChannelViewMode
        {
            /// <summary>
            /// Card view mode
            /// </summary>
            TileView,

            /// <summary>
            /// Table view mode
            /// </summary>
            TableView
        }

        /// <summary>
        /// Holds the current mode and the fixed mapping of both modes to their label and icon; it
        /// starts as TileView.
        /// </summary>
        private readonly IEnumAttribute<ChannelViewMode> currentChannelViewMode;
        /// <summary>
        /// Cached tile control, created on first access and then kept, so switching back to tile
        /// mode reuses the same instance.
        /// </summary>
        private FrameworkElement selectableItemsControl;
        /// <summary>
        /// Cached table control, created on first access and kept across mode switches.
        /// </summary>
        private UserControl tableControl;
        /// <summary>
        /// Receives its edit site and toolbar in InitializeToolbar; RedrawIOToolbar reads EditSite
        /// from it, so that call must come first.
        /// </summary>
        private ChannelToolBarViewModel toolBarViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelViewContainerViewModel"/> class.
        /// </summary>
        public ChannelViewContainerViewModel()
        {
            toolBarViewModel = new ChannelToolBarViewModel();
            // Starts in tile mode; table mode has to be chosen through the view mode selector.
            currentChannelViewMode = CreateChannelViewModesAttribute(ChannelViewMode.TileView);
        }

        /// <inheritdoc />
        public string EditingContext => GetType().FullName;

        /// <summary>
        /// Gets the active control.
        /// </summary>
        /// <value>
        /// The active control.
        /// </value>
        public FrameworkElement ActiveControl
        {
            get
            {
                // Picks the cached control for the current mode, which may be null while no
                // instrument view model is set; any mode outside the two known values throws.
                return currentChannelViewMode.CurrentValue switch
                {
                    ChannelViewMode.TileView => SelectableItemsControl,
                    ChannelViewMode.TableView => TableControl,
                    _ => throw new System.InvalidOperationException(),
                };
            }
        }

        /// <summary>
        /// Gets or sets the current channel view mode.
        /// </summary>
        /// <value>
        /// The current channel view mode.
        /// </value>
        public ChannelViewMode CurrentChannelViewMode
        {
            get => currentChannelViewMode.CurrentValue;

            set
            {
                // Leaves out the notifications and the usage log when the value does not change.
                if (value == currentChannelViewMode.CurrentValue)
                {
                    return;
                }

                currentChannelViewMode.CurrentValue = value;
                // ActiveControl is derived from the mode, so bindings are told about both
                // properties.
                NotifyPropertyChanged("ActiveControl");
                NotifyPropertyChanged("CurrentChannelViewMode");
                // Logs the mode's display string; Logger is used without a null check here, so it
                // must be assigned before the mode first changes.
                Logger.LogTableVsSCTUsed(currentChannelViewMode.CurrentValueAsString);
            }
        }

        /// <summary>
        /// Gets the supported channel views.
        /// </summary>
        /// <value>
        /// The supported channel views.
        /// </value>
        public ReadOnlyDictionary<ChannelViewMode, IEnumValueInformation> SupportedChannelViews => currentChannelViewMode.SupportedEnumValueInformationPairs;

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public ICeipLogger Logger { get; set; }

        /// <summary>
        /// Returns null while InstrumentViewModel is null and caches nothing in that case, so a
        /// later access after it is set still creates the control.
        /// </summary>
        private FrameworkElement SelectableItemsControl
        {
            get
            {
                if (InstrumentViewModel is null)
                {
                    return null;
                }

                if (selectableItemsControl is null)
                {
                    selectableItemsControl = CreateSelectableItemsControl();
                }

                return selectableItemsControl;
            }
        }

        /// <summary>
        /// Same lazy pattern as the tile control, except that CreateTableControl stores into the
        /// field itself instead of returning the control.
        /// </summary>
        private UserControl TableControl
        {
            get
            {
                if (InstrumentViewModel is null)
                {
                    return null;
                }

                if (tableControl is null)
                {
                    CreateTableControl();
                }

                return tableControl;
            }
        }

        /// <summary>
        /// True only when the host's active document edit control shows the same document as this
        /// view model's edit control; false when no edit control is active.
        /// </summary>
        private bool DocumentIsActive
        {
            get
            {
                var activeDocumentEditControl = DocumentEditControl.GetActiveDocumentEditControl(Host);
                if (activeDocumentEditControl is null)
                {
                    return false;
                }

                return activeDocumentEditControl.Document == EditControl.Document;
            }
        }

        /// <summary>
        /// Creates the command content.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="documentEditControl">The document edit control.</param>
        public void CreateCommandContent(ICommandPresentationContext context, DocumentEditControl documentEditControl)
        {
            // The add command is the only one whose button shows its text label.
            var createCommand = CreateAddChannelCommand();

            var buttonFactory = new ShellToolBarButtonVisualFactory { ShowContentLabel = true };
            ChannelToolBarViewModel.AddIOToolbarCommands(createCommand, buttonFactory, context, ShellToolBar.LeftGroupCommand);

            // Show and hide graph commands are added only when the instrument supports the chart
            // view type.
            if (InstrumentViewModel.SupportedViewTypes.HasFlag(ViewType.Chart))
            {
                ChannelToolBarViewModel.AddIOToolbarCommands(CreateShowChannelCommand(), null, context, ShellToolBar.LeftGroupCommand);
                ChannelToolBarViewModel.AddIOToolbarCommands(CreateHideChannelCommand(), null, context, ShellToolBar.LeftGroupCommand);
            }

            ChannelToolBarViewModel.AddIOToolbarCommands(CreateDuplicateChannelCommand(), null, context, ShellToolBar.LeftGroupCommand);
            ChannelToolBarViewModel.AddIOToolbarCommands(CreateRemoveChannelCommand(), null, context, ShellToolBar.LeftGroupCommand);

            // The filter text box exists only if the table is showing when content is built, which
            // is why choosing a mode calls RedrawIOToolbar. Its text is limited to 100 characters,
            // it is 150 wide, and it pushes text on each keystroke.
            if (CurrentChannelViewMode == ChannelViewMode.TableView)
            {
                ChannelToolBarViewModel.AddIOToolbarCommands(CreateSCTFilterChannelCommand(), new TextBoxFactory { MaxLength = 100, Width = 150.0, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged }, context, ShellToolBar.RightGroupCommand);
            }

            // The view mode drop-down is offered only when the table view type is supported, with
            // one option per mode.
            if (InstrumentViewModel.SupportedViewTypes.HasFlag(ViewType.Table))
            {
                ChannelToolBarViewModel.AddIOToolbarCommands(CreateViewModeSelectorCommand(), CreateSelectorOptionsList(), DropDownButtonLayoutFactory.ForToolBar, context, ShellToolBar.RightGroupCommand);
            }

            var supportsCapture = InstrumentViewModel.SupportsCapture;
            var supportsRecording = InstrumentViewModel.SupportsRecording;
            // Capture commands appear only for capture without recording. Recording commands
            // appear whenever recording is supported: with capture and recording both true, only
            // recording commands are added. With both false, neither set is added.
            if (supportsCapture && !supportsRecording)
            {
                TaskCommandUtility.AddCaptureToolBarCommands(context);
            }
            else
            {
                if (supportsRecording)
                {
                    TaskCommandUtility.AddRecordingToolBarCommands(context, documentEditControl);
                }
            }

        }

        /// <inheritdoc />
        public void InitializeToolbar(DocumentEditSite editSite, ShellToolBar toolBar)
        {
            // Stores the edit site and toolbar that RedrawIOToolbar later uses to rebuild and
            // update the toolbar.
            toolBarViewModel.Initialize(editSite, toolBar);
        }

        /// <summary>
        /// Creates the configuration pane command content.
        /// </summary>
        /// <param name="context">The context.</param>
        public void CreateCommandContent(ICommandPresentationContext context)
        {
            // Builds the pane from the attributes of the currently selected channels.
            // CanConfigureChannel is passed along so the converter knows whether the selection
            // includes an active channel.
            var attributeList = InstrumentViewModel.ConfigurationPaneViewModelAttributesForSelectedChannels;
            var selectionHasActiveChannel = InstrumentViewModel.CanConfigureChannel;

            AttributeViewModelToViewContentConverter.CreateConfigurationPaneContent(attributeList, context, selectionHasActiveChannel);
        }

        /// <inheritdoc />
        public override QueryResult<T> QueryService<T>()
        {
            // Context help services are created lazily, the first time a service type marked with
            // ContextHelpServiceAttribute (inherited attributes included) is queried. Once they
            // exist, the reflection check is skipped.
            if (!ContextHelpServicesCreated)
            {
                var contextHelpAttributeCount = typeof(T).GetCustomAttributes(typeof(ContextHelpServiceAttribute), true)
                                         .Count();

                if (contextHelpAttributeCount > 0)
                {
                    CreateContextHelpServices();
                }
            }

            return base.QueryService<T>();
        }

        /// <inheritdoc />
        public double GetWeight<T>()
        {
            // Reports the same weight, 0.5, for every service type.
            return 0.5;
        }

        /// <inheritdoc />
        public bool GetHandled<T>()
        {
            // Returns false for every service type.
            return false;
        }

        /// <summary>
        /// Is called when this view model activated.
        /// </summary>
        public void Activate()
        {
            // Both branches end in UpdateConfigurationPaneWithSelection; the active branch goes
            // through RaiseSelectionChanged, which checks activity again first.
            if (!DocumentIsActive)
            {
                UpdateConfigurationPaneWithSelection();
            }
            else
            {
                RaiseSelectionChanged();
            }
        }

        /// <inheritdoc cref="TableView.OnFilterTextChanged" />
        public void OnFilterTextChanged(string filterText, ICollection<TextChange> changes)
        {
            ((TableViewModel)tableControl.DataContext).OnFilterTextChanged(filterText, changes);
        }

        /// <inheritdoc />
        public void FinalizeViewModel()
        {
            // Clearing this makes the lazy control getters return null and every channel command's
            // can-execute check return false.
            InstrumentViewModel = null;
        }

        /// <inheritdoc/>
        public override void Initialize()
        {
            // Requires InstrumentViewModel to be set; the delegates are wired before this view
            // model registers to be finalized with it.
            InitializeConfigurationPaneDelegates();
            InstrumentViewModel.AddFinalizeObserver(this);
        }

        /// <summary>
        /// Both modes are always listed and enabled, so the selector offers exactly two options.
        /// </summary>
        private static IEnumAttribute<ChannelViewMode> CreateChannelViewModesAttribute(ChannelViewMode defaultChannelViewMode)
        {
            var channelViewModesMapping = new Dictionary<ChannelViewMode, IEnumValueInformation>
            {
                {
                    ChannelViewMode.TileView, new EnumValueInformation
                    {
                        ValueAsString = Strings.TileView,
                        Enabled = true,
                        Icon = Images.tileviewicon_16x16
                    }
                },
                {
                    ChannelViewMode.TableView, new EnumValueInformation
                    {
                        ValueAsString = Strings.TableView,
                        Enabled = true,
                        Icon = Images.sctviewicon_16x16
                    }
                },
            };
            // The attribute is read-only in monitor mode and not reentrant on update, and its help
            // is looked up under the given key.
            return AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.NotReentrant, new HelpSource("ChannelViewContainerViewModel.ChannelViewModes"), channelViewModesMapping, defaultChannelViewMode);
        }

        private FrameworkElement CreateSelectableItemsControl()
        {
            // The feature toggle chooses between the minimal cards panel and the standard one;
            // both wrap the current instrument view model.
            if (IFConvertersFeatureToggles.IsUseMinimalCardsPanelEnabled)
            {
                return new Minimal.SelectableItemsControlView(new Minimal.SelectableItemsControlViewModel(InstrumentViewModel));
            }

            return new SelectableItemsControlView(new NationalInstruments.InstrumentFramework.Document.Design.SelectableItemsControlViewModel(InstrumentViewModel));
        }

        private void InitializeConfigurationPaneDelegates()
        {
            InstrumentViewModel.RaiseSelectionChangedDelegateForConfigurationPane = RaiseSelectionChanged;
            InstrumentViewModel.RedrawItemConfigurationPaneDelegate = RedrawItemConfigurationPane;
            InstrumentViewModel.RedrawDocumentConfigurationPaneDelegate = RedrawDocumentConfigurationPane;
            InstrumentViewModel.RefreshConfigurationPaneDelegate = RefreshConfigurationPane;
        }

        /// <summary>
        /// The data source is initialised from the instrument view model. If the document provides
        /// an action collator, it is started and passed to the table view model; otherwise the
        /// table view model gets null.
        /// </summary>
        private void CreateTableControl()
        {
            TableDataSource tableDataSource;
            tableDataSource = new TableDataSource();
            tableDataSource.Init(InstrumentViewModel);

            ActionCollator actionCollator = null;
            if (Document is IProvideActionCollator provideActionCollator)
            {
                actionCollator = provideActionCollator.ActionCollator;
                actionCollator.Start();
            }

            var tableViewModel = new TableViewModel(tableDataSource, actionCollator);
            tableControl = new TableView(tableViewModel);
        }

        /// <summary>
        /// Reads InstrumentViewModel.ChannelType for the label when created, so it must be non-null
        /// at that point. The label is fixed until the command is built again.
        /// </summary>
        private ICommandEx CreateAddChannelCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
                {
                    InstrumentViewModel.AddChannel();
                });

            // Disabled when there is no instrument view model or the task document is reserved. An
            // InstrumentFrameworkException thrown while reading the capability flags also counts
            // as disabled instead of escaping from the requery.
            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    if (InstrumentViewModel is null || TaskCommandUtility.TaskDocumentIsReserved(s))
                    {
                        return false;
                    }

                    try
                    {
                        return InstrumentViewModel.CanAddChannel && InstrumentViewModel.CanConfigureChannel;
                    }
                    catch (InstrumentFrameworkException)
                    {
                        return false;
                    }
                });

            return new ShellCommandInstance(new ShellRelayCommand(execute, canExecute))
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.AddChannelCommand",
                LabelTitle = string.Format(Strings.CreateNew, InstrumentViewModel.ChannelType)
            };
        }

        /// <summary>
        /// Same enable rules as the add command, using CanRemoveChannel; it acts on the selected
        /// channels.
        /// </summary>
        private ICommandEx CreateRemoveChannelCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
                {
                    InstrumentViewModel.RemoveSelectedChannels();
                });

            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    if (InstrumentViewModel is null || TaskCommandUtility.TaskDocumentIsReserved(s))
                    {
                        return false;
                    }

                    try
                    {
                        return InstrumentViewModel.CanRemoveChannel && InstrumentViewModel.CanConfigureChannel;
                    }
                    catch (InstrumentFrameworkException)
                    {
                        return false;
                    }
                });

            return new ShellCommandInstance(new ShellRelayCommand(execute, canExecute))
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.RemoveChannelCommand",
                SmallImageSource = Images.deleteicon_16x16,
                LabelTitle = string.Format(Strings.Remove, InstrumentViewModel.ChannelType)
            };
        }

        /// <summary>
        /// Same enable rules as the add command, using CanDuplicateChannel; it duplicates the
        /// selected channels.
        /// </summary>
        private ICommandEx CreateDuplicateChannelCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
                {
                    InstrumentViewModel.DuplicateSelectedChannels();
                });

            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    if (InstrumentViewModel is null || TaskCommandUtility.TaskDocumentIsReserved(s))
                    {
                        return false;
                    }

                    try
                    {
                        return InstrumentViewModel.CanDuplicateChannel && InstrumentViewModel.CanConfigureChannel;
                    }
                    catch (InstrumentFrameworkException)
                    {
                        return false;
                    }
                });

            return new ShellCommandInstance(new ShellRelayCommand(execute, canExecute))
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.DuplicateChannelCommand",
                SmallImageSource = Images.duplicateicon_16x16,
                LabelTitle = string.Format(Strings.Duplicate, InstrumentViewModel.ChannelType)
            };
        }

        /// <summary>
        /// Shows the selected channels' graphs; enabled under the same rules, using CanShowChannel.
        /// </summary>
        private ICommandEx CreateShowChannelCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
                {
                    InstrumentViewModel.ShowSelectedChannels();
                });

            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    if (InstrumentViewModel is null || TaskCommandUtility.TaskDocumentIsReserved(s))
                    {
                        return false;
                    }

                    try
                    {
                        return InstrumentViewModel.CanShowChannel && InstrumentViewModel.CanConfigureChannel;
                    }
                    catch (InstrumentFrameworkException)
                    {
                        return false;
                    }
                });

            return new ShellCommandInstance(new ShellRelayCommand(execute, canExecute))
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.ShowChannelCommand",
                SmallImageSource = Images.showicon_16x16,
                LabelTitle = Strings.ShowGraph
            };
        }

        /// <summary>
        /// Hides the selected channels' graphs; enabled under the same rules, using CanHideChannel.
        /// </summary>
        private ICommandEx CreateHideChannelCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
                {
                    InstrumentViewModel.HideSelectedChannels();
                });

            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    if (InstrumentViewModel is null || TaskCommandUtility.TaskDocumentIsReserved(s))
                    {
                        return false;
                    }

                    try
                    {
                        return InstrumentViewModel.CanHideChannel && InstrumentViewModel.CanConfigureChannel;
                    }
                    catch (InstrumentFrameworkException)
                    {
                        return false;
                    }
                });

            return new ShellCommandInstance(new ShellRelayCommand(execute, canExecute))
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.HideChannelCommand",
                SmallImageSource = Images.hideicon_16x16,
                LabelTitle = Strings.HideGraph
            };
        }

        /// <summary>
        /// The selector's own execute does nothing; changing the mode happens through the option
        /// commands from CreateSelectorOptionsList.
        /// </summary>
        private ICommandEx CreateViewModeSelectorCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
            {
            });

            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    // Each requery also updates the selector's icon to the current mode's icon, so
                    // the button follows mode changes without being rebuilt.
                    p.SmallImageSource = SupportedChannelViews[CurrentChannelViewMode].Icon;
                    return !TaskCommandUtility.TaskDocumentIsReserved(s);
                });

            return new ShellRelayCommand(execute, canExecute) { UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.ViewModeSelectorCommand", LabelTitle = Strings.ViewMode };
        }

        /// <summary>
        /// Forwards the entered text to the table's filter; parameters that are not a
        /// TextCommandParameter are ignored, and no change list is passed.
        /// </summary>
        private ICommandEx CreateSCTFilterChannelCommand()
        {
            var execute = new ShellRelayCommand.ExecuteHandler(
                (p, h, s) =>
                {
                    var textParam = p as TextCommandParameter;
                    if (textParam != null)
                    {
                        OnFilterTextChanged(textParam.Text, null);
                    }
                });

            var canExecute = new ShellRelayCommand.CanExecuteHandler(
                (p, h, s) =>
                {
                    // Enabled only in table mode, since the filter goes to the table control's
                    // view model.
                    return CurrentChannelViewMode == ChannelViewMode.TableView && !TaskCommandUtility.TaskDocumentIsReserved(s);
                });

            var commandInstance = new ShellCommandInstance(new ShellRelayCommand(execute, canExecute))
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.SCTFilterChannelCommand",
                LabelTitle = Strings.Filter
            };
            // Gives the text box an initial empty text parameter for it to bind to.
            commandInstance.SetParameter(new TextCommandParameter());
            return commandInstance;
        }

        /// <summary>
        /// Builds a command with no actions whose parameter draws the filter icon, vertically
        /// centred.
        /// </summary>
        private ICommandEx CreateSCTFilterChannelIconCommand()
        {
            var commandInstance = new ShellCommandInstance(new ShellRelayCommand())
            {
                UniqueId = "NI.InstrumentFramework.Design.ChannelToolBarViewModel.SCTFilterChannelIconCommand"
            };
            var parameter = new NineGridCommandParameter
            {
                Data = new RenderDataCollection {
                        new NineGridData {
                            ImageSource = Images.filtericon_16x16,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
            };
            commandInstance.SetParameter(parameter);
            return commandInstance;
        }

        /// <summary>
        /// Creates one option per supported mode. Each lambda captures its own enumValue, so, for
        /// example, the TableView option gets the UniqueId ending in
        /// "ViewModeSelector.TableViewCommand" and always selects TableView.
        /// </summary>
        private IEnumerable<ICommandEx> CreateSelectorOptionsList()
        {
            var commands = new List<ICommandEx>();
            foreach (var entry in currentChannelViewMode.SupportedEnumValueInformationPairs)
            {
                var enumValue = entry.Key;
                var enumValueInfo = entry.Value;

                var canExecute = new ShellRelayCommand.CanExecuteHandler(
                    (p, h, s) => { return !TaskCommandUtility.TaskDocumentIsReserved(s); });

                commands.Add(
                    new ShellCommandInstance(
                            new ShellRelayCommand(
                                (p, h, s) =>
                                {
                                    // After the mode changes, the toolbar is rebuilt so that the
                                    // filter box is added or removed to match the new mode.
                                    CurrentChannelViewMode = enumValue;
                                    RedrawIOToolbar();
                                }, canExecute))
                        {
                            UniqueId = $"NI.InstrumentFramework.Design.ChannelToolBarViewModel.ViewModeSelector.{enumValue}Command",
                            LabelTitle = enumValueInfo.ValueAsString,
                            SmallImageSource = enumValueInfo.Icon
                        });
            }

            return commands;
        }

        /// <summary>
        /// When this document is active, asks all commands to re-evaluate their can-execute state;
        /// nothing is rebuilt.
        /// </summary>
        private void RefreshConfigurationPane()
        {
            if (!DocumentIsActive)
            {
                return;
            }

            CommandExtensions.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Rebuilds only the item-level command content, and only while this document is active.
        /// </summary>
        private void RedrawItemConfigurationPane()
        {
            if (!DocumentIsActive)
            {
                return;
            }

            Document.EditSite.RefreshCommandContent(RefreshCommandOption.OnlyItems);
        }

        /// <summary>
        /// Rebuilds document and item content, then the IO toolbar, which also clears any table
        /// filter.
        /// </summary>
        private void RedrawDocumentConfigurationPane()
        {
            if (!DocumentIsActive)
            {
                return;
            }

            Document.EditSite.RefreshCommandContent(RefreshCommandOption.DocumentAndItems);
            RedrawIOToolbar();
        }

        /// <summary>
        /// Rebuilds the toolbar's command content and then updates its commands for the active edit
        /// control context.
        /// </summary>
        private void RedrawIOToolbar()
        {
            toolBarViewModel.EditSite.RefreshCommandContent(RefreshCommandOption.DocumentAndItems);
            toolBarViewModel.UpdateCommands(toolBarViewModel.EditSite.CommandContentManager.ActiveEditControlContext);
            // Each redraw clears the table's filters when the table is showing, so a filter never
            // outlives a toolbar rebuild or a mode switch. The cast assumes the table's data
            // context is a TableViewModel.
            if (currentChannelViewMode.CurrentValue == ChannelViewMode.TableView)
            {
                ((TableViewModel)TableControl.DataContext).ClearFilters();
            }
        }

        /// <summary>
        /// Selection changes from the instrument view model reach the pane only while this document
        /// is active.
        /// </summary>
        private void RaiseSelectionChanged()
        {
            if (!DocumentIsActive) return;

            UpdateConfigurationPaneWithSelection();
        }

        private void UpdateConfigurationPaneWithSelection()
        {
            // Does nothing while no view is attached; otherwise raises a selection-group change
            // whose only member is this view model, which refreshes the configuration pane.
            if (View != PlatformVisual.NullVisual)
            {
                View.RaiseEvent(new SelectionGroupChangedEventArgs(View, Enumerable.Repeat(this, 1)));
            }
        }
    }
}
