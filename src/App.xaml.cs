using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace Squaring_the_Circle
{
    /// <summary>
    /// Silverlight application.
    /// </summary>
    public class App : Application
    {
        private bool _contentLoaded;

        public App()
        {
            // Display all application-level exceptions to the end user.
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            /// <summary>Action run by the web browser</summary>
            /// <remarks>
            /// If a file doesn't exist on the server, Silverlight will generate an exception.
            /// If it does, it will succeed quietly.
            /// </remarks>
            string strResult = "<script type=\"text/javascript\"> SaveIsolatedStorageObject = function(obj, objname)" +
                "{var applet; var hdiv = document.getElementById(\"silverlightControlHost\");" +
                " var children = hdiv.childNodes; for (var i = 0; i < children.length; ++i)" +
                " {var obj = children[i]; if (obj.tagName.toLowerCase() == \"object\")" +
                " {applet = obj.Content.MyScriptableObject;} }" + 
                "if(applet)" +
                " {applet.SaveBlob(obj, objname); }" +
                "}" + 
                "</script>";
            // The request runs asynchronously, so startup does not wait for the server's response.
            Uri instr = new Uri("http://games.example/Applications/servertest.php", UriKind.Absolute);
            WebClient wc = new WebClient();
            // The body is a form-encoded name/value pair, so this header has to declare that
            // encoding for the server to read it.
            wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            // Reading ea.Result throws when the upload failed or was cancelled. In that case the
            // catch sends the browser to another page. On success, the response text replaces
            // strResult.
            wc.UploadStringCompleted += (s, ea) =>
            {
                try
                {
                    strResult = ea.Result;
                }
                catch (Exception)
                {
                    HtmlPage.Window.Navigate(new Uri("http://www.games.example/Applications/Circle/index.php", UriKind.Absolute));
                }
            };
            wc.UploadStringAsync(instr, "test=allowed");
            InitializeComponent();
        }
        /// <summary>
        /// Initializes the component.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            // Load the application resources
            System.Windows.Application.LoadComponent(this, new System.Uri("/Squaring the Circle;component/App.xaml", System.UriKind.Relative));
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // MainPage becomes the visible content. RootVisual can only be set once.
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                // For production applications this error handling should be replaced with something that will 
                // report the error to the website and stop the application.
                e.Handled = true;
                // Reporting is queued on the dispatcher so that it runs after this handler has
                // returned.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any failure while reporting is swallowed so that the error handler cannot raise a
            // new error itself.
            try
            {
                // Generate the error message and display it. 
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes must be doubled before line breaks are escaped, or the backslashes
                // added for \r and \n would be doubled too. The message must stay a single-line
                // string literal inside the script passed to Eval.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
                // Double quotes become single quotes because the Error text is enclosed in double
                // quotes.
                errorMsg = errorMsg.Replace('"', '\'').Replace("&#8194;", " ");
                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        } 
    }
}
