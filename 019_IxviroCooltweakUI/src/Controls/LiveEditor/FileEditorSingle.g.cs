#pragma warning disable 1591
namespace Ixviro.Cooltweak.UI.Controls.LiveEditor {
    
    
    /// <summary>
    /// FileEditorSingle
    /// </summary>
    public partial class FileEditorSingle : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        internal Ixviro.Cooltweak.UI.Controls.LiveEditor.FileEditorSingle MainContainer;
        
        internal System.Windows.Controls.StackPanel ZoomPanel;
        
        internal System.Windows.Controls.StackPanel ToolbarPanel;
        
        internal System.Windows.Controls.StackPanel DataPanel;
        
        internal Ixviro.Cooltweak.UI.Controls.LiveEditor.MetadataGroupedEditor MetaEditor;
        
        internal System.Windows.Controls.Slider SliderThumbHeight;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Cooltweak;component/controls/liveeditor/fileeditorsingle.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MainContainer = ((Ixviro.Cooltweak.UI.Controls.LiveEditor.FileEditorSingle)(target));
            return;
            case 2:
            this.ZoomPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 3:
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ButtonZoom_PreviewMouseDown);
            return;
            case 4:
            this.ToolbarPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 5:
            this.DataPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 6:
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(this.LnkCloseRightPanel_PreviewMouseUp);
            return;
            case 8:
            ((System.Windows.Controls.ListBox)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ColorPalette_PreviewMouseDown);
            return;
            case 10:
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(this.LnkCloseRightPanel_PreviewMouseUp);
            return;
            case 11:
            this.MetaEditor = ((Ixviro.Cooltweak.UI.Controls.LiveEditor.MetadataGroupedEditor)(target));
            return;
            case 12:
            this.SliderThumbHeight = ((System.Windows.Controls.Slider)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 7:
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.FilePropertyValue_PreviewMouseDown);
            break;
            case 9:
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.GlobalMetaPanelAction_PreviewMouseDown);
            break;
            case 13:
            ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Thumb_MouseEnter);
            ((System.Windows.Controls.Grid)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Thumb_MouseLeave);
            ((System.Windows.Controls.Grid)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Thumb_PreviewMouseDown);
            break;
            case 14:
            ((System.Windows.Controls.Border)(target)).PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.IconModified_PreviewMouseLeftButtonDown);
            break;
            case 15:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonThumbProperties_Click);
            break;
            case 16:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonThumbMeta_Click);
            break;
            }
        }
    }
}

#pragma warning restore 1591
