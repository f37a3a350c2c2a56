using AppearanceElementsApp.Backend.Shared;
using AppearanceElementsApp.Device_sdk.Ometrix;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace AppearanceElementsApp.Backend.Data_Management
{
    public abstract partial class Graphing
    {
        #region Orthographic Projection (Side View) of 3D Graph 
        
        /// <summary>
        /// Provides GraphData corresponding to the slope of the center line of the 3D grpah passed in.
        /// </summary>
        public static _2DPlotData Render_2D_Graph_From_3D_Graph(_3DPlotData plotData3D, bool orientation, Point indicatorCenter,  double? axisMax = null, double? modifier = null)
        {
            // Initialize final dataset
            _2DPlotData _2dPlotData = new _2DPlotData();
            double Modifier = 1;

            #region Error Catching
            
            // Null input yields an empty plot, not an exception.
            if (plotData3D == null) return _2dPlotData;

            #endregion

            #region Input Data and Local Parameters
            
            // Ensures center coordinates are in valid range
            int X = (int)Math.Clamp(indicatorCenter.X, 0, plotData3D.Columns - 1);
            // The centre is clamped into the grid, then truncated. Y counts rows from the bottom:
            // it becomes row (Rows - 1 - Y) below.
            int Y = (int)Math.Clamp(indicatorCenter.Y, 0, plotData3D.Rows - 1);

            // saves start point of line
            var startPoint = new Point(X, Y);

            // Create list of points to graph
            List<GraphCoord> listOfPoints = new List<GraphCoord>();

            // If user wants to use own Axis modifier
            if (modifier != null)
            {
                // Scales so the tallest point maps to modifier. For example, modifier 50 and a max
                // height of 200 give 0.25.
                Modifier = (double)modifier / plotData3D.HeightData.Max();
            }

            // If user doesn't specify axis than use heightMax value
            if (axisMax == null)
            {
                // Rounds up to a whole number, so 12.3 becomes 13. When axisMax is given, MaxValue
                // stays 0.
                _2dPlotData.MaxValue = Math.Round((Modifier * plotData3D.HeightData.Max()), 0, MidpointRounding.ToPositiveInfinity);
            }
            #endregion

            #region Orthographic Projection
            
            // Horizontal Line
            if (orientation)
            {
                // Create 2d projection of 3d dataset on vertical axis
                var heightsInPlaneOfTheLine = new float[plotData3D.Columns];

                // Do this for each column (x-axis) of the calculated line
                for (int i = 0; i < plotData3D.Columns; i++)
                {
                    // Get the heights of each pixel in the 3d dataset per line
                    heightsInPlaneOfTheLine[i] = axisMax != null
                        & plotData3D.HeightData[((plotData3D.Rows - 1) - Y) * plotData3D.Columns + i] * Modifier > axisMax
                        ? (float)axisMax
                        : (float)(plotData3D.HeightData[((plotData3D.Rows - 1) - Y) * plotData3D.Columns + i] * Modifier);
                }

                // Add each point to the graph
                for (int i = 0; i < plotData3D.Columns; i++)
                {
                    // X is the distance from column 0 in pixel-size units.
                    listOfPoints.Add(new GraphCoord(i * plotData3D.PixelSizeX, heightsInPlaneOfTheLine[i]));
                }
            }
            // Vertical Line
            else
            {
                // Create 2d projection of 3d dataset on vertical axis
                var heightsInPlaneOfTheLine = new float[plotData3D.Rows];

                // Do this for each row (y-axis) of the calculated line
                for (int i = 0; i < plotData3D.Rows; i++)
                {
                    // Get the heights of each pixel in the 3d dataset per line
                    heightsInPlaneOfTheLine[i] = axisMax != null
                        & plotData3D.HeightData[i * plotData3D.Columns + X] * Modifier > axisMax
                        ? (float)axisMax
                        : (float)(plotData3D.HeightData[i * plotData3D.Columns + X] * Modifier);
                }

                // Add each point to the graph
                for (int i = 0; i < plotData3D.Rows; i++)
                {
                    // Vertical lines read column X top-down with no row flip.
                    listOfPoints.Add(new GraphCoord(i * plotData3D.PixelSizeX, heightsInPlaneOfTheLine[i]));
                }
            }
            #endregion

            #region Save Graph

            // Save the graph to the final _2Dset
            _2dPlotData.PlotData = listOfPoints;

            // Save data so that graph can track Orientation and Center
            _2dPlotData.IsHorizontal = orientation;
            // The clamped integer centre is stored, not the raw indicator position.
            _2dPlotData.Center = startPoint;
            _2dPlotData.IsFreeOrientation = false;

            // Return the graph
            return _2dPlotData;

            #endregion
        }
        #endregion



        #region Orthographic Projection (1D Gloss)
        /// <summary>
        /// Displays 2D projection of 3D graph for the 3D Gloss feature
        /// </summary>
        public static _2DPlotData Render_2D_Gloss_Graph_From_3D_Graph (_3DPlotData plotData3D, bool orientation, Point centerOfMass, Point indicatorCenter, double? axisMax = null, double? modifier = null)
        {
            _2DPlotData _2dPlotData = new _2DPlotData();
            double Modifier = 1;

            #region Error Checking

            if (plotData3D == null) return _2dPlotData;

            #endregion

            #region Local Parameters

            // Create list of points to graph
            List<GraphCoord> listOfPoints = new List<GraphCoord>();

            // If user wants to use own Axis modifier
            if (modifier != null)
            {
                Modifier = (double)modifier / plotData3D.HeightData.Max();
            }

            // If user doesn't specify axis than use heightMax value
            if (axisMax == null)
            {
                _2dPlotData.MaxValue = Math.Round((Modifier * plotData3D.HeightData.Max()), 0, MidpointRounding.ToPositiveInfinity);
            }

            #endregion

            //  #### -  Horizontal Data   - ####
            #region Orthographic Projection
            if (orientation)
            {
                // Create 2d projection of 3d dataset on vertical axis
                var heightsInPlaneOfTheLine = new float[plotData3D.Columns];

                // Do this for each column (x-axis) of the calculated line
                for (int i = 0; i < plotData3D.Columns; i++)
                {
                    // Get the heights of each pixel in the 3d dataset per line
                    heightsInPlaneOfTheLine[i] = axisMax != null
                        & plotData3D.HeightData[(plotData3D.Rows - 1 - (int)indicatorCenter.Y) * plotData3D.Columns + i] * Modifier > axisMax
                        ? (float)axisMax
                        : (float)(plotData3D.HeightData[(plotData3D.Rows - 1 - (int)indicatorCenter.Y) * plotData3D.Columns + i] * Modifier);
                }

                // Add each point to the graph
                for (int i = 0; i < plotData3D.Columns; i++)
                {
                    // Zero is at the centre-of-mass column. For example, centerOfMass.X 50 and
                    // PixelSizeX 0.5 put column 0 at -25.
                    listOfPoints.Add(new GraphCoord((i - centerOfMass.X) * plotData3D.PixelSizeX, heightsInPlaneOfTheLine[i]));
                }
            }
            #endregion

            //  #### - Vertical Data  - ####
            #region Orthographic Projection
            else
            {
                // Create 2d projection of 3d dataset on vertical axis
                var heightsInPlaneOfTheLine = new float[plotData3D.Rows];

                // Do this for each row (y-axis) of the calculated line
                for (int i = 0; i < plotData3D.Rows; i++)
                {
                    // Get the heights of each pixel in the 3d dataset per line
                    heightsInPlaneOfTheLine[i] = axisMax != null
                        & plotData3D.HeightData[i * plotData3D.Columns + (int)indicatorCenter.X] * Modifier > axisMax
                        ? (float)axisMax
                        : (float)(plotData3D.HeightData[i * plotData3D.Columns + (int)indicatorCenter.X] * Modifier);
                }

                // Add each point to the graph
                for (int i = 0; i < plotData3D.Rows; i++)
                {
                    // Rows - centerOfMass.Y turns a bottom-based Y into a row index. For example,
                    // Rows 100 and Y 30 put zero at row 70.
                    listOfPoints.Add(new GraphCoord((i - (plotData3D.Rows - centerOfMass.Y)) * plotData3D.PixelSizeX, heightsInPlaneOfTheLine[i]));
                }
            }
            #endregion


            #region Save
            _2dPlotData.PlotData = listOfPoints;
            _2dPlotData.IsHorizontal = orientation;
            _2dPlotData.Center = indicatorCenter;
            _2dPlotData.IsFreeOrientation = false;
            #endregion

            // Return the graph
            return _2dPlotData;
        }
        #endregion

        #region HISTOGRAM

        /// <summary>
        /// Returns [histogram, curve]. Both stay empty when no sample is finite or slotSize is not
        /// a positive finite number.
        /// </summary>
        public static List<List<GraphCoord>> CalculateHistogramData(double[] samples, double slotSize)
        {
            var histogram = new List<GraphCoord>();
            var curve = new List<GraphCoord>();
            var calculations = new List<List<GraphCoord>>()
            {
                histogram,
                curve
            };

            samples = samples.Where(x => double.IsFinite(x)).ToArray();
            if (samples.Length == 0 || slotSize <= 0 || !double.IsFinite(slotSize)) return calculations;

            // do not offer slot sizes larger than the non-zero slots in the histogram
            if (samples.Length > 1 && slotSize >= samples.Length)
                slotSize = samples.Length - 1;

            // The cast truncates toward zero, so for negative data min can lie above the smallest
            // sample. The clamp below folds such samples into bin 0.
            var min = (int)(samples.Min() / slotSize) * slotSize;
            var max = ((int)(samples.Max() / slotSize)) * slotSize + slotSize;

            // The +0.5 adds one bin past max. For samples 0.3 to 7.9 with slotSize 2: min 0, max
            // 8, and ceil(4.5) gives 5 bins.
            int numberOfIntervals = Math.Max(1, (int)Math.Ceiling(((max - min) / slotSize) + 0.5));
            var occurrences = new int[numberOfIntervals];

            foreach (var sample in samples)
            {
                var index = Math.Clamp((int)((sample - min) / slotSize), 0, numberOfIntervals - 1);
                occurrences[index]++;
            }

            // Decimal steps keep bin positions free of binary drift; ten steps of 0.1 land exactly
            // on 1.0.
            decimal value = (decimal)min;

            // calculate histogram data
            foreach (var occurrence in occurrences)
            {
                histogram.Add(new GraphCoord((double)value, occurrence));
                value += (decimal)slotSize;
            }

            // For each histogram slot size, the area under the normal distribution curve
            // must be scaled by the number of bins. This isn’t an intrinsic property of
            // SD or the Gaussian curve; it is because the area under a histogram trace is
            // the numberOfPoints, not 1.0.
            // If you want to compare two curves with different bin sizes or different numbers
            // of values, you must first normalize the areas.

            var avg = samples.Average();
            var stdDev = AppearanceElementsApp.Backend.Shared.Shared_Math.StdDev(samples);
            // With zero spread no curve is drawn.
            if (stdDev > 0)
            {
                // This is the peak of a Gaussian whose area equals binSize * N. For example, bin
                // 1, N 100 and σ 2 give about 19.95.
                double ScaleFactorForBins(double binSize, int numberOfPoints, double standardDeviation) => (binSize * numberOfPoints) / standardDeviation / Math.Sqrt(2 * Math.PI);

                var scaleFactorForBins = ScaleFactorForBins(slotSize, samples.Length, stdDev);
                // This is the half-width of the curve in standard deviations, truncated and
                // clamped to 1..100.
                double percentage = Math.Clamp((int)(samples.Max() / stdDev), 1, 100);
                // 40 points per standard deviation plus the centre. For example, 3 gives 121
                // points from -3 to +3.
                var slots = (int)(percentage * 40 + 1);
                var distributionCurve = new double[slots];

                for (int x = 0; x < slots; x++)
                {
                    var X = 2 * x * percentage / (slots - 1) - percentage;
                    distributionCurve[x] = Math.Exp(-X * X / 2) * scaleFactorForBins;
                }

                var step = (avg + percentage * stdDev - (avg - percentage * stdDev)) / distributionCurve.Length;

                for (int i = 0; i < distributionCurve.Length; i++)
                {
                    var x = avg - percentage * stdDev + step * i;
                    var y = distributionCurve[i];
                    // Points outside the histogram range are dropped, so the curve never extends
                    // past the bins.
                    if (x >= min && x <= max)
                        curve.Add(new GraphCoord(x, y));
                }
            }

            return calculations;
        }

        #endregion

        #region 2D Graph ROI


        public partial class Roi : ObservableObject
        {
            [ObservableProperty] private int _x;
            [ObservableProperty] private int _y;
            [ObservableProperty] private int _width;
            [ObservableProperty] private int _height;
            [ObservableProperty] private string _name = ""; 
            [ObservableProperty] private bool _isEditable;
            [ObservableProperty] private bool _isCropped;

            public Roi() { }

            /// <summary>
            /// A ROI built from a rectangle is editable and cropped.
            /// </summary>
            public Roi(string name, int x, int y, int width, int height)
            {
                Name = name;
                X = x;
                Y = y;
                Width = width;
                Height = height;
                IsEditable = true;
                IsCropped = true;
            }

            /// <summary>
            /// A name-only ROI is neither editable nor cropped, and its rectangle stays at zero.
            /// </summary>
            public Roi(string name)
            {
                Name = name;
                IsEditable = false;
                IsCropped = false;

            }
        }

        /// <summary>
        /// Wrapper class designed to store 2D projections of the 3D plot data
        /// </summary>
        public partial class _2DPlotData : ObservableObject
        {
            [ObservableProperty] private List<GraphCoord> _plotData = new();

            public Point Center { get; set; }
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }
            public bool IsFreeOrientation { get; set; }
            public bool IsHorizontal { get; set; }
            /// <summary>
            /// The render methods above set only MaxValue, and only when axisMax is null.
            /// </summary>
            public double MinValue;
            public double MaxValue;

        }

        /// <summary>
        /// Wrapper class in place for 3D height maps
        /// </summary>
        public class _3DPlotData
        {
            public bool CropOccured;
            /// <summary>
            /// HeightData is read row-major as row * Columns + column, so it needs Rows * Columns
            /// entries.
            /// </summary>
            public int Columns;
            public int Rows;
            public float[] HeightData;
            public int NumericType;
            public float DataUnit;
            public int? AlgoType;
            public double MinValue;
            public double MaxValue;
            public double PixelSizeX;
            public double PixelSizeY;
            public _3DPlotData()
            {
                // Starts empty rather than null; Max() on it still throws.
                HeightData = Array.Empty<float>();
            }
            public _3DPlotData(float[] heightData)
            {
                HeightData = heightData;
            }
        }

        /// <summary>
        /// Plot data with X and Y coordinates
        /// </summary>
        public class GraphCoord
        {
            /// <summary>
            /// Immutable; both values are fixed at construction.
            /// </summary>
            public GraphCoord(double x, double y)
            {
                X = x;
                Y = y;
            }
            public double X { get; }
            public double Y { get; }
        }
        
        #endregion
    }
}
