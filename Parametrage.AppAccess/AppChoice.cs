/*
 * Modal list of the known applications of one type, minus those whose Id is in the excluded set;
 * the caller reads ChoosenApp once the window has closed.
 */
namespace Parametrage.AppAccess
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using VegaControl.Templates;

    /// <summary>
    /// Choix d'une application d'un type, parmi celles qui ne sont pas exclues.
    /// </summary>
    internal class AppChoice : AvForm.VForm
    {
        private readonly ListBox listApps = new ListBox() { Dock = DockStyle.Fill, DisplayMember = "Title" };
        private readonly VButtonTemplate vButtonTemplateOk = new VButtonTemplate() { ButtonTemplate = VButtonTemplateType.Ok, Anchor = AnchorStyles.Right };
        private readonly VButtonTemplate vButtonTemplateCancel = new VButtonTemplate() { ButtonTemplate = VButtonTemplateType.Cancel, Anchor = AnchorStyles.Right };

        /// <summary>
        /// L'application choisie, null si la fenêtre est fermée sans choix
        /// </summary>
        public AppInfo ChoosenApp { get; private set; }

        public AppChoice(AppInfo.AppType type, bool allowCancel, HashSet<string> excluded)
        {
            this.Text = "Ajouter une application";
            this.ClientSize = new Size(300, 240);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // The excluded set must not be null, since Contains is called for each application of
            // the requested type.
            foreach (var app in AppInfo.All.Where(a => a.Type == type && !excluded.Contains(a.Id)))
                this.listApps.Items.Add(app);
            var bas = new Panel() { Dock = DockStyle.Bottom, Height = 40, Width = this.ClientSize.Width };
            this.vButtonTemplateOk.Location = new Point(210, 8);
            this.vButtonTemplateCancel.Location = new Point(129, 8);
            // When cancelling is not allowed, OK or a double click on an entry are the only
            // buttons that end the choice.
            this.vButtonTemplateCancel.Visible = allowCancel;
            bas.Controls.Add(this.vButtonTemplateOk);
            bas.Controls.Add(this.vButtonTemplateCancel);
            this.Controls.Add(this.listApps);
            this.Controls.Add(bas);
            this.vButtonTemplateOk.Click += (s, e) => this.Choose();
            this.listApps.DoubleClick += (s, e) => this.Choose();
            this.vButtonTemplateCancel.Click += (s, e) => this.Close();
            // The first entry is preselected, so OK chooses without an extra click. With an empty
            // list, nothing is selected and OK closes with ChoosenApp null.
            if (this.listApps.Items.Count > 0)
                this.listApps.SelectedIndex = 0;
        }

        private void Choose()
        {
            // The 'as' cast yields null when no entry is selected, so choosing then gives the same
            // result as cancelling.
            this.ChoosenApp = this.listApps.SelectedItem as AppInfo;
            this.Close();
        }
    }
}
