using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlteRen.Model;
using AlteRen.UI.Pages;
using AlteRen.UI.Properties;

namespace AlteRen.UI
{
    /// <summary>
    /// The main window of the wizard: it shows the pages that the model sets, one at a time,
    /// and the buttons that move between them.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Panel pagePanel = new Panel { Dock = DockStyle.Fill };
        private readonly Button prevButton = new Button { Text = Localisation.MainForm_Prev, Width = 90 };
        private readonly Button nextButton = new Button { Text = Localisation.MainForm_Next, Width = 90 };
        private readonly Button cancelButton = new Button { Text = Localisation.MainForm_Cancel, Width = 90 };
        private readonly Button finishButton = new Button { Text = Localisation.MainForm_Finish, Width = 90, Visible = false };
        private readonly List<BasePage> pages = new List<BasePage>();
        private BasePage currentPage;

        /// <summary>Creates the window for the model.</summary>
        public MainForm(IModel model)
        {
            this.Model = model;
            this.Text = Localisation.MainForm_Title;
            this.ClientSize = new Size(520, 380);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            buttonPanel.Controls.AddRange(new Control[] { this.cancelButton, this.finishButton, this.nextButton, this.prevButton });
            this.Controls.Add(this.pagePanel);
            this.Controls.Add(buttonPanel);

            this.prevButton.Click += (sender, e) => this.GoToPage(-1, this.currentPage.OnPrevious);
            this.nextButton.Click += (sender, e) => this.GoToPage(1, this.currentPage.OnNext);
            this.cancelButton.Click += (sender, e) => this.Model.DoRequestCancelation();
            this.finishButton.Click += (sender, e) => this.Model.CompleteInstallation();
            this.FormClosing += (sender, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    this.Model.DoRequestCancelation();
                }
            };
            this.FormClosed += (sender, e) => this.currentPage?.StopPageActions();

            model.SetPages += this.OnSetPages;
            model.CancelDialog += this.OnCancelDialog;
            model.InstallationActionFinished += this.OnInstallationActionFinished;
        }

        /// <summary>Gets the model of the wizard.</summary>
        public IModel Model { get; }

        /// <summary>Gets or sets whether the Prev button is enabled.</summary>
        public bool PrevButtonEnable { get => this.prevButton.Enabled; set => this.prevButton.Enabled = value; }

        /// <summary>Gets or sets whether the Next button is enabled.</summary>
        public bool NextButtonEnable { get => this.nextButton.Enabled; set => this.nextButton.Enabled = value; }

        /// <summary>Gets or sets whether the Cancel button is enabled.</summary>
        public bool CancelButtonEnable { get => this.cancelButton.Enabled; set => this.cancelButton.Enabled = value; }

        /// <summary>Gets or sets whether the Next button is shown.</summary>
        public bool NextButtonVisible { get => this.nextButton.Visible; set => this.nextButton.Visible = value; }

        /// <summary>Gets or sets whether the Finish button is shown.</summary>
        public bool FinishButtonVisible { get => this.finishButton.Visible; set => this.finishButton.Visible = value; }

        /// <summary>Creates and initialises the listed pages and shows the first.</summary>
        private void OnSetPages(List<PageType> pageTypes)
        {
            foreach (PageType pageType in pageTypes)
            {
                var page = (BasePage)Activator.CreateInstance(Type.GetType(typeof(BasePage).Namespace + "." + pageType));
                page.MainForm = this;
                page.Model = this.Model;
                page.Dock = DockStyle.Fill;
                page.Init();
                this.pages.Add(page);
            }

            this.ShowPage(this.pages[0]);
        }

        /// <summary>Shows a page with the buttons that it makes active.</summary>
        private void ShowPage(BasePage page)
        {
            this.currentPage = page;
            this.Model.CurrentPage = page.PageType;
            this.pagePanel.Controls.Clear();
            this.pagePanel.Controls.Add(page);
            this.PrevButtonEnable = page.PrevButtonActive && this.pages.IndexOf(page) > 0;
            this.NextButtonEnable = page.NextButtonActive;
            this.CancelButtonEnable = page.CancelButtonActive;
            this.NextButtonVisible = true;
            this.FinishButtonVisible = false;
            page.OnEnter();
        }

        /// <summary>Lets the shown page act on leaving, then shows the page that lies the given steps away.</summary>
        private void GoToPage(int steps, Action leave)
        {
            leave();
            this.ShowPage(this.pages[this.pages.IndexOf(this.currentPage) + steps]);
        }

        /// <summary>Shows the success or the failed page when the installation action has finished.</summary>
        private void OnInstallationActionFinished()
        {
            PageType pageType = this.Model.InstallationStatus == InstallationStatus.Success ? PageType.SuccessPage : PageType.FailedPage;
            this.ShowPage(this.pages.Find(page => page.PageType == pageType));
        }

        /// <summary>Asks the user whether to cancel the setup.</summary>
        private void OnCancelDialog(out DialogResult result)
        {
            result = MessageBox.Show(this, Localisation.CancelDialogBody, Localisation.CancelDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
