/*
 * Hides the window instead of closing it unless WindowsManager.IsProcessClosing is set, so the
 * same instance can be shown again later.
 */
using MitaVel.Helpers;
using MitaVel.UI.Dialogs.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace MitaVel.UI.Dialogs;

/// <summary>
/// Interaction logic for MainDialog.xaml
/// </summary>
public sealed partial class MainDialog : Window
{
    public MainDialog()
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
}
