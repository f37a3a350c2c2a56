namespace AppearanceElementsApp.UI.User_Controls.ImageUserInteraction {
    
    
    /// <summary>
    /// ImageUserInteraction
    /// </summary>
    public partial class ImageUserInteraction : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 54 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
        internal System.Windows.Controls.Image ImgMainDisplay;
        
        #line default
        #line hidden
        
        
        #line 87 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
        internal System.Windows.Controls.Image PART_Image;
        
        #line default
        #line hidden
        
        
        #line 97 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
        internal System.Windows.Controls.ContentControl PART_Object;
        
        #line default
        #line hidden
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.17.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/AppearanceElementsApp;V2.1.7.0;component/ui/user%20controls/imageuserintera" +
                    "ction/imageuserinteraction.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.17.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1811:AvoidUncalledPrivateCode", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 6 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            ((AppearanceElementsApp.UI.User_Controls.ImageUserInteraction.ImageUserInteraction)(target)).Loaded += new System.Windows.RoutedEventHandler(this.ImageUserInteraction_OnLoaded);
            
            #line default
            #line hidden
            break;
            case 2:
            this.ImgMainDisplay = ((System.Windows.Controls.Image)(target));
            
            #line 55 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            this.ImgMainDisplay.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ImgMainDisplayMouseDown);
            
            #line default
            #line hidden
            
            #line 56 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            this.ImgMainDisplay.MouseMove += new System.Windows.Input.MouseEventHandler(this.ImgMainDisplay_OnMouseMove);
            
            #line default
            #line hidden
            break;
            case 3:
            
            #line 82 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            ((System.Windows.Controls.ItemsControl)(target)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.PointCanvas_OnSizeChanged);
            
            #line default
            #line hidden
            break;
            case 4:
            
            #line 105 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnResetImageClick);
            
            #line default
            #line hidden
            break;
            case 5:
            this.PART_Image = ((System.Windows.Controls.Image)(target));
            break;
            case 6:
            this.PART_Object = ((System.Windows.Controls.ContentControl)(target));
            break;
            case 7:
            
            #line 130 "..\..\..\..\..\..\..\UI\User Controls\ImageUserInteraction\ImageUserInteraction.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnResetImageClick);
            
            #line default
            #line hidden
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}
