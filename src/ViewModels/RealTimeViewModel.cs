/*
 * Draws the live sample list SharedData of a shared MainViewModel as a ScottPlot signal, with four
 * draggable cursor lines and a hover crosshair. The x axis counts samples, and every label turns
 * them into seconds at 0.5 s per sample; y values are milliamps, shown in amps from ±1000 up. MaxX
 * picks a window from the times table, retunes ticks and limits, and resizes SharedData to that
 * window. MaxY sets a symmetric y range and ends automatic y scaling. Each added or replaced
 * sample redraws the plot on the UI thread and refreshes the crosshair label, while the mouse
 * handlers drag cursor lines or move the crosshair.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ScottPlot;
using ScottPlot.AxisRules;
using ScottPlot.Plottables;
using ScottPlot.TickGenerators;
using ScottPlot.WPF;
using Application = System.Windows.Application;
using Color = ScottPlot.Color;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace LANLETIA.ViewModels
{
    public class RealTimeViewModel: ViewModelBase, IDisposable
    {
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// 绘图区域
        /// </summary>
        public WpfPlot PlotControl { get; private set; }
        /// <summary>
        /// The signal plottable for SharedData; the hover and data handlers ask it for the nearest
        /// sample.
        /// </summary>
        private Signal _signal;
        /// <summary>
        /// MyCrosshair and CrosshairText are shown and hidden together; CrosshairText stays null
        /// until the first hover over a real data point.
        /// </summary>
        private Crosshair MyCrosshair;
        private ScottPlot.Plottables.Text CrosshairText;
        /// <summary>
        /// x轴竖线游标刻度
        /// </summary>
        private ScottPlot.Plottables.VerticalLine labelLineX1;
        private ScottPlot.Plottables.VerticalLine labelLineX2;
        /// <summary>
        /// y轴横线游标刻度
        /// </summary>
        private ScottPlot.Plottables.HorizontalLine labelLineY1;
        private ScottPlot.Plottables.HorizontalLine labelLineY2;
        /// <summary>
        /// 横轴刻度生成器
        /// </summary>
        private NumericFixedIntervalWithMinor fixedTickGenerator;
        /// <summary>
        /// 纵轴刻度生成器
        /// </summary>
        private ScottPlot.TickGenerators.NumericAutomatic myTickGenerator;

        /// <summary>
        /// _maxX is a key of times and _maxY gives the range ±(n+1)*100. So the start window is
        /// times[2] = 10, which is 200 samples (100 s), and the y range is ±600 mA.
        /// </summary>
        private int _maxX = 2;
        private int _maxY = 5;
        /// <summary>
        /// New data rescales the vertical axis until a vertical range is chosen.
        /// </summary>
        private bool _autoScaleY = true;

        /// <summary>
        /// 横轴范围索引，[0-1-5-10-15-30]
        /// </summary>
        public int MaxX
        {
            get => _maxX;
            set
            {
                // The value must be a key of times (0 to 4); other values make the lookups below
                // throw.
                SetProperty(ref _maxX, value);
                // Major ticks every times*2 samples over a window of times*20 samples always give
                // 10 divisions; with MaxX 2 that is a tick every 20 samples (10 s) across 200
                // samples (100 s).
                fixedTickGenerator.Interval = times[_maxX] * 2;
                PlotControl.Plot.Axes.SetLimits(0, times[_maxX] * 20, -(MaxY + 1) * 100, (MaxY + 1) * 100);
                // Puts the second x cursor in the middle of the window: X2 = times*5 seconds is
                // drawn at sample times*10 of times*20, e.g. 50 s at sample 100 of 200.
                X2 = times[_maxX] * 5;
                PlotControl.Refresh();

                // Trims or zero-pads SharedData to match the window length.
                if (_mainViewModel.SharedData.Count > times[_maxX] * 20)
                {
                    // Removes from the last index down, keeping the first times*20 samples;
                    // removals cause no redraw in OnSharedDataChanged, which reacts only to Add
                    // and Replace.
                    for (var i = _mainViewModel.SharedData.Count - 1; i >= times[_maxX] * 20; i--)
                    {
                        _mainViewModel.SharedData.RemoveAt(i);
                    }
                }
                else if (_mainViewModel.SharedData.Count < times[_maxX] * 20)
                {
                    // Pads with zeros up to the window length, e.g. from 200 to 600 samples when
                    // MaxX goes from 2 to 4.
                    for (var i = _mainViewModel.SharedData.Count; i < times[_maxX] * 20; i++)
                    {
                        _mainViewModel.SharedData.Add(0);
                    }
                }
            }
        }
        // 定义下标和X值的对应关系
        public Dictionary<int, int> times = new Dictionary<int, int>()
        {
            { 0, 1 },
            { 1, 5 },
            { 2, 10 },
            { 3, 15 },
            { 4, 30 },
        };
        /// <summary>
        /// 纵轴范围索引，纵轴范围为±(n+1)*100
        /// </summary>
        public int MaxY
        {
            get => _maxY;
            set
            {
                SetProperty(ref _maxY, value);
                // From here on, new data no longer rescales y; no code in this class sets
                // _autoScaleY back to true.
                _autoScaleY = false;
                // MaxY 5 gives -600 to 600; the x limits are rewritten with the current window, so
                // any zoom or pan on x is reset as well.
                PlotControl.Plot.Axes.SetLimits(0, times[_maxX] * 20, -(MaxY + 1) * 100, (MaxY + 1) * 100);
                PlotControl.Refresh();
            }
        }

        private double _x1;
        public double X1
        {
            get => _x1;
            set
            {
                // The property stores the value rounded to 0.1 s, while the line is placed at the
                // unrounded value times 2 samples, e.g. 12.34 s is stored as 12.3 and drawn at
                // sample 24.68.
                SetProperty(ref _x1, Math.Round(value, 1));
                // The line is null until InitializePlot runs; the constructor sets X2 before the
                // plot exists, so at that point this setter only stores the value.
                if (labelLineX1 is {} lineX1)
                {
                    lineX1.X = value * 2;
                    lineX1.Text = $"{value:F1}s";
                    PlotControl?.Refresh();
                }
            }
        }
        private double _x2;
        public double X2
        {
            get => _x2;
            set
            {
                SetProperty(ref _x2, Math.Round(value, 1));
                if (labelLineX2 is {} lineX2)
                {
                    lineX2.X = value * 2;
                    lineX2.Text = $"{value:F1}s";
                    PlotControl?.Refresh();
                }
            }
        }
        private double _y1;
        public double Y1
        {
            get => _y1;
            set
            {
                SetProperty(ref _y1, Math.Round(value, 1));
                if (labelLineY1 is {} lineY1)
                {
                    // The y axis is already in mA, so no conversion is needed; 1500 is labelled
                    // 1.500A and 250 is labelled 250.0mA.
                    lineY1.Y = value;
                    if (value < 1000 && value > -1000) lineY1.Text = value.ToString("F1") + "mA";
                    else lineY1.Text = (value / 1000).ToString("F3") + "A";
                    PlotControl?.Refresh();
                }
            }
        }
        private double _y2;
        public double Y2
        {
            get => _y2;
            set
            {
                SetProperty(ref _y2, Math.Round(value, 1));
                if (labelLineY2 is {} lineY2)
                {
                    lineY2.Y = value;
                    if (value < 1000 && value > -1000) lineY2.Text = value.ToString("F1") + "mA";
                    else lineY2.Text = (value / 1000).ToString("F3") + "A";
                    PlotControl?.Refresh();
                }
            }
        }

        public RealTimeViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _mainViewModel.SharedData.CollectionChanged += OnSharedDataChanged;
            // Set before the plot exists so InitializePlot can place the second x cursor from it;
            // with MaxX 2 that is 50 s, sample 100.
            X2 = times[_maxX] * 5;
            // The control must exist before InitializePlot, which adds every plottable to it and
            // hooks its mouse events.
            PlotControl = new WpfPlot();
            InitializePlot();
        }

        /// <summary>
        /// 当SharedData集合发生变化时，更新数据并重新绘制图表
        /// </summary>
        private void OnSharedDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets cause no redraw here.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Invoke runs the redraw on the UI thread and blocks the thread that changed
                // SharedData until it finishes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_autoScaleY) PlotControl.Plot.Axes.AutoScaleY();
                    // The null check covers the time before the first hover creates CrosshairText.
                    // The label keeps its place, and its text is recomputed from the sample
                    // nearest that place, so a hover reading follows the live data.
                    if (CrosshairText is not null && MyCrosshair.IsVisible)
                    {
                        var dp = _signal.GetNearest(CrosshairText.Location, PlotControl.Plot.LastRender);
                        if (dp.IsReal)
                        {
                            string strValue = "Err";
                            if (!double.IsNaN(dp.Y))
                            {
                                if (dp.Y < 1000 && dp.Y > -1000) strValue = dp.Y.ToString() + "mA";
                                else strValue = (dp.Y / 1000).ToString("F3") + "A";
                            }

                            // dp.X is a sample index, so index 37 reads X=18.5s; values from ±1000
                            // up are shown in amps with three decimals.
                            CrosshairText.LabelText = $"X={(dp.X * 0.5):0.##}s\nY={strValue}";
                        }
                        // When no sample is near the stored location, both crosshair parts are
                        // hidden together.
                        if (!dp.IsReal && MyCrosshair.IsVisible)
                        {
                            CrosshairText.IsVisible = false;
                            MyCrosshair.IsVisible = false;
                        }
                    }
                    PlotControl.Refresh();
                });
            }
        }

        /// <summary>
        /// 初始化绘图区域
        /// </summary>
        private void InitializePlot()
        {
            // Turns a sample index into seconds for tick labels, e.g. 40 becomes 20.0s; zero is
            // printed as plain 0.
            string CustomFormatter(double position)
            {
                if (position == 0) return "0";
                return $"{position * 0.5:F1}s";
            }

            // Only relabels the control's context menu; it needs no plottables.
            ModifyMenuText();

            PlotControl.Plot.HideGrid();//隐藏背景表格线

            // Added first, so the cursor lines and the crosshair are drawn over it.
            _signal = PlotControl.Plot.Add.Signal(_mainViewModel.SharedData);
            _signal.LineWidth = 1;
            _signal.Color = Color.FromHtml("#2b9433");

            // The four cursor lines differ only in orientation, position and label offset:
            // horizontal labels sit 50 px to the left and vertical ones 20 px lower.
            labelLineY1 = PlotControl.Plot.Add.HorizontalLine(Y1);
            labelLineY1.IsDraggable = true;
            labelLineY1.LineColor = ScottPlot.Colors.White;
            labelLineY1.LinePattern = ScottPlot.LinePattern.Dotted;
            labelLineY1.LineStyle.Width = 0.5f;
            labelLineY1.Text = $"{Y1:F1}mA";
            labelLineY1.LabelStyle.ForeColor = ScottPlot.Colors.Black;
            labelLineY1.LabelStyle.OffsetX = -50;
            labelLineY1.LabelStyle.FontSize = 12;
            labelLineY1.LabelStyle.Bold = false;
            labelLineY1.LabelPadding = 2;
            labelLineY1.LabelBorderWidth = 0.5f;
            labelLineY1.LabelBackgroundColor = ScottPlot.Colors.White;
            labelLineY1.LabelBorderColor = ScottPlot.Colors.White;

            labelLineY2 = PlotControl.Plot.Add.HorizontalLine(Y2);
            labelLineY2.IsDraggable = true;
            labelLineY2.LineColor = ScottPlot.Colors.White;
            labelLineY2.LinePattern = ScottPlot.LinePattern.Dotted;
            labelLineY2.LineStyle.Width = 0.5f;
            labelLineY2.Text = $"{Y2:F1}mA";
            labelLineY2.LabelStyle.ForeColor = ScottPlot.Colors.Black;
            labelLineY2.LabelStyle.OffsetX = -50;
            labelLineY2.LabelStyle.FontSize = 12;
            labelLineY2.LabelStyle.Bold = false;
            labelLineY2.LabelPadding = 2;
            labelLineY2.LabelBorderWidth = 0.5f;
            labelLineY2.LabelBackgroundColor = ScottPlot.Colors.White;
            labelLineY2.LabelBorderColor = ScottPlot.Colors.White;

            // Vertical cursors take sample coordinates, so X1 in seconds is doubled.
            labelLineX1 = PlotControl.Plot.Add.VerticalLine(X1 * 2);
            labelLineX1.IsDraggable = true;
            labelLineX1.LineColor = ScottPlot.Colors.White;
            labelLineX1.LinePattern = ScottPlot.LinePattern.Dotted;
            labelLineX1.LineStyle.Width = 0.5f;
            labelLineX1.Text = $"{X1:F1}s";
            labelLineX1.LabelStyle.ForeColor = ScottPlot.Colors.Black;
            labelLineX1.LabelStyle.OffsetY = 20;
            labelLineX1.LabelStyle.FontSize = 12;
            labelLineX1.LabelStyle.Bold = false;
            labelLineX1.LabelPadding = 2;
            labelLineX1.LabelBorderWidth = 0.5f;
            labelLineX1.LabelBackgroundColor = ScottPlot.Colors.White;
            labelLineX1.LabelBorderColor = ScottPlot.Colors.White;

            labelLineX2 = PlotControl.Plot.Add.VerticalLine(X2 * 2);
            labelLineX2.IsDraggable = true;
            labelLineX2.LineColor = ScottPlot.Colors.White;
            labelLineX2.LinePattern = ScottPlot.LinePattern.Dotted;
            labelLineX2.LineStyle.Width = 0.5f;
            labelLineX2.Text = $"{X2:F1}s";
            labelLineX2.LabelStyle.ForeColor = ScottPlot.Colors.Black;
            labelLineX2.LabelStyle.OffsetY = 20;
            labelLineX2.LabelStyle.FontSize = 12;
            labelLineX2.LabelStyle.Bold = false;
            labelLineX2.LabelPadding = 2;
            labelLineX2.LabelBorderWidth = 0.5f;
            labelLineX2.LabelBackgroundColor = ScottPlot.Colors.White;
            labelLineX2.LabelBorderColor = ScottPlot.Colors.White;

            // Starts hidden at the origin; PlotControl_MouseMove moves it onto the nearest sample
            // and shows it.
            MyCrosshair = PlotControl.Plot.Add.Crosshair(0, 0);
            MyCrosshair.LineColor = ScottPlot.Colors.Red;
            MyCrosshair.LineWidth = 0.5f;
            MyCrosshair.LinePattern = ScottPlot.LinePattern.Dotted;
            MyCrosshair.IsVisible = false;
            MyCrosshair.MarkerShape = MarkerShape.OpenCircle;
            MyCrosshair.MarkerLineColor = ScottPlot.Colors.Red;
            MyCrosshair.MarkerSize = 15f;

            // These handlers drag the cursor lines and update the hover readout, running alongside
            // the control's own pan and zoom input.
            PlotControl.MouseDown += PlotControl_MouseDown;
            PlotControl.MouseUp += PlotControl_MouseUp;
            PlotControl.MouseMove += PlotControl_MouseMove;

            //左右下上 间距设置
            PlotControl.Plot.Layout.Fixed(new PixelPadding(80, 40, 60, 20));
            // 设置背景颜色
            PlotControl.Plot.FigureBackground.Color = Color.FromHtml("#1c1c1e");
            PlotControl.Plot.Axes.Color(Color.FromHtml("#888888"));

            //设置图表背景区域色
            PlotControl.Plot.Grid.XAxisStyle.FillColor1 = Color.FromHtml("#888888").WithAlpha(10);
            PlotControl.Plot.Grid.YAxisStyle.FillColor1 = Color.FromHtml("#888888").WithAlpha(10);
            PlotControl.Plot.Grid.XAxisStyle.MajorLineStyle.Color = ScottPlot.Colors.White.WithAlpha(20);
            PlotControl.Plot.Grid.YAxisStyle.MajorLineStyle.Color = ScottPlot.Colors.White.WithAlpha(20);
            PlotControl.Plot.Grid.XAxisStyle.MinorLineStyle.Color = ScottPlot.Colors.White.WithAlpha(10);
            PlotControl.Plot.Grid.YAxisStyle.MinorLineStyle.Color = ScottPlot.Colors.White.WithAlpha(10);
            PlotControl.Plot.Grid.XAxisStyle.MinorLineStyle.Width = 1;
            PlotControl.Plot.Grid.YAxisStyle.MinorLineStyle.Width = 1;

            //设置横轴、纵轴的刻度
            PlotControl.Plot.Axes.SetLimitsX(0, times[_maxX] * 20);
            PlotControl.Plot.Axes.SetLimitsY(0, (MaxY + 1) * 100);
            // Rules limit zooming: at least 1 unit on each axis, and in x at most the largest window
            // (times[4] = 30, so 600 samples).
            MinimumSpan mySpan = new MinimumSpan(PlotControl.Plot.Axes.Top, PlotControl.Plot.Axes.Left, 1, 1);
            MaximumSpan myMax = new MaximumSpan(PlotControl.Plot.Axes.Bottom, PlotControl.Plot.Axes.Right, times.Values.Max() * 20, 1);
            PlotControl.Plot.Axes.Rules.Add(mySpan);
            PlotControl.Plot.Axes.Rules.Add(myMax);
            // A fixed major interval replaces automatic x ticks, so a major tick falls every times
            // seconds; the MaxX setter keeps Interval in step with the window.
            fixedTickGenerator = new NumericFixedIntervalWithMinor(1, 10)
            {
                Interval = times[_maxX] * 2,
                LabelFormatter = CustomFormatter
            };
            myTickGenerator = new NumericAutomatic()
            {
                IntegerTicksOnly = true,
                TickDensity = 2,
                MinimumTickSpacing = 35,
                LabelFormatter = CustomFormatter,
                MinorTickGenerator = new EvenlySpacedMinorTickGenerator(10)
            };
            PlotControl.Plot.Axes.Bottom.TickGenerator = fixedTickGenerator;
            var yAxisGenerator = new NumericAutomatic();
            // Axis labels use one decimal for amps, e.g. 2500 becomes 2.5A, while the cursor and
            // hover labels use three.
            yAxisGenerator.LabelFormatter = (value) =>
            {
                if (Math.Abs(value) < 1000)
                    return value.ToString("F1") + "mA";
                else
                    return (value / 1000).ToString("F1") + "A";
            };
            PlotControl.Plot.Axes.Left.TickGenerator = yAxisGenerator;
            PlotControl.Refresh();
        }

        /// <summary>
        /// 修改菜单右键菜单
        /// </summary>
        private void ModifyMenuText()
        {

            IPlotMenu? menu = PlotControl.Menu;

            int menuCount = menu?.ContextMenuItems.Count ?? 0;

            // There is nothing to relabel when the control has no menu or the menu is empty.
            if (menu == null || menu.ContextMenuItems.Count == 0)
                return;

            // 遍历ContextMenu以找到并修改所需的菜单项
            for (int i = 0; i < menuCount; i++)
            {
                // Each pass takes the current first item and removes it; after menuCount passes,
                // every original item has been looked at once.
                ContextMenuItem menuItem = menu.ContextMenuItems[0];

                menu.ContextMenuItems.RemoveAt(0);

                // Matches the default English labels. A matched item is relabelled from
                // Localization and appended at the end, so kept items keep their order, and any
                // other item is left out of the menu.
                switch (menuItem.Label.ToString())
                {
                    case "Save Image":
                        menuItem.Label = _mainViewModel.Localization["save_image"];
                        menu.ContextMenuItems.Add(menuItem);
                        break;
                    case "Copy to Clipboard":
                        menuItem.Label = _mainViewModel.Localization["copy_to_clipboard"];
                        menu.ContextMenuItems.Add(menuItem);
                        break;
                    case "Autoscale":
                        menuItem.Label = _mainViewModel.Localization["auto_scale"];
                        menu.ContextMenuItems.Add(menuItem);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        AxisLine? PlottableBeingDragged = null;
        private void PlotControl_MouseDown(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(PlotControl);
            float pixelX = (float)pos.X;
            float pixelY = (float)pos.Y;

            // A press on a cursor line starts a drag; a press elsewhere leaves normal panning on.
            AxisLine? line = GetLineUnderMouse(pixelX, pixelY);
            if (line is not null)
            {
                // user has selected a line, so disable the built-in plot
                 // mouse drag event that would pan the image
                PlottableBeingDragged = line;
                // Input stays disabled until PlotControl_MouseUp turns it back on.
                PlotControl.UserInputProcessor.Disable();
            }
        }

        /// <summary>
        /// 鼠标按起
        /// </summary>
        private void PlotControl_MouseUp(object sender, MouseEventArgs e)
        {
            PlottableBeingDragged = null; // no longer dragging anything
            // Turned back on at every release, whether or not a line was dragged.
            PlotControl.UserInputProcessor.Enable();
            PlotControl.Refresh();
        }

        /// <summary>
        /// 鼠标滑动
        /// </summary>
        private void PlotControl_MouseMove(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(PlotControl);
            float pixelX = (float)pos.X;
            float pixelY = (float)pos.Y;


            // the "mouse pixel" has a size so we must specify how close we can click
            //获取指定大小的鼠标命中区域
            CoordinateRect location = PlotControl.Plot.GetCoordinateRect(pixelX, pixelY, radius: 10);


            // location is used only for dragging below; it is a 10-pixel square around the
            // pointer, in data units.
            if (PlottableBeingDragged is null)
            {
                // we are not actively dragging a line, so let's see if a line is beneath
                // the mouse, and change the cursor to allow a drag if it is draggable.

                AxisLine? line = GetLineUnderMouse(pixelX, pixelY);

                // Only draggable lines change the cursor; over a line that is not draggable, the
                // cursor keeps its previous shape.
                if (line is null)
                    PlotControl.Cursor = Cursors.Arrow;
                else if (line.IsDraggable && line is VerticalLine)
                    PlotControl.Cursor = Cursors.SizeWE;
                else if (line.IsDraggable && line is HorizontalLine)
                    PlotControl.Cursor = Cursors.SizeNS;

                // Determines the coordinate of the currently hovered item.  
                Pixel px = new Pixel(pixelX, pixelY);
                Coordinates coordinateBelowCursor = PlotControl.Plot.GetCoordinates(px);
                // 找到最近的数据点  
                DataPoint nearest = _signal.GetNearest(coordinateBelowCursor, PlotControl.Plot.LastRender);

                // 向图表添加对应横纵坐标的文本
                if (nearest.IsReal)
                {
                    // The data area bounds from the last render decide which side of the point the
                    // label goes on.
                    var dataRect = PlotControl.Plot.RenderManager.LastRender.DataRect;

                    string strValue = "Err";
                    if (!double.IsNaN(nearest.Y))
                    {
                        if (nearest.Y < 1000 && nearest.Y > -1000) strValue = nearest.Y.ToString() + "mA";
                        else strValue = (nearest.Y / 1000).ToString("F3") + "A";
                    }
                    // CrosshairText is created once, on the first real hit, and reused afterwards;
                    // OnSharedDataChanged only reads it once it exists.
                    if (CrosshairText is null)
                    {
                        CrosshairText = PlotControl.Plot.Add.Text($"X={(nearest.X * 0.5):0.##}s\nY={strValue}", nearest.Coordinates);
                        // Flips the label left or up when it would pass the edge of the data area:
                        // with Right at 900, a pointer at x 860 gives 910 > 900, so the label
                        // moves 60 px left.
                        CrosshairText.OffsetX = pixelX + 50 > dataRect.Right ? -60 : 10;
                        CrosshairText.OffsetY = pixelY + 40 > dataRect.Bottom ? -40 : 10;
                        CrosshairText.LabelStyle = new LabelStyle
                        {
                            ForeColor = ScottPlot.Colors.Green,
                            BackgroundColor = ScottPlot.Colors.White,
                        };
                    }
                    else
                    {
                        CrosshairText.LabelText =
                            $"X={(nearest.X * 0.5):0.##}s\nY={strValue}";
                        CrosshairText.OffsetX = pixelX + 50 > dataRect.Right ? -60 : 10;
                        CrosshairText.OffsetY = pixelY + 40 > dataRect.Bottom ? -40 : 10;
                        CrosshairText.Location = nearest.Coordinates;
                    }

                    CrosshairText.IsVisible = true;
                    MyCrosshair.IsVisible = true;
                    // The crosshair snaps to the sample, not to the pointer.
                    MyCrosshair.Position = nearest.Coordinates;
                    PlotControl.Refresh();
                }

                if (!nearest.IsReal)
                {
                    // MyCrosshair is made visible only together with CrosshairText, so
                    // CrosshairText already exists whenever this branch hides it.
                    if (MyCrosshair.IsVisible)
                    {
                        CrosshairText.IsVisible = false;
                        MyCrosshair.IsVisible = false;
                        PlotControl.Refresh();
                    }
                }
            }
            else
            {
                // The mouse is dragging so we must be dragging a line

                if (PlottableBeingDragged is HorizontalLine line)
                {
                    // Y cursors snap to whole mA: a center of 123.6 gives 124.
                    if (line == labelLineY1)
                        Y1 = Math.Round(location.VerticalCenter);
                    if (line == labelLineY2)
                        Y2 = Math.Round(location.VerticalCenter);
                }
                else if (PlottableBeingDragged is VerticalLine lineX)
                {
                    // Turns the sample coordinate into seconds in 0.1 s steps: a center of 37.4
                    // gives 18.7 s.
                    if (lineX == labelLineX1)
                        X1 = Math.Round(location.HorizontalCenter * 0.5, 1);
                    if (lineX == labelLineX2)
                        X2 = Math.Round(location.HorizontalCenter * 0.5, 1);
                }
                // 刷新图表以显示最新的十字准线位置  
                PlotControl.Refresh();
            }
        }

        /// <summary>
        /// 获取指定位置离鼠标最近的线条
        /// </summary>
        /// <param name="pixelX"></param>
        /// <param name="pixelY"></param>
        /// <returns></returns>
        private AxisLine? GetLineUnderMouse(float pixelX, float pixelY)
        {
            // the "mouse pixel" has a size so we must specify how close we can click
            //获取指定大小的鼠标命中区域
            CoordinateRect location = PlotControl.Plot.GetCoordinateRect(pixelX, pixelY, radius: 10);

            // if multiple lines are beneath the cursor, select the last one added
            // because it is likely to be the most prominent line on the plot
            foreach (AxisLine axLine in PlotControl.Plot.GetPlottables<AxisLine>().Reverse())
            {
                //判断鼠标是否命中当前的线
                if (axLine.IsUnderMouse(location))
                    return axLine;
            }

            // no lines were found beneath the cursor
            return null;
        }

        /// <summary>
        /// 解除收集更改事件绑定，释放对象资源
        /// </summary>
        public void Dispose()
        {
            // After this, SharedData changes no longer redraw this plot, and the collection's
            // event no longer references this object.
            _mainViewModel.SharedData.CollectionChanged -= OnSharedDataChanged;
            GC.SuppressFinalize(this);
        }
    }
}
