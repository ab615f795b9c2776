/*
 * Drives the real wizard end to end. Each test writes a bundle into its own temporary folder, runs
 * BurnEngine on a pool task, waits for a page, then clicks buttons and sets controls on the form's
 * UI thread. Results come from the engine's last plan, the files its apply writes, and the exit
 * code that Run returns after Finish. Start must run before the other helpers, since they reach
 * the wizard through the engine it creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using AlteRen.Common;
using AlteRen.Core;
using AlteRen.Model;
using AlteRen.UI;
using AlteRen.UI.Pages;
using Burn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace AlteRen.Tests
{
    /// <summary>Runs the wizard as the Burn stand-in loads it, through WiX's factory and this project's App.config.</summary>
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder for its
        /// bundle copy, its State folder and its Install folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "AlteRenTests", Guid.NewGuid().ToString("N"));
        private BurnEngine engine;
        private Task<int> run;

        private string InstallDir => Path.Combine(this.folder, "Install");

        /// <summary>
        /// Application is set only inside Run, after WiX's factory creates it.
        /// </summary>
        private WixBootstrapper Bootstrapper => (WixBootstrapper)this.engine.Application;

        private BootstrapperManager Model => this.Bootstrapper.Model;

        private MainForm Form => this.Bootstrapper.MainForm;

        /// <summary>
        /// BurnEngine names a package's installed file after the package id and writes one line
        /// into it for each Local feature.
        /// </summary>
        private string InstalledFile => Path.Combine(this.InstallDir, "AlteRen.Msi");

        [Fact]
        public void InstallRunsFromWelcomeThroughTheFolderAndChecksToSuccess()
        {
            this.Start(PageType.WelcomePage);
            this.Click("Next >");
            Assert.Equal(PageType.FolderselectionPage, this.Model.CurrentPage);
            this.OnUi(() => this.Controls<TextBox>().Single().Text = " ");
            Assert.False(this.Form.NextButtonEnable);
            this.OnUi(() => this.Controls<TextBox>().Single().Text = this.InstallDir);
            Assert.True(this.Form.NextButtonEnable);
            this.Click("Next >");
            Assert.Equal(PageType.SystemChackPage, this.Model.CurrentPage);
            this.Click("Next >");
            this.WaitFor(PageType.SuccessPage);

            Assert.Equal(RequestState.Present, this.engine.Requests["AlteRen.Msi"]);
            Assert.Equal(FeatureState.Local, this.engine.FeatureRequests["AlteRen.Msi/StorageToolsFeature"]);
            Assert.Equal(new[] { "StorageToolsFeature" }, File.ReadAllLines(this.InstalledFile));
            this.AssertSuccessPage("Completing the CYSARIA agent Setup Wizard", "The setup was completed successfully.");
            Assert.Equal(0, this.Finish());
        }

        [Fact]
        public void UninstallOfTheInstalledBundleRemovesItsFile()
        {
            // Install leaves a same-version registration in the shared State folder, so the new
            // engine detects the bundle as installed and the wizard opens for uninstall, even
            // though the engine launches to install.
            this.Install();
            this.Start(PageType.UninstallConfirmationPage);
            Assert.Equal(InstallType.Uninstallation, this.Model.InstallType);
            this.Click("Next >");
            this.WaitFor(PageType.SuccessPage);

            Assert.Equal(RequestState.Absent, this.engine.Requests["AlteRen.Msi"]);
            Assert.False(File.Exists(this.InstalledFile));
            this.AssertSuccessPage("Completing the CYSARIA agent Uninstall Wizard", "The uninstallation was completed successfully.");
            Assert.Equal(0, this.Finish());
        }

        [Fact]
        public void OlderInstalledVersionIsUpdated()
        {
            this.Install("0.9.0.0");
            this.Start(PageType.UpdateWelcomePage);
            Assert.Equal(InstallType.Update, this.Model.InstallType);
            this.Click("Next >");
            this.WaitFor(PageType.SuccessPage);

            Assert.True(File.Exists(this.InstalledFile));
            this.AssertSuccessPage("Completing the CYSARIA agent Setup Wizard", "The setup was completed successfully.");
            Assert.Equal(0, this.Finish());
        }

        [Fact]
        public void CancelConfirmedWhileApplyingRollsBackAndEndsWith1602()
        {
            this.Start(PageType.WelcomePage);
            this.OnUi(() => this.Model.DoInstallBegin());
            // Once Applying is reported, a Cancel from a progress callback sets status 1602 in
            // DoApply and skips executing the package, so nothing is rolled back and no
            // registration is saved.
            SpinWait.SpinUntil(() => this.Bootstrapper.State == BurnInstallationState.Applying, 10000);
            this.Model.SetCancelConfirmed();
            this.WaitFor(PageType.FailedPage);

            Assert.Equal(InstallationStatus.Failed, this.Model.InstallationStatus);
            Assert.False(File.Exists(this.InstalledFile));
            Assert.Equal(1602, this.Finish());
        }

        [Fact]
        public void FolderThatCannotBeCreatedShowsTheFailedPageWithTheLog()
        {
            this.Start(PageType.WelcomePage);
            // With a file in place of the install folder's parent, Directory.CreateDirectory in
            // Execute throws an IOException, and its HResult becomes the nonzero status.
            string blockingFile = Path.Combine(this.folder, "File");
            File.WriteAllText(blockingFile, string.Empty);
            this.Model.InstallDir = Path.Combine(blockingFile, "Install");
            this.OnUi(() => this.Model.DoInstallBegin());
            this.WaitFor(PageType.FailedPage);

            Assert.False(string.IsNullOrEmpty(this.Model.LastInstallationActions.Single().Error));
            // The engine keeps its log at Setup.log in the State folder, and the failed page must
            // name that path.
            Assert.Contains(Path.Combine(this.folder, "State", "Setup.log"), this.PageText());
            Assert.NotEqual(0, this.Finish());
        }

        [Fact]
        public void CpuCountBelowTheBundleMinimumFailsItsCheck()
        {
            int cpuCount = Environment.ProcessorCount;
            // A minimum one above the real count always fails: with 8 CPUs the bundle asks for 9.
            this.Start(PageType.WelcomePage, minimumCpuCount: cpuCount + 1);
            ActionCollection checks = this.Model.GetSystemChecksActions();

            Assert.False(checks.Run());
            Assert.Equal($"Minimum requirement of {cpuCount + 1} vCPUs are not met: {cpuCount} vCPU(s) are currently available.", checks[0].Error);
            Assert.True(checks[1].Passed);
        }

        public void Dispose()
        {
            // A test that stops before Finish leaves the wizard running, so the message loop is
            // ended first to let the run finish before the folder is deleted.
            if (this.run != null && !this.run.IsCompleted)
            {
                this.OnUi(Application.Exit);
                this.run.Wait();
            }

            Directory.Delete(this.folder, true);
        }

        private void Start(PageType firstPage, string version = "1.0.0.0", int minimumCpuCount = 1)
        {
            XElement bundle = XElement.Load("bundle.xml");
            bundle.SetAttributeValue("Version", version);
            // The bundle must hold exactly one MinimumCpuCount variable; only the copy is changed.
            bundle.Elements("Variable").Single(variable => (string)variable.Attribute("Name") == "MinimumCpuCount").SetAttributeValue("Value", minimumCpuCount);
            string bundleFile = Path.Combine(this.folder, "bundle.xml");
            Directory.CreateDirectory(this.folder);
            bundle.Save(bundleFile);
            this.engine = new BurnEngine(bundleFile, Path.Combine(this.folder, "State"), false);
            // Run blocks in the engine's work loop until the application quits, so it runs on a
            // pool task whose result is the exit code.
            this.run = Task.Run(() => this.engine.Run());
            this.WaitFor(firstPage);
            // The model exists only once a page is up; later installs then land inside this test's
            // folder.
            this.Model.InstallDir = this.InstallDir;
        }

        private void Install(string version = "1.0.0.0")
        {
            this.Start(PageType.WelcomePage, version);
            this.OnUi(() => this.Model.DoInstallBegin());
            this.WaitFor(PageType.SuccessPage);
            this.Finish();
        }

        private void WaitFor(PageType page)
        {
            // The null checks cover the time before Run creates the application, and Invoke needs
            // the form's handle to exist.
            Assert.True(SpinWait.SpinUntil(() => (this.engine.Application as WixBootstrapper)?.Model?.CurrentPage == page && this.Form.IsHandleCreated, 20000), "waiting for " + page);
        }

        private int Finish()
        {
            this.Click("Finish");
            // Blocks until the wizard quits: 3010 if a restart was requested, otherwise the quit
            // code.
            return this.run.Result;
        }

        private void AssertSuccessPage(string title, string info)
        {
            // All labels on the form are joined, so together they must split into just the title
            // and the info.
            Assert.Equal(new[] { title, info }, this.PageText().Split('\n'));
            Assert.False(this.Form.PrevButtonEnable || (this.Form.NextButtonEnable && this.Form.NextButtonVisible) || this.Form.CancelButtonEnable);
            Assert.True(this.Form.FinishButtonVisible);
        }

        private void Click(string text)
        {
            // Exactly one visible button may carry the text, or Single throws.
            this.OnUi(() => this.Controls<Button>().Single(button => button.Text == text && button.Visible).PerformClick());
        }

        private string PageText()
        {
            string text = null;
            this.OnUi(() => text = string.Join("\n", this.Controls<Label>().Select(label => label.Text)));
            return text;
        }

        private IEnumerable<T> Controls<T>()
        {
            var controls = new List<Control> { this.Form };
            // The list grows while it is walked by index, so it collects every nested control
            // breadth-first, the form included.
            for (int i = 0; i < controls.Count; i++)
            {
                controls.AddRange(controls[i].Controls.Cast<Control>());
            }

            return controls.OfType<T>();
        }

        private void OnUi(Action action)
        {
            // Invoke runs the action on the form's thread and waits for it, as WinForms controls
            // must be used from their own thread.
            this.Form.Invoke(action);
        }
    }
}
