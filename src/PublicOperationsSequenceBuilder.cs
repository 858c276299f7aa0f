/*
 * Composes the imported operations into one fixed run order and splits progress among them, on the
 * first read of OperationsSequence. Three composite operations receive their children first:
 * scan-fix gets six, repair gets four, and Windows update gets two. These composites then sit in a
 * top-level list between four leading check steps and a final restart. The imported properties
 * must all be set by composition before that first read, because initialization dereferences each
 * one without a null check.
 */
namespace SoftwareRepairTool.Public
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using SoftwareRepairTool.UIEngine;

    [Export(typeof(IOperationsSequence))]
    public class PublicOperationsSequenceBuilder : IOperationsSequence
    {
        /// <summary>
        /// Stays null until the first read of OperationsSequence, then holds the built list.
        /// </summary>
        private IList<IOperation> operationsSequence;

        public IEnumerable<IOperation> OperationsSequence
        {
            get
            {
                // Initialization runs only once. A second run would call AddSubOperation again and
                // give every composite duplicate children.
                if (operationsSequence == null)
                {
                    InitializeOperationsSequence();
                }

                return operationsSequence;
            }
        }

        [Import("VerifySystemVersionOperation")]
        internal IOperation VerifySystemVersionOperation { get; set; }

        [Import("VerifyChargerConnectionOperation")]
        internal IOperation VerifyChargerConnectionOperation { get; set; }

        [Import("VerifyInternetConnectionOperation")]
        internal IOperation VerifyInternetConnectionOperation { get; set; }

        [Import("ConfirmLicenseOperation")]
        internal IOperation ConfirmLicenseOperation { get; set; }

        [Import("ScanFixOperation")]
        internal IOperationWithSuboperations ScanFixOperation { get; set; }

        [Import("DateTimeResyncOperation")]
        internal IOperation DateTimeResyncOperation { get; set; }

        [Import("StartWindowsUpdateServices")]
        internal IOperation StartWindowsUpdateServicesOperation { get; set; }

        [Import("WindowsUpdateRepairOperation")]
        internal IOperation WindowsUpdateRepairOperation { get; set; }

        [Import("RestorePointCreationOperation")]
        internal IOperation RestorePointCreationOperation { get; set; }

        [Import("ResetSystemSettingsOperation")]
        internal IOperation ResetSystemSettingsOperation { get; set; }

        [Import("ReinstallSystemApplicationsOperation")]
        internal IOperation ReinstallSystemApplicationsOperation { get; set; }

        [Import("RepairOperation")]
        internal IOperationWithSuboperations RepairOperation { get; set; }

        [Import("RestoreComponentsStoreHealthOperation")]
        internal IOperation RestoreComponentsStoreHealthOperation { get; set; }

        [Import("RepairSystemCorruptionOperation")]
        internal IOperation RepairSystemCorruptionOperation { get; set; }

        [Import("RestoreSystemHealthOperation")]
        internal IOperation RestoreSystemHealthOperation { get; set; }

        [Import("RestartAppOperation")]
        internal IOperation RestartAppOperation { get; set; }

        [Import("WindowsUpdateOperation")]
        internal IOperationWithSuboperations WindowsUpdateOperation { get; set; }

        [Import("VerifyUpdatesInternetConnectionOperation")]
        internal IOperation VerifyUpdatesInternetConnectionOperation { get; set; }

        [Import("InstallUpdatesOperation")]
        internal IOperation InstallUpdatesOperation { get; set; }

        [Import("FinalRestartOperation")]
        internal IOperation FinalRestartOperation { get; set; }

        private void InitializeOperationsSequence()
        {
            // Scan and fix operations
            ScanFixOperation.AddSubOperation(RestorePointCreationOperation.WithProgressShare(100.0m / 6m));
            // The six scan-fix children each get 100/6, about 16.67, so together they cover
            // roughly the whole 100 of the parent's share.
            ScanFixOperation.AddSubOperation(DateTimeResyncOperation.WithProgressShare(100.0m / 6m));
            ScanFixOperation.AddSubOperation(ResetSystemSettingsOperation.WithProgressShare(100.0m / 6m));
            ScanFixOperation.AddSubOperation(WindowsUpdateRepairOperation.WithProgressShare(100.0m / 6m));
            ScanFixOperation.AddSubOperation(StartWindowsUpdateServicesOperation.WithProgressShare(100.0m / 6m));
            ScanFixOperation.AddSubOperation(ReinstallSystemApplicationsOperation.WithProgressShare(100.0m / 6m));

            // Repair operations
            RepairOperation.AddSubOperation(RestoreComponentsStoreHealthOperation.WithProgressShare(100.0m / 3m));
            // The three repair steps each get 100/3, about 33.33. RestartAppOperation is added
            // below without a share.
            RepairOperation.AddSubOperation(RestoreSystemHealthOperation.WithProgressShare(100.0m / 3m));
            RepairOperation.AddSubOperation(RepairSystemCorruptionOperation.WithProgressShare(100.0m / 3m));
            RepairOperation.AddSubOperation(RestartAppOperation);

            // Update operations
            WindowsUpdateOperation.AddSubOperation(VerifyUpdatesInternetConnectionOperation.WithProgressShare(10));
            WindowsUpdateOperation.AddSubOperation(InstallUpdatesOperation.WithProgressShare(90));

            // Only the three composites get top-level shares, 25 + 25 + 50 = 100. The checks, the
            // license step and the final restart are added without WithProgressShare, so their
            // place in the list alone decides when they run.
            operationsSequence = new List<IOperation>
                           {
                               VerifySystemVersionOperation,
                               VerifyChargerConnectionOperation,
                               VerifyInternetConnectionOperation,
                               ConfirmLicenseOperation,
                               ScanFixOperation.WithProgressShare(25),
                               RepairOperation.WithProgressShare(25),
                               WindowsUpdateOperation.WithProgressShare(50),
                               FinalRestartOperation
                           };
        }
    }
}
