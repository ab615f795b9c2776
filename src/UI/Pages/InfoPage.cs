using System.Drawing;
using System.Windows.Forms;

namespace AlteRen.UI.Pages
{
    /// <summary>A page with a title and an info text.</summary>
    public class InfoPage : BasePage
    {
        private readonly Label titleLabel = new Label { Location = new Point(20, 16), Size = new Size(480, 30), Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold) };
        private readonly Label infoLabel = new Label { Location = new Point(20, 56), Size = new Size(480, 90) };

        /// <summary>Creates the page with its title and info text.</summary>
        public InfoPage(string title, string info)
        {
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.infoLabel);
            this.SetTitle(title);
            this.SetInfo(info);
        }

        /// <summary>Sets the title.</summary>
        public void SetTitle(string title)
        {
            this.titleLabel.Text = title;
        }

        /// <summary>Sets the info text.</summary>
        public void SetInfo(string info)
        {
            this.infoLabel.Text = info;
        }
    }
}
