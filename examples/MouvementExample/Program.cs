using norteRo.Metier.Mouvement.Barre;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Linq;

// Exemple : les objets métier sur la base PostgreSQL (réglage BACKEND_ODBC).
// usage : MouvementExample entete <libellé> <no_magasin> [no_invent]
//         MouvementExample ligne <no_barreent> <code> [qte]
//         MouvementExample entetes [recherche] [code_magasin]
//         MouvementExample lignes <no_barreent> [recherche]
//         MouvementExample maj <no_barreent> [--force] [--nur] [--annuler]
if (args.Length == 0)
{
    Console.Error.WriteLine("usage : MouvementExample entete|ligne|entetes|lignes|maj ...");
    return 2;
}
using (var ctx = new ContexteMetier())
{
    switch (args[0])
    {
        case "entete":
            var barre = new MetierBarre() { Libelle = args[1], NoMagasin = long.Parse(args[2]), TypeEnt = MetierBarre.TypeBarres.Inventaire };
            if (args.Length > 3)
                barre.NoInvent = long.Parse(args[3]);
            barre.Sauvegarde(ctx);
            Console.WriteLine("entête {0} enregistré le {1:u}", barre.NoBarreEnt, barre.DateModification);
            break;
        case "ligne":
            MetierBarre.LoadFromBarreEnt(ctx, long.Parse(args[1])).AddBarre(ctx, args[2], args.Length > 3 ? int.Parse(args[3]) : 1);
            Console.WriteLine("ligne ajoutée");
            break;
        case "entetes":
            foreach (var e in MetierBarre.BarreEnt.Load(ctx, null, args.Length > 1 ? args[1] : null, args.Length > 2 ? int.Parse(args[2]) : (int?)null).Items)
                Console.WriteLine("{0} {1} {2} qte {3} ({4:u})", e.Id, e.Libelle, e.Magasin, e.Qte, e.DateModification);
            break;
        case "lignes":
            foreach (var l in MetierBarre.BarreCode.Load(ctx, long.Parse(args[1]), args.Length > 2 ? args[2] : null).Items)
                Console.WriteLine("{0} {1} x{2} {3}", l.Id, l.Code, l.Qte, l.IsExist != 0 ? "connu" : "inconnu");
            break;
        case "maj":
            var info = MetierBarre.LoadFromBarreEnt(ctx, long.Parse(args[1])).MAJInvBar(ctx, long.Parse(args[1]), args.Contains("--force"), args.Contains("--nur"), args.Contains("--annuler"));
            foreach (var entry in info.Entries)
                Console.WriteLine("[{0}] {1}", entry.Level, entry.Message);
            break;
        default:
            Console.Error.WriteLine("commande inconnue : " + args[0]);
            return 2;
    }
}
return 0;
