using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelveRel
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : UserControl
    {
        private double upperLimit;
        private double lowerLimit;
        public List<Bar> Bars { get; set; }
        public double UpperLimit { get { return upperLimit; } }
        public double LowerLimit { get { return lowerLimit; } }
        public bool IsAutoLimit { get; set; }

        double lowerLimitPercentage;
        double upperLimitPercentage;
        double rangePercentage;

        private double barStrokeThickness;

        public BarChart()
        {
            this.InitializeComponent();            
            this.IsAutoLimit = false;
        }

        /// <summary>
        /// Generate the charting framework under the canvas 
        /// </summary>
        public void GenerateChart(double LowerLimit, double UpperLimit, Brush barFillBrush, Brush barStrokeBrush, double StrokeThickness)
        {
            upperLimit = UpperLimit;
            lowerLimit = LowerLimit;
            barStrokeThickness = StrokeThickness;

            //clear the canvas
            this.canvas.Children.Clear();

            RectangleGeometry barRect;
            Path bar;

            //initialise the bars
            foreach (var item in Bars)
            {
                barRect = new RectangleGeometry();
                barRect.Rect = new Rect();
                bar = new Path();
                
                bar.Fill = barFillBrush;
                bar.Stroke = barStrokeBrush;
                bar.StrokeThickness = barStrokeThickness;
                

                bar.Data = barRect;

                canvas.Children.Add(bar);
            }
        }

        /// <summary>
        /// Generate the charting framework under the canvas with a stroke thickness of 1
        /// </summary>
        public void GenerateChart(double LowerLimit, double UpperLimit, Brush barFillBrush, Brush barStrokeBrush)
        {
            this.GenerateChart(LowerLimit, UpperLimit, barFillBrush, barStrokeBrush, 1);
        }

        /// <summary>
        /// Calculate the percentage of the given value in reference to the current limits.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>A value between 0 and 1</returns>
        public double CalcPercentage(double value)
        {
            // Returns infinity or NaN when both limits are equal; values outside the limits give
            // results below 0 or above 1.
            return (value - lowerLimit) / (upperLimit - lowerLimit);
        }

        /// <summary>
        /// Draw the current bars
        /// </summary>
        /// <param name="recompute">Recompute the percentages?</param>
        public void Draw(bool recompute)
        {
            // Each bar is separated by one stroke width, with a stroke width at both ends, so n
            // bars need n+1 gaps; example: width 100, stroke 1, 9 bars gives (100-10)/9 = 10 per
            // bar.
            double unit = (this.ActualWidth - (barStrokeThickness * (Bars.Count + 1)))/ Bars.Count;
            if (unit < 0)
                unit = 0;

            RectangleGeometry barRect;
            double rectHeight;
            int i = 0;

            Bar tempBar;

            // Canvas children are paired with Bars by position, so Bars must still hold as many
            // items as there were paths when GenerateChart ran; a shorter list throws, and extra
            // items are never drawn.
            foreach (Path item in canvas.Children)
            {
                if (recompute)
                {
                    tempBar = Bars[i];
                    tempBar.Percentage = CalcPercentage(tempBar.Value);
                    Bars[i] = tempBar;
                }

                // Heights are clamped below, so percentages beyond 0..1 still draw inside the
                // control.
                rectHeight = this.ActualHeight * Bars[i].Percentage;

                //if rectangle is out of bounds, draw it to the bounds
                if (rectHeight > this.ActualHeight) rectHeight = this.ActualHeight;
                if (rectHeight < 0) rectHeight = 0;

                barRect = new RectangleGeometry();
                barRect.Rect = new Rect(i * unit + barStrokeThickness * (i+1), this.ActualHeight - rectHeight, unit, rectHeight);

                item.Data = barRect;
                i++;
            }
        }

        /// <summary>
        /// Draw the current bars without recomputing the percentages
        /// </summary>
        public void Draw()
        {
            this.Draw(false);
        }
        /// <summary>
        /// Percentages are fractions of the upper limit, e.g. 0.9 rather than 90.
        /// </summary>
        public void SetAutoLimit(double LowerLimitPercentage, double UpperLimitPercentage, double RangePercentage)
        {
            this.IsAutoLimit = true;
            lowerLimitPercentage = LowerLimitPercentage;
            upperLimitPercentage = UpperLimitPercentage;
            rangePercentage = RangePercentage;
        }

        /// <summary>
        /// This method automatically updates the chart when a new bar is to be entered.
        /// This method recalculates all the bars and redraws the whole chart
        /// </summary>
        public void AddBarToEndWithAutoLimit(Bar lastBar)
        {
            if (!this.IsAutoLimit)
                throw new Exception("IsAutoLimit isn't true");

            bool recompute = false;
            // Starting at lowerLimit means a chart whose values all sit below the lower limit is
            // treated as having its maximum at that limit.
            double tempMax = lowerLimit;
            // Shifting keeps the count fixed so the one-to-one pairing of bars and canvas paths
            // holds; an empty Bars list throws here.
            this.Bars.RemoveAt(0);
            this.Bars.Add (lastBar);

            //calculate the new upper limit
            foreach (var v in Bars)
            {
                if (v.Value > tempMax)
                    tempMax = v.Value;
            }

            // Example: upperLimit 100, upperLimitPercentage 0.9, rangePercentage 0.2 gives a rise
            // to 120 once any value reaches 90; lowerLimitPercentage 0.5 gives a drop to 80 when
            // every value is at most 50.
            if (tempMax >= upperLimit * upperLimitPercentage)
            {
                // Only the upper limit moves, so every stored percentage is stale and all bars
                // must be recomputed.
                upperLimit *= 1 + rangePercentage;
                recompute = true;
            }
            else if (tempMax <= upperLimit * lowerLimitPercentage)
            {
                upperLimit *= 1 - rangePercentage;
                recompute = true;
            }

            // With unchanged limits only the new bar lacks a percentage; the older ones keep
            // theirs.
            if (!recompute)
            {
                lastBar.Percentage = CalcPercentage(lastBar.Value);
                Bars[Bars.Count - 1] = lastBar;
            }
            this.Draw(recompute);
        }
    }

    /// <summary>
    /// Structure to hold the value and percentage of the bar
    /// </summary>
    public struct Bar
    {
        public double Value;
        public double Percentage;
    }
}
