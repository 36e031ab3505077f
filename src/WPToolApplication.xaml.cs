/*
 * Starts the WPF application. Main shows a splash image that closes itself once the app has
 * loaded, then runs the application. InitializeComponent makes WPToolWindow.xaml the first window.
 */
namespace jp.torlatix.app.wp.tool {
    
    
    /// <summary>
    /// WPToolApplication
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class WPToolApplication : global::System.Windows.Application {
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("WPToolWindow.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            var splash = new global::System.Windows.SplashScreen("resources/torlatix256.png");
            splash.Show(true);
            WPToolApplication app = new WPToolApplication();
            // InitializeComponent has to come before Run so that StartupUri is set when the
            // startup window is created.
            app.InitializeComponent();
            app.Run();
        }
    }
}
