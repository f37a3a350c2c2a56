/*
 * Code-behind for a demo page with two camera views and two circle overlays. The reset button
 * resets the zoom controls inside its own enclosing Border, but only for cameras the view model
 * reports as running. Each circle's size-change handler works out the circle's center, radius and
 * an arc length from its new size, then passes them to the view model to build arc geometry.
 * ArcSegmentModel carries the data for one arc.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppearanceElementsApp.UI.Resources.Shared;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.VisualDemo
{
    /// <summary>
    /// Interaction logic for VisualDemoModulePage.xaml
    /// </summary>
    public partial class VisualDemoModulePage : UserControl
    {
        public VisualDemoModulePage()
        {
            InitializeComponent();
        }
        private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
        {
            // Find the zoom controls inside the enclosing border
            var parentBorder = ((Button)sender).FindParentOfType<Border>();
            var zoomBorderControl = parentBorder.FindVisualChildren<ZoomBorderControl>();
            if (DataContext is VisualDemoModuleViewModel viewModel)
            {
                // Materialized once so both Tag searches below walk the same list instead of
                // re-enumerating the visual tree.
                var zoomBorderControlList = zoomBorderControl.ToList();
                if (viewModel.AesthetixDevice.IsAspecCameraRunning)
                {
                    // Only the first control whose Tag contains "Aspec" is reset, and the string
                    // match is case-sensitive.
                    zoomBorderControlList.FirstOrDefault(zoomBorderControl => zoomBorderControl.Tag.ToString().Contains("Aspec"))?.Reset();
                }
                if (viewModel.AesthetixDevice.IsSpecCameraRunning)
                {
                    zoomBorderControlList.FirstOrDefault(zoomBorderControl => zoomBorderControl.Tag.ToString().Contains("Spec"))?.Reset();
                }
            }
        }

        private void PartAspecCircle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext is VisualDemoModuleViewModel viewModel)
            {
                double width = e.NewSize.Width;
                double height = e.NewSize.Height;
                double centerX = width / 2;
                double centerY = height / 2;
                // Radius comes from the width alone, so a non-square element still gets a circle
                // sized by its width.
                double radius = width / 2;
                int numSegments = 6;  // Number of segments (arc + line alternating)
                // Arc length shrinks as the circle grows: at width 200 the radius is 100 and the
                // circumference is about 628.3, so arcLength is about 57.3.
                double arcLength = 36000 / (2 * Math.PI * radius);  // Length of each arc segment

                viewModel.GenerateAspecArcs(centerX, centerY, radius, numSegments, arcLength);
            }
        }
        private void PartSpecCircle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext is VisualDemoModuleViewModel viewModel)
            {
                double width = e.NewSize.Width;
                double height = e.NewSize.Height;
                double centerX = width / 2;
                double centerY = height / 2;
                double radius = width / 2;
                int numSegments = 1;  // Number of segments (arc + line alternating)
                // Uses a larger constant than the Aspec circle: at width 200 this gives about
                // 85.9.
                double arcLength = 54000 / (2 * Math.PI * radius);  // Length of each arc segment

                viewModel.GenerateSpecArcs(centerX, centerY, radius, numSegments, arcLength);
            }
        }
    }

    /// <summary>
    /// Each property matches an input of a WPF ArcSegment, and the sweep direction defaults to
    /// clockwise.
    /// </summary>
    public class ArcSegmentModel
    {
        public Point StartPoint { get; set; }  // Start point of the arc
        public Point EndPoint { get; set; }    // End point of the arc
        public Size ArcSize { get; set; }      // Size of the arc (radius)
        public bool IsLargeArc { get; set; }   // Whether the arc is a large arc
        public SweepDirection SweepDirection { get; set; } = SweepDirection.Clockwise; // Sweep direction
    }
}
