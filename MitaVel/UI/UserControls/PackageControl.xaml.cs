/*
 * Code-behind for the package control, which passes mouse-wheel scrolling from its list view up to
 * the parent element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MitaVel.UI.UserControls
{
    public sealed partial class PackageControl : UserControl
    {
        public PackageControl()
        {
            InitializeComponent();
        }

        private void onListViewPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // Handling the preview event and re-raising MouseWheel on the parent lets an
                // ancestor scroll instead of the list view.
                e.Handled = true;

                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };

                (((Control)sender).Parent as UIElement)?.RaiseEvent(eventArg);
            }
        }
    }
}
