using System;
using AlteRen.UI.Properties;

namespace AlteRen.UI.Pages
{
    /// <summary>The first page of an installation.</summary>
    public class WelcomePage : InfoPage
    {
        /// <summary>Creates the page with its texts.</summary>
        public WelcomePage() : base(Localisation.WelcomePage_Title, Localisation.WelcomePage_Info) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.WelcomePage;
    }

    /// <summary>The first page of an update.</summary>
    public class UpdateWelcomePage : InfoPage
    {
        /// <summary>Creates the page with its texts.</summary>
        public UpdateWelcomePage() : base(Localisation.UpdatePage_Title, Localisation.UpdateWelcomePage_Info) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.UpdateWelcomePage;
    }

    /// <summary>The first page of an uninstallation, which asks to confirm it.</summary>
    public class UninstallConfirmationPage : InfoPage
    {
        /// <summary>Creates the page with its texts.</summary>
        public UninstallConfirmationPage()
            : base(Localisation.UninstallConfirmationPage_Title, Localisation.UninstallConfirmationPage_Description + Environment.NewLine + Environment.NewLine + Localisation.UninstallConfirmationPage_Status) { }

        /// <inheritdoc />
        public override PageType PageType => PageType.UninstallConfirmationPage;
    }
}
