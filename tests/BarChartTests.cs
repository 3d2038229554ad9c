/*
 * Checks BarChart by building charts that are measured and arranged at 100 by 50, generating one
 * path per bar and then comparing each path's rectangle and each bar's stored percentage with
 * worked values. Every test body runs through OnSta, which runs it on its own single-threaded
 * apartment thread and rethrows any failure on the test thread.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Xunit;

namespace VelveRel.Tests
{
    public class BarChartTests
    {
        [Fact]
        public void GenerateChartMakesOnePathPerBar()
        {
            OnSta(() =>
            {
                BarChart chart = NewChart(10, 20, 30);
                Brush fill = new SolidColorBrush(Colors.Red);
                Brush stroke = new SolidColorBrush(Colors.Blue);
                chart.GenerateChart(0, 100, fill, stroke, 2);

                Canvas canvas = (Canvas)chart.Content;
                Assert.Equal(3, canvas.Children.Count);
                // The foreach casts each child to Path, so any other kind of child on the canvas
                // fails the test here.
                foreach (Path bar in canvas.Children)
                {
                    Assert.Same(fill, bar.Fill);
                    Assert.Same(stroke, bar.Stroke);
                    Assert.Equal(2, bar.StrokeThickness);
                }

                //a second call starts from an empty canvas, and the overload without a thickness gives 1
                chart.Bars.RemoveAt(0);
                chart.GenerateChart(0, 100, fill, stroke);
                Assert.Equal(2, canvas.Children.Count);
                Assert.All(canvas.Children.Cast<Path>(), bar => Assert.Equal(1, bar.StrokeThickness));
            });
        }

        [Fact]
        public void DrawScalesBarsBetweenTheLimits()
        {
            OnSta(() =>
            {
                BarChart chart = NewChart(0, 10, 20, 30, 40, 50, 60, 70, 80);
                chart.GenerateChart(0, 100, Brushes.Gray, Brushes.Black);
                chart.Draw(true);

                //width 100 less 10 strokes leaves 10 for each of the 9 bars; height 50 is 100%
                for (int i = 0; i < 9; i++)
                {
                    Assert.Equal(i / 10.0, chart.Bars[i].Percentage, 9);
                    // Stroke 1 before each bar and after the last gives x = 11i + 1, and value 10i
                    // of 100 gives height 5i. So bar 3 (value 30) is at x 34, y 35, height 15.
                    AssertRect(i * 10 + i + 1, 50 - 5 * i, 10, 5 * i, RectOf(chart, i));
                }

                //values outside the limits are drawn at the bounds
                chart.Bars[0] = new Bar { Value = 150 };
                chart.Bars[1] = new Bar { Value = -20 };
                chart.Draw(true);
                // 150 is clamped to the full height 50 at y 0, and -20 is clamped to height 0 at y
                // 50.
                AssertRect(1, 0, 10, 50, RectOf(chart, 0));
                AssertRect(12, 50, 10, 0, RectOf(chart, 1));

                //Draw() uses the stored percentage, not the new value
                chart.Bars[2] = new Bar { Value = 100, Percentage = chart.Bars[2].Percentage };
                // Without true the stored 0.2 is used rather than Value 100, giving height 10 at y
                // 40 and x 23.
                chart.Draw();
                Assert.Equal(0.2, chart.Bars[2].Percentage, 9);
                AssertRect(23, 40, 10, 10, RectOf(chart, 2));
            });
        }

        [Fact]
        public void AddBarToEndWithAutoLimitFollowsTheData()
        {
            OnSta(() =>
            {
                //without SetAutoLimit the call is refused
                BarChart chart = NewChart(60, 70, 80);
                chart.GenerateChart(0, 100, Brushes.Gray, Brushes.Black);
                // Assert.Throws matches the exact type, so the chart must throw System.Exception
                // itself, not a subclass.
                Assert.Throws<Exception>(() => chart.AddBarToEndWithAutoLimit(new Bar { Value = 90 }));

                //a maximum of 90% of the upper limit raises it by 20% and recomputes every bar
                chart.SetAutoLimit(0.5, 0.9, 0.2);
                chart.Draw(true);
                // The first bar (60) is dropped, so the count stays 3. The new maximum 90 is 90%
                // of 100, so the limit becomes 120, and 90/120 = 0.75 gives height 0.75 × 50 =
                // 37.5.
                chart.AddBarToEndWithAutoLimit(new Bar { Value = 90 });
                Assert.Equal(120, chart.UpperLimit, 9);
                Assert.Equal(new double[] { 70, 80, 90 }, chart.Bars.Select(b => b.Value));
                Assert.Equal(70 / 120.0, chart.Bars[0].Percentage, 9);
                Assert.Equal(80 / 120.0, chart.Bars[1].Percentage, 9);
                Assert.Equal(0.75, chart.Bars[2].Percentage, 9);
                Assert.Equal(37.5, RectOf(chart, 2).Height, 9);

                //between 50% and 90% the limit stays, the older bars keep what they stored
                chart.Bars[1] = new Bar { Value = 80, Percentage = 0.1 };
                // After the shift, the planted 0.1 moves to index 0 and is kept. The maximum 80 is
                // about 67% of 120, so the limit stays, and the new bar gets 60/120 = 0.5.
                chart.AddBarToEndWithAutoLimit(new Bar { Value = 60 });
                Assert.Equal(120, chart.UpperLimit, 9);
                Assert.Equal(0.1, chart.Bars[0].Percentage, 9);
                Assert.Equal(0.5, chart.Bars[2].Percentage, 9);

                //a maximum of 50% of the upper limit lowers it by 20%
                chart = NewChart(10, 20, 30);
                chart.GenerateChart(0, 100, Brushes.Gray, Brushes.Black);
                chart.SetAutoLimit(0.5, 0.9, 0.2);
                // Adding 50 leaves the bars 20, 30, 50. The maximum 50 is 50% of 100, so the limit
                // becomes 80, and every bar is recomputed against 80.
                chart.AddBarToEndWithAutoLimit(new Bar { Value = 50 });
                Assert.Equal(80, chart.UpperLimit, 9);
                Assert.Equal(20 / 80.0, chart.Bars[0].Percentage, 9);
                Assert.Equal(50 / 80.0, chart.Bars[2].Percentage, 9);
            });
        }

        /// <summary>
        /// Measure and Arrange give the chart a 100 by 50 layout size without a window, and the
        /// numbers in every test rest on that size.
        /// </summary>
        private static BarChart NewChart(params double[] values)
        {
            BarChart chart = new BarChart();
            chart.Bars = values.Select(v => new Bar { Value = v }).ToList();
            chart.Measure(new Size(100, 50));
            chart.Arrange(new Rect(0, 0, 100, 50));
            return chart;
        }

        private static Rect RectOf(BarChart chart, int index)
        {
            // The cast chain assumes Content is a Canvas whose children are Paths with
            // RectangleGeometry data. If any of these differs, the cast throws.
            return ((RectangleGeometry)((Path)((Canvas)chart.Content).Children[index]).Data).Rect;
        }

        private static void AssertRect(double x, double y, double width, double height, Rect actual)
        {
            Assert.Equal(x, actual.X, 9);
            Assert.Equal(y, actual.Y, 9);
            Assert.Equal(width, actual.Width, 9);
            Assert.Equal(height, actual.Height, 9);
        }

        //WPF objects need a single-threaded apartment
        private static void OnSta(Action body)
        {
            Exception error = null;
            // An exception on another thread would not reach xUnit, so it is caught and stored
            // here for the test thread.
            Thread thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo rethrows the captured exception with its original stack trace,
            // so the failing assertion is reported as it happened.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
