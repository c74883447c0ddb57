/*
 * Fixed catalogue of the applications an access can carry, looked up by Id.
 */
namespace Parametrage.AppAccess
{
    using System.Linq;

    using Listes;

    /// <summary>
    /// Une application qui peut être installée sur un accès
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// A Device type makes MetierAppAccess.Nouveau start the access in launcher mode; a
        /// Headless type does not.
        /// </summary>
        public enum AppType
        {
            Device,
            Headless
        }

        /// <summary>
        /// Stored in the comma-separated apps column, so an Id must not contain a comma.
        /// </summary>
        public string Id;
        /// <summary>
        /// A property rather than a field so that AppChoice's DisplayMember "Title" can bind to it.
        /// </summary>
        public string Title { get; set; }
        public AppType Type;
        public bool SupportLauncherMode;

        /// <summary>
        /// Les applications connues
        /// </summary>
        public static readonly AppInfo[] All = new AppInfo[]
        {
            new AppInfo() { Id = "Caisse", Title = "Caisse", Type = AppType.Device, SupportLauncherMode = true },
            new AppInfo() { Id = "Inventaire", Title = "Inventaire", Type = AppType.Device, SupportLauncherMode = false },
            new AppInfo() { Id = "Synchro", Title = "Synchronisation", Type = AppType.Headless },
            new AppInfo() { Id = "Export", Title = "Export comptable", Type = AppType.Headless },
        };

        public static AppInfo Get(string id)
        {
            // Exact, case-sensitive match; an unknown Id returns null, and AppsInfo drops such
            // entries.
            return All.FirstOrDefault(a => a.Id == id);
        }
    }

    /// <summary>
    /// Liste des applications
    /// </summary>
    public class BrowseAppInfo : BListView<AppInfo>
    {
    }
}
