using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AlteRen.Common;
using AlteRen.Core;
using AlteRen.UI;
using AlteRen.UI.Pages;
using AlteRen.UI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.VisualBasic.Devices;

namespace AlteRen.Model
{
    /// <summary>
    /// The model of the wizard: it decides the pages for the installed state and runs
    /// the installation, update and uninstallation through Burn.
    /// </summary>
    public class BootstrapperManager : IModel
    {
        /// <summary>The exit code of a cancelled setup.</summary>
        private const int CancelledExitCode = 1602;

        private readonly AutoResetEvent applied = new AutoResetEvent(false);
        private string lastError;
        private bool cancelConfirmed;

        /// <summary>Creates the model of the bootstrapper application.</summary>
        public BootstrapperManager(WixBootstrapper bootstrapper)
        {
            this.Bootstrapper = bootstrapper;
            this.InstallDir = this.Engine.FormatString(this.Engine.StringVariables["InstallFolder"]);
            bootstrapper.DetectComplete += (sender, e) => this.Bootstrapper.MainForm.BeginInvoke(new MethodInvoker(this.OnDetected));
            bootstrapper.PlanComplete += (sender, e) =>
            {
                if (e.Status != 0)
                {
                    this.OnApplied(e.Status);
                }
            };
            bootstrapper.Error += (sender, e) => this.lastError = e.ErrorMessage;
            bootstrapper.Progress += this.OnProgress;
            bootstrapper.ExecuteProgress += this.OnProgress;
            bootstrapper.ApplyComplete += (sender, e) => this.OnApplied(e.Status);
        }

        /// <inheritdoc />
        public event PagesDelegate SetPages;

        /// <inheritdoc />
        public event ShowCancelDialogDelegate CancelDialog;

        /// <inheritdoc />
        public event InstallationActionFinishedDelegate InstallationActionFinished;

        /// <inheritdoc />
        public InstallationStatus InstallationStatus { get; set; }

        /// <inheritdoc />
        public InstallType InstallType { get; set; }

        /// <inheritdoc />
        public string InstallDir { get; set; }

        /// <inheritdoc />
        public WixBootstrapper Bootstrapper { get; }

        /// <inheritdoc />
        public PageType CurrentPage { get; set; }

        /// <inheritdoc />
        public string BundleName => this.Engine.StringVariables["WixBundleName"];

        /// <inheritdoc />
        public ActionCollection LastInstallationActions { get; private set; }

        /// <summary>Gets the exit code of the setup: 0 on success, Burn's status on failure, 1602 on cancel.</summary>
        public int ExitCode { get; private set; }

        /// <summary>Gets whether the user agreed to restart the machine.</summary>
        public bool RestartConfirmed { get; private set; }

        /// <summary>Gets Burn's engine.</summary>
        private Engine Engine => this.Bootstrapper.Engine;

        /// <inheritdoc />
        public void DoRequestCancelation()
        {
            DialogResult result = DialogResult.No;
            this.CancelDialog?.Invoke(out result);
            if (result == DialogResult.Yes)
            {
                this.SetCancelConfirmed();
            }
        }

        /// <inheritdoc />
        public void SetCancelConfirmed()
        {
            this.cancelConfirmed = true;
            this.ExitCode = CancelledExitCode;
            if (this.Bootstrapper.State != BurnInstallationState.Applying)
            {
                Application.Exit();
            }
        }

        /// <inheritdoc />
        public void SetRestartConfirmed()
        {
            this.RestartConfirmed = true;
        }

        /// <inheritdoc />
        public void DoInstallBegin()
        {
            var actions = new ActionCollection();
            actions.Add(Localisation.InstallationAction_ActionName, Localisation.InstallationAction_ActionName, () => this.Apply(LaunchAction.Install));
            this.RunInBackground(actions);
        }

        /// <inheritdoc />
        public void DoUpgradeBegin()
        {
            this.DoInstallBegin();
        }

        /// <inheritdoc />
        public void DoUninstallBegin()
        {
            this.RunInBackground(this.GetUninstallActions());
        }

        /// <inheritdoc />
        public void CompleteInstallation(bool openTrayApp = false, bool useExplorerToLaunch = false)
        {
            if (openTrayApp)
            {
                string trayApp = this.Engine.FormatString(this.Engine.StringVariables["TrayAppPath"]);
                Process.Start(useExplorerToLaunch ? "explorer.exe" : trayApp, useExplorerToLaunch ? trayApp : string.Empty);
            }

            Application.Exit();
        }

        /// <inheritdoc />
        public ActionCollection GetSystemChecksActions()
        {
            var actions = new ActionCollection();
            actions.Add(Localisation.CheckCpuCount_ActionName, Localisation.CheckCpuCount_False_ActionName,
                () => this.CheckMinimum("MinimumCpuCount", Environment.ProcessorCount, Localisation.SystemCheckPage_errorNoAvailCPUCount));
            actions.Add(Localisation.CheckAvailableMemoryAction_ActionName, Localisation.CheckAvailableMemoryAction_False_ActionName,
                () => this.CheckMinimum("MinimumMemoryMb", (long)(new ComputerInfo().AvailablePhysicalMemory / (1024 * 1024)), Localisation.SystemCheckPage_errorNoAvailMem));
            actions.Add(Localisation.CheckAvailableDiskAction_ActionName, Localisation.CheckAvailableDiskAction_False_ActionName,
                () => this.CheckMinimum("MinimumDiskGb", new DriveInfo(Path.GetPathRoot(Path.GetFullPath(this.InstallDir))).AvailableFreeSpace / (1024 * 1024 * 1024), Localisation.SystemCheckPage_errorNoAvailDisk));
            return actions;
        }

        /// <inheritdoc />
        public ActionCollection GetUninstallActions()
        {
            var actions = new ActionCollection();
            actions.Add(Localisation.UninstallPage_DeleteFiles, Localisation.UninstallPage_DeleteFiles, () => this.Apply(LaunchAction.Uninstall));
            return actions;
        }

        /// <summary>Hands on the pages for what is installed, or quits when a newer version is installed.</summary>
        private void OnDetected()
        {
            if (this.Bootstrapper.State == BurnInstallationState.DetectedNewer)
            {
                MessageBox.Show(Localisation.BootstrapperManager_NewerVersionInstalledMessage, Localisation.BootstrapperManager_NewerVersionInstalledTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            List<PageType> pages;
            if (this.Bootstrapper.Command.Action == LaunchAction.Uninstall || this.Bootstrapper.VersionStatus == VersionStatus.Current)
            {
                this.InstallType = InstallType.Uninstallation;
                pages = new List<PageType> { PageType.UninstallConfirmationPage, PageType.UninstallPage };
            }
            else if (this.Bootstrapper.VersionStatus == VersionStatus.OlderInstalled)
            {
                this.InstallType = InstallType.Update;
                pages = new List<PageType> { PageType.UpdateWelcomePage, PageType.UpdatePage };
            }
            else
            {
                this.InstallType = InstallType.Installation;
                pages = new List<PageType> { PageType.WelcomePage, PageType.FolderselectionPage, PageType.SystemChackPage, PageType.InstallProgressPage };
            }

            pages.Add(PageType.SuccessPage);
            pages.Add(PageType.FailedPage);
            this.SetPages?.Invoke(pages);
        }

        /// <summary>Answers Burn's progress with a cancel once the user confirmed it.</summary>
        private void OnProgress(object sender, ResultEventArgs e)
        {
            if (this.cancelConfirmed)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>Keeps the status of a failed plan or of a finished apply and wakes the waiting step.</summary>
        private void OnApplied(int status)
        {
            this.ExitCode = status;
            this.applied.Set();
        }

        /// <summary>Writes the install folder back to Burn, plans and applies the action and waits for its end.</summary>
        /// <returns>The error text of a failed apply, empty on success.</returns>
        private string Apply(LaunchAction action)
        {
            this.lastError = null;
            this.Engine.StringVariables["InstallFolder"] = this.InstallDir;
            this.Engine.Plan(action);
            this.applied.WaitOne();
            return this.ExitCode == 0 ? string.Empty : this.lastError ?? Localisation.BootstrapperManager_InstallErrorMessageTitle;
        }

        /// <summary>Runs the steps off the wizard's thread and tells the wizard when they have finished.</summary>
        private void RunInBackground(ActionCollection actions)
        {
            this.InstallationStatus = InstallationStatus.InProgress;
            ThreadPool.QueueUserWorkItem(state =>
            {
                bool passed = actions.Run();
                this.LastInstallationActions = actions;
                this.InstallationStatus = passed ? InstallationStatus.Success : InstallationStatus.Failed;
                this.Bootstrapper.MainForm.BeginInvoke(new MethodInvoker(() => this.InstallationActionFinished?.Invoke()));
            });
        }

        /// <summary>Checks a value of this machine against the bundle's numeric variable that holds its minimum.</summary>
        /// <returns>The formatted error when the value is below the minimum, else empty.</returns>
        private string CheckMinimum(string minimumVariable, long actual, string error)
        {
            long minimum = this.Engine.NumericVariables.Contains(minimumVariable) ? this.Engine.NumericVariables[minimumVariable] : 0;
            return actual < minimum ? string.Format(error, minimum, actual) : string.Empty;
        }
    }
}
