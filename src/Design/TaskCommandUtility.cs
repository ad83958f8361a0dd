using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;
using System;
using System.Windows;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataManagement.Resources;
using NationalInstruments.PlatformFramework.Design;
using Strings = NationalInstruments.InstrumentFramework.Document.Resources.Strings;
using FrameworkStrings = NationalInstruments.InstrumentFramework.Resources.Strings;
 
namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides the utility functions and commands for starting and stopping <see cref="TaskViewModel"/>.
    /// </summary>
    public static class TaskCommandUtility
    {
        /// <summary>
        /// The root menu command for toggling view and display options.
        /// </summary>
        public static readonly ICommandEx ViewSelectorCommand = new ShellRelayCommand()
        {
            LabelTitle = FrameworkStrings.GraphDisplayOptions,
            UniqueId = "NI.TaskDocumentCommands:ViewSelectorCommand",
                Weight = 0.1,
                UIType = "dropDown"
        };

        /// <summary>
        /// Lazy so every toolbar combo box shares one factory, created on first use rather than
        /// when the class loads.
        /// </summary>
        private static readonly Lazy<ChoiceComboBoxFactory> _comboBoxForToolBarInstanceWithVisibleLabel = new Lazy<ChoiceComboBoxFactory>(() =>
            new ChoiceComboBoxFactory()
            {
                CreateLabel = true,
                 // Setting the color table and control design to match the combo boxes on the right rail
                 // For the combobox layout, we don't want to use the default ToolBar color table and control design
                 // because that will make the combo box look like a "proper" toolbar visual.
                 // Instead, we want to use the same color table and control design that the ChoiceComboBoxFactory uses
                 // on the right rail so that this doesn't look like a toolbar visual.
                 ColorTable = ControlDesignConstants.DefaultRightRailColorTable,
                ControlDesign = ControlDesignConstants.ShellTransparentComboBoxControlDesign,
                   // The vertical alignment must match the right rail layout style.
                   LabelVerticalAlignment = VerticalAlignment.Center,
            });

        /// <summary>
        /// Add the default toolbar commands for a document.
        /// </summary>
        /// <param name="context">The toolbar context</param>
        /// <param name="documentEditControl">The document being constructed. The document is used to get the <see cref="TaskViewModel"/> (which is used to determine which commands to add).</param>
        public static void AddDefaultToolBarCommands(ICommandPresentationContext context, DocumentEditControl documentEditControl)
        {
            // A document that is not a TaskDocument, or has no task, gets no default run and stop
            // buttons.
            var task = (documentEditControl.Document as TaskDocument)?.Task;
            // Only small presentation tasks get run and stop here; large presentation documents
            // add their own toolbar content.
            if (task != null && (task.PanelPresentation == PanelPresentation.Small))
            {
                // These are the default toolbar commands if there are only presentation "tab width"
                // instruments. These commands don't get added for presentation "large".
                using (context.AddDocumentToolBarContent())
                {
                    using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                    {
                        // Routing through the designer makes the shared Run command act on this
                        // document rather than whichever one is globally active.
                        context.Add(DebuggingCommands.Run.RouteThroughDesigner(documentEditControl), ShellToolBarButtonVisualFactory.NoMask); 
                        context.Add(TaskDocument.StopCommand
                            .RouteThroughDesigner(documentEditControl),
                            ShellToolBarButtonVisualFactory.NoMask);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the CaptureSfpData and CaptureScreenshot icon commands to the Left Toolbar.
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddDataCaptureToolBarCommands(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // Whether capture is enabled is left to the view model, unlike the screenshot
                    // command below, which is always enabled.
                    context.Add(new ShellRelayCommand(unifiedTaskViewModel.UnifiedSfpCaptureDataCommandHandler, unifiedTaskViewModel.CanCaptureUnifiedSfpData)
                    {
                        UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:CaptureData",
                        LabelTitle = Strings.CaptureData,
                        SmallImageSource = Images.capturedataicon_16x16,
                        LargeImageSource = Images.capturedataicon_16x16
                    },
                        unifiedTaskViewModel.ToolbarIconButtonFactory);

                    // The screenshot can be taken in any state, so the predicate always returns
                    // true.
                    context.Add(new ShellRelayCommand(unifiedTaskViewModel.CaptureScreenshotCommandHandler, CanAlwaysInvokeCommand)
                    {
                        UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:CaptureScreenshot",
                        LabelTitle = Strings.CaptureScreenshot,
                        SmallImageSource = Images.capturescreenshoticon_16x16,
                        LargeImageSource = Images.capturescreenshoticon_16x16
                    },
                        unifiedTaskViewModel.ToolbarIconButtonFactory);
                }
            }
        }
        /// <summary>
        /// Adds the Edit Workspace icon command to the Left Toolbar.
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddEditWorkspaceToolBarCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    context.Add(new ShellRelayCommand(unifiedTaskViewModel.EditWorkspaceCommandHandler, unifiedTaskViewModel.CanEditWorkspace)
                    {
                        UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:EditWorkspace",
                        LabelTitle = Strings.EditWorkspace,
                        SmallImageSource = Images.editworkspaceicon_16x16,
                        LargeImageSource = Images.editworkspaceicon_16x16
                    },
                        unifiedTaskViewModel.ToolbarIconButtonFactory);

                }
            }
        }

        /// <summary>
        /// Adds the ExportTestStandConfigurationFile icon command to the Left Toolbar.
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddExportTestStandConfigurationFileCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            // The cast throws if the view model's document is not a UnifiedTaskDocument.
            UnifiedTaskDocument taskDocument = (UnifiedTaskDocument)unifiedTaskViewModel.Document;
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // The export command belongs to the document, so all views of that document
                    // share one instance and its enabled state.
                    context.Add(taskDocument.ExportToTestStandShellCommand, unifiedTaskViewModel.ToolbarIconButtonFactory);
                }
            }
        }

        /// <summary>
        /// Adds the site filter toolbar command to the Left Toolbar.
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddSiteFilterToolBarCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // Uses the shared combo box factory with a visible label styled like the right
                    // rail instead of the standard toolbar visual.
                    context.Add(unifiedTaskViewModel.SiteFilterCommand, _comboBoxForToolBarInstanceWithVisibleLabel.Value);
                }
            }
        }

        /// <summary>
        /// Add the site filter indicator a shell toolbar command.
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddSiteFilterIndicatorToolBarCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    context.Add(unifiedTaskViewModel.SiteFilterIndicatorCommand, StaticTextFactory.ForConfigurationPane);
                }
            }
            
        }

        /// <summary>
        /// Added to the right group without a label or image set here, so how the button looks
        /// depends on the view model's icon button factory.
        /// </summary>
        public static void AddToggleSmallPanelsToolBarCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.RightGroupCommand))
                {
                    context.Add(new ShellRelayCommand(unifiedTaskViewModel.ToggleSmallPanelsCommandHandler, unifiedTaskViewModel.CanExecuteToggleSmallPanelsCommand)
                    {
                        UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:HideSmalls"
                    },
                        unifiedTaskViewModel.ToolbarIconButtonFactory);
                }
            }
        }

        /// <summary>
        /// Method for adding a button with help icon, which when clicked opens the documentation help in a separate Window
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddShowApiGuideCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.RightGroupCommand))
                {
                    // The handler is static on UnifiedTaskViewModel, while the enabled state comes
                    // from this instance.
                    context.Add(new ShellRelayCommand(UnifiedTaskViewModel.ShowApiGuideWindow, unifiedTaskViewModel.CanExecuteShowApiGuideCommand)
                    {
                        UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:ApiGuide",
                        LabelTitle = Strings.ApiGuide,
                        SmallImageSource = ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "Shell/Images/Help_TitleBar.png"),
                        LargeImageSource = ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "Shell/Images/Help_TitleBar.png"),
                    },
                        unifiedTaskViewModel.ToolbarIconButtonFactory);
                }
            }
        }

        /// <summary>
        /// Adds the ActivePinMap string label command to the left toolbar
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddActivePinMapLabel(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    context.Add(unifiedTaskViewModel.ActivePinMapLabelCommand, new StaticTextFactory() { CreateLabel = true});
                }
            }
        }
        /// <summary>
        /// Adds the ActivePinMap text box command to the left toolbar
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddActivePinMapTextBox(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // A fixed width stops the toolbar from stretching the box as the pin map name
                    // grows; the tooltip shows the full name when it is cut off.
                    TextBoxFactory activePinMapTextBoxFactory = new TextBoxFactory() { 
                        // The toolbar portion of the window doesn't limit the width of this text box and allows it
                        // to grow as more text is added. To make sure the text box doesn't grow past its ideal size,
                        // the width of the text box is fixed here.
                        Width = 150, 
                        // Makes the text box read-only
                        IsReadOnly = true,
                        // This makes sure that the full name of the file shows up in the box on hover, since we can't guarantee
                        // the full path will be shown here due to the fixed text box width. 
                        ShowToolTip = true
                    };
                   
                    context.Add(unifiedTaskViewModel.ActivePinMapTextBoxCommand, activePinMapTextBoxFactory);
                }
            }
        }

        /// <summary>
        /// Adds the StopAllOutputs text button command to the left toolbar
        /// </summary>
        /// <param name="context">Context of command presentation</param>
        /// <param name="unifiedTaskViewModel">Task model</param>
        public static void AddStopAllOutputsToolBarCommand(ICommandPresentationContext context, UnifiedTaskViewModel unifiedTaskViewModel)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // Always enabled, so outputs can be stopped in any state.
                    context.Add(new ShellRelayCommand(unifiedTaskViewModel.StopAllOutputs, CanAlwaysInvokeCommand)
                    {
                        UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:StopAllOutputs",
                        LabelTitle = Strings.StopAllOutputs
                    },
                        unifiedTaskViewModel.ToolbarTextButtonFactory);
                }
            }
        }

        /// <summary>
        /// Add the default toolbar separator for a document.
        /// </summary>
        /// <param name="context">The toolbar context</param>
        /// <param name="groupCommand">The specified group in the toolbar.</param>
        /// <remarks>To see the group command, see <see cref="ShellToolBar"/>. </remarks>
        public static void AddToolbarSeparator(ICommandPresentationContext context, ICommandEx groupCommand)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(groupCommand))
                {
                    // The separator command exists only to hold the shared separator id, and the
                    // factory draws it as a toolbar divider.
                    var separator = new ShellRelayCommand
                    {
                        UniqueId = CommandAndHelpIdentifier.SeparatorCommand
                    };
                    context.Add(separator, SeparatorFactory.ForToolBar);
                }
            }
        }

        /// <summary>
        /// Adds graph-related toolbar commands.
        /// </summary>
        /// <param name="context">The toolbar context</param>
        /// <param name="documentEditControl">Control which hosts the document view</param>
        /// <param name="instrumentView">Project instrument view</param>
        public static void AddGraphToolBarCommands(ICommandPresentationContext context, DocumentEditControl documentEditControl, IInstrumentView instrumentView)
        {
            // Hiding the separate label and showing only the content label keeps the drop-down
            // looking like the shell's own command sets; zero margin keeps it aligned so it does
            // not push the toolbar into overflow.
            var layout = new DropDownButtonLayoutFactory()
            {
                // Enabling only Content Label will keep Shell to display font styles in command sets
                    CreateLabel = false, // This means DropDownButton, not to add extra Label other then ContentLabel
                    ShowContentLabel = true, //in document toolbar context DropDownButton content presenter
                    Margin = new Thickness(0), // Appear in aligned position to eliminate overflow in toolbar
                    Padding = new SMThickness(4,5,4,4),
                    ShowToolTip = true,
                    Style = Application.Current.TryFindResource(PlatformFrameworkResourceKey.DropDownForToolBarStyle) as Style
            };

            // The document is cast without a null check, so this method expects a TaskDocument;
            // anything else fails when the graph display commands are built.
            var task = (documentEditControl.Document as TaskDocument);
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.RightGroupCommand))
                {
                    // Grouping under ViewSelectorCommand puts every entry below into one
                    // drop-down, with the plot visibility choices above the separator and the data
                    // viewer modes below it.
                    using (context.AddGroup(ViewSelectorCommand, layout))
                    {
                        // All three plot visibility entries share one handler and one predicate
                        // and differ only by the HideGraphOptions value set as their parameter.
                        context.Add(new ShellRelayCommand(task.SetGraphDisplay, task.CanSetGraphDisplay)
                        {
                            LabelTitle = FrameworkStrings.Auto,
                            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:Auto"
                        }.SetParameter(HideGraphOptions.Auto));

                        context.Add(new ShellRelayCommand(task.SetGraphDisplay, task.CanSetGraphDisplay)
                        {
                            LabelTitle = FrameworkStrings.NoPlot,
                            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:NoPlot"
                        }.SetParameter(HideGraphOptions.NoPlot));

                        context.Add(new ShellRelayCommand(task.SetGraphDisplay, task.CanSetGraphDisplay)
                        {
                            LabelTitle = FrameworkStrings.Plot,
                            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:Plot"
                        }.SetParameter(HideGraphOptions.Plot));

                        context.Add(new ShellCommandInstance(CommandHelpers.SeparatorItem));

                        // The mode entries pass their identifier string as the parameter, and
                        // SetGraphMode and CanSetGraphMode compare against these same identifiers,
                        // so both sides must stay in step.
                        context.Add(new ShellRelayCommand(SetGraphMode, CanSetGraphMode)
                        {
                            LabelTitle = LocalizedStrings.DataViewer_TimeDomainMode,
                            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:DataViewer_TimeDomainMode"
                        }
                                       .SetParameter(GraphDataView.TimeDomainModeIdentifier));

                        context.Add(new ShellRelayCommand(SetGraphMode, CanSetGraphMode)
                        {
                            LabelTitle = LocalizedStrings.DataViewer_StatisticsMode,
                            UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:DataViewer_StatisticsMode"
                        }
                                        .SetParameter(GraphDataView.StatisticsModeIdentifier));

                        // The empty mode entry is offered only when the factory enables it, and
                        // its label is the raw identifier.
                        if (GraphDataViewerFactory.EnableEmptyMode)
                        {
                            context.Add(new ShellRelayCommand(SetGraphMode, CanSetGraphMode)
                            {
                                LabelTitle = GraphDataView.EmptyModeIdentifier,
                                UniqueId = CommandAndHelpIdentifier.DataViewerEmptyMode
                            }
                                            .SetParameter(GraphDataView.EmptyModeIdentifier));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Adds graph-related contextual toolbar commands.
        /// </summary>
        /// <param name="context">The toolbar context</param>
        /// <param name="documentEditControl">Control which hosts the document view</param>
        /// <remarks>This method adds Data Viewer toolbar commands as right-hand commands to the configuration pane.</remarks>
        public static void AddGraphRightRailCommands(ICommandPresentationContext context, DocumentEditControl documentEditControl)
        {
            // These go to the configuration pane, not the document toolbar, under the data viewer
            // graph group.
            using (context.AddConfigurationPaneContent())
            {
                using (context.AddGroup(DataViewerDocumentCommands.GraphGroupCommand))
                {
                    context.Add(DataViewerDocumentCommands.IgnoreStartTimeCommand);
                    context.Add(DataViewerDocumentCommands.AllowAxisEditsCommand);
                    context.Add(DataViewerDocumentCommands.ShowAbsoluteTimeCommand);
                }
            }
        }

        /// <summary>
        /// Adds capture-related toolbar commands
        /// </summary>
        /// <param name="context">The toolbar context</param>
        public static void AddCaptureToolBarCommands(ICommandPresentationContext context)
        {
            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // Weight 0.3 orders this command among the toolbar entries, and setting
                    // MenuParent also places it under the root menu.
                    context.Add(new ShellCommandInstance(RecordingDataCommands.CaptureFromDocumentCommand)
                    {
                        Weight = 0.3,
                        MenuParent = MenuPathCommands.RootMenu
                    });
                }
            }
        }

        /// <summary>
        /// Adds recording related toolbar commands.
        /// </summary>
        /// <param name="context">The toolbar context</param>
        /// <param name="documentEditControl">Control which hosts the document view</param>
        public static void AddRecordingToolBarCommands(ICommandPresentationContext context, DocumentEditControl documentEditControl)
        {
            using (context.AddDocumentToolBarContent())
            {
                // One view model is shared by the start and stop recording visuals so both reflect
                // the same recording state; a document that is not an IDataRecordingProvider is
                // passed on as null.
                var viewModel = new DataRecordingProviderViewModel(documentEditControl.Document as IDataRecordingProvider);
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // The continuous, timed and capture-from-recording commands appear as choices
                    // under the record button, while stop stays a separate button beside it.
                    using (context.AddGroup(RecordingDataCommands.RecordDataCommand, new StartRecordingButtonLayoutFactory(viewModel)))
                    {
                        context.Add(RecordingDataCommands.ContinuousRecordDataCommand.RouteThroughDesigner(documentEditControl));
                        context.Add(RecordingDataCommands.TimedRecordDataCommand.RouteThroughDesigner(documentEditControl));
                        context.Add(RecordingDataCommands.CaptureFromRecordingCommand.RouteThroughDesigner(documentEditControl));
                    }
                    context.Add(RecordingDataCommands.StopRecordDataCommand.RouteThroughDesigner(documentEditControl),
                                new StopRecordingButtonFactory(viewModel));
                }
            }
        }

        /// <summary>
        /// Sets the active document editor.
        /// </summary>
        /// <param name="parameter">A <see cref="ICommandParameter"/> or an object pointing to the command parameter. What they refer to will be the document being switched to.</param>
        /// <param name="host">An <see cref="ICompositionHost"/> representing the host ShellApplication. Not used in this command.</param>
        /// <param name="site">The <see cref="DocumentEditSite"/> that the document is hosted by.</param>
        public static void SetActiveDocumentEditor(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Any parameter that is not document edit control info is ignored rather than
            // reported.
            if (parameter.Parameter is not IDocumentEditControlInfo info)
            {
                return;
            }

            // This ensures that we capture the current DocumentEditSite for the current document.
            // It's needed because the active document edit site can be something other than the
            // site for the current document.
            site.SwitchToEditor(info);
        }

        /// <summary>
        /// Determines whether [can set active document editor] [the specified parameter].
        /// </summary>
        /// <param name="parameter">A <see cref="ICommandParameter"/> or an object pointing to the command parameter. What they refer to will be the document being switched to.</param>
        /// <param name="host">An <see cref="ICompositionHost"/> representing the host ShellApplication. Not used in this command.</param>
        /// <param name="site">The <see cref="DocumentEditSite"/> that the document is hosted by.</param>
        /// <returns>true; whenever the site has an active document.</returns>
        public static bool CanSetActiveDocumentEditor(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The parameter is not inspected, so the command is enabled for any target as long as
            // some document is active.
            return site.ActiveDocument is not null;
        }


        /// <summary>
        /// Determines whether [can execute always] [the specified parameter].
        /// </summary>
        /// <param name="parameter">A <see cref="ICommandParameter"/> or an object pointing to the command parameter.</param>
        /// <param name="host">An <see cref="ICompositionHost"/> representing the host ShellApplication. Not used in this command.</param>
        /// <param name="site">The <see cref="DocumentEditSite"/> that the document is hosted by.</param>
        /// <returns>Always return true</returns>
        public static bool CanAlwaysInvokeCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return true;
        }

        /// <summary>
        /// False when the active document is not a TaskDocument or there is no active document, so
        /// only a running task blocks commands.
        /// </summary>
        internal static bool TaskDocumentIsReserved(this DocumentEditSite site)
        {
            return (site.ActiveDocument as TaskDocument)?.IsRunning == true;
        }

        /// <summary>
        /// Besides answering whether the command can run, this sets the checked state of the mode
        /// entry so the drop-down marks the graph's current mode; a parameter that is not a
        /// CheckableCommandParameter skips the check update but still gets an answer.
        /// </summary>
        private static bool CanSetGraphMode(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            (parameter as CheckableCommandParameter)?.Let(c =>
                {
                    (parameter.Parameter as string)?.Let(p =>
                        {
                            // With no graph view model on the site the checked state is left as it
                            // was, while the return value still depends only on whether the task
                            // is running.
                            if (DataViewerDocumentCommands.GetGraphViewModelFromEditSite(site) is { } graphViewModel)
                            {
                                if (p.Equals(GraphDataView.TimeDomainModeIdentifier))
                                {
                                    c.IsChecked = graphViewModel.CurrentMode == GraphViewerMode.TimeDomain;
                                }
                                else if (p.Equals(GraphDataView.StatisticsModeIdentifier))
                                {
                                    c.IsChecked = graphViewModel.CurrentMode == GraphViewerMode.Statistics;
                                }
                                else if (p.Equals(GraphDataView.EmptyModeIdentifier))
                                {
                                    c.IsChecked = graphViewModel.CurrentMode == GraphViewerMode.Empty;
                                }
                            }
                        }
                    );
                }
            );

            // If the task from the document is running, do not execute this command. 
            return !site.TaskDocumentIsReserved();
        }

        /// <summary>
        /// An unknown identifier or a missing graph view model leaves the mode unchanged rather
        /// than failing.
        /// </summary>
        private static void SetGraphMode(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            (parameter.Parameter as string)?.Let(p =>
                {
                    if (DataViewerDocumentCommands.GetGraphViewModelFromEditSite(site) is { } graphViewModel)
                    {
                        if (p.Equals(GraphDataView.TimeDomainModeIdentifier))
                        {
                            graphViewModel.CurrentMode = GraphViewerMode.TimeDomain;
                        }
                        else if (p.Equals(GraphDataView.StatisticsModeIdentifier))
                        {
                            graphViewModel.CurrentMode = GraphViewerMode.Statistics;
                        }
                        else if (p.Equals(GraphDataView.EmptyModeIdentifier))
                        {
                            graphViewModel.CurrentMode = GraphViewerMode.Empty;
                        }
                    }
                }
            );
        }
    }
}
