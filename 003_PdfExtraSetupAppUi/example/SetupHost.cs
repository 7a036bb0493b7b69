using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xeam.Base.UI;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Utilities;

[assembly: BootstrapperApplication(typeof(SetupHostExample.SetupHost))]

namespace SetupHostExample
{
    /// <summary>
    /// The installer host's part: loads the PDF Extra setup plug-in through MEF, joins its window
    /// and pages to a MainWindowViewModel and runs them, under Burn or on its own.
    /// </summary>
    public class SetupHost : BootstrapperApplication
    {
        private const string PluginAssembly = "PdfExtraSetupApp.Ui.dll";
        private const string PluginStrings = "pack://application:,,,/PdfExtraSetupApp.Ui;component/Resources/Strings.xaml";

        /// <summary>
        /// Without Burn: runs the setup with no engine, so the pages show the Install sequence.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new SetupHost().Run();
        }

        /// <summary>
        /// Called by Burn when it loads the host; also the body of Main.
        /// </summary>
        protected override void Run()
        {
            var app = new Application();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(PluginStrings) });

            string folder = Path.GetDirectoryName(typeof(SetupHost).Assembly.Location);
            var container = new CompositionContainer(new AssemblyCatalog(Path.Combine(folder, PluginAssembly)));
            IBootstrapperMainWindow mainWindow = container.GetExportedValue<IBootstrapperMainWindow>();

            var logger = new Logger(Path.Combine(Path.GetTempPath(), "SetupHostExample.log"));
            var model = new BootstrapperModel(logger);
            var sequences = model.Configuration.UI.PageSequences;
            sequences["Install"] = new[] { "InstallWelcome", "FeatureSelection", "PathSelection", "Options", "RunningDocuments", "Progress", "Finish" };
            sequences["Maintenance"] = new[] { "MaintenanceWelcome", "SystemValidation", "RunningDocuments", "Progress", "Finish" };
            sequences["Layout"] = new[] { "LayoutWelcome", "Progress", "Finish" };
            sequences["NewerVersion"] = new[] { "NewerVersionInstalled", "Finish" };

            mainWindow.ThemeBase = ThemeBase.Light;
            mainWindow.Theme = Theme.Default;
            var mainViewModel = new MainWindowViewModel(this, mainWindow.Window, model);
            if (Engine == null)
            {
                // A bundle sets the install folder; without one the host proposes it.
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                mainViewModel.WriteVariableToBundle(InstallWelcomePageViewModel.InstallFolderVariable, Path.Combine(programFiles, "PDF Extra"), false);
            }

            // The window wires itself to the engine, analytics and language when it gets its model.
            // The pages are initialized when detection is done, before each is first shown.
            mainWindow.Window.DataContext = mainViewModel;
            foreach (IBootstrapperPage page in container.GetExportedValues<IBootstrapperPage>())
            {
                mainViewModel.PageStateMachine.Register(page);
            }

            if (Engine == null)
            {
                mainViewModel.Start();
            }
            else
            {
                // MainWindowViewModel starts the pages when detection completes.
                Engine.Detect();
            }

            // Without UI (Display None or Embedded) no window is shown; the dispatcher runs until the
            // engine's ApplyComplete ends it.
            if (Engine != null && (Command.Display == Display.None || Command.Display == Display.Embedded))
            {
                app.Run();
            }
            else
            {
                app.Run(mainWindow.Window);
            }

            // A window closed during an apply leaves the engine to finish (or roll back) first.
            mainViewModel.WaitForApplyComplete();
            Engine?.Quit(mainViewModel.StatusInfo.FinalResult.ErrorCode);
        }
    }
}
