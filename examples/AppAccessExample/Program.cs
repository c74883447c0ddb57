using Parametrage.AppAccess;
using RepGestionBase;
using System;
using System.Windows.Forms;

// Exemple : ouvre la configuration d'un accès applicatif (sous Mono : xvfb-run -a mono AppAccessExample.exe ...).
// usage : AppAccessExample device | headless | <no_app_externe>
// réglages : BACKEND_ODBC (base), BACKEND_API_URL et BACKEND_API_KEY (API), BACKEND_PROFIL (profil de l'utilisateur)
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage : AppAccessExample device | headless | <no_app_externe>");
            return 2;
        }
        Replicateur.CurrentUser.No_Profil = long.Parse(Environment.GetEnvironmentVariable("BACKEND_PROFIL") ?? "1");
        MetierAppAccess access;
        if (args[0] == "device")
            access = MetierAppAccess.Nouveau(AppInfo.Get("Caisse"));
        else if (args[0] == "headless")
            access = MetierAppAccess.Nouveau(AppInfo.Get("Synchro"));
        else
            using (var ctx = new ContexteMetier())
                access = MetierAppAccess.Charger(ctx, long.Parse(args[0]));
        if (access == null)
        {
            Console.Error.WriteLine("aucun accès n° " + args[0]);
            return 1;
        }
        Application.EnableVisualStyles();
        Application.Run(new AppConfig(access));
        Console.WriteLine(access.IsCreation() ? "aucun enregistrement" : "accès " + access.NoAppExterne + " (" + access.GetAppAccessGuid() + ")");
        return 0;
    }
}
