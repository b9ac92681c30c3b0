/*
 * Code-behind for the history view; it only loads its XAML.
 */
namespace LANLETIA.UserControls;

public partial class HistoryView
{
    public HistoryView()
    {
        InitializeComponent();
    }
}
