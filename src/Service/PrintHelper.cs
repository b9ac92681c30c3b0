/*
 * Wraps WPF's PrintDialog: each method shows the dialog and prints only if the user confirms.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LANLETIA.Service;

public static class PrintHelper
{
    /// <summary>
    /// 打印任意 Visual（图表、图形等）
    /// </summary>
    public static bool PrintVisual(Visual visual, string description = "")
    {
        var printDialog = new PrintDialog();
        // True means the visual was sent to print; a cancelled dialog gives false.
        if (printDialog.ShowDialog() == true)
        {
            printDialog.PrintVisual(visual, description);
            return true;
        }
        return false;   
    }

    /// <summary>
    /// 带页面设置的打印（"选择页面"等）
    /// </summary>
    public static void PrintWithSettings(Visual visual, string description = "")
    {
        var printDialog = new PrintDialog();
        // Pages 1 to 3 are preset in the dialog's page fields. This method returns nothing, so
        // callers cannot tell whether it printed.
        printDialog.PageRange = new PageRange(1, 3); // 最多3页
        printDialog.UserPageRangeEnabled = true;     // 启用"页码"选项

        if (printDialog.ShowDialog() == true)
        {
            printDialog.PrintVisual(visual, description);
        }
    }
    
    /// <summary>
    /// 打印 FlowDocument（更高质量的文本打印）
    /// </summary>
    public static bool PrintDocument(FlowDocument document, string description = "")
    {
        var printDialog = new PrintDialog();
        if (printDialog.ShowDialog() == true)
        {
            // FlowDocument implements IDocumentPaginatorSource explicitly, so this cast is needed
            // to get the paginator that splits the text into pages.
            var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            printDialog.PrintDocument(paginator, description);
            return true;
        }
        return false;
    }
}
