using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// This class is intended for the popup scenario where the panel designer modifies the content
    ///  of the main window grid and displays it as a popup.
    /// This is achieved by having the popup innate functionality to move the content, cause the
    ///  Popup class uses the same parent the placment target uses.
    /// </summary>
    internal sealed class InstrumentPanelsTierTwoHostPopup : IInstrumentPanelsTierTwoHost
    {
        private readonly InstrumentPanelsTierTwoManager _manager;
        private Popup _popupView;
        private InstrumentPanelsTierTwoHostInformation.OnHostClosedDelegate _onHostClosed;

        public InstrumentPanelsTierTwoHostPopup(InstrumentPanelsTierTwoManager manager)
        {
            _manager = manager;
        }

        public InstrumentPanelsTierTwoMode Mode => InstrumentPanelsTierTwoMode.Popup;

        public void CloseTierTwo()
        {
            if (_popupView != null)
            {
                // Clearing the IsChecked binding first means the close below does not write back
                // to the button, and later toggles no longer reopen the popup until it is shown
                // again.
                _popupView.ClearValue(Popup.IsOpenProperty);
                // Once the popup closes, enable the button it was opened from.
                _popupView.PlacementTarget.ClearValue(System.Windows.UIElement.IsHitTestVisibleProperty);
                _popupView.IsOpen = false;
            }
        }

        public void OnContentRedraw()
        {
            // This assumes the popup was already created by ShowOrFocusTierTwo; before that first
            // call, _popupView is null.
            if (_popupView.IsOpen)
            {
                SetPopupPlacementTargetAndBehavior();
            }
        }

        public void ShowOrFocusTierTwo(InstrumentPanelsTierTwoHostInformation tierTwoInformation)
        {
            if (_popupView == null)
            {
                InitializeHost(tierTwoInformation);
            }

            SetPopupPlacementTargetAndBehavior();
            _onHostClosed = tierTwoInformation.OnHostClosed;
            // The handler detaches itself on Closed, so it is attached once per show and does not
            // pile up across repeated opens.
            _popupView.Closed += OnPopupViewClosed;
            _popupView.IsOpen = true;
        }

        public void UpdateTierTwoInformation(InstrumentPanelsTierTwoHostInformation tierTwoInformation)
        {
            _popupView.Height = tierTwoInformation.Height;
            _popupView.Width = tierTwoInformation.Width;
        }

        private void InitializeHost(InstrumentPanelsTierTwoHostInformation tierTwoInformation)
        {
            _popupView = new Popup
            {
                Style = (Style)InstrumentPanelsResources.Instance["TierTwoPopupStyle"],
                Child = new Border
                {
                    Style = (Style)InstrumentPanelsResources.Instance["TierTwoPopupBorderStyle"]
                },
                Height = tierTwoInformation.Height,
                Width = tierTwoInformation.Width
            };

            ((Border)_popupView.Child).Child = _manager.TierTwoContent;
        }

        private void OnPopupViewClosed(object sender, EventArgs e)
        {
            _onHostClosed?.Invoke();
            // Clearing the callback ensures each owner is notified at most once per opening.
            _onHostClosed = null;
            _popupView.Closed -= OnPopupViewClosed;
        }

        private void SetPopupPlacementTargetAndBehavior()
        {
            // The placement target is re-read on every show and redraw, because the active command
            // source may be a different button each time.
            var commandSource = _manager.GetActiveCommandSource();
            // The button the popup was placed on before takes clicks again.
            _popupView.PlacementTarget?.ClearValue(System.Windows.UIElement.IsHitTestVisibleProperty);
            _popupView.PlacementTarget = commandSource;
            if (commandSource is ToggleButton toggleButton)
            {
                var isCheckedBinding = new Binding
                {
                    Path = new PropertyPath(nameof(ToggleButton.IsChecked)),
                    Source = commandSource
                };
                // The popup's open state follows the toggle button: checking it opens the popup
                // and unchecking closes it.
                _popupView.SetBinding(Popup.IsOpenProperty, isCheckedBinding);
                // Disable buttons while their flyout window is open.
                var buttonHitTestVisibleBinding = new Binding
                {
                    Path = new PropertyPath(nameof(Popup.IsOpen)),
                    Source = _popupView,
                    Mode = BindingMode.OneWay,
                    Converter = new BooleanToNotBooleanConverter()
                };
                // While the popup is open the button ignores clicks, so a click outside lets the
                // popup close on its own instead of toggling it back open.
                toggleButton.SetBinding(System.Windows.UIElement.IsHitTestVisibleProperty, buttonHitTestVisibleBinding);
            }
        }
    }
}
