using System;
using System.Drawing;
using System.Windows.Forms;
using AlteRen.Model;
using AlteRen.UI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AlteRen.UI.Pages
{
    /// <summary>A page that starts an installation action of the model and shows its progress.</summary>
    public class ProgressPage : InfoPage
    {
        private readonly ProgressBar progressBar = new ProgressBar { Location = new Point(20, 210), Size = new Size(480, 22) };
        private readonly Label statusLabel = new Label { Location = new Point(20, 150), Size = new Size(480, 56) };
        private readonly string status;
        private readonly Action<IModel> begin;

        /// <summary>Creates the page with its texts and the action that it starts.</summary>
        public ProgressPage(string title, string info, string status, Action<IModel> begin) : base(title, info)
        {
            this.status = status;
            this.begin = begin;
            this.statusLabel.Text = status;
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar);
        }

        /// <inheritdoc />
        public override bool PrevButtonActive => false;

        /// <inheritdoc />
        public override bool NextButtonActive => false;

        /// <summary>Follows the bundle's progress and starts the action.</summary>
        public override void OnEnter()
        {
            this.Model.Bootstrapper.ExecuteProgress += this.OnExecuteProgress;
            this.begin(this.Model);
        }

        /// <summary>Stops following the bundle's progress.</summary>
        public override void StopPageActions()
        {
            this.Model.Bootstrapper.ExecuteProgress -= this.OnExecuteProgress;
        }

        /// <summary>Shows the progress and the name of the package being executed.</summary>
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            string packageName = this.Model.Bootstrapper.PackageInstallationStrategy.GetPackageNameFromId(e.PackageId);
            this.BeginInvoke(new MethodInvoker(() =>
            {
                this.progressBar.Value = e.OverallPercentage;
                this.statusLabel.Text = this.status + Environment.NewLine + packageName;
            }));
        }
    }

    /// <summary>The page that installs the bundle.</summary>
    public class InstallProgressPage : ProgressPage
    {
        /// <summary>Creates the page with its texts.</summary>
        public InstallProgressPage()
            : base(Localisation.InstallProgressPage_Title, Localisation.InstallProgressPage_Info, Localisation.InstallProgressPage_Status, model => model.DoInstallBegin()) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.InstallProgressPage;
    }

    /// <summary>The page that updates the installed bundle.</summary>
    public class UpdatePage : ProgressPage
    {
        /// <summary>Creates the page with its texts.</summary>
        public UpdatePage()
            : base(Localisation.UpdatePage_Title, Localisation.UpdatePage_Description, Localisation.UpdatePage_Status, model => model.DoUpgradeBegin()) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.UpdatePage;
    }

    /// <summary>The page that uninstalls the bundle.</summary>
    public class UninstallPage : ProgressPage
    {
        /// <summary>Creates the page with its texts.</summary>
        public UninstallPage()
            : base(Localisation.UninstallPage_Status, Localisation.UninstallPage_Description, Localisation.UninstallPage_Status, model => model.DoUninstallBegin()) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.UninstallPage;
    }
}
