/*
 * Read-only dialog showing the server URL and the identifier, secret and shared key returned by
 * the binding call, so they can be copied into the application.
 */
namespace Parametrage.AppAccess
{
    using System.Drawing;
    using System.Windows.Forms;

    using LoadResources;
    using RepGestionBase;
    using VegaControl;
    using VegaControl.Templates;

    /// <summary>
    /// Détails d'association à saisir sur l'application.
    /// </summary>
    internal class AppShowBind : AvForm.VForm
    {
        public AppShowBind(MetierAppAccess access, MetierAppAccess.AppBindResponse bind)
        {
            this.Text = LoadPack.StringFormat("Association de «{0}»", access.GetAppAccessTitle());
            this.ClientSize = new Size(520, 200);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            int y = 12;
            // Each row is a label and a value, laid out 32 pixels apart from y = 12; after the
            // four rows y is 140, so OK sits at y = 144.
            foreach (var ligne in new[] { new[] { "Serveur", ApiClients.Url }, new[] { "Identifiant", bind.Guid }, new[] { "Secret", bind.Secret }, new[] { "Clé partagée", bind.SharedKey } })
            {
                this.Controls.Add(new VLabel() { Text = ligne[0] + " :", Location = new Point(12, y + 3), AutoSize = true });
                // Read-only text boxes, rather than labels, let the values be selected and copied;
                // each box is named from its label, for example textBoxSecret.
                this.Controls.Add(new TextBox() { Name = "textBox" + ligne[0], Text = ligne[1], ReadOnly = true, Location = new Point(120, y), Width = 388 });
                y += 32;
            }
            var ok = new VButtonTemplate() { ButtonTemplate = VButtonTemplateType.Ok, Location = new Point(433, y + 4) };
            ok.Click += (s, e) => this.Close();
            this.Controls.Add(ok);
        }
    }
}
