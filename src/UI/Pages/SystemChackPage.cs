using System;
using AlteRen.Core;
using AlteRen.UI.Properties;

namespace AlteRen.UI.Pages
{
    /// <summary>The page that checks this machine against the bundle's minimums before installing.</summary>
    public class SystemChackPage : InfoPage
    {
        private bool passed;

        /// <summary>Creates the page with its title.</summary>
        public SystemChackPage() : base(Localisation.SystemCheckPage_Title, string.Empty) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.SystemChackPage;

        /// <inheritdoc />
        public override bool NextButtonActive => this.passed;

        /// <summary>Runs the checks and lists each with its error.</summary>
        public override void OnEnter()
        {
            ActionCollection checks = this.Model.GetSystemChecksActions();
            this.passed = checks.Run();
            this.SetInfo(string.Join(Environment.NewLine, checks));
            this.MainForm.NextButtonEnable = this.passed;
        }
    }
}
