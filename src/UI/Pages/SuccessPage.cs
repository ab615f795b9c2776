using AlteRen.Core;

using AlteRen.UI.Properties;


namespace AlteRen.UI.Pages
{
    /// <summary>
    /// Страница с успешным завершением инсталляции/деинсталляции.
    /// </summary>
    public class SuccessPage : InfoPage
    {
        /// <summary>
        /// Конструктор по-умолчанию.
        /// </summary>
        public SuccessPage() : base(string.Empty, string.Empty) { }

        /// <summary>
        /// Получить тип страницы.
        /// </summary>
        public override PageType PageType
        {
            get
            {
                return PageType.SuccessPage;
            }
        }

        /// <summary>
        /// Вызывается, когда страница отображается пользователю.
        /// </summary>
        public override void OnEnter()
        {
            // An installation and an update get the install texts; only an uninstallation gets
            // the uninstall texts and button layout.
            if (Model.InstallType != InstallType.Uninstallation)
            {
                InitControlsForInstall();
                return;
            }

            InitControlsForUninstall();
        }

        /// <summary>
        /// Инициализация компонентов страницы для установки.
        /// </summary>
        private void InitControlsForInstall()
        {
            MainForm.PrevButtonEnable = false;
            // On the install path the Next button is disabled but left visible, while the
            // uninstall path hides it instead; Finish is the only active button either way.
            MainForm.NextButtonEnable = false;
            MainForm.CancelButtonEnable = false;
            MainForm.FinishButtonVisible = true;
            // Title and info are set on each entry rather than in the constructor, which passes
            // empty strings because the install type is known only from Model.
            SetTitle(Localisation.ExitPage_TitleConfirm);
            SetInfo(Localisation.ExitPage_InfoConfirm);
        }

        /// <summary>
        /// Инициализация компонентов страницы для деинсталяции.
        /// </summary>
        private void InitControlsForUninstall()
        {
            MainForm.PrevButtonEnable = false;
            MainForm.CancelButtonEnable = false;
            MainForm.NextButtonVisible = false;
            MainForm.FinishButtonVisible = true;
            SetTitle(Localisation.ExitPage_UninstTitleConfirm);
            SetInfo(Localisation.ExitPage_UninstInfoConfirm);
        }
    }
}
