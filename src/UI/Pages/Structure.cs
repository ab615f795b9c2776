/*
 * Lists the wizard pages that SetPages receives as an ordered list and that CurrentPage names,
 * plus the three values InstallationStatus can take.
 */
namespace AlteRen.UI.Pages
{
    public enum PageType
    {
        UpdatePage,
        UpdateWelcomePage,
        WelcomePage,
        AlreadyInstallPage,
        SystemChackPage,
        FolderselectionPage,
        InstallProgressPage,
        FailedPage,
        InstallFinish,
        SuccessPage,
        ReadMePage,
        UninstallConfirmationPage,
        UninstallPage
    }
}

namespace AlteRen.UI
{
    public enum InstallationStatus
    {
        InProgress,
        Success,
        Failed
    }
}
