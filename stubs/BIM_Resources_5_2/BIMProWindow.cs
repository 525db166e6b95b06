// Stand-in for the maker's WPF window base: a plain window.
using System.Windows;

namespace FabProRVT.BRADELIA.WPF.Controls;

public class BIMProWindow : Window
{
}
