/*
 * A BIMProWindow that hides on close in the same way, unless WindowsManager.IsProcessClosing is
 * set. Its mouse button handler asks the bound MainViewModel to clear every batch.
 */
using FabProRVT.BRADELIA.WPF.Controls;
using MitaVel.Helpers;
using MitaVel.UI.Dialogs.ViewModels;
using MitaVel.UI.UserControls.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MitaVel.UI.Dialogs;

/// <summary>
/// Interaction logic for MainView.xaml
/// </summary>
public sealed partial class MainView : BIMProWindow
{
    public MainView()
    {
        InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!WindowsManager.IsProcessClosing)
        {
            e.Cancel = true;
            Hide();
        }
        else
            e.Cancel = false;
    }

    private void clearAllItems(object sender, MouseButtonEventArgs e)
    {
        MainViewModel? dataContext = DataContext as MainViewModel;
        // A DataContext of any other type, or none at all, is logged as an error and nothing is
        // cleared.
        if (dataContext == null)
        {
            BradeLia.Logging.Log.Instance.Error("Main view has a wrong data context");
            return;
        }

        dataContext.ClearAllBatches();
    }
}
