using System;
using System.Windows.Forms;
using AlteRen.Common;
using AlteRen.Core;
using AlteRen.Model;
using AlteRen.UI;
using AlteRen.UI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(WixBootstrapper))]

namespace AlteRen.Core
{
    /// <summary>
    /// The bootstrapper application that Burn loads: it starts the wizard and joins the
    /// package installation strategy to Burn's detection, planning and applying.
    /// </summary>
    public class WixBootstrapper : BootstrapperApplication
    {
        /// <summary>Gets the state of the bootstrapper application in Burn's lifecycle.</summary>
        public BurnInstallationState State { get; private set; }

        /// <summary>Gets the version status of the installed product.</summary>
        public VersionStatus VersionStatus { get; private set; }

        /// <summary>Gets the strategy that plans the bundle's packages.</summary>
        public IPackageInstallationStrategy PackageInstallationStrategy { get; } = new PackageInstallationStrategy(new PackageCombinationConfiguration());

        /// <summary>Gets the model of the wizard.</summary>
        public BootstrapperManager Model { get; private set; }

        /// <summary>Gets the main window of the wizard.</summary>
        public MainForm MainForm { get; private set; }

        /// <summary>Creates the model and the wizard, detects and runs the wizard until it is closed.</summary>
        protected override void Run()
        {
            this.Model = new BootstrapperManager(this);
            this.MainForm = new MainForm(this.Model);
            this.Engine.Detect(this.MainForm.Handle);
            Application.Run(this.MainForm);
            this.Engine.Quit(this.Model.ExitCode);
        }

        /// <summary>Notes whether this bundle is installed already.</summary>
        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            if (args.Installed)
            {
                this.VersionStatus = VersionStatus.Current;
            }

            base.OnDetectBegin(args);
        }

        /// <summary>Notes whether an older or a newer version of the bundle is installed.</summary>
        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            if (args.Operation == RelatedOperation.MajorUpgrade)
            {
                this.VersionStatus = VersionStatus.OlderInstalled;
            }
            else if (args.Operation == RelatedOperation.Downgrade)
            {
                this.VersionStatus = VersionStatus.NewerAlreadyInstalled;
            }

            base.OnDetectRelatedBundle(args);
        }

        /// <summary>Sets the state after detection and lets the strategy detect what it needs.</summary>
        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            this.PackageInstallationStrategy.DetectAdditionalInformation();
            if (args.Status != 0)
            {
                this.State = BurnInstallationState.Failed;
            }
            else
            {
                this.State = this.VersionStatus == VersionStatus.NewerAlreadyInstalled ? BurnInstallationState.DetectedNewer : BurnInstallationState.Detected;
            }

            base.OnDetectComplete(args);
        }

        /// <summary>Plans a package as the strategy decides for the planned action.</summary>
        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
        {
            RequestState? state = this.PackageInstallationStrategy.PlanPackage(this.PlannedAction, args.PackageId);
            if (state.HasValue)
            {
                args.State = state.Value;
            }

            base.OnPlanPackageBegin(args);
        }

        /// <summary>Plans an MSI feature as the strategy decides for the planned action.</summary>
        protected override void OnPlanMsiFeature(PlanMsiFeatureEventArgs args)
        {
            FeatureState? state = this.PackageInstallationStrategy.PlanMsiFeature(this.PlannedAction, args.PackageId, args.FeatureId);
            if (state.HasValue)
            {
                args.State = state.Value;
            }

            base.OnPlanMsiFeature(args);
        }

        /// <summary>Applies a successful plan.</summary>
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            base.OnPlanComplete(args);
            if (args.Status == 0)
            {
                this.Engine.Apply(IntPtr.Zero);
            }
        }

        /// <summary>Sets the applying state.</summary>
        protected override void OnApplyBegin(ApplyBeginEventArgs args)
        {
            this.State = BurnInstallationState.Applying;
            base.OnApplyBegin(args);
        }

        /// <summary>Sets the state after applying and asks for a restart when one is required.</summary>
        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            this.State = args.Status == 0 ? BurnInstallationState.Applied : BurnInstallationState.Failed;
            if (args.Restart == ApplyRestart.RestartRequired)
            {
                this.MainForm.Invoke(new MethodInvoker(this.AskForRestart));
                if (this.Model.RestartConfirmed)
                {
                    args.Result = Result.Restart;
                }
            }

            base.OnApplyComplete(args);
        }

        /// <summary>Gets the action that Burn is planning.</summary>
        private LaunchAction PlannedAction => (LaunchAction)this.Engine.NumericVariables["WixBundleAction"];

        /// <summary>Asks the user whether to restart now, and tells the model a yes.</summary>
        private void AskForRestart()
        {
            DialogResult result = MessageBox.Show(this.MainForm, Localisation.WixBootstrapper_RestartPendingDialogBody, Localisation.WixBootstrapper_RestartPendingDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                this.Model.SetRestartConfirmed();
            }
        }
    }
}
