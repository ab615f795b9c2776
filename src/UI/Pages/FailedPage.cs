using System;
using AlteRen.UI.Properties;

namespace AlteRen.UI.Pages
{
    /// <summary>The page shown when the installation, update or uninstallation failed.</summary>
    public class FailedPage : InfoPage
    {
        /// <summary>Creates the page with its title.</summary>
        public FailedPage() : base(Localisation.ExitPage_TitleFailed, string.Empty) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.FailedPage;

        /// <inheritdoc />
        public override bool CancelButtonActive => false;

        /// <inheritdoc />
        public override bool PrevButtonActive => false;

        /// <inheritdoc />
        public override bool NextButtonActive => false;

        /// <summary>Shows the log file and the step that failed, with Finish as the only active button.</summary>
        public override void OnEnter()
        {
            this.MainForm.FinishButtonVisible = true;
            string info = Localisation.ExitPage_InfoFailed.Replace("{LogName-Installation}", this.Model.Bootstrapper.Engine.StringVariables["WixBundleLog"]);
            this.SetInfo(info + Environment.NewLine + Environment.NewLine + this.Model.LastInstallationActions.Find(step => !step.Passed));
        }
    }
}
