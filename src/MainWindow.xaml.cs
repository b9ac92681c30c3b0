/*
 * Disposes the view model when the window closes, and runs the Delete command by clearing the
 * selected text of the focused TextBox.
 */
using System;

namespace LANLETIA;

public partial class MainWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Closing += (_, _) =>
        {
            (DataContext as IDisposable)?.Dispose();
        };
    }

    //删除快捷事件
    private void Delete_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
        if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox tb)
        {
            if (!string.IsNullOrEmpty(tb.SelectedText))
                tb.SelectedText = "";
        }
    }

    private void Delete_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
        if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox tb)
        {
            // Delete is enabled only while a TextBox has focus and some of its text is selected,
            // so Delete_Executed always has text to remove.
            e.CanExecute = !string.IsNullOrEmpty(tb.SelectedText);
        }
        else
        {
            e.CanExecute = false;
        }
    }
}
