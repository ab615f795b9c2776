/*
 * Defines the contract between the installer UI and its model. The model raises events to set the
 * page sequence, to ask for cancel confirmation and to report a finished action. It also holds the
 * install type, folder and status, and exposes commands to begin an install, upgrade or uninstall.
 */
using AlteRen.UI;
using AlteRen.UI.Pages;
using System.Windows.Forms;
using AlteRen.Core;
using System.Collections.Generic;

namespace AlteRen.Model
{
    public delegate void PagesDelegate(List<PageType> pageTypes);
    /// <summary>
    /// Handlers return the dialog answer through the out parameter; with several subscribers, the
    /// raiser sees the value set by the last one to run.
    /// </summary>
    public delegate void ShowCancelDialogDelegate(out DialogResult result);

    public delegate void InstallationActionFinishedDelegate();
    public interface IModel
    {
        InstallationStatus InstallationStatus { get; set; }

        event PagesDelegate SetPages;
        event ShowCancelDialogDelegate CancelDialog;
        event InstallationActionFinishedDelegate InstallationActionFinished;

        InstallType InstallType { get; set; }
        string InstallDir { get; set; }

        void DoRequestCancelation();

        WixBootstrapper Bootstrapper { get; }

        PageType CurrentPage { get; set; }

        void SetCancelConfirmed();

        void SetRestartConfirmed();

        void DoInstallBegin();
        void DoUpgradeBegin();
        void DoUninstallBegin();

        void CompleteInstallation(bool openTrayApp = false, bool useExplorerToLaunch = false);

        string BundleName { get; }

        ActionCollection GetSystemChecksActions();

        ActionCollection GetUninstallActions();

        ActionCollection LastInstallationActions { get; }
    }
}
