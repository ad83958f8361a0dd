using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Shell;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Manages the display of a TierTwo dialog window.
    /// </summary>
    /// <remarks>
    /// Creates the buttons, manages the actual view of the TierTwo data.
    /// Create new view using the <see cref="IInstrumentPanelsTierTwoHostFactory"/>.
    /// Hold the list of associated buttons to allow help to retrieve the right button et cetera.
    /// </remarks>
    public class InstrumentPanelsTierTwoManager
    {
        private readonly IInstrumentPanelsInstrumentViewModel _instrumentViewModel;
        private readonly IInstrumentPanelsTierTwoHostFactory _hostFactory;
        private IDictionary<string, ICommandSource> _commandSourceForIdentifier;
        private IDictionary<string, ICommandSource> _auxiliaryCommandSourceForIdentifier;
        private string _activeCommandSourceIdentifier;
        private const string DefaultDomain = "NI.InstrumentFramework";

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentPanelsTierTwoManager"/> class.
        /// </summary>
        /// <param name="identifier"> A unique identifier for this TierTwo. May not be <c>null</c>.</param>
        /// <param name="instrumentViewModel"> The instrument view model that is generating this manager. May not be <c>null</c>.</param>
        /// <param name="hostFactory">A host factory to create TierTwo hosts. May not be <c>null</c>.</param>
        internal InstrumentPanelsTierTwoManager(string identifier, IInstrumentPanelsInstrumentViewModel instrumentViewModel,
            IInstrumentPanelsTierTwoHostFactory hostFactory)
        {
            Identifier = identifier;
            _instrumentViewModel = instrumentViewModel;
            _hostFactory = hostFactory;
        }

        /// <summary>
        /// Gets the identifier used to differentiate this TierTwo from others. 
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets the view of the current TierTwo data. May be null.
        /// </summary>
        public InstrumentPanelsTierTwoViewContent TierTwoContent { get; private set; }

        /// <summary>
        /// Gets the host of the current TierTwo data. May be null.
        /// </summary>
        private IInstrumentPanelsTierTwoHost TierTwoContentHost { get; set; }

        /// <summary>
        /// Gets a dictionary from the string identifiers to the ICommandSource instances.
        /// </summary>
        /// <remarks>
        /// The purpose is to have a list of the ICommandSource instances that currently represent
        /// this TierTwo. 
        /// </remarks>
        private IDictionary<string, ICommandSource> CommandSourceForIdentifier
        {
            get
            {
                // Created lazily on first use, so it is never null when read.
                return _commandSourceForIdentifier ?? (_commandSourceForIdentifier = new Dictionary<string, ICommandSource>());
            }
        }

        /// <summary>
        /// Gets a dictionary from the string identifiers to the auxiliary ICommandSource instances.
        /// </summary>
        /// <remarks>
        /// The purpose is to have a list of the ICommandSource instances that currently represent
        /// auxiliary buttons, such as disk buttons displayed at the same time as settings buttons.
        /// Used by the Help system.
        /// </remarks>
        private IDictionary<string, ICommandSource> AuxiliaryCommandSourceForIdentifier
        {
            get
            {
                return _auxiliaryCommandSourceForIdentifier ?? (_auxiliaryCommandSourceForIdentifier = new Dictionary<string, ICommandSource>());
            }
        }


        /// <summary>
        /// Create a toolbar button for this TierTwo manager.
        /// </summary>
        /// <param name="selectedItemWhenClicked">The string identifier of the item that should be selected when this button is clicked.</param>
        /// <param name="helpSource">The help source associated with this button, if any.</param>
        /// <returns>A tool bar button that when clicked will display the TierTwo UI.</returns>
        public ButtonBase CreateTierTwoButton(string selectedItemWhenClicked, IHelpSource helpSource)
        {
            var button = new ShellToolBarButton
            {
                Style = (Style)InstrumentPanelsResources.Instance["SettingsButtonStyle"]
            };
            if (helpSource != null)
            {
                var fullHelpId = HelpCommonHelpers.CreateFullHelpId(DefaultDomain, helpSource.Identifier, null);
                // The info tip gets an empty title, and the help id is built in the fixed domain
                // from the help source identifier.
                InfoTipHelper.SetupInfoTip(button, string.Empty, fullHelpId);
            }
            ConfigureCommandAndAddToDictionary(button, selectedItemWhenClicked, false);
            return button;
        }


        /// <summary>
        /// Add the command source to the <see cref="InstrumentPanelsTierTwoManager" />.
        /// </summary>
        /// <remarks>
        /// Registers the command source and wires it up to request TierTwo UI when the
        /// button is clicked. Command sources may represent more than just buttons. For example,
        /// they may be menu items.
        /// </remarks>
        /// <param name="commandSource">A Wpf element that ICommandSource. May be a control such as a menu item or button. May not be <c>null</c>.</param>
        /// <param name="selectedItemWhenClicked">The item in the <see cref="InstrumentPanelsTierTwoHostInformation.ListItems"/> that should be selected.</param>
        /// <param name="isAuxiliary">A flag to indicate if the command source is an auxiliary button.
        /// Auxiliary buttons are buttons displayed at the same time as settings toolbar buttons, 
        /// such as the buttons to load, export, or reset settings.</param>
        public void ConfigureCommandAndAddToDictionary(ICommandSource commandSource,
            string selectedItemWhenClicked, bool isAuxiliary)
        {
            var buttonBase = commandSource as ButtonBase;
            if (buttonBase != null)
            {
                // The command can run only while the instrument view model allows control, so a
                // disabled instrument also disables the button.
                buttonBase.Command = new RelayCommand(ShowOrFocusTierTwo,
                    o => _instrumentViewModel.InstrumentControlsEnabled);
                buttonBase.CommandParameter = selectedItemWhenClicked;
            }

            // Dictionary.Add throws when the same identifier is registered twice in the same
            // dictionary, so a button must be cleared before it is configured again for an item.
            if (isAuxiliary)
                AuxiliaryCommandSourceForIdentifier.Add(selectedItemWhenClicked, commandSource);
            else
                CommandSourceForIdentifier.Add(selectedItemWhenClicked, commandSource);
        }

        /// <summary>
        /// Gets the latest TierTwo information by querying the view model.
        /// </summary>
        /// <returns>Gets the latest TierTwo information by querying the view model.</returns>
        public InstrumentPanelsTierTwoHostInformation GetTierTwoInformation()
        {
            var allInformation = _instrumentViewModel.CollectTierTwoInformation();
            // When the view model reports nothing for this identifier, an empty window-mode entry
            // is returned, so callers see an empty list instead of a missing key.
            return allInformation.ContainsKey(Identifier)
                ? allInformation[Identifier]
                : new InstrumentPanelsTierTwoHostInformation(Enumerable.Empty<IInstrumentPanelsTierTwoListItem>(),
                    InstrumentPanelsTierTwoMode.Window, "", null);
        }

        /// <summary>
        /// When the TierTwo data needs to be changed in the active display, this is called.
        /// </summary>
        /// <remarks>
        /// Tells the TierTwo UI to replace its content using the list of <see cref="ICommandSource"/>. For
        /// example, the list of items in the TierTwo might change from instrument channels to just a single channel.
        /// Closes the UI if there are no items in the list anymore.
        /// </remarks>
        public void RedrawTierTwoContent()
        {
            // Redraw on an instance with no registered buttons, normal or auxiliary, closes the
            // dialog instead of redrawing it.
            if (!CommandSourceForIdentifier.Any() && !AuxiliaryCommandSourceForIdentifier.Any())
            {
                CloseTierTwo();
            }
            else
            {
                if (TierTwoContent != null)
                    TierTwoContent.InstrumentPanelsTierTwoViewModel.RedrawActiveView();
                if (TierTwoContentHost != null)
                    TierTwoContentHost.OnContentRedraw();
            }
        }

        /// <summary>
        /// Resets the buttons that are associated with this TierTwo.
        /// </summary>
        /// <remarks>Clears the buttons used to display this TierTwo and resets
        /// it to display none.</remarks>
        public void ClearButtonsAndIdentifiers()
        {
            CommandSourceForIdentifier.Clear();
        }

        /// <summary>
        /// Resets the buttons that are associated with this TierTwo.
        /// </summary>
        /// <remarks>Clears the buttons used to display this TierTwo and resets
        /// it to display none.</remarks>
        public void ClearAuxiliaryButtonsAndIdentifiers()
        {
            AuxiliaryCommandSourceForIdentifier.Clear();
        }

        /// <summary>
        /// Closes the TierTwo dialog window.
        /// </summary>
        /// <remarks>Performs the actions needed to shutdown the dialog, including deregistering
        ///  user interaction handler methods and closing the TierTwo host.</remarks>
        public void CloseTierTwo()
        {                    
            // The content is not cleared here, so the next show reuses it and registers the
            // Unloaded handler again.
            if (TierTwoContent != null)
            {
                TierTwoContent.InstrumentPanelsTierTwoViewModel.UnregisterViewModelAttributeActionLists();
                TierTwoContent.Unloaded -= TierTwoContentUnloaded;
            }
            if (TierTwoContentHost != null)
            {
                TierTwoContentHost.CloseTierTwo();
            }
            // Unlike the show path this does not check Application.Current for null, so it assumes
            // a running WPF application.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown -= OnPreviewKeyDown;
            }
        }

        /// <summary>
        /// Gets the FrameworkElement. The FrameworkElement returned will be a standard
        /// InstrumentPanelsTierTwoManager button if the button displayed is a standard TierTwo
        /// button. The FrameworkElement will be an ICommandSource if the button displayed is an
        /// auxiliary button.
        /// </summary>
        /// <remarks>
        /// Gets the button that was clicked which represents this TierTwo. Gets the auxiliary
        /// button corresponding to this TierTwo dialog window if a button exists.
        /// </remarks>
        /// <returns>The active command source.</returns>
        public FrameworkElement GetActiveCommandSource()
        {
            ICommandSource commandSourceForIdentifier;
            // Throws ArgumentNullException if no button has been clicked yet, because the active
            // identifier stays null until ShowOrFocusTierTwo sets it.
            if (CommandSourceForIdentifier.TryGetValue(_activeCommandSourceIdentifier, out commandSourceForIdentifier))
            {
                return (FrameworkElement)commandSourceForIdentifier;
            }
            ICommandSource auxiliaryCommandSourceForIdentifier;
            if (AuxiliaryCommandSourceForIdentifier.TryGetValue(_activeCommandSourceIdentifier,
                out auxiliaryCommandSourceForIdentifier))
            {
                return (FrameworkElement)auxiliaryCommandSourceForIdentifier;
            }
            return null;
        }

        /// <summary>
        /// Event handler for key down events. 
        /// Used to globally detect Escape key and close the Tier Two dialog if pressed.
        /// </summary>
        /// <param name="sender">The key press sender.</param>
        /// <param name="e">Contains the event data.</param>
        public void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The button is read before CloseTierTwo so it is still known when its check state
                // is reset afterwards.
                var toggleButton = GetActiveCommandSource() as ToggleButton;
                CloseTierTwo();

                if (toggleButton != null)
                {
                    // Unchecks a toggle-style settings button so it does not stay pressed after
                    // Escape closes the dialog.
                    toggleButton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Event is called when the button is pressed.
        /// </summary>
        /// <param name="commandParameter"> The command parameter.</param>
        private void ShowOrFocusTierTwo(object commandParameter)
        {
            var selectedIdentifier = (string)commandParameter;
            var tierTwoInformation = GetTierTwoInformation();

            // An empty list would make SelectedItem fail on First(), so nothing is shown when
            // there are no items.
            if (!tierTwoInformation.ListItems.Any())
                return;

            // The content and host are created once and reused on later clicks, and only their
            // information is refreshed.
            if (TierTwoContent == null)
            {
                // Window and popup hosts use different widths from the shared resource dictionary;
                // the width is fixed when the content is first created.
                var controlWidth = tierTwoInformation.WindowMode == InstrumentPanelsTierTwoMode.Window
                    ? (double)InstrumentPanelsResources.Instance["TierTwoControlWidth"]
                    : (double)InstrumentPanelsResources.Instance["TierTwoPopupControlWidth"];

                var viewModel = new InstrumentPanelsTierTwoViewContentViewModel(this, _instrumentViewModel,
                    controlWidth);
                TierTwoContent = new InstrumentPanelsTierTwoViewContent(viewModel);
            }
            else
            {
                TierTwoContent.InstrumentPanelsTierTwoViewModel.UpdateTierTwoInformation(tierTwoInformation);
            }

            // Removed before it is added, so repeated shows without a close in between keep one
            // copy, which CloseTierTwo removes.
            TierTwoContent.Unloaded -= TierTwoContentUnloaded;
            TierTwoContent.Unloaded += TierTwoContentUnloaded;

            //create a new TierTwo host using the host factory.
            if (TierTwoContentHost == null)
            {
                TierTwoContentHost = _hostFactory.CreateTierTwoHost(this, _instrumentViewModel, tierTwoInformation);
            }
            else
            {
                TierTwoContentHost.UpdateTierTwoInformation(tierTwoInformation);
            }
            
            // Recorded so that Escape and the help lookup can find the button that opened the
            // dialog.
            _activeCommandSourceIdentifier = selectedIdentifier;

            if (Application.Current?.MainWindow != null)
            {
                // Hooked once however often the dialog is shown, and removed in CloseTierTwo, so
                // one Escape press runs the close once.
                Application.Current.MainWindow.PreviewKeyDown -= OnPreviewKeyDown;
                Application.Current.MainWindow.PreviewKeyDown += OnPreviewKeyDown;
            }

            //map the command source element back to the string
            TierTwoContent.InstrumentPanelsTierTwoViewModel.SetSelectedItemBasedOnString(selectedIdentifier);
            TierTwoContentHost.ShowOrFocusTierTwo(tierTwoInformation);
        }

        /// <summary>
        /// Event is called when TierTwo content is unloaded (i.e. closed).
        /// </summary>
        /// <param name="sender">The unloaded TierTwo content.</param>
        /// <param name="e">Contains the event data.</param>
        private void TierTwoContentUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the content fires whenever the control leaves the visual tree, so closing
            // the window by any route runs the same teardown as Escape or an empty list.
            CloseTierTwo();
        }
    }
}
