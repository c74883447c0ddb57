/*
 * Runs one business-object command against the database, chosen by the first argument: create an
 * inventory header, add a barcode line, list headers or lines, apply an inventory, or import a
 * transfer file. Every command shares one ContexteMetier, disposed when the switch ends, also on
 * the early return of an unknown command. Usage errors exit with 2, success with 0.
 */
using norteRo.Metier.Mouvement;
using norteRo.Metier.Mouvement.Barre;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// Exemple : les objets métier sur la base PostgreSQL (réglage BACKEND_ODBC).
// usage : MouvementExample entete <libellé> <no_magasin> [no_invent]
//         MouvementExample ligne <no_barreent> <code> [qte]
//         MouvementExample entetes [recherche] [code_magasin]
//         MouvementExample lignes <no_barreent> [recherche]
//         MouvementExample maj <no_barreent> [--force] [--nur] [--annuler]
//         MouvementExample import <fichier> <no_mvtent,...> [--cde] [--reliquat] [--preparation] [--date AAAA-MM-JJ] [--depot] [--emetteur]
//           (une ligne du fichier par taille : no_critmod;no_magasin_émetteur;no_magasin_récepteur;ordre;no_libtaille;qte)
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
            // Header typed as an inventory; args[3], when given, sets its inventory number.
            var barre = new MetierBarre() { Libelle = args[1], NoMagasin = long.Parse(args[2]), TypeEnt = MetierBarre.TypeBarres.Inventaire };
            if (args.Length > 3)
                barre.NoInvent = long.Parse(args[3]);
            barre.Sauvegarde(ctx);
            Console.WriteLine("entête {0} enregistré le {1:u}", barre.NoBarreEnt, barre.DateModification);
            break;
        case "ligne":
            // Quantity defaults to 1.
            MetierBarre.LoadFromBarreEnt(ctx, long.Parse(args[1])).AddBarre(ctx, args[2], args.Length > 3 ? int.Parse(args[3]) : 1);
            Console.WriteLine("ligne ajoutée");
            break;
        case "entetes":
            // Search text and store code are passed as null when absent.
            foreach (var e in MetierBarre.BarreEnt.Load(ctx, null, args.Length > 1 ? args[1] : null, args.Length > 2 ? int.Parse(args[2]) : (int?)null).Items)
                Console.WriteLine("{0} {1} {2} qte {3} ({4:u})", e.Id, e.Libelle, e.Magasin, e.Qte, e.DateModification);
            break;
        case "lignes":
            foreach (var l in MetierBarre.BarreCode.Load(ctx, long.Parse(args[1]), args.Length > 2 ? args[2] : null).Items)
                Console.WriteLine("{0} {1} x{2} {3}", l.Id, l.Code, l.Qte, l.IsExist != 0 ? "connu" : "inconnu");
            break;
        case "maj":
            // The header number serves both to load and to update; the flags are found anywhere in
            // args.
            var info = MetierBarre.LoadFromBarreEnt(ctx, long.Parse(args[1])).MAJInvBar(ctx, long.Parse(args[1]), args.Contains("--force"), args.Contains("--nur"), args.Contains("--annuler"));
            foreach (var entry in info.Entries)
                Console.WriteLine("[{0}] {1}", entry.Level, entry.Message);
            break;
        case "import":
            var lignes = new Dictionary<string, MetierMvt.LigneTra>();
            // Blank lines and lines starting with # are skipped.
            foreach (var l in File.ReadAllLines(args[1]).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                // Every field is parsed as long: a non-numeric field throws FormatException and a
                // line with fewer than six fields throws IndexOutOfRangeException.
                var c = l.Split(';').Select(long.Parse).ToArray();
                var cle = string.Format("{0}-{1}-{2}", c[0], c[1], c[2]);
                if (!lignes.ContainsKey(cle))
                    lignes.Add(cle, new MetierMvt.LigneTra() { No_CritMod = c[0], No_MagasinE = c[1], No_MagasinR = c[2] });
                // A second line with the same key and order replaces the earlier quantity rather
                // than adding to it.
                lignes[cle].Tailles[c[3].ToString()] = new MetierMvt.LigneTra.CTailles() { Ordre = (int)c[3], No_LibTaille = c[4], Qte = (int)c[5] };
            }
            // Index 0 is the command, so only a later --date counts; --date as the last argument
            // makes args[iDate + 1] throw.
            int iDate = Array.IndexOf(args, "--date");
            ctx.UserParams.LocalComportement.OptionsRRTParDepot = args.Contains("--depot");
            ctx.UserParams.Options["OptionsModificationEmetteur"] = args.Contains("--emetteur");
            var erreurs = new Dictionary<string, MetierMvt.RefErreur>();
            var mvts = new Dictionary<string, MetierMvt>();
            // Coefficient 1 and the order headers from the comma list in args[2]; created
            // transfers land in mvts and quantities without an order in erreurs.
            MetierMvt.ImportationTransfertAJourX(ctx, lignes, mvts, "Import " + Path.GetFileName(args[1]), 1m, args[2].Split(',').Select(long.Parse).ToList(),
                args.Contains("--reliquat"), args.Contains("--preparation"), iDate > 0 ? DateTime.Parse(args[iDate + 1]) : (DateTime?)null, null, ctx.Logs, args.Contains("--cde"), erreurs);
            foreach (var entry in ctx.Logs.GetUlogInfo().Entries)
                Console.WriteLine("[{0}] {1}", entry.Level, entry.Message);
            // Only transfers that got a header number are listed.
            foreach (var m in mvts.Where(m => m.Value.NoMvtEnt != null))
                Console.WriteLine("transfert {0} ({1})", m.Value.NoMvtEnt, m.Key);
            foreach (var e in erreurs.Values)
                Console.WriteLine("sans commande : modèle {0} taille {1} de {2} vers {3} : {4}", e.No_CritMod, e.No_LibTaille, e.No_MagasinE, e.No_MagasinR, e.Qte);
            break;
        default:
            Console.Error.WriteLine("commande inconnue : " + args[0]);
            // Returning inside using still disposes the context.
            return 2;
    }
}
return 0;
