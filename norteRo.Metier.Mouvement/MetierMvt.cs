/*
 * Maps a stock movement header onto the mvtent row and builds transfer movements from imported
 * quantities. LigneTra holds one model between an emitting and a receiving store, with its sizes
 * keyed by order as text; RefErreur collects quantities found without an order. LectureBonMaj
 * reads the open receiving side of order movements under model-emitter-receiver keys,
 * CalculMiseAJour splits an imported quantity across those orders, and CreateTransfert writes one
 * transfer per store pair with both sides, their lines, details and order links. Store names in
 * log messages come from a static cache that GetNomMagasin must fill first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Métier mouvement de stock : l'entête (mvtent) et la mise à jour des transferts
    /// </summary>
    public partial class MetierMvt
    {
        /// <summary>
        /// The one table of this object, set by NewClass; the properties read it, so they need
        /// NewClass to have run.
        /// </summary>
        private TClassTable _MvtEnt;

        public MetierMvt() : base()
        {
            this.TransactionClient = true;
            this.JobTypes = JobTypes.Mouvement;
            // Stamps date_modif in UTC just before each save.
            EvAvantSauvegarde += (sender, e) => { _MvtEnt["date_modif"] = DateTime.UtcNow; };
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _MvtEnt = new TClassTable(Parent, new TRefTable("mvtent"), ContexteCMetier);
            return new TClassTable[] { _MvtEnt };
        }

        /// <summary>
        /// No setter; CreateTransfert and SetValideMvt read it after Sauvegarde.
        /// </summary>
        public long? NoMvtEnt { get { return (long?)_MvtEnt["no_mvtent"]; } }
        public string Libelle { get { return (string)_MvtEnt["libelle"]; } set { _MvtEnt["libelle"] = value; } }
        public DateTime? DateTra { get { return (DateTime?)_MvtEnt["datetra"]; } set { _MvtEnt["datetra"] = value; } }
        public decimal? CoefPa { get { return (decimal?)_MvtEnt["coef_pa"]; } set { _MvtEnt["coef_pa"] = value; } }
        /// <summary>
        /// A null typereal reads as value 0.
        /// </summary>
        public TypeRealMvt TypeReal { get { return (TypeRealMvt)(_MvtEnt["typereal"] ?? 0); } set { _MvtEnt["typereal"] = (int)value; } }
        public TypeUniversalMvt? TypeUniversal { get { return (TypeUniversalMvt?)_MvtEnt["typeuniversal"]; } set { _MvtEnt["typeuniversal"] = (long?)value; } }
        public long? NoCollection { get { return (long?)_MvtEnt["no_collection"]; } set { _MvtEnt["no_collection"] = value; } }

        /// <summary>
        /// Une ligne de transfert : un modèle entre un émetteur et un récepteur, ses tailles par ordre
        /// </summary>
        public class LigneTra
        {
            public long No_CritMod;
            public long? No_MagasinE;
            public long? No_MagasinR;
            /// <summary>mouvement (côté récepteur) de la commande d'où vient la ligne</summary>
            public long No_MvtMagasin;
            public DateTime DateTra;
            public long? No_Collection;
            public decimal Coef_Pa = 1m;
            public TypeUniversalMvt TypeUniversalMvt;
            public bool Pm;
            /// <summary>tailles par ordre de taille (en texte)</summary>
            public Dictionary<string, CTailles> Tailles = new Dictionary<string, CTailles>();

            /// <summary>
            /// Copie de la ligne dont les tailles n'ont ni quantité ni numéro de détail
            /// </summary>
            public LigneTra CloneZero()
            {
                // MemberwiseClone shares the Tailles dictionary, so it is replaced with one of
                // zeroed copies and the original's sizes stay untouched.
                var clone = (LigneTra)MemberwiseClone();
                clone.Tailles = Tailles.ToDictionary(t => t.Key, t => t.Value.CloneZero());
                return clone;
            }

            public class CTailles
            {
                public int Ordre;
                public long No_LibTaille;
                public int Qte;
                public long No_MvtDet;

                public CTailles CloneZero()
                {
                    // Qte and No_MvtDet stay 0.
                    return new CTailles() { Ordre = Ordre, No_LibTaille = No_LibTaille };
                }

                /// <summary>
                /// Cette taille prise pour modèle d'une autre taille et quantité (le numéro de détail du modèle est gardé)
                /// </summary>
                public CTailles Metamorphose(int ordre, long noLibTaille, int qte)
                {
                    // Example: a size with detail 7 becomes order 3, size 40, quantity 2, still
                    // detail 7.
                    return new CTailles() { Ordre = ordre, No_LibTaille = noLibTaille, Qte = qte, No_MvtDet = No_MvtDet };
                }
            }
        }

        /// <summary>
        /// Une quantité importée sans commande : par modèle, taille et magasins
        /// </summary>
        public class RefErreur
        {
            public long No_CritMod;
            public long No_LibTaille;
            public long? No_MagasinR;
            public long? No_MagasinE;
            public int Qte;

            public RefErreur(long noCritMod, long noLibTaille, long? noMagasinR, long? noMagasinE, int qte)
            {
                No_CritMod = noCritMod;
                No_LibTaille = noLibTaille;
                No_MagasinR = noMagasinR;
                No_MagasinE = noMagasinE;
                Qte = qte;
            }

            /// <summary>
            /// Null stores print empty: model 12, size 55, receiver 4 and no emitter give 12-55-4-.
            /// </summary>
            public string Cle { get { return string.Format("{0}-{1}-{2}-{3}", No_CritMod, No_LibTaille, No_MagasinR, No_MagasinE); } }

            /// <summary>
            /// Une entrée par modèle, taille et magasins : les quantités s'additionnent
            /// </summary>
            public static void Add(Dictionary<string, RefErreur> dic, RefErreur erreur)
            {
                // Same key: quantities 2 then 3 leave one entry of 5 on the first object; the
                // second object is not stored.
                RefErreur existante;
                if (dic.TryGetValue(erreur.Cle, out existante))
                    existante.Qte += erreur.Qte;
                else
                    dic.Add(erreur.Cle, erreur);
            }
        }

        /// <summary>
        /// Static, shared by every instance; GetNomMagasin replaces it whole rather than adding to
        /// it.
        /// </summary>
        private static Dictionary<long, string> _NomMagasins = new Dictionary<long, string>();

        /// <summary>
        /// Relit les noms des magasins (messages du journal)
        /// </summary>
        private static void GetNomMagasin(ContexteMetier ContexteMetier)
        {
            var noms = new Dictionary<long, string>();
            ContexteMetier.SQLReader("SELECT no_magasin, nom FROM magasin", data => noms[data.DataReader.GetInt64(0)] = data.DataReader.GetString(1));
            _NomMagasins = noms;
        }

        private static string NomMagasin(long? no)
        {
            string nom;
            // Unknown store: the number itself is printed.
            return no != null && _NomMagasins.TryGetValue(no.Value, out nom) ? nom : Convert.ToString(no);
        }

        /// <summary>
        /// Lit les commandes de transfert ouvertes (entêtes BonCdes) : DicBon["modèle-émetteur-récepteur"][mouvement]
        /// porte chaque taille avec son numéro de détail et la quantité encore ouverte ; DicLigMvt liste par magasin les mouvements lus
        /// </summary>
        private static void LectureBonMaj(ContexteMetier ContexteMetier, Dictionary<string, Dictionary<long, LigneTra>> DicBon, Dictionary<long, HashSet<long>> DicLigMvt, DateTime? DateValidite, List<long> BonCdes)
        {
            // Without orders nothing is read and both dictionaries stay as given.
            if (BonCdes == null || BonCdes.Count == 0)
                return;
            // One ? per order number. Only receiving sides (sens = 1) with maj other than 2 are
            // read; the open quantity is ordered minus moved minus qt_a, never below 0 (10 - 4 - 3
            // gives 3, 10 - 8 - 5 gives 0); the coefficient comes from the line, else the header,
            // else 1.
            ContexteMetier.SQLReader(@"SELECT m.no_mvtmagasin, l.no_critmod, m.no_magasinlien, m.no_magasin, e.datetra, e.no_collection, COALESCE(l.coef_pa, e.coef_pa, 1), e.typeuniversal, l.pm,
d.no_mvtdet, a.no_libtaille, t.ordre, GREATEST(d.qt_cde - d.qt_mvtcde - d.qt_a, 0)
FROM mvtmagasin AS m
JOIN mvtent AS e USING(no_mvtent)
JOIN mvtlig AS l USING(no_mvtmagasin)
JOIN mvtdet AS d USING(no_mvtlig)
JOIN article AS a USING(no_article)
JOIN libtaille AS t USING(no_libtaille)
WHERE m.no_mvtent IN(" + string.Join(",", BonCdes.Select(b => "?")) + @") AND m.sens = 1 AND m.maj <> 2
ORDER BY m.no_mvtmagasin, t.ordre", data =>
            {
                // Each row is one size of one order line; rows come ordered by movement and size
                // order.
                var r = data.DataReader;
                long noMvtMagasin = r.GetInt64(0);
                var ligne = new LigneTra()
                {
                    No_MvtMagasin = noMvtMagasin,
                    No_CritMod = r.GetInt64(1),
                    No_MagasinE = r.GetInt64(2),
                    No_MagasinR = r.GetInt64(3),
                    DateTra = r.GetDateTime(4),
                    No_Collection = r.IsDBNull(5) ? (long?)null : r.GetInt64(5),
                    Coef_Pa = r.GetDecimal(6),
                    TypeUniversalMvt = (TypeUniversalMvt)r.GetInt64(7),
                    Pm = r.GetBoolean(8),
                };
                string cle = string.Format("{0}-{1}-{2}", ligne.No_CritMod, ligne.No_MagasinE, ligne.No_MagasinR);
                if (!DicBon.ContainsKey(cle))
                    DicBon.Add(cle, new Dictionary<long, LigneTra>());
                // The first row of a movement stores its LigneTra; later rows of that movement
                // only add sizes to it, and the object built for them is dropped.
                if (!DicBon[cle].ContainsKey(noMvtMagasin))
                    DicBon[cle].Add(noMvtMagasin, ligne);
                var taille = new LigneTra.CTailles() { No_MvtDet = r.GetInt64(9), No_LibTaille = r.GetInt64(10), Ordre = r.GetInt32(11), Qte = r.GetInt32(12) };
                // A later row with the same size order replaces the earlier one.
                DicBon[cle][noMvtMagasin].Tailles[taille.Ordre.ToString()] = taille;

                // m.no_magasin is the receiving store, since only sens = 1 is read; DicLigMvt
                // groups movements by it.
                long magasin = ligne.No_MagasinR.Value;
                if (!DicLigMvt.ContainsKey(magasin))
                    DicLigMvt.Add(magasin, new HashSet<long>());
                DicLigMvt[magasin].Add(noMvtMagasin);
            }, BonCdes.Cast<object>().ToArray());
        }

        /// <summary>
        /// Par ordre de taille, le nombre de commandes de la clé qui ont cette taille
        /// </summary>
        private static Dictionary<int, int> CleTaille(Dictionary<long, LigneTra> bons)
        {
            var res = new Dictionary<int, int>();
            // Example: one order with sizes 1 and 2 and another with size 2 give {1: 1, 2: 2}.
            foreach (var ligne in bons.Values)
                foreach (var taille in ligne.Tailles.Values)
                    res[taille.Ordre] = (res.ContainsKey(taille.Ordre) ? res[taille.Ordre] : 0) + 1;
            return res;
        }

        /// <summary>
        /// Clé d'une ligne du transfert à créer : modèle, magasins et collection
        /// </summary>
        private static string CalculCleUniciteCritere(LigneTra ligne)
        {
            // Unlike the order key, the collection is part of it, so one model between the same
            // stores splits by collection; a null collection leaves the last part empty.
            return string.Format("{0}-{1}-{2}-{3}", ligne.No_CritMod, ligne.No_MagasinE, ligne.No_MagasinR, ligne.No_Collection);
        }

        /// <summary>
        /// Clé de prix d'une ligne : coefficient et type de mouvement
        /// </summary>
        private static string CalculClePrix(LigneTra ligne)
        {
            // Invariant culture keeps the decimal point whatever the locale, so 1.5 always prints
            // as 1.5.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}-{1}", ligne.Coef_Pa, ligne.TypeUniversalMvt);
        }

        /// <summary>
        /// Part de la quantité importée que prend une commande : jusqu'à ce qu'elle a d'ouvert (QteCommandeValide) ;
        /// la dernière commande qui a la taille prend aussi le surplus (QteValide) ; sans reliquat, ce qui reste ouvert
        /// sur la commande est abandonné (QteAValider) pour qu'elle se solde
        /// </summary>
        private static void CalculMiseAJour(bool Reliquat, LigneTra.CTailles ligneBon, int restant, ref int QteImport, ref int QteValide, ref int QteCommandeValide, ref int QteAValider)
        {
            // A negative open quantity counts as 0.
            int ouvert = Math.Max(ligneBon.Qte, 0);
            // Example: importing 10 on an order with 4 open, the order takes 4 and 6 remain; with
            // restant at 0 the 6 also go to QteValide (10) and QteImport drops to 0, otherwise
            // they wait for the next order.
            QteCommandeValide = Math.Max(Math.Min(QteImport, ouvert), 0);
            QteValide = QteCommandeValide;
            QteImport -= QteCommandeValide;
            if (restant <= 0 && QteImport > 0)
            {
                QteValide += QteImport;
                QteImport = 0;
            }
            // Without reliquat, an order with 4 open that took 3 gets 1 to abandon; with reliquat
            // nothing is abandoned.
            QteAValider = Reliquat ? 0 : ouvert - QteCommandeValide;
        }

        private static void AddIns(Dictionary<string, Instructions> DicInst, long? magasin, Instruction ins)
        {
            // Instructions are grouped by store number as text.
            string cle = Convert.ToString(magasin);
            if (!DicInst.ContainsKey(cle))
                DicInst.Add(cle, new Instructions());
            DicInst[cle].Add(ins);
        }

        /// <summary>
        /// Ajoute une taille absente au transfert existant (mouvement récepteur), et au mouvement miroir de l'émetteur avec l'option
        /// </summary>
        private static void AjoutTailleTranfert(ContexteMetier ContexteMetier, string noMvtMagasin, LigneTra ligne, Dictionary<string, MetierMvt> DicMetierMvt,
            int ordre, int qte, Dictionary<string, Instructions> DicInst, bool modificationEmetteur)
        {
            // The size must be in ligne.Tailles under its order as text, or the lookup throws
            // KeyNotFoundException.
            var taille = ligne.Tailles[ordre.ToString()];
            // Receiving side: the line of this movement for the model.
            var cotes = new List<KeyValuePair<long?, string>>() { new KeyValuePair<long?, string>(ligne.No_MagasinR, "SELECT l.no_mvtlig FROM mvtlig AS l WHERE l.no_mvtmagasin = ? AND l.no_critmod = ?") };
            // Emitting side: the line of the mirror movement, with the same header, stores swapped
            // and opposite sens.
            if (modificationEmetteur)
                cotes.Add(new KeyValuePair<long?, string>(ligne.No_MagasinE, @"SELECT l.no_mvtlig FROM mvtmagasin AS m
JOIN mvtmagasin AS m2 ON(m2.no_mvtent = m.no_mvtent AND m.no_magasin = m2.no_magasinlien AND m.no_magasinlien = m2.no_magasin AND m2.sens = -m.sens)
JOIN mvtlig AS l ON(l.no_mvtmagasin = m2.no_mvtmagasin)
WHERE m.no_mvtmagasin = ? AND l.no_critmod = ?"));
            foreach (var cote in cotes)
            {
                long? noMvtLig = null;
                // The last row read wins; a side without a line is skipped, so the size goes only
                // where the model already has a line.
                ContexteMetier.SQLReader(cote.Value, data => noMvtLig = data.DataReader.GetInt64(0), long.Parse(noMvtMagasin), ligne.No_CritMod);
                if (noMvtLig == null)
                    continue;
                // The article instruction is queued before the detail insert, which takes the same
                // noArticle field object, so both reach the store's list in this order.
                var article = new InstArticleSansPrix(ligne.No_CritMod.ToString(), cote.Key.ToString(), taille.No_LibTaille.ToString());
                MagicField noArticle;
                article.Fields.Add(noArticle = new MagicField("no_article", ""));
                AddIns(DicInst, cote.Key, article);
                AddIns(DicInst, cote.Key, new InsInsertMagic("mvtdet", new Field("no_mvtlig", noMvtLig), noArticle, new Field("qt_mvt", qte)));
            }
        }

        private static MetierMvt CreateMvt(ContexteMetier ContexteMetier, TypeRealMvt typeRealMvt)
        {
            return new MetierMvt() { TypeReal = typeRealMvt };
        }

        /// <summary>
        /// Marque le mouvement enregistré comme validé ou en préparation (dans sa transaction)
        /// </summary>
        private void SetValideMvt(ContexteMetier ContexteMetier, bool valide)
        {
            // Does nothing before the header has been saved.
            if (NoMvtEnt != null)
                TransactionScalar("UPDATE mvtent SET valide = ? WHERE no_mvtent = ?", valide, NoMvtEnt);
        }

        /// <summary>
        /// Crée les transferts, un par émetteur et récepteur, avec leurs lignes et tailles, liés aux mouvements de commande
        /// que DicMvtValide liste ; chacun dans sa transaction, validée avec les autres à la sauvegarde
        /// </summary>
        private static void CreateTransfert(ContexteMetier ContexteMetier, Dictionary<string, LigneTra> DicLigneTra, ULog ulog, Dictionary<string, HashSet<long>> DicMvtValide,
            decimal Coef_Pa, string Libelle, bool Preparation, Dictionary<string, Instructions> DicInst, Dictionary<string, MetierMvt> DicMetierMvt)
        {
            // One transfer per emitter-receiver pair: lines of several models or collections
            // between the same stores share it. The pair key goes into DicMetierMvt, whose Add
            // throws if the pair is already there.
            foreach (var groupe in DicLigneTra.Values.GroupBy(l => string.Format("{0}-{1}", l.No_MagasinE, l.No_MagasinR)))
            {
                // Date, collection and type come from the first line of the pair; other lines'
                // values are not used.
                var premiere = groupe.First();
                MetierMvt mvt = CreateMvt(ContexteMetier, TypeRealMvt.Transfert);
                mvt.Libelle = Libelle;
                mvt.CoefPa = Coef_Pa;
                mvt.DateTra = premiere.DateTra;
                mvt.NoCollection = premiere.No_Collection;
                mvt.TypeUniversal = premiere.TypeUniversalMvt;
                DicMetierMvt.Add(groupe.Key, mvt);
                // The transaction is opened before Sauvegarde and its closing sets valide to the
                // opposite of Preparation, so a preparation transfer ends with valide false.
                mvt.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture += delegate { mvt.SetValideMvt(ContexteMetier, !Preparation); };
                mvt.Sauvegarde(ContexteMetier);

                const string insertMvtMagasin = "INSERT INTO mvtmagasin (no_mvtent, no_magasin, no_magasinlien, sens, datevaleur) VALUES (?, ?, ?, ?, ?) RETURNING no_mvtmagasin";
                // The emitting side has sens -1 and the receiver as link; the receiving side
                // mirrors it with sens 1. Both take the first line's date.
                var emetteur = mvt.TransactionScalar(insertMvtMagasin, mvt.NoMvtEnt, premiere.No_MagasinE, premiere.No_MagasinR, -1, premiere.DateTra);
                var recepteur = mvt.TransactionScalar(insertMvtMagasin, mvt.NoMvtEnt, premiere.No_MagasinR, premiere.No_MagasinE, 1, premiere.DateTra);
                var liens = new HashSet<long>();
                foreach (var ligne in groupe)
                {
                    // Every line is written on both sides with the same sizes.
                    foreach (var cote in new[] { new { Mvt = emetteur, Magasin = premiere.No_MagasinE }, new { Mvt = recepteur, Magasin = premiere.No_MagasinR } })
                    {
                        var noMvtLig = mvt.TransactionScalar("INSERT INTO mvtlig (no_mvtmagasin, no_critmod, pm, coef_pa) VALUES (?, ?, ?, ?) RETURNING no_mvtlig", cote.Mvt, ligne.No_CritMod, ligne.Pm, ligne.Coef_Pa);
                        // Null sizes and zero quantities get no detail, though the line row is
                        // still inserted.
                        foreach (var taille in ligne.Tailles.Values.Where(t => t != null && t.Qte != 0))
                        {
                            // The article of the model, size and store is reused, or created when
                            // the lookup returns null.
                            var noArticle = mvt.TransactionScalar("SELECT no_article FROM article WHERE no_critmod = ? AND no_magasin = ? AND no_libtaille = ?", ligne.No_CritMod, cote.Magasin, taille.No_LibTaille)
                                ?? mvt.TransactionScalar("INSERT INTO article (no_critmod, no_magasin, no_libtaille) VALUES (?, ?, ?) RETURNING no_article", ligne.No_CritMod, cote.Magasin, taille.No_LibTaille);
                            mvt.TransactionScalar("INSERT INTO mvtdet (no_mvtlig, no_article, qt_mvt) VALUES (?, ?, ?)", noMvtLig, noArticle, taille.Qte);
                        }
                    }
                    HashSet<long> commandes;
                    // Order links are looked up by model-emitter-receiver, without the collection;
                    // the set links each order once.
                    if (DicMvtValide.TryGetValue(string.Format("{0}-{1}-{2}", ligne.No_CritMod, ligne.No_MagasinE, ligne.No_MagasinR), out commandes))
                        liens.UnionWith(commandes);
                }
                // Links hang on the receiving movement.
                foreach (var commande in liens)
                    mvt.TransactionScalar("INSERT INTO mvtlien (no_mvtmagasin, no_mvtmagasincde) VALUES (?, ?)", recepteur, commande);
                ulog.Info("Transfert {0} de {1} vers {2}{3}", mvt.NoMvtEnt, NomMagasin(premiere.No_MagasinE), NomMagasin(premiere.No_MagasinR), Preparation ? " (préparation)" : "");
            }
        }
    }
}
