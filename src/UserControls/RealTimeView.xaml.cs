/*
 * Code-behind for the real-time view; it only loads its XAML.
 */
namespace LANLETIA.UserControls;

public partial class RealTimeView
{
    public RealTimeView()
    {
        InitializeComponent();
    }
}
