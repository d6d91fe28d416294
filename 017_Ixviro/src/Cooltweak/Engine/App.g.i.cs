using Ixviro.Cooltweak.Engine;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;


namespace Ixviro.Cooltweak.Engine {
    /// <summary>
    /// App
    /// </summary>
    public sealed partial class App : Ixviro.Cooltweak.Common.ApplicationBase {

        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.AppStartup);
            this.Exit += new System.Windows.ExitEventHandler(this.AppExit);
            System.Uri resourceLocater = new System.Uri("/Ixviro.Cooltweak.Engine;component/app.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            Ixviro.Cooltweak.Engine.App app = new Ixviro.Cooltweak.Engine.App();
            app.InitializeComponent();
            app.StartApplication();
        }
    }
}
