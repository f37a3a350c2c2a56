using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.UI.Resources.Shared;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.User_Controls.ImageUserInteraction
{
    /// <summary>
    /// ImageUserInteraction
    /// </summary>
    [INotifyPropertyChanged]
    public partial class ImageUserInteraction
    {
        /// <summary>
        /// Identifies the <see cref="DisplayedImage"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty DisplayedImageProperty = DependencyProperty.Register("DisplayedImage", 
            typeof(ImageSource), typeof(ImageUserInteraction), null);
        
        /// <summary>
        /// Gets or Sets the image to display on the image display user control
        /// </summary> 
        public ImageSource DisplayedImage
        {
            get { return (ImageSource)GetValue(DisplayedImageProperty); }
            set { SetValue(DisplayedImageProperty, value); }
        }

        /// <summary>
        /// The preview is a fixed 200 × 200 Bgr24 bitmap. Pixels copied into it display as intended
        /// only when the displayed image uses the same layout.
        /// </summary>
        private ImageSource _zoomPreviewImage = 
            new WriteableBitmap(200, 200, 92, 92, PixelFormats.Bgr24, null);

        /// <summary>
        /// Gets or sets the image being displayed in the magnifying point control above the cursor if it
        /// over the image display user control
        /// </summary>
        public ImageSource ZoomPreviewImage
        {
            get => _zoomPreviewImage;
            set
            {
                _zoomPreviewImage = value;
                OnPropertyChanged();
            }
        }

        
        /// <summary>
        /// Identifies the <see cref="PointShapeType"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty PointShapeTypeProperty =
            DependencyProperty.Register("PointShapeType", typeof(PointShape), typeof(ImageUserInteraction),
                new FrameworkPropertyMetadata(PointShape.Ellipse, OnPointShapeTypeChanged));
        
        private static void OnPointShapeTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageUserInteraction)d).OnPointShapeTypeChanged((PointShape)e.NewValue);
        }

        /// <summary>
        /// Changing the shape restyles every placed point, not just the next one placed.
        /// </summary>
        private void OnPointShapeTypeChanged(PointShape newValue)
        {
            if (MouseInputPointHistory != null)
                foreach (var mip in MouseInputPointHistory)
                {
                    mip.ShapeType= newValue;
                }
        }
        /// <summary>
        /// Gets or sets the point shape for the to be placed point
        /// </summary>
        public PointShape PointShapeType
        {
            get { return (PointShape)GetValue(PointShapeTypeProperty); }
            set { SetValue(PointShapeTypeProperty, value); }
        }
        
        /// <summary>
        /// Identifies the <see cref="UsePredefined"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty UsePredefinedProperty = DependencyProperty.Register("UsePredefined",
            typeof(bool), typeof(ImageUserInteraction), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Gets or sets a boolean value if the <see cref="PointShapeType"/> is going to be
        /// using the predefined list of values (Corners: Top Left, Top Right, Bottom Left, Bottom Right)
        /// </summary>
        public bool UsePredefined
        {
            get { return (bool)GetValue(UsePredefinedProperty); }
            set { SetValue(UsePredefinedProperty, value); }
        }
        
        /// <summary>
        /// Identifies the <see cref="EnableDebug"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty EnableDebugProperty = DependencyProperty.Register("EnableDebug",
            typeof(bool), typeof(ImageUserInteraction), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Gets or sets a boolean value if the shape placed (or to be placed) will be able to display debug
        /// messages when the mouse is over it
        /// </summary>
        public bool EnableDebug
        {
            get { return (bool)GetValue(EnableDebugProperty); }
            set { SetValue(EnableDebugProperty, value); }
        }
        
        /// <summary>
        /// Identifies the <see cref="DisableInput"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty DisableInputProperty = DependencyProperty.Register("DisableInput",
            typeof(bool), typeof(ImageUserInteraction), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Gets or sets a boolean value if the image display user control can utilize the mouse input commands
        /// such as the mouse preview displaying over the image display user control, displaying a point to be
        /// placed above the mouse cursor, and placing down points
        /// </summary>
        public bool DisableInput
        {
            get { return (bool)GetValue(DisableInputProperty); }
            set { SetValue(DisableInputProperty, value); }
        }
        
        /// <summary>
        /// Identifies the <see cref="MaxHistoryCount"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty MaxHistoryCountProperty = DependencyProperty.Register("MaxHistoryCount",
            typeof(int), typeof(ImageUserInteraction), new FrameworkPropertyMetadata(1));
        
        /// <summary>
        /// Gets or sets the maximum amount of placed shapes can be placed on the image display user control
        /// When the maximum amount has been reached, the last shape in the history will be removed, and the latest
        /// shape being placed will be inserted at the start of the history
        /// </summary>
        public int MaxHistoryCount
        {
            get { return (int)GetValue(MaxHistoryCountProperty); }
            set { SetValue(MaxHistoryCountProperty, value); }
        }
        
        /// <summary>
        /// Identifies the <see cref="MouseInputPointHistory"/> Dependency Property
        /// </summary>
        public static readonly DependencyProperty MouseInputPointHistoryProperty = DependencyProperty.Register("MouseInputPointHistory",
            typeof(ObservableCollection<MouseInputPoint>), typeof(ImageUserInteraction), 
            new FrameworkPropertyMetadata(new ObservableCollection<MouseInputPoint>()));
        
        /// <summary>
        /// Gets or sets the history of placed shapes
        /// </summary>
        public ObservableCollection<MouseInputPoint> MouseInputPointHistory
        {
            get { return (ObservableCollection<MouseInputPoint>)GetValue(MouseInputPointHistoryProperty); }
            set { SetValue(MouseInputPointHistoryProperty, value); }
        }

        private int _currentPointIndex;

        /// <summary>
        /// Gets or sets the current index of the <see cref="MouseInputPointHistory"/>
        /// </summary>
        public int CurrentPointIndex
        {
            get => _currentPointIndex;
            set
            {
                _currentPointIndex = value;
                OnPropertyChanged();
            }
        }
        
        private MouseInputPoint _mouseLocationShape = new();
        
        /// <summary>
        /// Gets or sets a <see cref="MouseInputPoint"/>, this is used to display a preview of
        /// the next point to be placed on the image when the image display user control
        /// is utilizing the mouse input commands, and when <see cref="DisableInput"/> is set to false
        /// </summary>
        public MouseInputPoint MouseLocationShape
        {
            get => _mouseLocationShape;
            set
            {
                _mouseLocationShape = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageUserInteraction"/> class.
        /// </summary>
        public ImageUserInteraction()
        {
            InitializeComponent();
            // The metadata default is a single collection shared by every instance. Each control
            // therefore gets its own collection here.
            SetValue(MouseInputPointHistoryProperty, new ObservableCollection<MouseInputPoint>());
            MouseInputPointHistory?.Clear();
        }

        private void ImageUserInteraction_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without predefined points, leftover points are cleared and the handler stops there.
            if (!UsePredefined)
            {
                if (MouseInputPointHistory is { Count: >0 })
                {
                    MouseInputPointHistory.Clear();
                    return;
                }
            }

            if (MouseInputPointHistory == null) return;
            {
                foreach (var mip in MouseInputPointHistory)
                {
                    if (EnableDebug) mip.DebugEnabled = true;
                    // Screen coordinates are rebuilt from image coordinates, so the points fit the
                    // image's current layout size.
                    if (ImgMainDisplay.Source != null && mip.ScreenSpaceCoord != GetScreenSpaceFromImageSpace(mip.ImageSpaceCoord, ImgMainDisplay))
                        mip.ScreenSpaceCoord = GetScreenSpaceFromImageSpace(mip.ImageSpaceCoord, ImgMainDisplay);
                }
            }
        }

        private void ImgMainDisplay_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!UsePredefined)
            {
                MouseLocationShape.ShapeType = PointShapeType;
                MouseLocationShape.DebugEnabled = EnableDebug;
            }
            else
            {
                // In predefined mode, the preview is not updated when there are no points or
                // CurrentPointIndex is out of range.
                if (MouseInputPointHistory is { Count: 0 }) return;
                if (MouseInputPointHistory != null && (CurrentPointIndex < 0 || CurrentPointIndex >= MouseInputPointHistory.Count)) return;
                
                if (MouseInputPointHistory != null)
                {
                    MouseLocationShape.ShapeType = MouseInputPointHistory[CurrentPointIndex].ShapeType;
                    MouseLocationShape.MousePointerOffset = MouseInputPointHistory[CurrentPointIndex].MousePointerOffset;
                    MouseLocationShape.DebugEnabled = MouseInputPointHistory[CurrentPointIndex].DebugEnabled;
                    MouseLocationShape.Rotation = MouseInputPointHistory[CurrentPointIndex].Rotation;
                    MouseLocationShape.ShapeBrushColor = MouseInputPointHistory[CurrentPointIndex].ShapeBrushColor;
                }
            }

            var mousePointImageSpace = e.GetPosition(ImgMainDisplay);
            
            MouseLocationShape.ScreenSpaceCoord = mousePointImageSpace;
            // The screen position is scaled to pixels. For example, a mouse X of 100 on a 400-wide
            // display of a 2000-pixel image gives 500.
            MouseLocationShape.ImageSpaceCoord = new Point()
            {
                X = (mousePointImageSpace.X / ((Image)sender).ActualWidth) * ((BitmapSource)((Image)sender).Source).PixelWidth,
                Y = (mousePointImageSpace.Y / ((Image)sender).ActualHeight) * ((BitmapSource)((Image)sender).Source).PixelHeight
            };
            MouseLocationShape.IsPlaced = true;

            // The image-space position above comes from the sender's source. The zoom preview
            // needs DisplayedImage.
            if (DisplayedImage == null)
                return;
            
            // The copy window starts half the preview size (100 px) before the cursor.
            var roiStartPoint = new Point()
            {
                X = (int)(MouseLocationShape.ImageSpaceCoord.X - ((WriteableBitmap)ZoomPreviewImage).PixelWidth/2f),
                Y = (int)(MouseLocationShape.ImageSpaceCoord.Y - ((WriteableBitmap)ZoomPreviewImage).PixelHeight/2f)
            };
            
            // For example, on a 1000-pixel-wide image a cursor at 950 gives 850, which is clamped
            // to 1000 − 200 = 800.
            if (roiStartPoint.X >= ((WriteableBitmap)DisplayedImage).PixelWidth - ((WriteableBitmap)ZoomPreviewImage).PixelWidth)
                roiStartPoint.X = ((WriteableBitmap)DisplayedImage).PixelWidth - ((WriteableBitmap)ZoomPreviewImage).PixelWidth;
            if (roiStartPoint.Y >= ((WriteableBitmap)DisplayedImage).PixelHeight - ((WriteableBitmap)ZoomPreviewImage).PixelHeight)
                roiStartPoint.Y = ((WriteableBitmap)DisplayedImage).PixelHeight - ((WriteableBitmap)ZoomPreviewImage).PixelHeight;
            
            // The upper clamps run first, so an image smaller than the preview still starts at 0.
            // The copy writes straight into the back buffer, and the dirty rect that follows makes
            // WPF redraw it.
            if (roiStartPoint.X < 0) roiStartPoint.X = 0;
            if (roiStartPoint.Y < 0) roiStartPoint.Y = 0;
            
            ((WriteableBitmap)DisplayedImage).CopyPixels(
                new Int32Rect((int)roiStartPoint.X, (int)roiStartPoint.Y, Math.Min(((WriteableBitmap)ZoomPreviewImage).PixelWidth, ((WriteableBitmap)DisplayedImage).PixelWidth), Math.Min(((WriteableBitmap)ZoomPreviewImage).PixelHeight, ((WriteableBitmap)DisplayedImage).PixelHeight)), 
                ((WriteableBitmap)ZoomPreviewImage).BackBuffer, 
                ((WriteableBitmap)ZoomPreviewImage).PixelHeight * ((WriteableBitmap)ZoomPreviewImage).BackBufferStride, 
                ((WriteableBitmap)ZoomPreviewImage).BackBufferStride);
                
            ((WriteableBitmap)ZoomPreviewImage).Lock();
            ((WriteableBitmap)ZoomPreviewImage).AddDirtyRect(new Int32Rect(0, 0, ((WriteableBitmap)ZoomPreviewImage).PixelWidth, ((WriteableBitmap)ZoomPreviewImage).PixelHeight));
            ((WriteableBitmap)ZoomPreviewImage).Unlock();
        }
        
        private void ImgMainDisplayMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left click without the left Ctrl key held places a point.
            if (!(e.LeftButton == MouseButtonState.Pressed) || Keyboard.IsKeyDown(Key.LeftCtrl)) return;
            
            var imgDisplay = (Image)sender;
            var mousePointImageSpace = Mouse.GetPosition(sender as Image);

            if (UsePredefined)
            {
                // In predefined mode, clicks overwrite the fixed points in turn rather than adding
                // new ones.
                var selectedPoint = MouseInputPointHistory?[CurrentPointIndex];
                if (selectedPoint != null)
                {
                    selectedPoint.ScreenSpaceCoord =
                        new Point(mousePointImageSpace.X, mousePointImageSpace.Y);
                    selectedPoint.ImageSpaceCoord = new Point()
                    {
                        X = (mousePointImageSpace.X / imgDisplay.ActualWidth) * ((BitmapSource)imgDisplay.Source).PixelWidth,
                        Y = (mousePointImageSpace.Y / imgDisplay.ActualHeight) * ((BitmapSource)imgDisplay.Source).PixelHeight
                    };
                    selectedPoint.DebugEnabled = EnableDebug;
                    selectedPoint.IsPlaced = true;
                }
                
                // The index wraps to 0 after the last point, so the next click starts again with
                // the first point.
                CurrentPointIndex++;
                if (MouseInputPointHistory != null && CurrentPointIndex >= MouseInputPointHistory.Count) 
                    CurrentPointIndex = 0;
                
                return;
            }
            
            var placedPoint = new MouseInputPoint()
            {
                ScreenSpaceCoord = new Point(mousePointImageSpace.X, mousePointImageSpace.Y),
                ImageSpaceCoord = new Point()
                {
                    X = (mousePointImageSpace.X / imgDisplay.ActualWidth) * ((BitmapSource)imgDisplay.Source).PixelWidth,
                    Y = (mousePointImageSpace.Y / imgDisplay.ActualHeight) * ((BitmapSource)imgDisplay.Source).PixelHeight
                },
                ShapeType = PointShapeType,
                DebugEnabled = EnableDebug,
                IsPlaced = true
            };

            // At capacity, the oldest point (the last one) is dropped. The newest point is always
            // at index 0. With the default limit of 1, each click replaces the only point.
            if (MouseInputPointHistory != null && MouseInputPointHistory.Count >= MaxHistoryCount)
            {
                MouseInputPointHistory.Remove(MouseInputPointHistory.Last());
                MouseInputPointHistory.Insert(0, placedPoint);
                return;
            }

            MouseInputPointHistory?.Insert(0, placedPoint);
        }

        private void BtnResetImageClick(object sender, RoutedEventArgs e)
        {
            var foundParentGrid = ((Button)sender).FindParentOfType<Grid>();
            // Only the first ZoomBorderControl in the parent grid is reset.
            var foundControls = foundParentGrid.FindVisualChildren<ZoomBorderControl>().ToList();
            if (foundControls.Count > 0)
                foundControls.First().Reset();
        }
        
        /// <summary>
        /// Rescales the ScreenSpaceCoord of all of <see cref="MouseInputPointHistory"/> when PointCanvas
        /// is resized
        /// </summary>
        private void PointCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var oldCanvasSize = e.PreviousSize;
            var newCanvasSize = e.NewSize;

            // A previous size of zero, as on the first layout, gives an infinite ratio, and those
            // changes are skipped.
            double canvasHeightChangeRatio = newCanvasSize.Height / oldCanvasSize.Height;
            double canvasWidthChangeRatio = newCanvasSize.Width / oldCanvasSize.Width;

            if (double.IsPositiveInfinity(canvasWidthChangeRatio) ||
                double.IsPositiveInfinity(canvasHeightChangeRatio))
                return;

            if (MouseInputPointHistory == null) return;
            {
                foreach (var pointData in MouseInputPointHistory)
                {
                    pointData.ScreenSpaceCoord = new Point()
                    {
                        X = pointData.ScreenSpaceCoord.X * canvasWidthChangeRatio,
                        Y = pointData.ScreenSpaceCoord.Y * canvasHeightChangeRatio
                    };
                }
            }
        }

        /// <summary>
        /// This is the inverse of the pixel mapping used on mouse input. For example, pixel 500 of
        /// 2000 on a 400-wide display maps to 100.
        /// </summary>
        private static Point GetScreenSpaceFromImageSpace(Point imageSpacePoint, Image image)
        {
            return new Point()
            {
                X = (imageSpacePoint.X / ((BitmapSource)image.Source).PixelWidth) * image.ActualWidth,
                Y = (imageSpacePoint.Y / ((BitmapSource)image.Source).PixelHeight) * image.ActualHeight
            };
        }
    }
}
