/*
 * Starts the application. It logs environment details, pins the culture, and hands control to a
 * single-instance runner. The first instance builds a MEF container and runs the App. A later
 * instance only forwards its arguments to the first. Dependent assemblies are found by simple name
 * among loaded assemblies, or else read from resources embedded in this assembly. Parts in
 * "Features" namespaces are filtered out unless the next namespace segment is listed in
 * ActiveFeatures.
 */
namespace SoftwareRepairTool.Public
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using SoftwareRepairTool.AppStateManagement.SingleInstance;
    using SoftwareRepairTool.Composition;
    using SoftwareRepairTool.Diagnostics;
    using SoftwareRepairTool.SystemInteractor.Helpers;
    using SoftwareRepairTool.UIEngine;
    using SoftwareRepairTool.Utils;
    using Type = System.Type;

    public static class Startup
    {
        private const string ApplicationName = "Software Repair Tool";
        private const string ApplicationGuid = "770F1384-6571-48FB-8C2C-A0897061A8E7";
        /// <summary>
        /// Empty, so NamespaceCatalogPredicate rejects every part under a Features namespace that
        /// has a following segment.
        /// </summary>
        private static string[] ActiveFeatures = new string[0];
        internal static string[] Arguments { get; private set; }

        /// <summary>
        /// A static constructor runs before Main. The resolve handler is therefore in place before
        /// Main touches types from assemblies that exist only as embedded resources.
        /// </summary>
        static Startup()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            using (var eventListener = new SoftwareRepairToolEventListener())
            {
                // Removed again in the finally block of RunInternal.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
                try
                {
                    MainEventSource.Log.ApplicationStart(Process.GetCurrentProcess().Id);
                    MainEventSource.Log.AppStartupFeatures(string.Join(", ", ActiveFeatures));
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                    MainEventSource.Log.WriteApplicationInfo(fileVersionInfo.ProductName, fileVersionInfo.ProductVersion);
                    MainEventSource.Log.WriteCommandLine(SecureDataUtils.MaskClientData(Environment.CommandLine));
                    MainEventSource.Log.WriteTimeZone(TimeZoneInfo.Local.BaseUtcOffset.ToString());
                    MainEventSource.Log.WriteOsVersion(string.Format("{0} {1}", Environment.OSVersion, Environment.Is64BitOperatingSystem ? "x64" : "x32"));
                    var defaultLocale = "en-US";
                    var culture = CultureInfo.GetCultureInfo(defaultLocale);
                    MainEventSource.Log.ChangeCurrentCulture(defaultLocale);
                    // en-US becomes the default culture for threads in this app domain, whatever
                    // the machine locale is.
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;

                    // RunInternal is passed as the callback that builds and runs the App. The
                    // second callback only forwards args through SendNewReceivedArguments.
                    SingleInstanceApplication.Current.Run(ApplicationGuid, () => RunInternal(args), () => OnSingleInstanceApplicationAlreadyRunning(args), CancellationToken.None);
                }
                finally
                {
                    MainEventSource.Log.ApplicationClose(Process.GetCurrentProcess().Id);
                }
            }
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var currentType = typeof(Startup);
            var name = new AssemblyName(args.Name);
            // An assembly that is already loaded wins when its simple name matches. Version and
            // culture in the request are ignored.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == name.Name);
            if (assembly != null)
            {
                return assembly;
            }

            // For a request named "SoftwareRepairTool.UIEngine", this looks for
            // "SoftwareRepairTool.Public.Resources.SoftwareRepairTool.UIEngine.dll".
            var resourceName = string.Format("{0}.Resources.{1}.dll", currentType.Namespace, name.Name);
            var assemblyStream = currentType.Assembly.GetManifestResourceStream(resourceName);
            if (assemblyStream == null)
            {
                // Returning null lets normal resolution fail for names that have no embedded copy.
                return null;
            }

            using (assemblyStream)
            {
                var rawAssembly = new byte[assemblyStream.Length];
                assemblyStream.Read(rawAssembly, 0, rawAssembly.Length);
                return Assembly.Load(rawAssembly);
            }
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            MainEventSource.Log.UnhandledException(SecureDataUtils.MaskClientData(eventArgs.ExceptionObject.ToString()));
        }

        /// <summary>
        /// Arguments is set here, before composition, so parts built by the container can read it.
        /// </summary>
        private static void RunInternal(string[] args)
        {
            Arguments = args;

            try
            {
                var container = InitializeCompositionContainer();
                var app = container.GetExportedValue<App>();

                app.AppUiStateController.Title = ApplicationName;
                // The App receives the container that created it.
                app.CompositionContainer = container;

                WriteDeviceInfoToLog(container.GetExportedValue<ISystemDataReader>());

                // Only after this point can later instances' arguments bring this window forward.
                // RunningApplication is assigned right after.
                SingleInstanceApplication.Current.NewAppArgumentsReceived += OnNewAppArgumentsReceived;
                RunningApplication = app;

                app.InitializeComponent();
                // Blocks until the App exits. Only then does the finally block detach the domain
                // handlers.
                app.Run();
            }
            catch (CompositionException compositionException)
            {
                // Composition failures are logged and swallowed, so the process ends without
                // rethrowing. Other exceptions are logged and rethrown.
                var builder = new StringBuilder();
                WriteError(builder, compositionException);

                var error = builder.ToString();

                Debug.WriteLine("********* START COMPOSITION ERRORS *********");
                Debug.WriteLine(error);
                Debug.WriteLine("********* END COMPOSITION ERRORS ***********");
                MainEventSource.Log.UnexpectedErrorOccurred("Composition error in RunInternal", error);
            }
            catch (Exception exception)
            {
                MainEventSource.Log.UnexpectedErrorOccurred("Unexpected error in RunInternal", exception.ToString());
                throw;
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainOnAssemblyResolve;
            }
        }

        /// <summary>
        /// Recurses through RootCauses before appending the exception itself. Innermost causes are
        /// therefore written first and the outer CompositionException last.
        /// </summary>
        private static void WriteError(StringBuilder stringBuilder, Exception exception)
        {
            var compositionException = exception as CompositionException;
            if (compositionException != null)
            {
                foreach (var innerException in compositionException.RootCauses)
                {
                    WriteError(stringBuilder, innerException);
                }
            }

            stringBuilder.AppendLine(exception.ToString());
        }

        private static CompositionContainer InitializeCompositionContainer()
        {
            var publicAssembly = typeof(Startup).Assembly;
            var aggregateCatalog = new AggregateCatalog();
            // Parts from this assembly go through the same Features namespace filter as those from
            // the loaded assemblies.
            aggregateCatalog.Catalogs.Add(new NamespaceCatalog(new AssemblyCatalog(publicAssembly), NamespaceCatalogPredicate));
            var assemblyNames = ReadSoftwareRepairToolAssemblyNamesFromResource(publicAssembly);
            foreach (var assemblyName in assemblyNames)
            {
                // Assembly.Load can raise AssemblyResolve, which loads the assembly from its
                // embedded resource when no file copy is found.
                aggregateCatalog.Catalogs.Add(new NamespaceCatalog(new AssemblyCatalog(Assembly.Load(assemblyName)), NamespaceCatalogPredicate));
            }

            // DisableSilentRejection makes a part with unsatisfied imports throw, rather than
            // being left out quietly.
            return new CompositionContainer(aggregateCatalog, CompositionOptions.DisableSilentRejection | CompositionOptions.ExportCompositionService);
        }

        private static void WriteDeviceInfoToLog(ISystemDataReader systemDataReader)
        {
            // Each text value that is missing falls back to a placeholder so the log entry is
            // always complete.
            var serialNumber = systemDataReader.ReadDeviceSerialNumber() ?? "unknown serial number";
            var modelName = systemDataReader.ReadDeviceModelName() ?? "unknown model";
            var osname = systemDataReader.ReadOperatingSystemName() ?? "unknown type";
            var manufacturer = systemDataReader.ReadDeviceManufacturerName() ?? "unknown manufacturer";
            var type = systemDataReader.ReadDeviceType().ToString();
            MainEventSource.Log.WriteMachineInfo(manufacturer, modelName, osname, serialNumber, type);
        }

        private static void OnNewAppArgumentsReceived(object sender, string[] arguments)
        {
            BringCurrentAppToForeground();
        }

        private static App RunningApplication;

        private static void BringCurrentAppToForeground()
        {
            var currentProcess = Process.GetCurrentProcess();
            MainEventSource.Log.ApplicationAlreadyRunning(currentProcess.Id);

            // Stays null until RunInternal has built the App, so arguments that arrive earlier are
            // only logged.
            if (RunningApplication != null)
            {
                RunningApplication.BringOnTop(false);
            }
        }

        private static void OnSingleInstanceApplicationAlreadyRunning(string[] newReceivedArguments)
        {
            SingleInstanceApplication.Current.SendNewReceivedArguments(newReceivedArguments);
        }

        private static IEnumerable<AssemblyName> ReadSoftwareRepairToolAssemblyNamesFromResource(Assembly currentAssembly)
        {
            if (currentAssembly == null)
            {
                throw new ArgumentNullException("currentAssembly");
            }

            // Resource names that do not match the DLL pattern map to null and are dropped.
            return currentAssembly.GetManifestResourceNames()
                .Select(ReadAssemblyNameFromEmbededResource)
                .Where(name => name != null);
        }

        private static AssemblyName ReadAssemblyNameFromEmbededResource(string resourceName)
        {
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }

            // The pattern is not anchored.
            // "SoftwareRepairTool.Public.Resources.SoftwareRepairTool.Diagnostics.dll" yields
            // "SoftwareRepairTool.Diagnostics", and a resource such as "…Resources.Other.dll"
            // yields null.
            var regex = new Regex(@"Resources\.(?<AssemblyName>SoftwareRepairTool(?:\.[^\.]+)*)\.dll");
            Match match = regex.Match(resourceName);
            return match.Success ? new AssemblyName(match.Groups["AssemblyName"].Value) : null;
        }

        private static bool NamespaceCatalogPredicate(string partNamespace)
        {
            if (partNamespace == null)
            {
                return true;
            }

            // Only the first "Features" segment counts. "X.Features.Beta.Y" gives index 1 and
            // checks "Beta" against ActiveFeatures. "X.Features" passes because Features is the
            // last segment. A namespace without Features always passes.
            var array = partNamespace.Split(new[] { Type.Delimiter });
            var index = Array.IndexOf(array, "Features");
            return (index < 0)
                   || (index == array.Length - 1)
                   || (ActiveFeatures.Contains(array[index + 1]));
        }
    }
}
