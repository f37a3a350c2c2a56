/*
 * Helpers of the ID page's picture and graphs. The two TryGet methods turn a region of an
 * OverlayGeometry snapshot into a rectangle in picture pixels. RemoveRoiOverlays takes the region,
 * area and alignment shapes off the drawing elements when the overlays are hidden, and
 * ClearMetricGraphs empties the edge spread, line spread and MTF graphs whenever the picture or
 * region choice changes. BuildEsfPoints and BuildPoints make graph points from raw arrays.
 * RunMeasurements passes each result through CapResultValues before storing it, so the stored
 * values lie within 0–100.
 */
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.UI.User_Controls.ID;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Jalsavo.Sdk.Devices.Id;
using Jalsavo.Sdk.Devices.Id.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// A transmission region is an array whose index 0 is x and index 1 is y, drawn as a square
        /// of TransmissionRoiSize. It returns false for null, for fewer than two values, or for a
        /// size of zero or less. The outputs are zero whenever it returns early.
        /// </summary>
        private static bool TryGetTransmissionRoiRect(int[]? roi, OverlayGeometry geometry, out double x, out double y, out double width, out double height)
        {
            x = y = width = height = 0;
            if (roi == null || roi.Length < 2)
            {
                return false;
            }
            x = roi[0];
            y = roi[1];
            width = geometry.TransmissionRoiSize;
            height = geometry.TransmissionRoiSize;
            return width > 0 && height > 0;
        }

        /// <summary>
        /// The orientation says from which corner the region is measured, and it swaps width and
        /// height for vertical regions.
        /// </summary>
        private static bool TryGetRoiRect(RoiLocation? roi, OverlayGeometry geometry, out double x, out double y, out double width, out double height)
        {
            x = y = width = height = 0;
            if (roi == null)
            {
                return false;
            }

            int size = geometry.RoiWidth;
            int length = geometry.RoiHeight;

            // Example with RoiWidth 10, RoiHeight 40 and a region at (100, 50). LeftRight gives x
            // 100, 10×40. RightLeft gives x 100−10 = 90. TopBottom gives x 100−40+1 = 61, 40×10.
            // BottomTop gives y 50−10+1 = 41, 40×10.
            switch (roi.Orientation)
            {
                case RoiOrientation.LeftRight:
                    x = roi.X;
                    y = roi.Y;
                    width = size;
                    height = length;
                    break;
                case RoiOrientation.RightLeft:
                    x = roi.X - size;
                    y = roi.Y;
                    width = size;
                    height = length;
                    break;
                case RoiOrientation.TopBottom:
                    x = roi.X - length + 1;
                    y = roi.Y;
                    width = length;
                    height = size;
                    break;
                case RoiOrientation.BottomTop:
                    x = roi.X;
                    y = roi.Y - size + 1;
                    width = length;
                    height = size;
                    break;
                // An orientation outside the four cases draws nothing, and the outputs stay zero.
                default:
                    return false;
            }

            return width > 0 && height > 0;
        }

        private void RemoveRoiOverlays()
        {
            // ToList copies the matches first, since removing from Elements while enumerating it
            // would break the enumeration. Only shapes named with a region prefix or the area and
            // line names are removed, and all other elements stay.
            foreach (Shape rect in Elements.OfType<Shape>().Where(r =>
                r.Name.StartsWith(_roiRectPrefix, StringComparison.Ordinal) ||
                r.Name.StartsWith(_transmissionRoiRectPrefix, StringComparison.Ordinal) ||
                r.Name.StartsWith(_hazeRoiRectPrefix, StringComparison.Ordinal) ||
                r.Name == _measurementAreaRectName ||
                r.Name == _alignmentLineName).ToList())
            {
                Elements.Remove(rect);
            }
        }

        private void ClearMetricGraphs()
        {
            EsfPoints.Clear();
            LsfPoints.Clear();
            MtfPoints.Clear();
        }

        /// <summary>
        /// The flattened array holds one ESF per region, each roiWidth values long, one after the
        /// other, and the graph shows their average per pixel. An empty array or a width of zero or
        /// less gives an empty graph.
        /// </summary>
        private static ObservableCollection<GraphPoint> BuildEsfPoints(double[] flattenedEsf, int roiWidth)
        {
            if (flattenedEsf.Length == 0 || roiWidth <= 0)
            {
                return new ObservableCollection<GraphPoint>();
            }

            // Example: width 3 and [1,2,3,3,4,5] give two regions and the average [2,3,4]. A
            // length of 7 is not a multiple of 3, so the raw seven values are plotted unaveraged.
            int roiCount = flattenedEsf.Length / roiWidth;
            if (roiCount <= 0 || (roiCount * roiWidth) != flattenedEsf.Length)
            {
                return BuildPoints(flattenedEsf);
            }

            double[] averagedEsf = new double[roiWidth];
            for (int roiIndex = 0; roiIndex < roiCount; roiIndex++)
            {
                int offset = roiIndex * roiWidth;
                for (int pixelIndex = 0; pixelIndex < roiWidth; pixelIndex++)
                {
                    averagedEsf[pixelIndex] += flattenedEsf[offset + pixelIndex];
                }
            }

            for (int pixelIndex = 0; pixelIndex < roiWidth; pixelIndex++)
            {
                averagedEsf[pixelIndex] /= roiCount;
            }

            return BuildPoints(averagedEsf);
        }

        /// <summary>
        /// X is the index in the array, so the converter's polyline spaces the points evenly.
        /// </summary>
        private static ObservableCollection<GraphPoint> BuildPoints(double[] values)
        {
            ObservableCollection<GraphPoint> points = new();
            for (int index = 0; index < values.Length; index++)
            {
                points.Add(new GraphPoint { X = index, Y = values[index] });
            }

            return points;
        }

        /// <summary>
        /// NaN and infinity become 0, and other values are limited to 0–100, e.g. 120 → 100 and −5
        /// → 0.
        /// </summary>
        private static double ClampPercent(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return 0;
            }

            return Math.Clamp(value, 0, 100);
        }

        /// <summary>
        /// The result is changed in place. Any value the device reports outside 0–100, or not a
        /// number, is stored and shown capped.
        /// </summary>
        private static void CapResultValues(IdCompositeResult result)
        {
            result.H = ClampPercent(result.H);
            result.S = ClampPercent(result.S);
            result.W = ClampPercent(result.W);
            result.C = ClampPercent(result.C);
            result.Vt = ClampPercent(result.Vt);
            result.Dt = ClampPercent(result.Dt);
            result.Tt = ClampPercent(result.Tt);
            result.Hh = ClampPercent(result.Hh);
            result.Hh1 = ClampPercent(result.Hh1);
            result.Hh2 = ClampPercent(result.Hh2);
            result.Hh3 = ClampPercent(result.Hh3);
            result.Hh4 = ClampPercent(result.Hh4);
            result.Hv = ClampPercent(result.Hv);
            result.Hv1 = ClampPercent(result.Hv1);
            result.Hv2 = ClampPercent(result.Hv2);
            result.Hv3 = ClampPercent(result.Hv3);
            result.Sh = ClampPercent(result.Sh);
            result.Sh1 = ClampPercent(result.Sh1);
            result.Sh2 = ClampPercent(result.Sh2);
            result.Sh3 = ClampPercent(result.Sh3);
            result.Sh4 = ClampPercent(result.Sh4);
            result.Sv = ClampPercent(result.Sv);
            result.Sv1 = ClampPercent(result.Sv1);
            result.Sv2 = ClampPercent(result.Sv2);
            result.Sv3 = ClampPercent(result.Sv3);
            result.Wh = ClampPercent(result.Wh);
            result.Wh1 = ClampPercent(result.Wh1);
            result.Wh2 = ClampPercent(result.Wh2);
            result.Wh3 = ClampPercent(result.Wh3);
            result.Wh4 = ClampPercent(result.Wh4);
            result.Wv = ClampPercent(result.Wv);
            result.Wv1 = ClampPercent(result.Wv1);
            result.Wv2 = ClampPercent(result.Wv2);
            result.Wv3 = ClampPercent(result.Wv3);
            result.Ch = ClampPercent(result.Ch);
            result.Ch1 = ClampPercent(result.Ch1);
            result.Ch2 = ClampPercent(result.Ch2);
            result.Ch3 = ClampPercent(result.Ch3);
            result.Ch4 = ClampPercent(result.Ch4);
            result.Cv = ClampPercent(result.Cv);
            result.Cv1 = ClampPercent(result.Cv1);
            result.Cv2 = ClampPercent(result.Cv2);
            result.Cv3 = ClampPercent(result.Cv3);
            result.T1 = ClampPercent(result.T1);
            result.T2 = ClampPercent(result.T2);
            result.T3 = ClampPercent(result.T3);
        }
    }
}
