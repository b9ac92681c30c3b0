/*
 * Window code-behind whose constructor only loads the XAML-declared layout.
 */
namespace LANLETIA.Views;

public partial class PortSettingsWindow
{
    public PortSettingsWindow()
    {
        InitializeComponent();
    }
}
