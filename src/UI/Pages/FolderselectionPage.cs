using System;
using System.Drawing;
using System.Windows.Forms;
using AlteRen.UI.Properties;

namespace AlteRen.UI.Pages
{
    /// <summary>The page where the user chooses the installation folder.</summary>
    public class FolderselectionPage : InfoPage
    {
        private readonly TextBox folderBox = new TextBox { Location = new Point(20, 176), Width = 380 };
        private readonly Button chooseButton = new Button { Location = new Point(410, 174), Width = 90, Text = Localisation.FolderSelectionPage_ButtonChoose };

        /// <summary>Creates the page with its texts, the folder box and the Choose button.</summary>
        public FolderselectionPage() : base(Localisation.FolderSelectionPage_Title, Localisation.FolderSelectionPage_Info)
        {
            this.Controls.Add(new Label { Location = new Point(20, 154), AutoSize = true, Text = Localisation.FolderSelectionPage_Description });
            this.Controls.Add(this.folderBox);
            this.Controls.Add(this.chooseButton);
            this.folderBox.TextChanged += (sender, e) => this.MainForm.NextButtonEnable = this.NextButtonActive;
            this.chooseButton.Click += this.OnChoose;
        }

        /// <inheritdoc />
        public override PageType PageType => PageType.FolderselectionPage;

        /// <inheritdoc />
        public override bool NextButtonActive => !string.IsNullOrWhiteSpace(this.folderBox.Text);

        /// <summary>Shows the model's installation folder.</summary>
        public override void OnEnter()
        {
            this.folderBox.Text = this.Model.InstallDir;
        }

        /// <summary>Hands the chosen folder to the model.</summary>
        public override void OnNext()
        {
            this.Model.InstallDir = this.folderBox.Text;
        }

        /// <summary>Lets the user pick the folder in a folder browser.</summary>
        private void OnChoose(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { Description = Localisation.FolderSelectionPage_FolderDlgDescription, SelectedPath = this.folderBox.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.folderBox.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
