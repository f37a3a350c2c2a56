using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;

namespace AppearanceElementsApp.Business.Factories
{
    using Models = AppearanceElementsApp.Models;
    /// <summary>
    /// Overlay elements are identified by Name within a shared collection. The DrawOrUpdate methods
    /// reuse an element of the same type and name, or else add a new one. Sizes divided by zoom
    /// stay a constant size on screen.
    /// </summary>
    public static class OverlayFactory
    {
        public const string MoveNodeName = "MoveNode";
        /// <summary>
        /// The padding is in screen pixels and is divided by zoom when hit testing.
        /// </summary>
        public const double NodeHitPaddingPixels = 6;

        /// <summary>
        /// HitTestNode only recognises these exact names. They must match the names used in
        /// DrawBoundingBoxAndNodes.
        /// </summary>
        private static readonly string[] NodeNames =
        {
            MoveNodeName,
            "TopLeftNode",
            "TopRightNode",
            "BottomLeftNode",
            "BottomRightNode"
        };

        private const string AnnulusName = "LayerAnnulus";

        public static void DrawOrUpdateRectangle(string name, ObservableCollection<UIElement> elements, double left, double top, double width, double height, Brush stroke, Brush fill = null, double zoom = 1, double strokeThickness = 2)
        {
            // Lookup is by type and name, so a Rectangle never matches an Ellipse of the same
            // name. With duplicates only the first is updated.
            var existingRect = elements.OfType<Rectangle>().FirstOrDefault(r => r.Name == name);
            // Dividing by zoom keeps the on-screen thickness constant. Example: thickness 2 at
            // zoom 2 gives 1 canvas unit. Zoom must be above zero here.
            strokeThickness /= zoom;

            if (existingRect != null)
            {
                // Update existing rectangle
                existingRect.Width = width;
                existingRect.Height = height;
                existingRect.Stroke = stroke;
                existingRect.StrokeThickness = strokeThickness;

                // A null fill leaves the previous fill in place, so this call cannot clear a fill
                // once set.
                if (fill != null)
                {
                    existingRect.Fill = fill;
                }

                Canvas.SetLeft(existingRect, left);
                Canvas.SetTop(existingRect, top);
            }
            else
            {
                // Create new rectangle
                var rect = new Rectangle
                {
                    Name = name,
                    Width = width,
                    Height = height,
                    Stroke = stroke,
                    StrokeThickness = strokeThickness,
                    StrokeDashArray = new DoubleCollection { 4, 2 }, // Adjust the dash length and gap width as needed
                    Fill = fill // Set the Fill based on the parameter
                };

                Canvas.SetLeft(rect, left);
                Canvas.SetTop(rect, top);
                elements.Add(rect);
            }
        }

        public static void DrawOrUpdateLine(string name, ObservableCollection<UIElement> elements, double x1, double y1, double x2, double y2, Brush stroke, double zoom = 1, double strokeThickness = 2, bool dashed = true)
        {
            var existingLine = elements.OfType<Line>().FirstOrDefault(l => l.Name == name);
            strokeThickness /= zoom;

            // The update branch leaves the dash pattern and IsHitTestVisible as they were at
            // creation, so dashed only matters on the first draw.
            if (existingLine != null)
            {
                existingLine.X1 = x1;
                existingLine.Y1 = y1;
                existingLine.X2 = x2;
                existingLine.Y2 = y2;
                existingLine.Stroke = stroke;
                existingLine.StrokeThickness = strokeThickness;
            }
            else
            {
                var line = new Line
                {
                    Name = name,
                    X1 = x1,
                    Y1 = y1,
                    X2 = x2,
                    Y2 = y2,
                    Stroke = stroke,
                    StrokeThickness = strokeThickness,
                    IsHitTestVisible = false
                };
                if (dashed)
                {
                    line.StrokeDashArray = new DoubleCollection { 4, 2 };
                }

                elements.Add(line);
            }
        }

        public static void DrawOrUpdateHandle(string name, ObservableCollection<UIElement> elements, double centerX, double centerY, Brush stroke, double zoom = 1, double diameter = 14)
        {
            // The diameter is divided by zoom, and the ellipse is offset by half of it so it stays
            // centred. Example: 14 at zoom 2 gives 7 units, placed 3.5 up and left of the centre.
            var actual = diameter / zoom;
            var existing = elements.OfType<Ellipse>().FirstOrDefault(e => e.Name == name);
            if (existing != null)
            {
                existing.Width = actual;
                existing.Height = actual;
                existing.Stroke = stroke;
                // The stroke thickness is fixed at 2 screen pixels and is not a parameter here.
                existing.StrokeThickness = 2 / zoom;
                Canvas.SetLeft(existing, centerX - actual / 2);
                Canvas.SetTop(existing, centerY - actual / 2);
            }
            else
            {
                var handle = new Ellipse
                {
                    Name = name,
                    Width = actual,
                    Height = actual,
                    Fill = System.Windows.Media.Brushes.White,
                    Stroke = stroke,
                    StrokeThickness = 2 / zoom,
                    Cursor = Cursors.Hand
                };
                Canvas.SetLeft(handle, centerX - actual / 2);
                Canvas.SetTop(handle, centerY - actual / 2);
                elements.Add(handle);
            }
        }

        /// <summary>
        /// Removes every element in the collection whose <see cref="FrameworkElement.Name"/>
        /// matches the supplied predicate. Non-named elements are always kept — that lets
        /// the predicate opt in to matching just a subset (e.g. name prefix).
        /// </summary>
        public static void RemoveNamed(ObservableCollection<UIElement> elements, Func<string, bool> matches)
        {
            // ToList takes a snapshot, because removing from the collection while enumerating it
            // would throw. Elements that are not FrameworkElements are never removed.
            var toRemove = elements.OfType<FrameworkElement>()
                                   .Where(e => !string.IsNullOrEmpty(e.Name) && matches(e.Name))
                                   .ToList();
            foreach (var e in toRemove)
            {
                elements.Remove(e);
            }
        }

        public static void DrawOrUpdateCircle(string name, ObservableCollection<UIElement> elements, double centerX, double centerY, double radius, double zoom = 1, double strokeThickness = 2, Brush stroke = null, Brush fill = null)
        {
            stroke ??= System.Windows.Media.Brushes.Red;

            // Check for an existing circle with the specified name.
            var existingCircle = elements.OfType<Ellipse>().FirstOrDefault(e => e.Name == name);
            // The radius is in canvas units and is not scaled by zoom; only the stroke is.
            double diameter = radius * 2;
            strokeThickness /= zoom;

            if (existingCircle != null)
            {
                // Update existing circle properties.
                existingCircle.Width = diameter;
                existingCircle.Height = diameter;
                existingCircle.Stroke = stroke;
                existingCircle.StrokeThickness = strokeThickness;

                if (fill != null)
                {
                    existingCircle.Fill = fill;
                }

                Canvas.SetLeft(existingCircle, centerX - radius);
                Canvas.SetTop(existingCircle, centerY - radius);
            }
            else
            {
                // Create a new circle; the stroke thickness is already scaled by the zoom.
                var circle = CreateCircleElement(name, centerX, centerY, radius, 1, strokeThickness, stroke, fill);

                elements.Add(circle);
            }
        }

        /// <summary>
        /// Creates (without mutating a collection) a <see cref="TextBlock"/> positioned so that its
        /// <paramref name="anchor"/> point sits at <paramref name="x"/>, <paramref name="y"/>. When
        /// <paramref name="clampBounds"/> is supplied the block is nudged just inside the provided
        /// width/height so labels don't clip at the overlay canvas edge — the adjustment is
        /// applied with the actual measured size, so tall/wide labels still end up inside the bounds.
        /// Pass <c>null</c> for <paramref name="clampBounds"/> to skip the edge adjustment entirely.
        /// </summary>
        public static System.Windows.Controls.TextBlock CreateLabelElement(
            string text,
            double x,
            double y,
            Brush foreground = null,
            Brush background = null,
            double fontSize = 18,
            double opacity = 0.7,
            System.Windows.Thickness? padding = null,
            TextAlignment textAlignment = TextAlignment.Center,
            AppearanceElementsApp.Models.Enums.LabelAnchor anchor = AppearanceElementsApp.Models.Enums.LabelAnchor.Center,
            System.Windows.Size? clampBounds = null)
        {
            foreground ??= System.Windows.Media.Brushes.Yellow;
            background ??= System.Windows.Media.Brushes.Black;
            var resolvedPadding = padding ?? new System.Windows.Thickness(2, 0, 2, 0);

            var labelElement = new System.Windows.Controls.TextBlock
            {
                Text = text,
                Foreground = foreground,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = fontSize,
                Background = background,
                Opacity = opacity,
                Padding = resolvedPadding,
                TextAlignment = textAlignment,
                RenderTransformOrigin = new System.Windows.Point(0.5, 0.5)
            };

            // The label is measured at infinite size so DesiredSize, including padding, is known
            // before layout. Both the centring and the clamp below need it.
            labelElement.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            var labelDesiredSize = labelElement.DesiredSize;

            // Center: the TextBlock's centre sits AT (x, y). Otherwise the top-left corner
            // is placed AT (x, y).
            double left = anchor == Models.Enums.LabelAnchor.Center
                        ? x - labelDesiredSize.Width / 2.0
                        : x;
            double top = anchor == Models.Enums.LabelAnchor.Center
                       ? y - labelDesiredSize.Height / 2.0
                       : y;

            if (clampBounds is { } bounds)
            {
                // Min runs before Max, so a label wider than the bounds ends with left = 0 and
                // overflows on the right. Example: width 100, label 40, left 80 gives min(80, 60)
                // = 60.
                left = Math.Max(0, Math.Min(left, bounds.Width - labelDesiredSize.Width));
                top = Math.Max(0, Math.Min(top, bounds.Height - labelDesiredSize.Height));
            }

            Canvas.SetLeft(labelElement, left);
            Canvas.SetTop(labelElement, top);

            return labelElement;
        }

        public static System.Windows.Shapes.Ellipse CreateCircleElement(string name, double centerX, double centerY, double radius, double zoom = 1, double strokeThickness = 2, Brush stroke = null, Brush fill = null, bool dashed = true)
        {
            stroke ??= System.Windows.Media.Brushes.Red;

            var circle = new Ellipse
            {
                Name = name,
                Width = radius * 2,
                Height = radius * 2,
                Stroke = stroke,
                StrokeThickness = strokeThickness / zoom,
                Fill = fill
            };
            if (dashed)
            {
                circle.StrokeDashArray = new DoubleCollection { 4, 2 };
            }

            Canvas.SetLeft(circle, centerX - radius);
            Canvas.SetTop(circle, centerY - radius);

            return circle;
        }

        // Draw or update a bounding box with "nodes" (handles) for manipulation
        public static void DrawBoundingBoxAndNodes(
            ObservableCollection<UIElement> elements,
            double left,
            double top,
            double width,
            double height,
            double zoom = 1,
            double nodeDiameter = 20.0,
            Brush stroke = null,
            Brush nodeStroke = null,
            Brush nodeFill = null)
        {
            stroke ??= System.Windows.Media.Brushes.DodgerBlue;
            nodeStroke ??= System.Windows.Media.Brushes.DodgerBlue;
            nodeFill ??= System.Windows.Media.Brushes.White;

            // This method always rebuilds rather than updates. Removing first keeps repeated calls
            // from stacking duplicates, and the new elements are appended so they draw above
            // earlier overlay elements.
            RemoveBoundingBoxAndNodes(elements);

            var halfWidth = width / 2.0;
            var halfHeight = height / 2.0;

            // Draw the main bounding box rectangle.
            var boundingBox = new Rectangle
            {
                Name = "BoundingBox",
                Width = width,
                Height = height,
                Stroke = stroke,
                StrokeThickness = 4 / zoom,
                StrokeDashArray = new DoubleCollection { 2, 2 },
                Fill = System.Windows.Media.Brushes.Transparent,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(boundingBox, left);
            Canvas.SetTop(boundingBox, top);
            elements.Add(boundingBox);

            // Draw the central move node.
            CreateNodeElement(MoveNodeName, elements, left + halfWidth, top + halfHeight, nodeDiameter, nodeStroke,
                nodeFill, Cursors.SizeAll, zoom);

            // Draw the corner nodes.
            CreateNodeElement("TopLeftNode", elements, left, top, nodeDiameter, nodeStroke, nodeFill, Cursors.SizeNWSE,
                zoom);
            CreateNodeElement("TopRightNode", elements, left + width, top, nodeDiameter, nodeStroke, nodeFill,
                Cursors.SizeNESW, zoom);
            CreateNodeElement("BottomLeftNode", elements, left, top + height, nodeDiameter, nodeStroke, nodeFill,
                Cursors.SizeNESW, zoom);
            CreateNodeElement("BottomRightNode", elements, left + width, top + height, nodeDiameter, nodeStroke,
                nodeFill, Cursors.SizeNWSE, zoom);
        }

        // Helper method to create node elements consistently.
        private static void CreateNodeElement(string name, ObservableCollection<UIElement> elements, double left, double top,
                                              double diameter, Brush stroke, Brush fill, Cursor cursor, double zoom = 1)
        {
            var node = new Ellipse
            {
                Name = name,
                Width = diameter / zoom,
                Height = diameter / zoom,
                Fill = fill,
                Stroke = stroke,
                StrokeThickness = 2 / zoom,
                Cursor = cursor
            };
            // The left and top arguments are the node's centre. Example: diameter 20 at zoom 2
            // gives Width 10, so the ellipse starts 5 units up and left of that point.
            Canvas.SetLeft(node, left - node.Width / 2);
            Canvas.SetTop(node, top - node.Height / 2);
            elements.Add(node);
        }

        /// <summary>
        /// Generic round-node hit test. Walks the supplied collection for any <see cref="Ellipse"/>
        /// whose name passes the predicate and whose hit area (diameter/2 + fixed zoom-scaled
        /// padding) contains the target point. Shared body for <see cref="HitTestNode"/> and
        /// <see cref="HitTestHandle"/> — they differ only in how they identify a name token.
        /// </summary>
        private static Ellipse HitTestRound(
            System.Collections.Generic.IEnumerable<UIElement> elements,
            System.Windows.Point canvasPoint,
            double zoom,
            System.Func<string, bool> nameMatches)
        {
            // A zoom of zero or below is treated as 1 so the padding division cannot produce
            // infinity or a negative radius.
            if (zoom <= 0) zoom = 1;
            double basePadding = NodeHitPaddingPixels / zoom;

            foreach (var ellipse in elements.OfType<Ellipse>())
            {
                if (string.IsNullOrEmpty(ellipse.Name) || !nameMatches(ellipse.Name)) continue;

                // Canvas.GetLeft returns NaN for an element that was never positioned, and a NaN
                // distance fails the comparison, so such an ellipse is never hit.
                double centerX = Canvas.GetLeft(ellipse) + ellipse.Width / 2.0;
                double centerY = Canvas.GetTop(ellipse) + ellipse.Height / 2.0;
                // The radius is taken from Width alone, so nodes are assumed to be circles.
                // Example: Width 10 at zoom 2 gives padding 3 and a hit radius of 8 canvas units.
                double hitRadius = ellipse.Width / 2.0 + basePadding;
                double deltaX = canvasPoint.X - centerX;
                double deltaY = canvasPoint.Y - centerY;
                // Squared distances avoid a square root, and a point exactly on the edge counts as
                // a hit.
                if ((deltaX * deltaX + deltaY * deltaY) <= hitRadius * hitRadius)
                {
                    return ellipse;
                }
            }
            return null;
        }

        /// <summary>
        /// Only ellipses carry these names, so the BoundingBox rectangle is never returned.
        /// </summary>
        public static Ellipse HitTestNode(System.Collections.Generic.IEnumerable<UIElement> elements, System.Windows.Point canvasPoint, double zoom = 1)
            => HitTestRound(elements, canvasPoint, zoom, name => System.Array.Exists(NodeNames, n => n == name));

        /// <summary>
        /// Performs a hit test for a handle matching a given name prefix.
        /// For example, if your handle names start with "Handle_", you can pass "Handle_" as the prefix.
        /// </summary>
        public static Ellipse HitTestHandle(System.Collections.Generic.IEnumerable<UIElement> elements, System.Windows.Point canvasPoint, double zoom, string namePrefix)
            => HitTestRound(elements, canvasPoint, zoom, name => name.StartsWith(namePrefix, System.StringComparison.Ordinal));

        /// <summary>
        /// Draws (or updates) a filled annulus (ring) between an outer and an inner ellipse.
        /// Uses a geometry "hole" via a combined geometry so fill only appears between the
        /// two ellipses, and the interior of the inner ellipse remains unchanged.
        /// </summary>
        public static void DrawOrUpdateAnnulus(
            ObservableCollection<UIElement> elements,
            double outerCenterX,
            double outerCenterY,
            double outerRadius,
            double innerCenterX,
            double innerCenterY,
            double innerRadius,
            Brush fill)
        {
            // 1) Outer ellipse geometry
            var outerGeo = new EllipseGeometry(
                new System.Windows.Point(outerCenterX, outerCenterY),
                outerRadius,
                outerRadius
            );

            // 2) Inner ellipse geometry
            var innerGeo = new EllipseGeometry(
                new System.Windows.Point(innerCenterX, innerCenterY),
                innerRadius,
                innerRadius
            );

            // 3) Subtract inner from outer => an annulus
            var maskedGeom = new CombinedGeometry(
                GeometryCombineMode.Exclude,
                outerGeo,
                innerGeo
            );

            // 4) Look for an existing path named e.g. "LayerAnnulus". If none exists, create it.
            var existingAnnulus = elements.OfType<Path>().FirstOrDefault(p => p.Name == AnnulusName);

            // Each call replaces the whole geometry. An existing path keeps its place in the
            // Z-order and is not moved back to index 0.
            if (existingAnnulus != null)
            {
                // Update the existing path data
                existingAnnulus.Data = maskedGeom;
                existingAnnulus.Fill = fill;
            }
            else
            {
                // Create a new path with our combined geometry
                var annulusPath = new Path
                {
                    Name = AnnulusName,
                    Data = maskedGeom,
                    Fill = fill,
                    IsHitTestVisible = false // So it never interferes with pointer events
                };

                // Put it at the bottom of the Z-order so the other
                // overlay elements are drawn on top of it.
                elements.Insert(0, annulusPath);
            }
        }

        /// <summary>
        /// Removes the annulus path (if it exists) by Name from the given collection.
        /// </summary>
        public static void RemoveAnnulus(ObservableCollection<UIElement> elements)
        {
            // Only the first path with this name is removed. DrawOrUpdateAnnulus creates one only
            // when none exists.
            var existing = elements.OfType<Path>().FirstOrDefault(p => p.Name == AnnulusName);
            if (existing != null)
            {
                elements.Remove(existing);
            }
        }

        // Remove bounding box and nodes from the elements collection
        public static void RemoveBoundingBoxAndNodes(ObservableCollection<UIElement> elements)
        {
            // These names repeat NodeNames and MoveNodeName as literals, so all three lists must
            // change together. Matching checks the type as well as the name.
            var toRemove = elements
                .Where(e =>
                    (e is Rectangle rect && rect.Name == "BoundingBox") ||
                    (e is Ellipse ellipse && (ellipse.Name == "MoveNode" || ellipse.Name == "TopLeftNode" ||
                                              ellipse.Name == "TopRightNode" || ellipse.Name == "BottomLeftNode" ||
                                              ellipse.Name == "BottomRightNode")))
                .ToList();

            foreach (var element in toRemove)
            {
                elements.Remove(element);
            }
        }
    }
}
