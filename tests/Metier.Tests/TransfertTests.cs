/*
 * Tests MetierMvt.ImportationTransfertAJourX against the database. Each test builds a small store
 * network with Reseau and seeds transfer orders with Commande. It then feeds import lines built by
 * Import through Run, and reads the results back with Details (per-size quantities) and the
 * Article column reader. Article looks a row up before creating one, so Commande, Details and the
 * column reader always reach the same article row for a given store and size. Run hands back the
 * non-fatal errors in a dictionary, while aborting failures surface as exceptions that the tests
 * catch with Assert.Throws.
 */
using norteRo.Metier.Mouvement;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Metier.Tests
{
    public class TransfertTests
    {
        /// <summary>
        /// DateTra stamps the seeded orders. DateValidite is passed as the validation date, and the
        /// tests expect the per-date rows and the settled order's datevaleur to carry it.
        /// </summary>
        static readonly DateTime DateTra = new DateTime(2026, 11, 2), DateValidite = new DateTime(2026, 12, 1);

        /// <summary>
        /// Un émetteur E, un récepteur R, un dépôt D ; un modèle et trois tailles (ordres 1, 2, 3)
        /// </summary>
        class Reseau
        {
            /// <summary>
            /// Every id comes from Db.Id, so each Reseau instance writes its own rows. T1, T2 and
            /// T3 are the size ids inserted with orders 1, 2 and 3.
            /// </summary>
            public long E = Db.Id(), R = Db.Id(), D = Db.Id(), SocA = Db.Id(), SocB = Db.Id(), CritMod = Db.Id(), T1 = Db.Id(), T2 = Db.Id(), T3 = Db.Id();

            /// <summary>
            /// With societesDifferentes the receiver R is placed in company B while E and D stay in
            /// A. E and R both name D as their depot, and D has none.
            /// </summary>
            public Reseau(bool societesDifferentes = false)
            {
                Db.Exec($@"INSERT INTO societe (no_societe, nom) VALUES ({SocA}, 'A'), ({SocB}, 'B');
INSERT INTO magasin (no_magasin, code_magasin, nom, no_societe, code_depot) VALUES ({E}, 1, 'Émetteur', {SocA}, {D}), ({R}, 2, 'Récepteur', {(societesDifferentes ? SocB : SocA)}, {D}), ({D}, 3, 'Dépôt', {SocA}, NULL);
INSERT INTO libtaille (no_libtaille, ordre, libelle) VALUES ({T1}, 1, 'S'), ({T2}, 2, 'M'), ({T3}, 3, 'L');
INSERT INTO critmod (no_critmod) VALUES ({CritMod});");
            }

            /// <summary>
            /// New articles start with qtraem and qcip at 10, so a later reading of 7 means 3 units
            /// were taken off.
            /// </summary>
            public long Article(long magasin, long taille)
            {
                var no = Db.Value($"SELECT no_article FROM article WHERE no_critmod = {CritMod} AND no_magasin = {magasin} AND no_libtaille = {taille}");
                if (no != null)
                    return (long)no;
                long id = Db.Id();
                Db.Exec($"INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, qtraem, qcip) VALUES ({id}, {CritMod}, {magasin}, {taille}, 10, 10)");
                return id;
            }

            /// <summary>
            /// Une commande de transfert de E vers R : rend l'entête et le mouvement récepteur
            /// </summary>
            public (long Ent, long MvtR, long MvtE) Commande(Dictionary<long, int> qtes, decimal coef = 1m)
            {
                // Each order gets one header, an emitter movement (sens -1, linked to R) and a
                // receiver movement (sens 1, linked to E), each with one line on CritMod. For each
                // size there is one detail per side carrying the same qt_cde.
                long ent = Db.Id(), mvtE = Db.Id(), mvtR = Db.Id(), ligE = Db.Id(), ligR = Db.Id();
                // The coefficient is formatted with the invariant culture so the SQL always gets a
                // dot as decimal separator, for example 1.2 and not 1,2.
                var sql = $@"INSERT INTO mvtent (no_mvtent, libelle, datetra, coef_pa, typereal, typeuniversal, valide) VALUES ({ent}, 'Commande', '{DateTra:yyyy-MM-dd}', {coef.ToString(System.Globalization.CultureInfo.InvariantCulture)}, 1, 1, true);
INSERT INTO mvtmagasin (no_mvtmagasin, no_mvtent, no_magasin, no_magasinlien, sens, datevaleur) VALUES ({mvtE}, {ent}, {E}, {R}, -1, '{DateTra:yyyy-MM-dd}'), ({mvtR}, {ent}, {R}, {E}, 1, '{DateTra:yyyy-MM-dd}');
INSERT INTO mvtlig (no_mvtlig, no_mvtmagasin, no_critmod) VALUES ({ligE}, {mvtE}, {CritMod}), ({ligR}, {mvtR}, {CritMod});";
                // Article may insert missing article rows right away, before the batch built here
                // is executed.
                foreach (var q in qtes)
                    sql += $@"INSERT INTO mvtdet (no_mvtlig, no_article, qt_cde) VALUES ({ligE}, {Article(E, q.Key)}, {q.Value}), ({ligR}, {Article(R, q.Key)}, {q.Value});";
                Db.Exec(sql);
                // The third element, the emitter movement, lets tests read the mirror line on the
                // emitter side.
                return (ent, mvtR, mvtE);
            }

            /// <summary>
            /// Builds one LigneTra under the key "CritMod-E-R", with its sizes stored under their
            /// order as a string.
            /// </summary>
            public Dictionary<string, MetierMvt.LigneTra> Import(params (long Taille, int Qte)[] tailles)
            {
                var ligne = new MetierMvt.LigneTra() { No_CritMod = CritMod, No_MagasinE = E, No_MagasinR = R };
                foreach (var t in tailles)
                {
                    // Any size other than T1 or T2 is treated as order 3, so (T3, 4) lands under
                    // key "3".
                    int ordre = t.Taille == T1 ? 1 : t.Taille == T2 ? 2 : 3;
                    ligne.Tailles[ordre.ToString()] = new MetierMvt.LigneTra.CTailles() { Ordre = ordre, No_LibTaille = t.Taille, Qte = t.Qte };
                }
                return new Dictionary<string, MetierMvt.LigneTra>() { { $"{CritMod}-{E}-{R}", ligne } };
            }

            /// <summary>(qt_cde, qt_mvt, qt_mvtcde, qt_a) par taille d'un mouvement</summary>
            public Dictionary<long, int[]> Details(long mvtMagasin)
            {
                // Keyed by size id, each value is the four quantities in the column order of the
                // query. ToDictionary throws if a movement holds two details for the same size.
                return Db.Rows($"SELECT a.no_libtaille, d.qt_cde, d.qt_mvt, d.qt_mvtcde, d.qt_a FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN article AS a USING(no_article) WHERE l.no_mvtmagasin = {mvtMagasin}")
                    .ToDictionary(r => (long)r[0], r => r.Skip(1).Select(Convert.ToInt32).ToArray());
            }

            /// <summary>
            /// Reads any article column by name; the nested Article call creates the row with its
            /// default 10 values if it is missing.
            /// </summary>
            public int Article(string colonne, long magasin, long taille) { return Convert.ToInt32(Db.Value($"SELECT {colonne} FROM article WHERE no_article = {Article(magasin, taille)}")); }
        }

        /// <summary>
        /// Passes the fixed label "Import test" and coefficient 1.5, which the order-mode test
        /// finds again on the created header. Exceptions from the import are not caught here.
        /// </summary>
        static Dictionary<string, MetierMvt.RefErreur> Run(ContexteMetier ctx, Dictionary<string, MetierMvt.LigneTra> lignes, Dictionary<string, MetierMvt> mvts, List<long> bons,
            bool cde, bool reliquat = false, bool preparation = false, Instructions plus = null)
        {
            var erreurs = new Dictionary<string, MetierMvt.RefErreur>();
            MetierMvt.ImportationTransfertAJourX(ctx, lignes, mvts, "Import test", 1.5m, bons, reliquat, preparation, DateValidite, plus, ctx.Logs, cde, erreurs);
            return erreurs;
        }

        /// <summary>
        /// Reception mode (cde false) against an order of 3 × T1 and 2 × T2, receiving 5, 1 and an
        /// extra 4 × T3.
        /// </summary>
        [Fact]
        public void ReceptionUpdatesTheOrders()
        {
            var net = new Reseau();
            var bon = net.Commande(new Dictionary<long, int>() { { net.T1, 3 }, { net.T2, 2 } });
            using (var ctx = new ContexteMetier())
            {
                ctx.UserParams.Options["OptionsModificationEmetteur"] = true;
                var erreurs = Run(ctx, net.Import((net.T1, 5), (net.T2, 1), (net.T3, 4)), new Dictionary<string, MetierMvt>(), new List<long>() { bon.Ent }, cde: false);
                Assert.Empty(erreurs);
            }
            var r = net.Details(bon.MvtR);
            // T1 counts only 3 of the 5 received against the order and leaves nothing outstanding.
            Assert.Equal(new[] { 3, 5, 3, 0 }, r[net.T1]);
            // T2 receives 1 of 2, so 1 stays outstanding in qt_a.
            Assert.Equal(new[] { 2, 1, 1, 1 }, r[net.T2]);
            // T3 was not ordered: it gets a detail with qt_cde 0 and only the moved quantity.
            Assert.Equal(new[] { 0, 4, 0, 0 }, r[net.T3]);
            // le surplus et la taille ajoutée atteignent la ligne miroir de l'émetteur
            var e = net.Details(bon.MvtE);
            // Index 1 is qt_mvt: 5 received minus 3 ordered leaves a surplus of 2 on the emitter's
            // T1 line.
            Assert.Equal(2, e[net.T1][1]);
            Assert.Equal(4, e[net.T3][1]);
            // qtraem drops by the full ordered quantity: 10 - 3 = 7 for T1 and 10 - 2 = 8 for T2,
            // even though only 1 × T2 was received.
            Assert.Equal(7, net.Article("qtraem", net.E, net.T1));
            Assert.Equal(8, net.Article("qtraem", net.E, net.T2));
            // The rows are ordered by qt_mvt, so the T2 row (1/1) comes before the T1 row (5/3).
            // Both are dated DateValidite.
            var dates = Db.Rows($"SELECT dd.qt_mvt, dd.qt_mvtcde, dd.datevaleur FROM mvtdetdate AS dd JOIN mvtdet AS d USING(no_mvtdet) JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin = {bon.MvtR} ORDER BY 1");
            Assert.Equal(new[] { "1/1/" + DateValidite.ToString("yyyy-MM-dd"), "5/3/" + DateValidite.ToString("yyyy-MM-dd") },
                dates.Select(d => $"{Convert.ToInt32(d[0])}/{Convert.ToInt32(d[1])}/{(DateTime)d[2]:yyyy-MM-dd}"));
            // commande soldée : maj 2 et date alignée sur les dates de validation
            var mvt = Db.Rows($"SELECT maj, datevaleur FROM mvtmagasin WHERE no_mvtmagasin = {bon.MvtR}")[0];
            Assert.Equal(2, mvt[0]);
            Assert.Equal(DateValidite, mvt[1]);
        }

        /// <summary>
        /// Order mode (cde true): the import both updates the orders and creates new transfer
        /// movements collected in mvts.
        /// </summary>
        [Fact]
        public void OrderModeUpdatesOrdersAndCreatesTransfers()
        {
            var net = new Reseau();
            var bon = net.Commande(new Dictionary<long, int>() { { net.T1, 3 }, { net.T2, 2 } });
            var mvts = new Dictionary<string, MetierMvt>();
            using (var ctx = new ContexteMetier())
                Assert.Empty(Run(ctx, net.Import((net.T1, 2), (net.T2, 2)), mvts, new List<long>() { bon.Ent }, cde: true));
            // sans reliquat, ce qui reste ouvert est abandonné
            var r = net.Details(bon.MvtR);
            // T1 moves 2 of 3 and keeps 1 in qt_a, while T2 is fully moved.
            Assert.Equal(new[] { 3, 2, 2, 1 }, r[net.T1]);
            Assert.Equal(new[] { 2, 2, 2, 0 }, r[net.T2]);
            // qcip of the receiver drops by the ordered quantities, 10 - 3 and 10 - 2.
            Assert.Equal(7, net.Article("qcip", net.R, net.T1));
            Assert.Equal(8, net.Article("qcip", net.R, net.T2));
            // Exactly one transfer is created for the single E-to-R key. Its header takes the
            // label, coefficient 1.5 and validity passed by Run.
            var transfert = Assert.Single(mvts).Value;
            var ent = Db.Rows($"SELECT libelle, coef_pa, typereal, valide FROM mvtent WHERE no_mvtent = {transfert.NoMvtEnt}")[0];
            Assert.Equal(new object[] { "Import test", 1.5m, 1, true }, ent);
            var recepteur = (long)Db.Value($"SELECT no_mvtmagasin FROM mvtmagasin WHERE no_mvtent = {transfert.NoMvtEnt} AND sens = 1 AND no_magasin = {net.R}");
            Assert.Equal(2, net.Details(recepteur)[net.T1][1]);
            Assert.Equal(2, net.Details(recepteur)[net.T2][1]);
            // mvtlien ties the new receiver movement back to the order's receiver movement.
            Assert.Equal(bon.MvtR, Db.Value($"SELECT no_mvtmagasincde FROM mvtlien WHERE no_mvtmagasin = {recepteur}"));

            // avec reliquat et en préparation : la taille absente reste ouverte, le transfert n'est pas validé
            var bon2 = net.Commande(new Dictionary<long, int>() { { net.T1, 3 }, { net.T2, 2 } });
            var mvts2 = new Dictionary<string, MetierMvt>();
            using (var ctx = new ContexteMetier())
                Run(ctx, net.Import((net.T1, 1)), mvts2, new List<long>() { bon2.Ent }, cde: true, reliquat: true, preparation: true);
            r = net.Details(bon2.MvtR);
            // Only 1 × T1 is imported. T1 gets qt_mvt 1, and T2 keeps its order with no movement.
            Assert.Equal(new[] { 3, 1, 1, 0 }, r[net.T1]);
            Assert.Equal(new[] { 2, 0, 0, 0 }, r[net.T2]);
            // With preparation set, the created header is saved with valide false.
            Assert.Equal(false, Db.Value($"SELECT valide FROM mvtent WHERE no_mvtent = {Assert.Single(mvts2).Value.NoMvtEnt}"));

            // deux commandes d'une clé, la seconde avec une taille de plus : cette taille garde sa quantité et son détail
            var bon3 = net.Commande(new Dictionary<long, int>() { { net.T1, 3 } });
            var bon4 = net.Commande(new Dictionary<long, int>() { { net.T1, 1 }, { net.T2, 2 } });
            using (var ctx = new ContexteMetier())
                Run(ctx, net.Import((net.T1, 4), (net.T2, 2)), new Dictionary<string, MetierMvt>(), new List<long>() { bon3.Ent, bon4.Ent }, cde: true);
            // T2 exists only in the second order and gets its full 2 units.
            Assert.Equal(new[] { 2, 2, 2, 0 }, net.Details(bon4.MvtR)[net.T2]);
        }

        /// <summary>
        /// R belongs to another company and the per-depot option is on, so the transfer is expected
        /// to split into E→D and D→R legs.
        /// </summary>
        [Fact]
        public void DepotSplitsTransfersBetweenCompanies()
        {
            var net = new Reseau(societesDifferentes: true);
            var bon = net.Commande(new Dictionary<long, int>() { { net.T1, 3 } }, coef: 1.2m);
            var mvts = new Dictionary<string, MetierMvt>();
            using (var ctx = new ContexteMetier())
            {
                ctx.UserParams.LocalComportement.OptionsRRTParDepot = true;
                Run(ctx, net.Import((net.T1, 3)), mvts, new List<long>() { bon.Ent }, cde: true);
            }
            // Sorting on EndsWith("-2") puts false first, so the "-1" key is compared first
            // whatever the dictionary order.
            Assert.Equal(new[] { $"{net.E}-{net.D}-1", $"{net.D}-{net.R}-2" }, mvts.Keys.OrderBy(k => k.EndsWith("-2")));
            var retour = Db.Rows($"SELECT e.typeuniversal, l.coef_pa, m.no_magasinlien FROM mvtent AS e JOIN mvtmagasin AS m USING(no_mvtent) JOIN mvtlig AS l USING(no_mvtmagasin) WHERE e.no_mvtent = {mvts[$"{net.E}-{net.D}-1"].NoMvtEnt} AND m.sens = -1")[0];
            // The E→D leg is typed EmissionRet, carries coefficient 1 rather than the order's 1.2,
            // and is linked to D.
            Assert.Equal(new object[] { (long)TypeUniversalMvt.EmissionRet, 1m, net.D }, retour);
            var livraison = Db.Rows($"SELECT l.coef_pa, m.no_magasinlien, m.no_mvtmagasin FROM mvtmagasin AS m JOIN mvtlig AS l USING(no_mvtmagasin) WHERE m.no_mvtent = {mvts[$"{net.D}-{net.R}-2"].NoMvtEnt} AND m.sens = 1")[0];
            // The D→R delivery leg keeps the order's 1.2 coefficient, is linked to D and moves all
            // 3 units.
            Assert.Equal(1.2m, livraison[0]);
            Assert.Equal(net.D, livraison[1]);
            Assert.Equal(3, net.Details((long)livraison[2])[net.T1][1]);
        }

        /// <summary>
        /// All four cases share one context, so the segmentation flag is reset before the next
        /// case.
        /// </summary>
        [Fact]
        public void ErrorsAreReportedOrRolledBack()
        {
            var net = new Reseau();
            var bon = net.Commande(new Dictionary<long, int>() { { net.T1, 3 } });
            using (var ctx = new ContexteMetier())
            {
                // une ligne sans commande
                var lignes = net.Import((net.T1, 2), (net.T2, 1));
                // Import returns a single line. Its receiver is switched to D and it is rekeyed
                // E-D, for which no order exists.
                var autre = lignes.Values.Single();
                autre.No_MagasinR = net.D;
                var erreurs = Run(ctx, new Dictionary<string, MetierMvt.LigneTra>() { { $"{net.CritMod}-{net.E}-{net.D}", autre } }, new Dictionary<string, MetierMvt>(), new List<long>() { bon.Ent }, cde: false, reliquat: true);
                // With reliquat set, both sizes come back as errors carrying their quantities (2
                // and 1), sorted by size id.
                Assert.Equal(new[] { 2, 1 }, erreurs.Values.OrderBy(x => x.No_LibTaille).Select(x => x.Qte));

                // une taille hors segmentation
                ctx.IsSegmentation = true;
                ctx.MagasinsSegmentation.Add(net.R);
                erreurs = Run(ctx, net.Import((net.T3, 4)), new Dictionary<string, MetierMvt>(), new List<long>() { bon.Ent }, cde: false, reliquat: true);
                var horsSegmentation = Assert.Single(erreurs.Values);
                Assert.Equal((net.T3, 4), (horsSegmentation.No_LibTaille, horsSegmentation.Qte));
                ctx.IsSegmentation = false;

                // deux commandes d'une clé aux clés de prix différentes
                var bonCher = net.Commande(new Dictionary<long, int>() { { net.T1, 1 } }, coef: 2m);
                // Two orders on one key with coefficients 1 and 2 make the import throw
                // UEG_Exception with this message number.
                Assert.Equal(150995046, Assert.Throws<UEG_Exception>(() => Run(ctx, net.Import((net.T1, 2)), new Dictionary<string, MetierMvt>(), new List<long>() { bon.Ent, bonCher.Ent }, cde: true)).NoMessage);

                // un échec à la sauvegarde annule tout
                var mvts = new Dictionary<string, MetierMvt>();
                // The extra instruction is passed through Run so the save throws
                // InvalidOperationException.
                var echec = new Instructions() { new InsUpdateMagic("mvtdet", new[] { new Field("qt_a", 1) }, "0") };
                Assert.Throws<InvalidOperationException>(() => Run(ctx, net.Import((net.T1, 2)), mvts, new List<long>() { bon.Ent }, cde: true, plus: echec));
                // The transfer was still added to mvts, but its header row is absent from the
                // database, so all writes of that run were undone.
                Assert.Single(mvts);
                Assert.Null(Db.Value($"SELECT no_mvtent FROM mvtent WHERE no_mvtent = {mvts.Values.Single().NoMvtEnt}"));
            }
            // After every case the original order's T1 detail is untouched: 3 ordered, nothing
            // moved.
            Assert.Equal(new[] { 3, 0, 0, 0 }, net.Details(bon.MvtR)[net.T1]);
        }
    }
}
