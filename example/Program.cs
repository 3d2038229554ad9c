using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace VelveRel.Example
{
    /// <summary>
    /// A window with a scrolling chart: a new bar every half second, and the upper limit follows the data
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Random random = new Random();
            double level = 50;

            BarChart chart = new BarChart();
            chart.Bars = new List<Bar>();
            for (int i = 0; i < 20; i++)
                chart.Bars.Add(new Bar { Value = level });
            chart.GenerateChart(0, 100, Brushes.SteelBlue, Brushes.Black);
            chart.SetAutoLimit(0.5, 0.9, 0.2);
            chart.SizeChanged += (sender, e) => chart.Draw(true);

            Window window = new Window { Width = 600, Height = 300, Content = chart };

            //a random walk, so the upper limit rises and falls with the data
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            timer.Tick += (sender, e) =>
            {
                level = Math.Max(1, level + random.Next(-15, 16));
                chart.AddBarToEndWithAutoLimit(new Bar { Value = level });
                window.Title = "Upper limit: " + chart.UpperLimit.ToString("0.#");
            };
            timer.Start();

            new Application().Run(window);
        }
    }
}
