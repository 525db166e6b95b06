/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace MitaVel.UI.UserControls
{
    public sealed partial class OperationProgressGroupedControl : UserControl
    {
        public OperationProgressGroupedControl()
        {
            InitializeComponent();
        }
    }
}
