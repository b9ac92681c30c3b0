/*
 * ScottPlot tick generator that puts labeled major ticks at each multiple of Interval and
 * unlabeled minor ticks at Interval divided by the minor count. Regenerate rebuilds the Ticks
 * array on each call: it walks the majors with the minors after each one, fills in minors to the
 * left of the first major, then keeps only positions inside the range. One counter shared by both
 * passes limits the total to MaxTickCount. LabelFormatter, which SetLabelFormat can replace, makes
 * each major label.
 */
using ScottPlot;
using ScottPlot.TickGenerators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANLETIA.ViewModels
{
    /// <summary>
    /// 带次刻度的固定间隔数值型刻度生成器
    /// 在每个主刻度(major)之间添加若干个次刻度(minor)
    /// </summary>
    public class NumericFixedIntervalWithMinor : ITickGenerator
    {
        #region 属性

        /// <summary>
        /// 主刻度间隔
        /// </summary>
        public double Interval { get; set; }

        /// <summary>
        /// 每个主刻度之间的次刻度数量
        /// </summary>
        private readonly int _minorTicksPerMajor;

        /// <summary>
        /// 生成的所有刻度数组（包含主刻度和次刻度）
        /// </summary>
        private Tick[] _ticks = new Tick[0];

        /// <summary>
        /// 刻度标签格式化函数
        /// </summary>
        public Func<double, string> LabelFormatter { get; set; }

        /// <summary>
        /// 获取所有刻度（主刻度 + 次刻度）
        /// </summary>
        public Tick[] Ticks => _ticks;

        /// <summary>
        /// 最大刻度数量
        /// 当视野过小或间隔不合适时，固定间隔刻度生成器可能算出几亿个刻度
        /// 结果导致 OutOfMemoryException，程序直接崩溃
        /// 用它限制最多生成多少个刻度，可以避免内存暴涨。
        /// </summary>
        public int MaxTickCount { get; set; }

        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化带次刻度的固定间隔生成器
        /// </summary>
        /// <param name="interval">主刻度间隔</param>
        /// <param name="minorTicksPerMajor">每个主刻度的次刻度数量</param>
        public NumericFixedIntervalWithMinor(double interval = 1, int minorTicksPerMajor = 10)
        {
            Interval = interval;
            _minorTicksPerMajor = minorTicksPerMajor;
            LabelFormatter = ScottPlot.TickGenerators.LabelFormatters.Numeric;
            MaxTickCount = 10000; // 默认最大允许10000个刻度，防止内存爆掉
        }

        #endregion

        #region ITickGenerator 接口实现

        /// <summary>
        /// 根据坐标范围重新生成所有刻度（主刻度 + 次刻度）
        /// </summary>
        /// <param name="range">可视坐标范围</param>
        /// <param name="edge">坐标轴边缘位置（左/右）</param>
        /// <param name="size">可用空间大小</param>
        /// <param name="paint">绘图样式</param>
        /// <param name="labelStyle">标签样式</param>
        public void Regenerate(CoordinateRange range, Edge edge, PixelLength size, Paint paint, LabelStyle labelStyle)
        {
            var ticksList = new List<Tick>();

            // 计算可见范围内第一个和最后一个主刻度位置
            double firstMajor = Math.Ceiling(range.Min / Interval) * Interval;
            // Example: range 0.3 to 2.7 with Interval 1 gives firstMajor 1 and lastMajor 2.
            double lastMajor = Math.Floor(range.Max / Interval) * Interval;

            // 如果范围内没有主刻度，则居中生成一个主刻度
            if (firstMajor > lastMajor)
            {
                // This happens when a narrow range holds no multiple. For example, 0.2 to 0.8 with
                // Interval 1 gives firstMajor 1 and lastMajor 0, so a single labeled tick is
                // placed at 0.5 and no minors are drawn.
                double center = (range.Min + range.Max) / 2;
                string label = LabelFormatter(center);
                _ticks = new Tick[] { new Tick(center, label, true) };
                return;
            }

            // With Interval 1 and 10 per major this is 0.1, and i runs 1 to 9, so there are nine
            // minors between majors. A count of zero makes this infinite, and then neither minor
            // loop runs.
            double minorInterval = Interval / _minorTicksPerMajor;
            int totalTicks = 0;

            // 先生成所有主刻度
            for (double pos = firstMajor; pos <= lastMajor + Interval / 2; pos += Interval)
            {
                if (totalTicks >= MaxTickCount) break; // 超出最大限制直接退出
                totalTicks++;

                string label = LabelFormatter(pos);
                ticksList.Add(new Tick(pos, label, true));

                // 在当前主刻度后面生成次刻度
                for (int i = 1; i < _minorTicksPerMajor; i++)
                {
                    double minorPos = pos + i * minorInterval;
                    // Minors after the last major fall past range.Max and are dropped here. The
                    // break leaves only the inner loop; the outer loop then stops at its own cap
                    // check.
                    if (minorPos > range.Min && minorPos < range.Max)
                    {
                        if (totalTicks >= MaxTickCount) break; // 超出最大限制直接退出
                        totalTicks++;
                        ticksList.Add(new Tick(minorPos, null, false));
                    }
                }
            }

            // 在第一个刻度前面反向生成次刻度，让到 Min 的空白区域被填充
            // 条件：第一个刻度位置 > Min 边界才需要补

            if (ticksList.Count > 0)
            {
                double firstTickPos = ticksList[0].Position;

                //反向补充
                if (firstTickPos > range.Min)
                {
                    // Continuing the example, firstTickPos 1 leaves a gap of 0.7, so neededMinor
                    // is 7. The loop over i = 1 to 6 then adds minors at 0.9 down to 0.4.
                    double minorIntervalLocal = Interval / _minorTicksPerMajor;
                    // 缺口大小 = 第一个刻度 - Min
                    //需要补充的次刻度个数 = 缺口大小 / 次刻度间隔大小（向上取整）
                    int neededMinor = (int)Math.Ceiling((firstTickPos - range.Min) / minorIntervalLocal);

                    // 从第一个刻度开始往左生成
                    for (int i = 1; i < neededMinor; i++)
                    {
                        double pos = firstTickPos - i * minorIntervalLocal;
                        // 只生成在可见范围内的刻度
                        if (pos > range.Min && pos < range.Max)
                        {
                            if (totalTicks >= MaxTickCount) break; // 超出最大限制直接退出
                            totalTicks++;
                            ticksList.Add(new Tick(pos, null, false));
                        }
                    }
                }
            }

            // 过滤出在可见范围内的刻度
            _ticks = ticksList.Where(x => range.Contains(x.Position)).ToArray();
        }

        /// <summary>
        /// 设置文化信息（暂未实现）
        /// </summary>
        public void SetCulture(System.Globalization.CultureInfo culture) { }

        /// <summary>
        /// 设置刻度标签格式
        /// </summary>
        /// <param name="format">数字格式化字符串</param>
        public void SetLabelFormat(string format)
        {
            // value.ToString(format) follows the current thread culture.
            LabelFormatter = (value) => value.ToString(format);
        }

        #endregion
    }
}
