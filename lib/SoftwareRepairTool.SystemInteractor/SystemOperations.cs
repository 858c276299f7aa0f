/*
 * Supplies every repair step as a MEF export keyed by contract name. Check turns a yes/no test
 * into Succeeded or Failed. Command runs a program through SystemCommand and succeeds only on exit
 * code 0. The restart step returns Restarting. Each getter builds a new operation, and the three
 * stage getters return stages with no sub-operations until AddSubOperation is called.
 */
namespace SoftwareRepairTool.SystemInteractor
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using SoftwareRepairTool.SystemInteractor.Helpers;
    using SoftwareRepairTool.UIEngine;

    /// <summary>
    /// Exports every operation of the repair sequence by its contract name.
    /// </summary>
    public class SystemOperations
    {
        /// <summary>
        /// Set by MEF composition; the Windows version check reads through it, while the battery
        /// check calls Read directly.
        /// </summary>
        [Import]
        public ISystemDataReader SystemDataReader { get; set; }

        [Export("VerifySystemVersionOperation", typeof(IOperation))]
        public IOperation VerifySystemVersionOperation
        {
            // A null caption counts as empty and fails. The test is a substring match, so
            // "Microsoft Windows 10 Pro" passes and "Microsoft Windows 7 Professional" fails.
            get { return Check("Check the Windows version", () => (SystemDataReader.ReadOperatingSystemName() ?? string.Empty).Contains("Windows 10")); }
        }

        /// <summary>
        /// Win32_Battery.BatteryStatus 1 means discharging; a machine without a battery passes.
        /// </summary>
        [Export("VerifyChargerConnectionOperation", typeof(IOperation))]
        public IOperation VerifyChargerConnectionOperation
        {
            // Compared as text: any value other than "1", null included, makes the check succeed.
            get { return Check("Check that the charger is connected", () => Helpers.SystemDataReader.Read("Win32_Battery", "BatteryStatus") != "1"); }
        }

        [Export("VerifyInternetConnectionOperation", typeof(IOperation))]
        public IOperation VerifyInternetConnectionOperation
        {
            // The method group is handed to Check and is evaluated only when the operation
            // executes, not when it is built.
            get { return Check("Check the internet connection", NetworkInterface.GetIsNetworkAvailable); }
        }

        /// <summary>
        /// A member of its own: MEF keeps one value per exporting member, and this one gets another
        /// progress share.
        /// </summary>
        [Export("VerifyUpdatesInternetConnectionOperation", typeof(IOperation))]
        public IOperation VerifyUpdatesInternetConnectionOperation
        {
            // Calling the other getter yields a fresh Operation with the same name, so its
            // ProgressShare is set apart from the other's.
            get { return VerifyInternetConnectionOperation; }
        }

        [Export("ScanFixOperation", typeof(IOperationWithSuboperations))]
        public IOperationWithSuboperations ScanFixOperation
        {
            // While empty, the stage's Execute reports nothing and returns Succeeded.
            get { return new OperationWithSuboperations("Scan and fix"); }
        }

        [Export("RepairOperation", typeof(IOperationWithSuboperations))]
        public IOperationWithSuboperations RepairOperation
        {
            get { return new OperationWithSuboperations("Repair"); }
        }

        [Export("WindowsUpdateOperation", typeof(IOperationWithSuboperations))]
        public IOperationWithSuboperations WindowsUpdateOperation
        {
            get { return new OperationWithSuboperations("Windows Update"); }
        }

        [Export("RestorePointCreationOperation", typeof(IOperation))]
        public IOperation RestorePointCreationOperation
        {
            // Checkpoint-Computer creates a System Restore point with the given description.
            get { return Command("Create a restore point", "powershell", "-NoProfile -Command \"Checkpoint-Computer -Description 'Before repair'\""); }
        }

        [Export("DateTimeResyncOperation", typeof(IOperation))]
        public IOperation DateTimeResyncOperation
        {
            // Makes the time service resynchronise with its source at once.
            get { return Command("Resync the date and time", "w32tm", "/resync /force"); }
        }

        [Export("ResetSystemSettingsOperation", typeof(IOperation))]
        public IOperation ResetSystemSettingsOperation
        {
            get { return Command("Reset system settings", "netsh", "winsock reset"); }
        }

        [Export("WindowsUpdateRepairOperation", typeof(IOperation))]
        public IOperation WindowsUpdateRepairOperation
        {
            // Stops both update services before deleting the download folder, since they may hold
            // files there open; StartWindowsUpdateServices starts them again.
            get { return Command("Repair Windows Update", "powershell", @"-NoProfile -Command ""Stop-Service wuauserv,bits -Force; Remove-Item $env:SystemRoot\SoftwareDistribution\Download -Recurse -Force"""); }
        }

        [Export("StartWindowsUpdateServices", typeof(IOperation))]
        public IOperation StartWindowsUpdateServices
        {
            get { return Command("Start the Windows Update services", "powershell", "-NoProfile -Command \"Start-Service bits,wuauserv\""); }
        }

        [Export("ReinstallSystemApplicationsOperation", typeof(IOperation))]
        public IOperation ReinstallSystemApplicationsOperation
        {
            // Registers every installed app package again for all users from its own
            // AppXManifest.xml.
            get { return Command("Reinstall system applications", "powershell", "-NoProfile -Command \"Get-AppxPackage -AllUsers | Foreach {Add-AppxPackage -DisableDevelopmentMode -Register (Join-Path $_.InstallLocation AppXManifest.xml)}\""); }
        }

        [Export("RestoreComponentsStoreHealthOperation", typeof(IOperation))]
        public IOperation RestoreComponentsStoreHealthOperation
        {
            get { return Command("Restore the component store", "DISM", "/Online /Cleanup-Image /RestoreHealth"); }
        }

        [Export("RestoreSystemHealthOperation", typeof(IOperation))]
        public IOperation RestoreSystemHealthOperation
        {
            get { return Command("Restore system files", "sfc", "/scannow"); }
        }

        [Export("RepairSystemCorruptionOperation", typeof(IOperation))]
        public IOperation RepairSystemCorruptionOperation
        {
            get { return Command("Repair file system corruption", "chkdsk", "/scan"); }
        }

        /// <summary>
        /// The new instance is started once this process has exited, so that it gets the
        /// single-instance lock.
        /// </summary>
        [Export("RestartAppOperation", typeof(IOperation))]
        public IOperation RestartAppOperation
        {
            get
            {
                return new Operation("Restart the program", () =>
                {
                    // Registered only when the step executes. The handler runs while this process
                    // exits, after MainWindow has saved its count and closed the window.
                    AppDomain.CurrentDomain.ProcessExit += (sender, args) => Process.Start(Assembly.GetEntryAssembly().Location);
                    // MainWindow saves index + 1 on this result and closes, so the restarted
                    // program resumes after this step.
                    return OperationResult.Restarting;
                });
            }
        }

        [Export("InstallUpdatesOperation", typeof(IOperation))]
        public IOperation InstallUpdatesOperation
        {
            get { return Command("Install updates", "UsoClient", "ScanInstallWait"); }
        }

        [Export("FinalRestartOperation", typeof(IOperation))]
        public IOperation FinalRestartOperation
        {
            // A zero exit code counts as success even though the restart follows it.
            get { return Command("Restart the computer", "shutdown", "/r /t 0"); }
        }

        private static IOperation Check(string name, Func<bool> check)
        {
            // check runs at each Execute, so every run reads the machine anew.
            return new Operation(name, () => check() ? OperationResult.Succeeded : OperationResult.Failed);
        }

        private static IOperation Command(string name, string fileName, string arguments)
        {
            return Check(name, () =>
            {
                string output;
                // A non-zero exit code fails the step and the output is not inspected; an
                // exception from Process.Start, such as a program missing from PATH, propagates
                // out of Execute.
                return SystemCommand.Run(fileName, arguments, out output) == 0;
            });
        }
    }
}
