/*
 * Drives the AppConfig window for MetierAppAccess records and checks both what it shows and what
 * it writes to the app_externe table. Records come either fresh from MetierAppAccess.Nouveau or
 * through Saved, which stores one and reloads it, and Column and Db read the rows back afterwards.
 * Modal message boxes are answered by Answer, which is armed before the click that opens them.
 * Child windows such as AppShowBind or AppChoice are found through Application.OpenForms by type
 * name. Test parallelization is turned off for the assembly, since every test shares the static
 * current user's profile and the one set of open forms.
 */
using Parametrage.AppAccess;
using RepGestionBase;
using solsaVex.ClientApi.WebConnect;
using System;
using System.Linq;
using System.Windows.Forms;
using VegaControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Parametrage.AppAccess.Tests
{
    /// <summary>
    /// La fenêtre AppConfig, ouverte pour de vrai (sous Xvfb) sur la base et le remplaçant de l'API que tests/run démarre
    /// </summary>
    public class AppConfigTests
    {
        /// <summary>
        /// Runs once, before the first test. It inserts a profile and puts its key, returned by
        /// RETURNING, into the current user, so the profile checks and every saved record point at
        /// a row that exists.
        /// </summary>
        static AppConfigTests()
        {
            Replicateur.CurrentUser.No_Profil = Convert.ToInt64(Db.Value("INSERT INTO profil (libelle) VALUES ('Profil de test') RETURNING no_profil"));
        }

        /// <summary>
        /// Searches nested controls too. Single throws when the name is missing or used twice, and
        /// the cast throws on the wrong control type.
        /// </summary>
        static T Find<T>(Control form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

        /// <summary>
        /// The form is shown modeless, then DoEvents lets its load and layout messages run before
        /// the caller reads the controls.
        /// </summary>
        static AppConfig Open(MetierAppAccess access)
        {
            var form = new AppConfig(access);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Répond à la prochaine boîte de message
        /// </summary>
        static void Answer(DialogResult answer)
        {
            // A modal box blocks the clicking test until it closes, so this must run before that
            // click. The timer keeps ticking every 50 ms inside the box's message loop, and
            // setting DialogResult on the box it finds closes it. If no box appears, it keeps
            // ticking.
            var timer = new Timer() { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    timer.Stop();
                    box.DialogResult = answer;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Null when no such window is open; throws when two of that type are open.
        /// </summary>
        static Form OpenWindow(string typeName) { return Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.GetType().Name == typeName); }

        /// <summary>
        /// Gives a record as the form gets it for an existing row: a unique title and the test
        /// profile, saved, then read back by Charger so that the raw options JSON written straight
        /// into the row is part of it.
        /// </summary>
        static MetierAppAccess Saved(AppInfo app, string options = null, bool launcher = true)
        {
            var access = MetierAppAccess.Nouveau(app);
            access.SetAppAccessTitle("Poste " + Guid.NewGuid());
            access.SetAppAccessNoProfil(Replicateur.CurrentUser.No_Profil);
            access.SetAppAccessLauncherMode(launcher);
            using (var ctx = new ContexteMetier())
            {
                access.Sauvegarde(ctx, true);
                if (options != null)
                    Db.Exec($"UPDATE app_externe SET options = '{options}' WHERE no_app_externe = {access.NoAppExterne}");
                return MetierAppAccess.Charger(ctx, access.NoAppExterne.Value);
            }
        }

        [Fact]
        public void OpensForNewDeviceNewAssociationAndExistingRecord()
        {
            // A new Caisse device: the form fills in the current user's profile, hides the bind
            // and pause buttons and selects the first application row.
            var device = MetierAppAccess.Nouveau(AppInfo.Get("Caisse"));
            using (var form = Open(device))
            {
                Assert.Equal("Configuration du nouvel appareil", form.Text);
                Assert.Equal(Replicateur.CurrentUser.No_Profil, device.GetAppAccessNoProfil());
                Assert.False(Find<VButton>(form, "vButtonBind").Visible);
                Assert.False(Find<VButton>(form, "vButtonPause").Visible);
                Assert.True(Find<Panel>(form, "vPanel1").Visible);
                Assert.Equal(0, Find<BrowseAppInfo>(form, "browseAppInfo1").Selected);
                Assert.True(Find<TextBox>(form, "textBoxMagasin").Visible);
            }
            // A new Synchro record is titled as an association, not a device, and vPanel1 stays
            // hidden.
            using (var form = Open(MetierAppAccess.Nouveau(AppInfo.Get("Synchro"))))
            {
                Assert.Equal("Configuration de la nouvelle association", form.Text);
                Assert.False(Find<Panel>(form, "vPanel1").Visible);
            }
            // The $type entry names the options class, so the Caisse options load back with
            // Magasin PAR and fill the text box.
            var existing = Saved(AppInfo.Get("Caisse"), "{\"Caisse\":{\"$type\":\"Parametrage.AppAccess.Configurations.CaisseOptions, Parametrage.AppAccess\",\"Magasin\":\"PAR\"}}", launcher: false);
            using (var form = Open(existing))
            {
                Assert.Equal($"Configuration de l'appareil «{existing.GetAppAccessGuid()}»", form.Text);
                Assert.True(Find<VButton>(form, "vButtonBind").Visible);
                Assert.False(Find<Panel>(form, "vPanel1").Visible);
                Assert.Equal("PAR", Find<TextBox>(form, "textBoxMagasin").Text);
            }
            // Loading a number with no row gives null rather than throwing.
            using (var ctx = new ContexteMetier())
                Assert.Null(MetierAppAccess.Charger(ctx, -1));
        }

        /// <summary>
        /// Reads one column of one record as text; booleans come back as "True" or "False".
        /// </summary>
        static string Column(string column, long no) { return Convert.ToString(Db.Value($"SELECT {column} FROM app_externe WHERE no_app_externe = {no}")); }

        [Fact]
        public void OkSavesBindsAndShowsThePairing()
        {
            var access = MetierAppAccess.Nouveau(AppInfo.Get("Caisse"));
            var form = Open(access);
            Assert.Equal("OK", Find<Button>(form, "vButtonTemplateOk").Text);
            Find<TextBox>(form, "textBoxAssociationNom").Text = "Caisse 1";
            Find<VegaControl.Templates.VButtonTemplate>(form, "vButtonTemplateOk").PerformClick();
            // l'onglet refuse un magasin vide : rien n'est enregistré, la fenêtre reste ouverte sur cet onglet
            Assert.True(access.IsCreation());
            Assert.False(form.IsDisposed);
            Assert.True(Find<Label>(form, "labelErreur").Visible);

            Find<TextBox>(form, "textBoxMagasin").Text = "LYO";
            // Checking noLauncherMode is what turns launcher_mode to False in the saved row.
            var standalone = Find<CheckBox>(form, "noLauncherMode");
            Assert.True(standalone.Visible);
            standalone.Checked = true;
            Find<VegaControl.Templates.VButtonTemplate>(form, "vButtonTemplateOk").PerformClick();
            Assert.False(access.IsCreation());
            long no = access.NoAppExterne.Value;
            Assert.Equal("False", Column("launcher_mode", no));
            Assert.Equal("Caisse 1", Column("titre", no));
            Assert.Equal(Replicateur.CurrentUser.No_Profil.ToString(), Column("no_profil", no));
            Assert.Contains("\"Magasin\":\"LYO\"", Column("options", no));
            Assert.Equal("Caisse", Column("apps", no));

            var bind = OpenWindow("AppShowBind");
            Assert.NotNull(bind);
            Assert.Equal(access.GetAppAccessGuid(), Find<TextBox>(bind, "textBoxIdentifiant").Text);
            var secret = Find<TextBox>(bind, "textBoxSecret").Text;
            Assert.NotEmpty(Find<TextBox>(bind, "textBoxClé partagée").Text);
            // ce que montre l'association ouvre l'API à l'application
            var client = new ClientWebConnect(new Uri(new Uri(ApiClients.Url), "/api/WebConnect"));
            client.SetCredentials(access.GetAppAccessGuid(), secret);
            Assert.Equal(1, client.CatalogGetMagasins().Total);

            // Closing the pairing window also disposes the AppConfig form behind it.
            bind.Close();
            Application.DoEvents();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RebindAsksThenShowsANewBinding()
        {
            var access = Saved(AppInfo.Get("Synchro"));
            using (var form = Open(access))
            {
                // With No the confirmation is refused and no pairing window opens. With Yes the
                // pairing window opens and keeps the record's guid as its identifier.
                Answer(DialogResult.No);
                Find<VButton>(form, "vButtonBind").PerformClick();
                Assert.Null(OpenWindow("AppShowBind"));

                Answer(DialogResult.Yes);
                Find<VButton>(form, "vButtonBind").PerformClick();
                var bind = OpenWindow("AppShowBind");
                Assert.Equal(access.GetAppAccessGuid(), Find<TextBox>(bind, "textBoxIdentifiant").Text);
                bind.Close();
                Application.DoEvents();
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void PauseFlipsOnlyTheSuspendedFlag()
        {
            // The title is changed both in the text box and on the object, yet pause writes only
            // suspendu, so titre keeps the saved value.
            var access = Saved(AppInfo.Get("Caisse"));
            long no = access.NoAppExterne.Value;
            var title = access.GetAppAccessTitle();
            using (var form = Open(access))
            {
                var pause = Find<VButton>(form, "vButtonPause");
                Assert.Equal("Suspendre", pause.Text);
                Find<TextBox>(form, "textBoxAssociationNom").Text = "Renommé";
                access.SetAppAccessTitle("Renommé");
                pause.PerformClick();
                Assert.Equal("True", Column("suspendu", no));
                Assert.Equal(title, Column("titre", no));
                Assert.Equal("Reprendre", pause.Text);
                // Each press flips both the caption and the icon: Reprendre with RepSync while
                // suspended, Suspendre with RepBlocked once resumed.
                Assert.Equal("RepSync", pause.ImageFromIconPack);
                pause.PerformClick();
                Assert.Equal("False", Column("suspendu", no));
                Assert.Equal("Suspendre", pause.Text);
                Assert.Equal("RepBlocked", pause.ImageFromIconPack);
            }
        }

        [Fact]
        public void AppsAreAddedSelectedAndDeleted()
        {
            var access = MetierAppAccess.Nouveau(AppInfo.Get("Caisse"));
            using (var form = Open(access))
            {
                var list = Find<BrowseAppInfo>(form, "browseAppInfo1");
                var delete = Find<VButton>(form, "vButtonDelete");
                Assert.False(delete.Enabled);

                Find<VButton>(form, "vButtonAddApp").PerformClick();
                // Caisse, already on the record, is not offered, so only Inventaire shows. Closing
                // the choice without OK adds nothing.
                var choice = OpenWindow("AppChoice");
                Assert.Equal(new[] { "Inventaire" }, choice.Controls.OfType<ListBox>().Single().Items.Cast<AppInfo>().Select(a => a.Id));
                choice.Close();
                Application.DoEvents();
                Assert.Equal(new[] { "Caisse" }, access.GetAppAccessAppsId());

                Find<VButton>(form, "vButtonAddApp").PerformClick();
                choice = OpenWindow("AppChoice");
                var apps = choice.Controls.OfType<ListBox>().Single();
                Assert.Equal("Inventaire", apps.GetItemText(apps.Items[0]));
                var buttons = choice.Controls.OfType<Panel>().Single().Controls.OfType<Button>().ToList();
                Assert.All(buttons, b => Assert.True(b.Left >= 0 && b.Right <= choice.ClientSize.Width));
                buttons.Single(b => b.Text == "OK").PerformClick();
                Application.DoEvents();
                Assert.Equal(new[] { "Caisse", "Inventaire" }, access.GetAppAccessAppsId());
                Assert.Equal(2, list.Items.Count);
                // The added row, index 1, becomes the selection, and the group shows Inventaire's
                // settings, which have no store box.
                Assert.Equal(1, list.Selected);
                Assert.Equal("Configuration de Inventaire", Find<GroupBox>(form, "groupCfg").Text);
                Assert.False(Find<TextBox>(form, "textBoxMagasin").Visible);
                Assert.True(delete.Enabled);

                // le magasin vide de la Caisse refuse OK même quand la ligne d'une autre application est choisie
                Find<VegaControl.Templates.VButtonTemplate>(form, "vButtonTemplateOk").PerformClick();
                Assert.True(access.IsCreation());
                // The failed OK moves the view back to the Caisse settings and shows the error.
                Assert.Equal("Configuration de Caisse", Find<GroupBox>(form, "groupCfg").Text);
                Assert.True(Find<Label>(form, "labelErreur").Visible);

                list.Selected = 0;
                Application.DoEvents();
                Assert.True(Find<TextBox>(form, "textBoxMagasin").Visible);
                Assert.Equal("Configuration de Caisse", Find<GroupBox>(form, "groupCfg").Text);
                // After switching rows only one settings control sits in the group, so changing
                // rows replaces the control rather than stacking them.
                Assert.Single(Find<GroupBox>(form, "groupCfg").Controls.OfType<Configurations.IAppConfigControl>());

                Answer(DialogResult.No);
                // No keeps both rows. Yes removes the selected row, row 0 (Caisse), leaving
                // Inventaire alone, and deleting is disabled again with a single row, as at the
                // start.
                delete.PerformClick();
                Assert.Equal(2, list.Items.Count);
                Answer(DialogResult.Yes);
                delete.PerformClick();
                Assert.Equal(new[] { "Inventaire" }, access.GetAppAccessAppsId());
                Assert.Single(list.Items);
                Assert.False(delete.Enabled);
            }
        }
    }
}
