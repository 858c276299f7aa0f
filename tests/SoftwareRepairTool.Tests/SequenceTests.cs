/*
 * Builds the operations through Startup's private InitializeCompositionContainer, called by
 * reflection, and runs them in this process. The static constructor puts StubsBin first on PATH
 * once. Each test gets its own empty tools log through SRT_TOOLS_LOG, and Dispose clears the
 * variables some tests set. Environment variables are process-wide, so the assembly runs its tests
 * one at a time. Tests address steps by the indexes the first test pins down.
 */
namespace SoftwareRepairTool.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using SoftwareRepairTool.Public;
    using SoftwareRepairTool.UIEngine;
    using SoftwareRepairTool.Utils;
    using Xunit;

    /// <summary>
    /// The operations as Startup composes them, run in this process against the stand-ins.
    /// </summary>
    public class SequenceTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so each test's log lists only the tools that test
        /// ran.
        /// </summary>
        private readonly string toolsLog = Path.GetTempFileName();
        private readonly IOperation[] operations;

        static SequenceTests()
        {
            // Runs once per process, so StubsBin is not prepended again for every test.
            Environment.SetEnvironmentVariable("PATH", ProgramTests.StubsBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public SequenceTests()
        {
            Environment.SetEnvironmentVariable("SRT_TOOLS_LOG", toolsLog);
            var container = (CompositionContainer)InvokeStartup("InitializeCompositionContainer");
            operations = container.GetExportedValue<IOperationsSequence>().OperationsSequence.ToArray();
        }

        public void Dispose()
        {
            // Clearing both keeps a failing tool or another machine's values out of later tests.
            Environment.SetEnvironmentVariable("SRT_FAILING_TOOL", null);
            Environment.SetEnvironmentVariable("SRT_MACHINE", null);
        }

        [Fact]
        public void TheSequenceHasItsStepsAndSharesInOrder()
        {
            // The eight steps, indexed 0 to 7 in the other tests.
            Assert.Equal(new[] { "Check the Windows version", "Check that the charger is connected", "Check the internet connection", "Accept the license terms", "Scan and fix", "Repair", "Windows Update", "Restart the computer" }, operations.Select(x => x.Name));
            // The shares add up to 100, the whole bar, and only the three stages carry any.
            Assert.Equal(new[] { 0m, 0m, 0m, 0m, 25m, 25m, 50m, 0m }, operations.Select(x => x.ProgressShare));
        }

        [Fact]
        public void TheStagesRunTheirToolsInOrderAndReportTheirProgress()
        {
            var progress = new ProgressRecorder();
            // Scan and fix runs first so its tools head the log; its progress is not checked.
            Assert.Equal(OperationResult.Succeeded, operations[4].Execute(new ProgressRecorder()));
            // Stage progress is cumulative out of 100: 10 after the first sub-operation, 100 after
            // the last.
            Assert.Equal(OperationResult.Succeeded, operations[6].Execute(progress));
            // Operation.Execute ignores progress, so a plain step accepts null.
            Assert.Equal(OperationResult.Succeeded, operations[7].Execute(null));
            // Only the program name, the first word of each line, is compared, in the order the
            // three steps ran them.
            Assert.Equal(new[] { "powershell", "w32tm", "netsh", "powershell", "powershell", "powershell", "UsoClient", "shutdown" }, File.ReadAllLines(toolsLog).Select(x => x.Split(' ')[0]));
            // Two reports from a stage that succeeded mean two sub-operations, with shares 10 and
            // 90.
            Assert.Equal(new[] { 10m, 100m }, progress);
        }

        [Fact]
        public void AFailingToolFailsItsStageAndNoLaterToolRuns()
        {
            // The test expects sfc to exit non-zero with this set; Command turns that into Failed.
            Environment.SetEnvironmentVariable("SRT_FAILING_TOOL", "sfc");
            Assert.Equal(OperationResult.Failed, operations[5].Execute(new ProgressRecorder()));
            // The stage stops at sfc: DISM ran before it, and no later tool ran.
            Assert.Equal(new[] { "DISM /Online /Cleanup-Image /RestoreHealth", "sfc /scannow" }, File.ReadAllLines(toolsLog));
        }

        [Fact]
        public void TheChecksFailOnAnotherWindowsVersionAndOnADischargingBattery()
        {
            // With no SRT_MACHINE set, the default machine values pass both checks.
            Assert.Equal(OperationResult.Succeeded, operations[0].Execute(null));
            Assert.Equal(OperationResult.Succeeded, operations[1].Execute(null));
            var machine = Path.GetTempFileName();
            // Lines in Class.Property=value form; the test expects wmic to answer from this file
            // once SRT_MACHINE names it.
            File.WriteAllLines(machine, new[] { "Win32_OperatingSystem.Caption=Microsoft Windows 7 Professional", "Win32_Battery.BatteryStatus=1" });
            Environment.SetEnvironmentVariable("SRT_MACHINE", machine);
            // The caption lacks "Windows 10" and the battery status is "1", so both checks fail.
            Assert.Equal(OperationResult.Failed, operations[0].Execute(null));
            Assert.Equal(OperationResult.Failed, operations[1].Execute(null));
        }

        [Fact]
        public void ClientDataIsMaskedWhateverItsCase()
        {
            // The upper-cased user name and the lower-cased machine name are both masked because
            // the match ignores case.
            Assert.Equal(@"C:\Users\*** on ***", SecureDataUtils.MaskClientData(@"C:\Users\" + Environment.UserName.ToUpperInvariant() + " on " + Environment.MachineName.ToLowerInvariant()));
        }

        [Fact]
        public void FeaturePartsAreComposedOnlyForActiveFeatures()
        {
            // An explicit array holding one null, since a bare null would be taken as the params
            // array itself.
            Assert.True((bool)InvokeStartup("NamespaceCatalogPredicate", new object[] { null }));
            Assert.True((bool)InvokeStartup("NamespaceCatalogPredicate", "SoftwareRepairTool.UIEngine"));
            Assert.True((bool)InvokeStartup("NamespaceCatalogPredicate", "SoftwareRepairTool.Features"));
            Assert.False((bool)InvokeStartup("NamespaceCatalogPredicate", "SoftwareRepairTool.Features.Scan.Parts"));
        }

        private static object InvokeStartup(string methodName, params object[] arguments)
        {
            // Finds the method by name among Startup's non-public static members, so renaming it
            // breaks these tests at run time, not at compile time.
            return typeof(Startup).GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
        }

        /// <summary>
        /// Records each value at once on the reporting thread, whereas Progress&lt;T&gt; with no
        /// synchronisation context posts to the thread pool and could deliver values after the
        /// assertion.
        /// </summary>
        private class ProgressRecorder : List<decimal>, IProgress<decimal>
        {
            public void Report(decimal value)
            {
                Add(value);
            }
        }
    }
}
