// Stand-in for the ScottPlot.WPF package, which the registry does not serve. It hosts a ScottPlot
// (core) Plot in a WPF element: ScottPlot renders it to a bitmap that the element draws, and
// ScottPlot's UserInputProcessor handles the mouse. Only what this program calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ScottPlot.Interactivity;
using ScottPlot.Interactivity.UserActions;
using MouseButton = System.Windows.Input.MouseButton;

namespace ScottPlot.WPF;

/// <summary>
/// No keyboard events reach UserInputProcessor in this stub, unlike ScottPlot's WpfPlot, which
/// forwards key presses to it.
/// </summary>
public class WpfPlot : FrameworkElement, IPlotControl
{
    private BitmapSource? _image;

    public Plot Plot { get; private set; } = new();
    public IMultiplot Multiplot { get; set; }
    public UserInputProcessor UserInputProcessor { get; }
    public IPlotMenu? Menu { get; set; }
    public SkiaSharp.GRContext? GRContext => null;
    public float DisplayScale { get; set; } = 1;

    public WpfPlot()
    {
        Plot.PlotControl = this;
        Multiplot = new Multiplot(Plot);
        UserInputProcessor = new UserInputProcessor(this);
        Menu = new WpfPlotMenu(this);
        SizeChanged += (_, _) => Refresh();
    }

    public void Refresh()
    {
        int width = (int)ActualWidth, height = (int)ActualHeight;
        if (width < 1 || height < 1)
            return;
        byte[] bytes = Multiplot.Render(width, height).GetImageBytes(ImageFormat.Bmp);
        _image = BitmapFrame.Create(new MemoryStream(bytes), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_image is not null)
            drawingContext.DrawImage(_image, new Rect(0, 0, ActualWidth, ActualHeight));
    }

    private Pixel PixelOf(MouseEventArgs e)
    {
        Point point = e.GetPosition(this);
        return new Pixel((float)point.X, (float)point.Y);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        CaptureMouse();
        Pixel pixel = PixelOf(e);
        if (e.ChangedButton == MouseButton.Left) UserInputProcessor.Process(new LeftMouseDown(pixel));
        else if (e.ChangedButton == MouseButton.Right) UserInputProcessor.Process(new RightMouseDown(pixel));
        else if (e.ChangedButton == MouseButton.Middle) UserInputProcessor.Process(new MiddleMouseDown(pixel));
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        ReleaseMouseCapture();
        Pixel pixel = PixelOf(e);
        if (e.ChangedButton == MouseButton.Left) UserInputProcessor.Process(new LeftMouseUp(pixel));
        else if (e.ChangedButton == MouseButton.Right) UserInputProcessor.Process(new RightMouseUp(pixel));
        else if (e.ChangedButton == MouseButton.Middle) UserInputProcessor.Process(new MiddleMouseUp(pixel));
    }

    protected override void OnMouseMove(MouseEventArgs e) =>
        UserInputProcessor.Process(new ScottPlot.Interactivity.UserActions.MouseMove(PixelOf(e)));

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        Pixel pixel = PixelOf(e);
        UserInputProcessor.Process(e.Delta > 0 ? new MouseWheelUp(pixel) : new MouseWheelDown(pixel));
    }

    public void ShowContextMenu(Pixel position) => Menu?.ShowContextMenu(position);

    /// <summary>
    /// Returns the stored DisplayScale, which defaults to 1, whereas ScottPlot's WPF control reads
    /// the scale from the window's DPI.
    /// </summary>
    public float DetectDisplayScale() => DisplayScale;

    public void Reset() => Reset(new Plot());

    public void Reset(Plot plot)
    {
        Plot = plot;
        Plot.PlotControl = this;
        Multiplot.Reset(plot);
    }

    public void SetCursor(ScottPlot.Cursor cursor) => Cursor = cursor switch
    {
        ScottPlot.Cursor.No => Cursors.No,
        ScottPlot.Cursor.Wait => Cursors.Wait,
        ScottPlot.Cursor.Hand => Cursors.Hand,
        ScottPlot.Cursor.Cross => Cursors.Cross,
        ScottPlot.Cursor.SizeAll => Cursors.SizeAll,
        ScottPlot.Cursor.SizeNorthSouth => Cursors.SizeNS,
        ScottPlot.Cursor.SizeWestEast => Cursors.SizeWE,
        _ => Cursors.Arrow,
    };

    /// <summary>
    /// The right-click menu: its items show as a WPF ContextMenu over the plot.
    /// </summary>
    private class WpfPlotMenu(WpfPlot control) : IPlotMenu
    {
        public List<ContextMenuItem> ContextMenuItems { get; } = DefaultItems(control);

        /// <summary>
        /// This stub's menu lacks the "Open in New Window" item that ScottPlot's WPF menu offers by
        /// default.
        /// </summary>
        private static List<ContextMenuItem> DefaultItems(WpfPlot control) =>
        [
            new() { Label = "Save Image", OnInvoke = plot => control.SaveImage() },
            new() { Label = "Copy to Clipboard", OnInvoke = plot => control.CopyImage() },
            new() { Label = "Autoscale", OnInvoke = plot => { plot.Axes.AutoScale(); control.Refresh(); } },
        ];

        public void Reset()
        {
            ContextMenuItems.Clear();
            ContextMenuItems.AddRange(DefaultItems(control));
        }

        public void Clear() => ContextMenuItems.Clear();

        public void Add(string label, Action<Plot> action) =>
            ContextMenuItems.Add(new ContextMenuItem { Label = label, OnInvoke = action });

        public void AddSeparator() => ContextMenuItems.Add(new ContextMenuItem { IsSeparator = true });

        public void ShowContextMenu(Pixel pixel)
        {
            var menu = new ContextMenu { PlacementTarget = control };
            foreach (ContextMenuItem item in ContextMenuItems)
            {
                if (item.IsSeparator)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                var menuItem = new MenuItem { Header = item.Label };
                menuItem.Click += (_, _) => item.OnInvoke(control.Plot);
                menu.Items.Add(menuItem);
            }
            menu.IsOpen = true;
        }
    }

    private void SaveImage()
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = "Plot.png",
            Filter = "PNG|*.png|JPEG|*.jpg;*.jpeg|BMP|*.bmp|SVG|*.svg|WEBP|*.webp",
        };
        if (dialog.ShowDialog() == true)
            Plot.Save(dialog.FileName, (int)ActualWidth, (int)ActualHeight);
    }

    private void CopyImage()
    {
        if (_image is not null)
            Clipboard.SetImage(_image);
    }
}
