/*
 * Business object over one app_externe row that describes an external access. The row holds its
 * guid, title, profile, launcher and suspension flags, a comma-separated list of installed
 * application ids and a JSON map of options per application. Nouveau builds an unsaved access and
 * Charger reads an existing one; the getters and setters edit the row in memory until Sauvegarde
 * writes it. Each save stamps date_modif in UTC through the pre-save event.
 */
namespace Parametrage.AppAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using RepCommon;
    using RepCommon.Constantes;
    using RepGestionBase;
    using RepGestionBase.Replication;
    using RepMetier;

    /// <summary>
    /// Accès d'une application externe (table app_externe) : appareil ou association, ses applications et leurs options.
    /// </summary>
    public class MetierAppAccess : CMetier
    {
        /// <summary>
        /// Automatic type names write a $type marker on each option object, so GetAppAccessOptions
        /// can rebuild the concrete class behind IAppConfig, such as CaisseOptions; the same
        /// settings must be used for reading and for writing.
        /// </summary>
        private static readonly JsonSerializerSettings OptionsSettings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// The single table row; every accessor reads or writes its columns by name.
        /// </summary>
        private TClassTable _AppExterne;

        public MetierAppAccess() : base()
        {
            this.TransactionClient = true;
            EvAvantSauvegarde += (sender, e) => { _AppExterne["date_modif"] = DateTime.UtcNow; };
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _AppExterne = new TClassTable(Parent, new TRefTable("app_externe"), ContexteCMetier);
            return new TClassTable[] { _AppExterne };
        }

        /// <summary>
        /// Nouvel accès pour une première application ; un appareil démarre en mode lanceur
        /// </summary>
        public static MetierAppAccess Nouveau(AppInfo app)
        {
            var access = new MetierAppAccess();
            // Each new access gets a fresh random guid.
            access._AppExterne["guid"] = Guid.NewGuid().ToString();
            access._AppExterne["titre"] = "";
            access._AppExterne["apps"] = app.Id;
            // Example: Nouveau with Caisse gives apps "Caisse" and launcher_mode true; Nouveau
            // with Synchro gives launcher_mode false.
            access._AppExterne["launcher_mode"] = app.Type == AppInfo.AppType.Device;
            access._AppExterne["suspendu"] = false;
            return access;
        }

        /// <summary>
        /// L'accès enregistré, null s'il n'existe pas
        /// </summary>
        public static MetierAppAccess Charger(ContexteMetier ctx, long noAppExterne)
        {
            var access = new MetierAppAccess();
            access.Load(ctx, new ChampWhere("app_externe", "no_app_externe = ?", "", noAppExterne));
            // When no row matches, no_app_externe stays null; IsCreation detects this and the
            // method returns null.
            return access.IsCreation() ? null : access;
        }

        public long? NoAppExterne { get { return (long?)_AppExterne["no_app_externe"]; } }

        public bool IsCreation() { return NoAppExterne == null; }

        public string GetAppAccessGuid() { return (string)_AppExterne["guid"]; }

        public string GetAppAccessTitle() { return (string)_AppExterne["titre"]; }
        public void SetAppAccessTitle(string title) { _AppExterne["titre"] = title; }

        /// <summary>
        /// A missing profile reads as 0.
        /// </summary>
        public long GetAppAccessNoProfil() { return (long?)_AppExterne["no_profil"] ?? 0; }
        public void SetAppAccessNoProfil(long noProfil) { _AppExterne["no_profil"] = noProfil; }

        public bool GetAppAccessLauncherMode() { return (bool?)_AppExterne["launcher_mode"] ?? false; }
        public void SetAppAccessLauncherMode(bool launcherMode) { _AppExterne["launcher_mode"] = launcherMode; }

        public bool GetAppAccessSuspended() { return (bool?)_AppExterne["suspendu"] ?? false; }
        public void SetAppAccessSuspended(bool suspended) { _AppExterne["suspendu"] = suspended; }

        public string[] GetAppAccessAppsId()
        {
            return ((string)_AppExterne["apps"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void AddAppAccessAppId(string appId)
        {
            // Removing the id and then appending it moves an existing id to the end instead of
            // duplicating it. Example: adding Caisse to "Caisse,Inventaire" gives
            // "Inventaire,Caisse".
            _AppExterne["apps"] = string.Join(",", GetAppAccessAppsId().Where(id => id != appId).Concat(new[] { appId }));
        }

        public void RemoveAppAccessAppId(string appId)
        {
            // Removes every occurrence of the id; an absent id only drops the empty entries from
            // the list.
            _AppExterne["apps"] = string.Join(",", GetAppAccessAppsId().Where(id => id != appId));
        }

        /// <summary>
        /// Les applications installées, dans l'ordre
        /// </summary>
        public AppInfo[] AppsInfo
        {
            // Ids not found in AppInfo.All are skipped, so the result can be shorter than
            // GetAppAccessAppsId.
            get { return GetAppAccessAppsId().Select(AppInfo.Get).Where(a => a != null).ToArray(); }
        }

        /// <summary>
        /// Options par identifiant d'application
        /// </summary>
        public Dictionary<string, IAppConfig> GetAppAccessOptions()
        {
            var json = (string)_AppExterne["options"];
            // A null or empty column gives an empty map. Each call deserializes anew, so changes
            // to the returned map are kept only through SetAppAccessOptions.
            return string.IsNullOrEmpty(json) ? new Dictionary<string, IAppConfig>() : JsonConvert.DeserializeObject<Dictionary<string, IAppConfig>>(json, OptionsSettings);
        }

        public void SetAppAccessOptions(Dictionary<string, IAppConfig> options)
        {
            _AppExterne["options"] = JsonConvert.SerializeObject(options, OptionsSettings);
        }

        /// <summary>
        /// Sauvegarde tout l'accès, ou seulement son indicateur de suspension
        /// </summary>
        public void Sauvegarde(ContexteMetier ctx, bool complet)
        {
            // A new access always gets a full save, since it has no row number to update yet.
            if (complet || IsCreation())
                Sauvegarde(ctx);
            else
                ctx.SendToReplicateur(new InsUpdateMagic("app_externe", new[] { new Field("suspendu", GetAppAccessSuspended()) }, NoAppExterne.ToString()), RepPriorities, JobTypes);
        }

        /// <summary>
        /// Détails d'association rendus par le service : ce que l'application saisit pour se connecter
        /// </summary>
        public class AppBindResponse
        {
            public string Guid;
            public string Secret;
            public string SharedKey;
        }
    }
}
