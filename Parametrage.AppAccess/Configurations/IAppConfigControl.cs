using System.Collections.Generic;

namespace Parametrage.AppAccess.Configurations
{
    /// <summary>
    /// Permet de définir un onglet de type configuration de l'application.
    /// Chaque implementation définit un onglet dans l'écran de gestion de la configuration
    /// </summary>
    internal interface IAppConfigControl
    {
        /// <summary>
        /// Affichage des onglets avec les données du client actuel
        /// </summary>
        /// <param name="options">Tableau des options du client</param>
        void LoadOptions(Dictionary<string, RepCommon.IAppConfig> options);

        /// <summary>
        /// Permet de reporter les modifications apportées dans les onglets dans les objets d'options
        /// </summary>
        /// <param name="options">Tableau des options du client</param>
        /// <returns>True si tout s'est bien passé, false s'il y a une information bloquante</returns>
        bool SaveOptions(Dictionary<string, RepCommon.IAppConfig> options);
    }
}
