/*
 * Configuration tab for the Caisse application: it shows the store code from the options map and
 * writes it back as CaisseOptions under the key "Caisse", refusing an empty code.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Parametrage.AppAccess.Configurations
{
    /// <summary>
    /// Options de l'application Caisse
    /// </summary>
    public class CaisseOptions : RepCommon.IAppConfig
    {
        /// <summary>code du magasin de la caisse</summary>
        public string Magasin;
    }

    /// <summary>
    /// Onglet de configuration de l'application Caisse : le magasin est obligatoire
    /// </summary>
    internal class Caisse : UserControl, IAppConfigControl
    {
        private readonly TextBox textBoxMagasin = new TextBox() { Name = "textBoxMagasin", Location = new Point(12, 32), Width = 200 };
        private readonly Label labelErreur = new Label() { Name = "labelErreur", Location = new Point(12, 60), AutoSize = true, ForeColor = Color.Red, Visible = false, Text = "Le magasin de la caisse est obligatoire." };

        public Caisse()
        {
            this.Size = new Size(400, 300);
            this.Controls.Add(new Label() { Text = "Magasin de la caisse :", Location = new Point(12, 12), AutoSize = true });
            this.Controls.Add(this.textBoxMagasin);
            this.Controls.Add(this.labelErreur);
        }

        public void LoadOptions(Dictionary<string, RepCommon.IAppConfig> options)
        {
            RepCommon.IAppConfig option;
            // Only a CaisseOptions stored under "Caisse" is shown; a missing key or an object of
            // another type leaves the box unchanged.
            if (options.TryGetValue("Caisse", out option) && option is CaisseOptions caisse)
                this.textBoxMagasin.Text = caisse.Magasin;
        }

        public bool SaveOptions(Dictionary<string, RepCommon.IAppConfig> options)
        {
            // A code made only of spaces counts as empty; the saved value is trimmed the same way.
            bool vide = this.textBoxMagasin.Text.Trim() == "";
            this.labelErreur.Visible = vide;
            if (vide)
            {
                this.textBoxMagasin.Focus();
                // Returning false leaves the options map untouched, with the red message shown and
                // focus in the box.
                return false;
            }
            // A new CaisseOptions replaces any previous entry under this key.
            options["Caisse"] = new CaisseOptions() { Magasin = this.textBoxMagasin.Text.Trim() };
            return true;
        }
    }
}
