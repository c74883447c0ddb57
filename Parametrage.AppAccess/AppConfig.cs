/*
 * This dialog edits an app-access record held by a MetierAppAccess: its name, its profile, its
 * launcher mode, the list of installed apps and each app's options. The constructor sets the
 * caption from the creation state and the first app's type. It builds one options panel per app Id
 * by reflection, fills the app list and selects the first app. Picking a line swaps which panel is
 * visible inside groupCfg, and adding or deleting an app rebuilds the panels and the list. OK
 * gathers the options of every panel into one dictionary, stores it on the record, then saves it
 * and, for a new record, binds it, all inside SGBDM.Action. Pause saves only the suspended flag,
 * and re-bind asks for a new binding on the stored Guid.
 */
namespace Parametrage.AppAccess
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    using AvTextBox;


    using LienSGBDM;

    using Listes;

    using logger;

    using LoadResources;

    using solsaVex.ClientApi.Core;

    using RepCommon;

    using RepGestionBase;

    using RepMetier;

    using TemplateObjet.API;

    using VegaControl;
    using VegaControl.Templates;

    /// <summary>
    /// Configuration d'une application d'accès.
    /// </summary>
    internal class AppConfig : AvForm.VForm
    {
        /// <summary>
        /// The record being edited. It is set only by the constructor taking a MetierAppAccess, and
        /// every handler reads it without a null check.
        /// </summary>
        private MetierAppAccess      _Access;
        /// <summary>
        /// The app whose panel is shown. ChangeConfigurationForApp sets it, and the delete handler
        /// reads its Title and Id.
        /// </summary>
        private AppInfo              CurrentSelectedApp;
        /// <summary>
        /// Maps an app Id to its options panel, or to null when no class matches the Id.
        /// CreateConfigPanels fills it, and ChangeConfigurationForApp and the OK handler read it.
        /// </summary>
        private Dictionary<string, Parametrage.AppAccess.Configurations.IAppConfigControl> _ConfigsPanel = new Dictionary<string, Parametrage.AppAccess.Configurations.IAppConfigControl>();

        public AppConfig()
        {
            InitializeComponent();
            // Each list line shows its app by Id: this per-line callback writes appInfo.Id into
            // the line's first cell.
            this.browseAppInfo1.AppelLigneParLigne += (items, appInfo, listItem) =>
            {
                listItem.data[0].Text = appInfo.Id;
            };
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so every control exists before the
        /// record's values are copied into it.
        /// </summary>
        public AppConfig(MetierAppAccess app): this()
        {
            this._Access = app;

            // An empty or null app list falls back to Device, which picks the device wording of
            // the caption.
            var appType = app.AppsInfo != null && app.AppsInfo.Length > 0 ? app.AppsInfo[0].Type : AppInfo.AppType.Device;

            if (app.IsCreation())
            {
                if (appType == AppInfo.AppType.Headless)
                    this.Text = LoadPack.StringFormat("Configuration de la nouvelle association");
                else
                    this.Text = LoadPack.StringFormat("Configuration du nouvel appareil");
                // Re-linking and suspending need an existing record, so both are hidden while
                // creating.
                this.vButtonBind.Visible = false;
                this.vButtonPause.Visible = false;
            }
            else
            {
                if (appType == AppInfo.AppType.Headless)
                    this.Text = LoadPack.StringFormat("Configuration de l'association «{0}»", app.GetAppAccessGuid());
                else
                    this.Text = LoadPack.StringFormat("Configuration de l'appareil «{0}»", app.GetAppAccessGuid());
            }

            this.textBoxAssociationNom.Text = this._Access.GetAppAccessTitle();
            // A link without a profile (0) defaults to the current user's profile before the
            // picker is filled.
            if (this._Access.GetAppAccessNoProfil() == 0)
                this._Access.SetAppAccessNoProfil(Convert.ToInt64(Replicateur.CurrentUser.No_Profil));
            this.avRechercheAssociationNoProfil.ChoixNo = this._Access.GetAppAccessNoProfil();
            // Brings the pause button's label and icon in line with the stored suspended flag
            // before the form is shown.
            this.UpdatePauseButton();

            this.textBoxAssociationNom.Focus();
            // Panels must exist before the list is filled, because ChangeConfigurationForApp
            // indexes _ConfigsPanel by the selected Id and the dictionary indexer throws
            // KeyNotFoundException for an Id with no entry.
            this.CreateConfigPanels();
            // AppsInfo is assumed non-empty here, unlike the guarded checks above that fall back
            // to Device.
            this.AppListRefresh(this._Access.AppsInfo[0]);
        }

        /// <summary>
        /// Rebuilds the list from AppsInfo in order and selects the line whose Id matches. For apps
        /// A, B, C with B requested, B is the second line added, so Count - 1 gives index 1.
        /// </summary>
        private void AppListRefresh(AppInfo selectAppInfo)
        {
            int selectIndex = -1;
            this.browseAppInfo1.Items.Clear();

            foreach (AppInfo appInfo in this._Access.AppsInfo)
            {
                this.browseAppInfo1.AddLigne(appInfo);
                // Selection is matched by Id, not by reference, so an AppInfo taken from the
                // chooser still selects its line.
                if (appInfo.Id == selectAppInfo.Id)
                    selectIndex = this.browseAppInfo1.Items.Count - 1;
            }

            // When the requested app is no longer in the list, nothing is selected and the shown
            // panel is left unchanged.
            if (selectIndex >= 0)
            {
                this.browseAppInfo1.Refresh();
                this.browseAppInfo1.Selected = selectIndex;

                // The matching panel is shown here directly; the list selection set above is only
                // visual on this path.
                this.ChangeConfigurationForApp(selectAppInfo);
            }
        }

        /// <summary>
        /// Decides whether the app list column is shown, then creates the panels still missing. It
        /// is safe to call repeatedly: apps that already have an entry are skipped.
        /// </summary>
        private void CreateConfigPanels()
        {
            // With no apps, appInfo is null, and the launcher test further down treats a null app
            // as supporting launcher mode.
            AppInfo appInfo = this._Access.AppsInfo != null && this._Access.AppsInfo.Length > 0 ? this._Access.AppsInfo[0] : null;
            var appType = appInfo != null ? appInfo.Type : AppInfo.AppType.Device;

            // The app list column is shown when more than one app is installed, or for a device in
            // launcher mode whose first app supports it; a headless link with a single app shows
            // only its options panel.
            bool applyOrganizeFlag = this._Access.GetAppAccessAppsId().Length > 1 || (appType == AppInfo.AppType.Device && this._Access.GetAppAccessLauncherMode() && (appInfo == null || appInfo.SupportLauncherMode));

            this.vPanel1.Visible = applyOrganizeFlag;
            // The standalone option is offered only on creation, when the single app would get
            // the launcher.
            this.noLauncherMode.Visible = applyOrganizeFlag && this._Access.IsCreation() && this._Access.GetAppAccessAppsId().Length == 1;

            foreach (var app in this._Access.AppsInfo)
            {
                // Panels are created once per app Id and reused, so calling this again after
                // adding an app only builds the new one; panels of removed apps stay in the group,
                // hidden.
                if (!this._ConfigsPanel.ContainsKey(app.Id))
                {
                    Parametrage.AppAccess.Configurations.IAppConfigControl configPanel = null;

                    // The panel type is looked up by name: the app Id must match a class name in
                    // Parametrage.AppAccess.Configurations of this assembly, otherwise the app
                    // gets no panel and its entry is stored as null.
                    Type typeApp = Assembly.GetExecutingAssembly().GetType("Parametrage.AppAccess.Configurations." + app.Id);
                    if (typeApp != null)
                    {
                        configPanel = Activator.CreateInstance(typeApp) as Parametrage.AppAccess.Configurations.IAppConfigControl;
                        try
                        {
                        // A failure while reading options is only logged; the panel is still added
                        // and keeps whatever values it had before the failing call.
                        configPanel.LoadOptions(this._Access.GetAppAccessOptions());
                        }
                        catch (Exception ex)
                        {
                            ULog.AppLog.Error(ex, "Erreur lors de la lecture des paramètres, des paramètres ont du être restaurés à leur valeur par défaut !");
                        }
                        var panelAsControl = configPanel as Control;
                        // Width reserved around the panel: both margins, plus the app list column
                        // only when it is shown.
                        var width = this.vPanelMargeDroit.Width + this.vPanelMargeGauche.Width + (applyOrganizeFlag ? this.vPanel1.Width : 0);
                        // The form only grows, never shrinks, so adding a small panel after a
                        // large one keeps the larger size. Height is at least 200 plus 400; e.g. a
                        // 300 px high panel gives max(Height, 600).
                        this.Size = new Size(Math.Max(this.Width, width + panelAsControl.Width), Math.Max(this.Height, 200 + Math.Max(panelAsControl.Height, 400)));
                        // Filling groupCfg lets the panel take all the group's space; it stays
                        // hidden until its app is selected.
                        panelAsControl.Dock = DockStyle.Fill;
                        panelAsControl.Visible = false;
                        this.groupCfg.Controls.Add(panelAsControl);
                        this._ConfigsPanel[app.Id] = configPanel;
                    }
                    else
                    {
                        // Marqué à null pour ne pas toujours rechercher au prochain appel.
                        this._ConfigsPanel[app.Id] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the panel of appInfo and hides every other child of groupCfg. It also records the
        /// app as current and updates the delete button.
        /// </summary>
        private void ChangeConfigurationForApp(AppInfo appInfo)
        {
            this.CurrentSelectedApp = appInfo;

            // Layout is suspended so hiding every panel and showing one happens in a single layout
            // pass.
            this.SuspendLayout();
            try
            {
                // The last remaining app cannot be removed: deletion is enabled only when more
                // than one app is installed.
                this.vButtonDelete.Enabled = this._Access.GetAppAccessAppsId().Length > 1 && appInfo != null;
                // appInfo is dereferenced here, so callers must pass a non-null app.
                this.groupCfg.Text = string.Format("Configuration de {0}", appInfo.Title);

                // This hides every child, including the designer's panel3, not only the app
                // panels.
                foreach (Control cfg in this.groupCfg.Controls)
                    cfg.Visible = false;

                // Afficher le panel demandé.
                if (this._ConfigsPanel[appInfo.Id] is Control cfgAsControl)
                    cfgAsControl.Visible = true;
            }
            finally
            {
                // Passing true makes the layout deferred by SuspendLayout run now, so the shown
                // panel is sized to the group at once.
                this.ResumeLayout(true);
            }
        }

        private void UpdatePauseButton()
        {
            // The label names the action the button would take: a suspended record offers
            // "Reprendre", an active one "Suspendre".
            this.vButtonPause.Text = this._Access.GetAppAccessSuspended() ? "Reprendre" : "Suspendre";
            this.vButtonPause.ImageFromIconPack = this._Access.GetAppAccessSuspended() ? "RepSync" : "RepBlocked";
        }

        private void vButtonTemplateCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            // Read before saving, this value decides whether the save step also asks for a
            // binding.
            bool          isCreation     = this._Access.IsCreation();
            MetierAppAccess.AppBindResponse bindParams = null;

            // Name and profile are copied onto the record before the panels are checked. A
            // refusing panel therefore leaves these values set on the in-memory record, though
            // nothing is saved.
            this._Access.SetAppAccessTitle(this.textBoxAssociationNom.Text);
            this._Access.SetAppAccessNoProfil(this.avRechercheAssociationNoProfil.ChoixNo);
            // The standalone option only applies on creation with exactly one app; otherwise the
            // stored launcher mode is kept.
            if (this.noLauncherMode.Checked && isCreation && this._Access.GetAppAccessAppsId().Length == 1)
                this._Access.SetAppAccessLauncherMode(false);

            // Used only to turn the Id of a refusing panel back into its AppInfo so that its panel
            // can be shown.
            var appInfoById = new Dictionary<string, AppInfo>();
            foreach (var app in this._Access.AppsInfo)
                appInfoById[app.Id] = app;

            var configs = new Dictionary<string, IAppConfig>();
            // Each panel writes its options into the shared dictionary; the first one that refuses
            // stops the save before anything is stored, and its panel is brought to front.
            foreach (var appId in this._Access.GetAppAccessAppsId())
                if (this._ConfigsPanel.ContainsKey(appId) &&
                    this._ConfigsPanel[appId] != null &&
                    !this._ConfigsPanel[appId].SaveOptions(configs))
                {
                    this.ChangeConfigurationForApp(appInfoById[appId]); // Focus sur l'application qui n'a pas validée les modifications.
                    return;
                }
            // Options are replaced as a whole with what the panels returned, so apps without a
            // panel contribute nothing.
            this._Access.SetAppAccessOptions(configs);

            // bindParams carries the binding result from the first delegate, which saves through
            // c, to the second, which handles the windows. If it stays null, the dialog simply
            // closes.
            SGBDM.Action(
                this.FindForm(),
                c =>
                {
                    // The record must be saved before binding, since binding uses its Guid.
                    this._Access.Sauvegarde(c, true);
                    if (isCreation)
                        bindParams = c.APIs.GetApi<ClientCore>().AppPutBinding(this._Access.GetAppAccessGuid());
                },
                t =>
                {
                    // The pairing details are shown only after a new link is bound; the dialog
                    // then closes when that window returns control to it.
                    if (bindParams != null)
                    {
                        // The pairing window is owned by this dialog, and its ApresParentReactive
                        // event is what closes the dialog afterwards.
                        var showBind = new AppShowBind(this._Access, bindParams);
                        showBind.ApresParentReactive += (a, b) => this.Close();
                        showBind.ShowOwned(this);
                    }
                    else
                        this.Close();
                });
        }

        /// <summary>
        /// Asks for a new binding of the existing Guid and shows its pairing details. Unlike OK, it
        /// saves none of the dialog's edits.
        /// </summary>
        private void vButtonBind_Click(object sender, EventArgs e)
        {
            // Re-binding disables the previous access for good, hence the confirmation.
            if (MessageBox.Show("La réassociation va définitivement désactiver l'ancien accès.\r\nSouhaitez-vous continuer ?", @"Attention", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                MetierAppAccess.AppBindResponse bindParams = null;

                SGBDM.Action(
                    this.FindForm(),
                    c =>
                    {
                        // A new binding is requested for the same Guid; nothing else on the record
                        // is saved here.
                        bindParams = c.APIs.GetApi<ClientCore>().AppPutBinding(this._Access.GetAppAccessGuid());
                    },
                    t =>
                    {
                        // When no binding comes back, nothing is shown and the dialog stays open.
                        if (bindParams != null)
                        {
                            var showBind = new AppShowBind(this._Access, bindParams);
                            showBind.ApresParentReactive += (a, b) => this.Close();
                            showBind.ShowOwned(this);
                        }
                    });
            }
        }

        /// <summary>
        /// Flips the suspended flag and saves it at once, then refreshes the button. The toggle
        /// does not wait for OK, and Cancel does not undo it.
        /// </summary>
        private void vButtonPause_Click(object sender, EventArgs e)
        {
            SGBDM.Action(
                this.FindForm(),
                c =>
                {
                    // The suspended flag is flipped and saved on its own, without the other edits
                    // of the dialog.
                    this._Access.SetAppAccessSuspended(!this._Access.GetAppAccessSuspended());
                    this._Access.Sauvegarde(c, false);
                },
                t => this.UpdatePauseButton());
        }

        private void vButtonAddApp_Click(object sender, EventArgs e)
        {
            // Uses the same Device fallback as the constructor when the record has no apps yet.
            AppInfo.AppType appType = this._Access.AppsInfo != null && this._Access.AppsInfo.Length > 0 ? this._Access.AppsInfo[0].Type : AppInfo.AppType.Device;
            // The chooser is limited to the type of the first app and excludes the apps already
            // installed.
            var appChoice = new AppChoice(appType, true, new HashSet<string>(this._Access.GetAppAccessAppsId()));

            // The chosen app is applied when the chooser closes, not right after ShowOwned.
            appChoice.FormClosed += (snd, ea) =>
            {
                // Closing the chooser without a choice leaves the list untouched.
                if (appChoice.ChoosenApp != null)
                {
                    // The order matters: the Id is added first, then its panel is created, then
                    // the list is rebuilt. AppListRefresh ends in ChangeConfigurationForApp, which
                    // needs the new Id in _ConfigsPanel.
                    this._Access.AddAppAccessAppId(appChoice.ChoosenApp.Id);
                    this.CreateConfigPanels();
                    this.AppListRefresh(appChoice.ChoosenApp);
                }
            };

            appChoice.ShowOwned(this);
        }

        /// <summary>
        /// Follows a click on the list by showing the matching panel.
        /// </summary>
        private void browseAppInfo1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The AppInfo is carried in the second data cell of the line; lines without one are
            // ignored.
            if (this.browseAppInfo1.SelectedItem != null &&
                this.browseAppInfo1.SelectedItem.data[1].donnee is AppInfo appInfo)
                this.ChangeConfigurationForApp(appInfo);
        }

        /// <summary>
        /// Delete is enabled only while more than one app is installed, so after one removal at
        /// least one app remains for AppsInfo[0] below.
        /// </summary>
        private void vButtonDelete_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(
                    $"Vous êtes sur le point de supprimer l'application {this.CurrentSelectedApp.Title} de l'appareil {this.textBoxAssociationNom.Text}, souhaitez-vous continuer ?",
                    "Suppression ?",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The current app is removed, then the list is rebuilt and selection returns to
                // the first remaining app.
                this._Access.RemoveAppAccessAppId(this.CurrentSelectedApp.Id);
                this.CreateConfigPanels();
                this.AppListRefresh(this._Access.AppsInfo[0]);
            }
        }

        /// <summary>
        /// Holds the designer components created with it, such as fileSchema1, so that Dispose
        /// releases them.
        /// </summary>
        private IContainer components;
        private VButtonTemplate vButtonTemplateCancel;
        private VButtonTemplate vButtonTemplateOk;
        private VPanel panel1;
        private VPanel panel2;
        private VGroupBox groupCfg;
        private SchemaTextBox textBoxAssociationNom;
        private VLabel label1;
        private FileSchema fileSchema1;
        private VPanel vPanelMargeGauche;
        private VPanel vPanelMargeDroit;
        private VButton vButtonBind;
        private VButton vButtonPause;
        private VLabel label2;
        private AvRechFile avRechercheAssociationNoProfil;
        private VPanel vPanel1;
        private VButton vButtonAddApp;
        private BrowseAppInfo browseAppInfo1;
        private BColumnHeader bColumnHeader1;
        private VPanel panel3;
        private VCheckBox noLauncherMode;
        private VButton vButtonDelete;

        /// <summary>
        /// Releases the designer components only when disposing, then lets the base form release
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form: panel1 at the top holds the name and the profile picker, and panel2
        /// at the bottom holds the action buttons. vPanel1 on the left holds the app list with its
        /// add and delete buttons, and margin panels sit around groupCfg, which fills the rest.
        /// WinForms docks controls in reverse of the order they are added, so the top and bottom
        /// panels claim their edges first and groupCfg, added first, gets the leftover space.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.vButtonTemplateCancel = new VButtonTemplate();
            this.vButtonTemplateOk = new VButtonTemplate();
            this.panel1 = new VPanel();
            this.label2 = new VLabel();
            this.avRechercheAssociationNoProfil = new AvRechFile();
            this.textBoxAssociationNom = new SchemaTextBox();
            this.fileSchema1 = new FileSchema(this.components);
            this.label1 = new VLabel();
            this.panel2 = new VPanel();
            this.noLauncherMode = new VCheckBox();
            this.vButtonPause = new VButton();
            this.vButtonBind = new VButton();
            this.groupCfg = new VGroupBox();
            this.panel3 = new VPanel();
            this.vButtonDelete = new VButton();
            this.vPanelMargeGauche = new VPanel();
            this.vPanelMargeDroit = new VPanel();
            this.vPanel1 = new VPanel();
            this.browseAppInfo1 = new BrowseAppInfo();
            this.bColumnHeader1 = new BColumnHeader();
            this.vButtonAddApp = new VButton();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupCfg.SuspendLayout();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vButtonTemplateCancel
            // 
            this.vButtonTemplateCancel.ButtonTemplate = VButtonTemplateType.Cancel;
            this.vButtonTemplateCancel.Location = new Point(589, 13);
            this.vButtonTemplateCancel.Name = "vButtonTemplateCancel";
            this.vButtonTemplateCancel.TabIndex = 3;
            this.vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
            this.vButtonTemplateCancel.UseVisualStyleBackColor = true;
            this.vButtonTemplateCancel.Click += new EventHandler(this.vButtonTemplateCancel_Click);
            // 
            // vButtonTemplateOk
            // 
            this.vButtonTemplateOk.ButtonTemplate = VButtonTemplateType.Ok;
            this.vButtonTemplateOk.Location = new Point(670, 13);
            this.vButtonTemplateOk.Name = "vButtonTemplateOk";
            this.vButtonTemplateOk.TabIndex = 0;
            this.vToolTip.SetToolTip(this.vButtonTemplateOk, "Valide les modifications et ferme la fenêtre");
            this.vButtonTemplateOk.UseVisualStyleBackColor = true;
            this.vButtonTemplateOk.Click += new EventHandler(this.vButtonTemplateOk_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.avRechercheAssociationNoProfil);
            this.panel1.Controls.Add(this.textBoxAssociationNom);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(2, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(757, 57);
            this.panel1.TabIndex = 0;
            this.vToolTip.SetToolTip(this.panel1, "");
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(540, 12);
            this.label2.Name = "label2";
            this.label2.Size = new Size(271, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Cet appareil est associé au profil suivant :";
            this.vToolTip.SetToolTip(this.label2, "");
            // 
            // avRechercheAssociationNoProfil
            // 
            this.avRechercheAssociationNoProfil.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.avRechercheAssociationNoProfil.BackColor = SystemColors.Control;
            this.avRechercheAssociationNoProfil.FormSize = new Size(0, 0);
            this.avRechercheAssociationNoProfil.IgnoreRef = "";
            this.avRechercheAssociationNoProfil.Location = new Point(543, 29);
            this.avRechercheAssociationNoProfil.MaxLength = 0;
            this.avRechercheAssociationNoProfil.Name = "avRechercheAssociationNoProfil";
            this.avRechercheAssociationNoProfil.Size = new Size(202, 22);
            this.avRechercheAssociationNoProfil.TabIndex = 3;
            this.avRechercheAssociationNoProfil.TableToUse = AvRechFile.table.profil;
            this.vToolTip.SetToolTip(this.avRechercheAssociationNoProfil, "");
            // 
            // textBoxAssociationNom
            // 
            this.textBoxAssociationNom.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxAssociationNom.Champs = "nom";
            this.textBoxAssociationNom.FileSchema = this.fileSchema1;
            this.textBoxAssociationNom.ForceColor = false;
            this.textBoxAssociationNom.Location = new Point(12, 29);
            this.textBoxAssociationNom.Name = "textBoxAssociationNom";
            this.textBoxAssociationNom.Size = new Size(525, 22);
            this.textBoxAssociationNom.SupportTransparency = false;
            this.textBoxAssociationNom.TabIndex = 1;
            this.textBoxAssociationNom.TextInterieur = "";
            this.vToolTip.SetToolTip(this.textBoxAssociationNom, "");
            // 
            // fileSchema1
            // 
            this.fileSchema1.Table = "app_externe";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(126, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Nom de l'appareil :";
            this.vToolTip.SetToolTip(this.label1, "");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.noLauncherMode);
            this.panel2.Controls.Add(this.vButtonPause);
            this.panel2.Controls.Add(this.vButtonBind);
            this.panel2.Controls.Add(this.vButtonTemplateCancel);
            this.panel2.Controls.Add(this.vButtonTemplateOk);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(2, 422);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(757, 48);
            this.panel2.TabIndex = 3;
            this.vToolTip.SetToolTip(this.panel2, "");
            // 
            // noLauncherMode
            // 
            this.noLauncherMode.AutoSize = true;
            this.noLauncherMode.ImageFromIconPack = null;
            this.noLauncherMode.Location = new Point(12, 13);
            this.noLauncherMode.Name = "noLauncherMode";
            this.noLauncherMode.Size = new Size(220, 21);
            this.noLauncherMode.TabIndex = 4;
            this.noLauncherMode.Text = "Installer une application isolée";
            this.vToolTip.SetToolTip(this.noLauncherMode, "Ne pas installer le lanceur d'application pour cet appareil");
            this.noLauncherMode.UseVisualStyleBackColor = true;
            this.noLauncherMode.Visible = false;
            // 
            // vButtonPause
            // 
            this.vButtonPause.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.vButtonPause.IconSize = 32;
            this.vButtonPause.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonPause.ImageFromIconPack = "RepSync";
            this.vButtonPause.Location = new Point(12, 13);
            this.vButtonPause.MultiLineLabel = true;
            this.vButtonPause.Name = "vButtonPause";
            this.vButtonPause.Size = new Size(94, 23);
            this.vButtonPause.TabIndex = 2;
            this.vButtonPause.Text = "Suspendre";
            this.vToolTip.SetToolTip(this.vButtonPause, "");
            this.vButtonPause.UseVisualStyleBackColor = true;
            this.vButtonPause.Click += new EventHandler(this.vButtonPause_Click);
            // 
            // vButtonBind
            // 
            this.vButtonBind.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.vButtonBind.IconSize = 32;
            this.vButtonBind.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonBind.ImageFromIconPack = "licence";
            this.vButtonBind.Location = new Point(112, 13);
            this.vButtonBind.MultiLineLabel = true;
            this.vButtonBind.Name = "vButtonBind";
            this.vButtonBind.Size = new Size(107, 23);
            this.vButtonBind.TabIndex = 1;
            this.vButtonBind.Text = "Ré-associer";
            this.vToolTip.SetToolTip(this.vButtonBind, "");
            this.vButtonBind.UseVisualStyleBackColor = true;
            this.vButtonBind.Click += new EventHandler(this.vButtonBind_Click);
            // 
            // groupCfg
            // 
            this.groupCfg.BackColor = SystemColors.Control;
            this.groupCfg.Controls.Add(this.panel3);
            this.groupCfg.Dock = DockStyle.Fill;
            this.groupCfg.Location = new Point(203, 59);
            this.groupCfg.Name = "groupCfg";
            this.groupCfg.Size = new Size(544, 363);
            this.groupCfg.TabIndex = 8;
            this.groupCfg.TabStop = false;
            this.vToolTip.SetToolTip(this.groupCfg, "");
            // 
            // panel3
            // 
            this.panel3.BackColor = SystemColors.Control;
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(3, 18);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(538, 342);
            this.panel3.TabIndex = 9;
            this.vToolTip.SetToolTip(this.panel3, "");
            // 
            // vButtonDelete
            // 
            this.vButtonDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.vButtonDelete.Enabled = false;
            this.vButtonDelete.IconSize = 16;
            this.vButtonDelete.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonDelete.ImageFromIconPack = "empty_trash";
            this.vButtonDelete.Location = new Point(157, 331);
            this.vButtonDelete.MultiLineLabel = true;
            this.vButtonDelete.Name = "vButtonDelete";
            this.vButtonDelete.Size = new Size(28, 26);
            this.vButtonDelete.TabIndex = 5;
            this.vToolTip.SetToolTip(this.vButtonDelete, "Supprimer l'application de l'appareil");
            this.vButtonDelete.UseVisualStyleBackColor = true;
            this.vButtonDelete.Click += new EventHandler(this.vButtonDelete_Click);
            // 
            // vPanelMargeGauche
            // 
            this.vPanelMargeGauche.Dock = DockStyle.Left;
            this.vPanelMargeGauche.Location = new Point(193, 59);
            this.vPanelMargeGauche.Name = "vPanelMargeGauche";
            this.vPanelMargeGauche.Size = new Size(10, 363);
            this.vPanelMargeGauche.TabIndex = 10;
            this.vToolTip.SetToolTip(this.vPanelMargeGauche, "");
            // 
            // vPanelMargeDroit
            // 
            this.vPanelMargeDroit.Dock = DockStyle.Right;
            this.vPanelMargeDroit.Location = new Point(747, 59);
            this.vPanelMargeDroit.Name = "vPanelMargeDroit";
            this.vPanelMargeDroit.Size = new Size(12, 363);
            this.vPanelMargeDroit.TabIndex = 11;
            this.vToolTip.SetToolTip(this.vPanelMargeDroit, "");
            // 
            // vPanel1
            // 
            this.vPanel1.BackColor = SystemColors.Control;
            this.vPanel1.Controls.Add(this.vButtonDelete);
            this.vPanel1.Controls.Add(this.browseAppInfo1);
            this.vPanel1.Controls.Add(this.vButtonAddApp);
            this.vPanel1.Dock = DockStyle.Left;
            this.vPanel1.Location = new Point(2, 59);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new Size(191, 363);
            this.vPanel1.TabIndex = 9;
            this.vToolTip.SetToolTip(this.vPanel1, "");
            // 
            // browseAppInfo1
            // 
            this.browseAppInfo1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.browseAppInfo1.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
            this.browseAppInfo1.BackColor_ligne2 = SystemColors.Window;
            this.browseAppInfo1.BClone = null;
            this.browseAppInfo1.BCreer = null;
            this.browseAppInfo1.BModifier = null;
            this.browseAppInfo1.BSelect = null;
            this.browseAppInfo1.BSupprimer = null;
            this.browseAppInfo1.ColorDisable = SystemColors.GrayText;
            this.browseAppInfo1.ColorFondTotal = SystemColors.Window;
            this.browseAppInfo1.ColorGrille = Color.LightGray;
            this.browseAppInfo1.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
            this.browseAppInfo1.ColorSelectContour = SystemColors.Highlight;
            this.browseAppInfo1.ColorSelectFond = Color.FromArgb(160, 208, 246);
            this.browseAppInfo1.ColorTotal = SystemColors.WindowText;
            this.browseAppInfo1.Columns.AddRange(new BColumnHeader[] { this.bColumnHeader1 });
            this.browseAppInfo1.FenetrePop = false;
            this.browseAppInfo1.ForeColor_ligne1 = SystemColors.WindowText;
            this.browseAppInfo1.ForeColor_ligne2 = SystemColors.WindowText;
            this.browseAppInfo1.Location = new Point(12, 6);
            this.browseAppInfo1.Metro = false;
            this.browseAppInfo1.Name = "browseAppInfo1";
            this.browseAppInfo1.Quarantaine = false;
            this.browseAppInfo1.SelectNiveauTree = 0;
            this.browseAppInfo1.Size = new Size(173, 319);
            this.browseAppInfo1.TabIndex = 0;
            this.browseAppInfo1.TailleHeader = 20;
            this.browseAppInfo1.Tailleligne = 18;
            this.browseAppInfo1.TailleSupHeader = 20;
            this.browseAppInfo1.Text = "browseAppInfo1";
            this.vToolTip.SetToolTip(this.browseAppInfo1, "");
            this.browseAppInfo1.TreeColumn = null;
            this.browseAppInfo1.TypeFormSaisie = "";
            this.browseAppInfo1.SelectedIndexChanged += new BListView.PSelectedIndexChanged(this.browseAppInfo1_SelectedIndexChanged);
            // 
            // bColumnHeader1
            // 
            this.bColumnHeader1.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.bColumnHeader1.ColForeColor = Color.Black;
            this.bColumnHeader1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.bColumnHeader1.ForeColor = SystemColors.ControlText;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.ListView = this.browseAppInfo1;
            this.bColumnHeader1.MargeColumn = new Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.bColumnHeader1.Text = "Applications installées";
            this.bColumnHeader1.Width = 165;
            // 
            // vButtonAddApp
            // 
            this.vButtonAddApp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.vButtonAddApp.IconSize = 32;
            this.vButtonAddApp.ImageAlign = ContentAlignment.MiddleLeft;
            this.vButtonAddApp.ImageFromIconPack = "InclureIcon";
            this.vButtonAddApp.Location = new Point(12, 331);
            this.vButtonAddApp.MultiLineLabel = true;
            this.vButtonAddApp.Name = "vButtonAddApp";
            this.vButtonAddApp.Size = new Size(145, 26);
            this.vButtonAddApp.TabIndex = 4;
            this.vButtonAddApp.Text = "Ajouter une app.";
            this.vToolTip.SetToolTip(this.vButtonAddApp, "");
            this.vButtonAddApp.UseVisualStyleBackColor = true;
            this.vButtonAddApp.Click += new EventHandler(this.vButtonAddApp_Click);
            // 
            // AppConfig
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(761, 472);
            this.Controls.Add(this.groupCfg);
            this.Controls.Add(this.vPanelMargeDroit);
            this.Controls.Add(this.vPanelMargeGauche);
            this.Controls.Add(this.vPanel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AppConfig";
            this.Text = "Paramètres pour l'appareil";
            this.vToolTip.SetToolTip(this, "");
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupCfg.ResumeLayout(false);
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
