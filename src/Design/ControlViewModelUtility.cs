using System.Windows;
using System.Windows.Input;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    internal static class ControlViewModelUtility
    {
        //When adding a control to the ContentPresenter, the mouse events will not raise to the ContentPresenter
        //So we need to handle the events and raise it manually
        public static void RaiseMouseDownEventsToParent(this FrameworkElement target)
        {
            target.PreviewMouseDown += (sender, e) =>
            {
                // Parent is read on each click, so a control moved to another parent forwards to
                // the new one; with no parent nothing is raised.
                var parentControl = (FrameworkElement)target.Parent;
                if (parentControl != null)
                {
                    // A fresh MouseDown is raised on the parent because the original event does
                    // not reach the ContentPresenter.
                    var eventArg = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
                    {
                        RoutedEvent = UIElement.MouseDownEvent
                    };
                    parentControl.RaiseEvent(eventArg);
                }
            };
        }
    }
}
