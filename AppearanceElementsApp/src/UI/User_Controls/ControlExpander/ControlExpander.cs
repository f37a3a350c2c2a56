/*
 * A content control with a header and three button visibilities, whose generated commands resize
 * the star columns of a parent Grid or open a pop-out window. Minimise and Maximise both find this
 * control's column by scanning the parent Grid's children, then rewrite column widths in place:
 * minimise evens out the star columns, maximise squeezes every other star column to zero. Both do
 * nothing when the parent is not a Grid. Float opens a separate window only when the current data
 * context is a result viewer view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Base.Aspects;
using CommunityToolkit.Mvvm.Input;
using AppearanceElementsApp.UI.User_Controls.DbResultViewer;
using AppearanceElementsApp.UI.Windows.DbResultsViewerPopOutWindow;
using Jalsavo.SeltaVex.Services.Ioc; 

namespace AppearanceElementsApp.UI.User_Controls.ControlExpander
{
    public partial class ControlExpander : ContentControl
    {
        #region Dependency Properties

            /// <summary>
            /// Header binds two-way by default, so a binding with no explicit mode writes edits
            /// back to its source; it starts as an empty string.
            /// </summary>
            public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
                nameof(Header),
                typeof(string),
                typeof(ControlExpander),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            /// <summary>
            /// All three button visibilities default to Collapsed, so each button stays hidden
            /// until the host makes it visible.
            /// </summary>
            public static readonly DependencyProperty CollapseButtonVisibleProperty = DependencyProperty.Register(
                nameof(CollapseButtonVisible),
                typeof(Visibility),
                typeof(ControlExpander),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

            public static readonly DependencyProperty ExpandButtonVisibleProperty = DependencyProperty.Register(
                nameof(ExpandButtonVisible),
                typeof(Visibility),
                typeof(ControlExpander),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

            public static readonly DependencyProperty FloatButtonVisibleProperty = DependencyProperty.Register(
                nameof(FloatButtonVisible), 
                typeof(Visibility),
                typeof(ControlExpander),
                new FrameworkPropertyMetadata(Visibility.Collapsed));
            
            public string Header
            {
                get => (string)GetValue(HeaderProperty);
                set => SetValue(HeaderProperty, value);
            }

            public Visibility CollapseButtonVisible
            {
                get => (Visibility)GetValue(CollapseButtonVisibleProperty);
                set => SetValue(CollapseButtonVisibleProperty, value);
            }
            
            public Visibility ExpandButtonVisible
            {
                get => (Visibility)GetValue(ExpandButtonVisibleProperty);
                set => SetValue(ExpandButtonVisibleProperty, value);
            }
            
            public Visibility FloatButtonVisible
            {
                get => (Visibility)GetValue(FloatButtonVisibleProperty);
                set => SetValue(FloatButtonVisibleProperty, value);
            }
        #endregion
        
        public ControlExpander()
        { }
        
        /// <summary>
        /// RelayCommand generates a WindowMinimiseCommand property that wraps this method. Example:
        /// widths 0*, Auto, 3* with this control in column 0 become 1*, Auto, 1*.
        /// </summary>
        [RelayCommand] 
        [LogCommand] 
        void WindowMinimise()
        {
            var parentPanel = this.Parent as System.Windows.Controls.Grid;
            var neighbours = parentPanel?.Children;
            var columnList = parentPanel?.ColumnDefinitions;
            int selectedIndex  = -1; 
            if (neighbours == null || columnList == null) return; 
            
            //find clicked control positioning
            foreach (var control in neighbours)
            {
                if (object.Equals(control, this)) 
                {
                    // Grid.GetColumn reads the attached column index, which is 0 when it was never
                    // set, so a child with no column set is treated as sitting in the first
                    // column.
                    selectedIndex = System.Windows.Controls.Grid.GetColumn((UIElement)control); 
                }
            }

            if (selectedIndex == -1) return; 
                    
            //reset the clicked column and all star sized columns to equal star widths
            for (int i = 0; i < columnList.Count; i++)
            {
                // The clicked column is reset to 1* even when it was Auto or a fixed pixel width;
                // other columns change only when they are star-sized.
                if (i != selectedIndex)
                {
                    // ReSharper disable once InvertIf
                    if (!columnList.ElementAt(i).Width.GridUnitType.Equals(GridUnitType.Star))
                        continue;
                }
                columnList.ElementAt(i).Width = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Example: three 1* columns with this control in the middle become 0*, 1*, 0*; the clicked
        /// column keeps its own width, so when it is star-sized it takes all the star space.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        void WindowMaximise()
        {
            var parentPanel = this.Parent as System.Windows.Controls.Grid;
            var neighbours = parentPanel?.Children;
            var columnList = parentPanel?.ColumnDefinitions;
            if (neighbours == null || columnList == null) return; 
            int selectedIndex  = -1; 
                    
            //find clicked control positioning
            foreach (var control in neighbours)
            {
                if (object.Equals(control, this)) 
                {
                    selectedIndex = System.Windows.Controls.Grid.GetColumn((UIElement)control); 
                }
            }

            if (selectedIndex == -1) return; 
                    
            //collapse all other star sized columns
            for (int i = 0; i < columnList.Count; i++)
            {
                if (i != selectedIndex)
                {
                    if (columnList.ElementAt(i).Width.GridUnitType.Equals(GridUnitType.Star))
                    {
                        columnList.ElementAt(i).Width = new GridLength(0, GridUnitType.Star);
                    }
                }

            }
        }
        
        /// <summary>
        /// The window gets a view model resolved from the container, not this control's own data
        /// context, and IsActive is set before the window is shown.
        /// </summary>
        [RelayCommand]
        [LogCommand]
        void WindowFloat()
        {
            if (this.DataContext is not DbResultViewerControlViewModel) return;
            
            var  viewPopout = new DbResultsViewerPopOutWindow();
            var viewModel= Ioc.Resolve<DbResultViewerControlViewModel>();
            viewModel.IsActive = true;
            viewPopout.DataContext = viewModel;
            viewPopout.Show();
        }
    }
}
