/*
 * Checks the barcode entry logic against the test database. Entry headers are saved, reloaded and
 * searched, and scan lines are added directly or through a replicator context. MAJInvBar then
 * applies those lines to inventory quantities, replays them, takes them back and reports codes it
 * cannot use. Each test builds its own Jeu whose rows carry fresh Db.Id numbers, so tests share
 * one database without seeing each other's data.
 */
using logger;
using norteRo.Metier.Mouvement.Barre;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Linq;
using TemplateObjet;
using Xunit;

namespace Metier.Tests
{
    public class BarreTests
    {
        /// <summary>
        /// Un magasin, un inventaire avec un modèle (m1 : tailles 1 et 2), un modèle hors inventaire (m2),
        /// les codes C1 (m1/1, article existant), C2 (m1/2, article à créer), C3 (m2), CD (deux codes pour m1/1)
        /// </summary>
        class Jeu
        {
            /// <summary>
            /// Every key comes from Db.Id, so all rows inserted below belong to this instance
            /// alone.
            /// </summary>
            public long Magasin = Db.Id(), Invent = Db.Id(), InvMagasin = Db.Id(), M1 = Db.Id(), M2 = Db.Id(), Article = Db.Id(), Niv = Db.Id(), Modele2 = Db.Id();
            public string C1, C2, C3, CD;

            public Jeu(bool avecInvMagasin = true)
            {
                // The M1 suffix keeps barcode texts distinct between instances. CD is the same
                // text on two code rows, which makes it a duplicate.
                C1 = "C1-" + M1; C2 = "C2-" + M1; C3 = "C3-" + M1; CD = "CD-" + M1;
                long c1 = Db.Id(), c2 = Db.Id(), c3 = Db.Id(), cd1 = Db.Id(), cd2 = Db.Id();
                // Only M1 is linked to the inventory through invnewcritmod, which leaves C3 (on
                // M2) out of scope. Only size 1 of M1 has an article at the store, so applying C2
                // must create one. With avecInvMagasin false, the store is not attached to the
                // inventory.
                Db.Exec($@"INSERT INTO magasin (no_magasin, code_magasin, ordre_magasin, nom, ville) VALUES ({Magasin}, {Magasin % 1000}, 1, 'Nantes', 'Nantes');
INSERT INTO invent (no_invent, libelle, newformat) VALUES ({Invent}, 'Inventaire {Invent}', true);
{(avecInvMagasin ? $"INSERT INTO invmagasin (no_invmagasin, no_invent, no_magasin) VALUES ({InvMagasin}, {Invent}, {Magasin});" : "")}
INSERT INTO niveau1 (no_niveau1, libelle) VALUES ({Niv}, 'Femme');
INSERT INTO modele (no_modele, code_modele) VALUES ({Modele2}, 'robe{Modele2}');
INSERT INTO critmod (no_critmod, no_modele, no_niveau1) VALUES ({M1}, NULL, NULL), ({M2}, {Modele2}, {Niv});
INSERT INTO invnewcritmod (no_invent, no_critmod) VALUES ({Invent}, {M1});
INSERT INTO code (no_code, code, type) VALUES ({c1}, '{C1}', 1), ({c2}, '{C2}', 2), ({c3}, '{C3}', 10), ({cd1}, '{CD}', 1), ({cd2}, '{CD}', 1);
INSERT INTO critcode (no_code, no_critmod, no_libtaille) VALUES ({c1}, {M1}, 1), ({c2}, {M1}, 2), ({c3}, {M2}, 1), ({cd1}, {M1}, 1), ({cd2}, {M1}, 1);
INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin) VALUES ({Article}, {M1}, 1, {Magasin});");
            }

            /// <summary>
            /// The label has leading and trailing spaces; the reload test expects them trimmed.
            /// </summary>
            public MetierBarre Entete(ContexteMetier ctx, long? invent)
            {
                var barre = new MetierBarre() { Libelle = " Saisie " + M1 + " ", NoMagasin = Magasin, NoInvent = invent, TypeEnt = MetierBarre.TypeBarres.Inventaire };
                barre.Sauvegarde(ctx);
                return barre;
            }

            /// <summary>
            /// Quantity in this Jeu's store inventory; a missing invnewarticle row comes back null
            /// from Db.Value and reads as 0.
            /// </summary>
            public int Qsi(long noArticle) { return Convert.ToInt32(Db.Value($"SELECT qsi FROM invnewarticle WHERE no_article = {noArticle} AND no_invmagasin = {InvMagasin}") ?? 0); }
            /// <summary>
            /// Null until applying C2 creates the size-2 article.
            /// </summary>
            public long? ArticleTaille2() { return (long?)Db.Value($"SELECT no_article FROM article WHERE no_critmod = {M1} AND no_libtaille = 2 AND no_magasin = {Magasin}"); }
        }

        [Fact]
        public void EntryHeadersAreSavedLoadedAndListed()
        {
            var jeu = new Jeu();
            using (var ctx = new ContexteMetier())
            {
                var before = DateTime.UtcNow.AddSeconds(-1);
                var barre = jeu.Entete(ctx, jeu.Invent);
                Assert.NotNull(barre.NoBarreEnt);
                Assert.InRange(barre.DateModification, before, DateTime.UtcNow.AddSeconds(1));

                var loaded = MetierBarre.LoadFromBarreEnt(ctx, barre.NoBarreEnt.Value);
                Assert.Equal("Saisie " + jeu.M1, loaded.Libelle);
                Assert.Equal(jeu.Magasin, loaded.NoMagasin);
                Assert.Equal(jeu.Invent, loaded.NoInvent);
                Assert.Equal(MetierBarre.TypeBarres.Inventaire, loaded.TypeEnt);
                Assert.Equal(barre.DateModification, loaded.DateModification, TimeSpan.FromMilliseconds(1));

                // The search text is lower case while the label is not, so matching is expected to
                // ignore case. The last argument is the store code Magasin % 1000; code + 1 finds
                // nothing even with no type filter.
                var list = MetierBarre.BarreEnt.Load(ctx, MetierBarre.TypeBarres.Inventaire, "saisie " + jeu.M1, (int)(jeu.Magasin % 1000));
                var item = Assert.Single(list.Items);
                Assert.Equal(1, list.Total);
                Assert.Equal(barre.NoBarreEnt, item.Id);
                Assert.Equal(jeu.Magasin % 1000 + " - Nantes", item.Magasin);
                Assert.Empty(MetierBarre.BarreEnt.Load(ctx, null, "saisie " + jeu.M1, (int)(jeu.Magasin % 1000) + 1).Items);

                var unknownStore = new MetierBarre() { Libelle = "Orpheline " + jeu.M1, NoMagasin = Db.Id() };
                unknownStore.Sauvegarde(ctx);
                // A header whose store has no row shows "Magasin inconnu", and id "0" gives null.
                Assert.Equal("Magasin inconnu", MetierBarre.BarreEnt.Load(ctx, unknownStore.NoBarreEnt.ToString()).Magasin);
                Assert.Equal("Saisie " + jeu.M1, MetierBarre.BarreEnt.Load(ctx, barre.NoBarreEnt.ToString()).Libelle);
                Assert.Null(MetierBarre.BarreEnt.Load(ctx, "0"));
            }
        }

        [Fact]
        public void LinesReachBarrecodeThroughTheReplicator()
        {
            var jeu = new Jeu();
            using (var ctx = new ContexteMetier())
            using (var rep = new ContexteReplicateur())
            {
                var barre = jeu.Entete(ctx, jeu.Invent);
                var id = barre.NoBarreEnt.Value;
                // Expected t_qte: 2 (C1) + 4 (INCONNU) + 5 (C2) + 1 (CD) = 12. Replicated lines
                // with IdParent null (quantities 1 and 9) appear in neither the list nor the
                // total.
                barre.AddBarre(ctx, jeu.C1, 2);
                barre.AddBarre(ctx, new MetierBarre.BarreCode() { Code = "INCONNU", Qte = 4, DateModif = DateTime.UtcNow, CodeId = "x1", pa = 1.5m, pv = 3 });
                MetierBarre.AddBarre(rep, null, new MetierBarre.BarreCode() { IdParent = null, Code = jeu.C2, Qte = 1 });
                MetierBarre.AddBarre(rep, null, new MetierBarre.BarreCode() { IdParent = id, Code = jeu.C2, Qte = 5, DateModif = DateTime.UtcNow });
                MetierBarre.AddBarres(rep, null, new MetierBarre.BarreCodes() { IdParent = id, Datas = new[] { new MetierBarre.BarreCode() { Code = jeu.CD, Qte = 1, DateModif = DateTime.UtcNow } } });
                MetierBarre.AddBarres(rep, null, new MetierBarre.BarreCodes() { IdParent = null, Datas = new[] { new MetierBarre.BarreCode() { Code = jeu.C1, Qte = 9 } } });

                var lines = MetierBarre.BarreCode.Load(ctx, id, null);
                // Five lines from four scans: CD matches two code rows and is listed once per row,
                // in reverse order of insertion. Only INCONNU, which has no code row, has IsExist
                // 0.
                Assert.Equal(new[] { jeu.CD, jeu.CD, jeu.C2, "INCONNU", jeu.C1 }, lines.Items.Select(l => l.Code));
                Assert.Equal(new[] { 1m, 1m, 1m, 0m, 1m }, lines.Items.Select(l => l.IsExist));
                Assert.Equal(1.5m, lines.Items[3].pa);
                Assert.Equal(12, Convert.ToInt32(Db.Value($"SELECT t_qte FROM barreent WHERE no_barreent = {id}")));
                Assert.Equal(new[] { jeu.C2 }, MetierBarre.BarreCode.Load(ctx, id, "c2-").Items.Select(l => l.Code));
            }
        }

        [Fact]
        public void ApplyAddsEachKnownScanToTheInventory()
        {
            var jeu = new Jeu();
            using (var ctx = new ContexteMetier())
            {
                var barre = jeu.Entete(ctx, jeu.Invent);
                barre.AddBarre(ctx, jeu.C1, 3);
                barre.AddBarre(ctx, jeu.C1, 2);
                barre.AddBarre(ctx, jeu.C2, 4);
                barre.AddBarre(ctx, jeu.C1, 0);
                // C1 scans 3 + 2 + 0 give qsi 5 on the existing article, and C2's 4 creates the
                // size-2 article with qsi 4.
                var log = barre.MAJInvBar(ctx, barre.NoBarreEnt.Value, false);

                Assert.DoesNotContain(log.Entries, e => e.Level == ULogLevel.Error);
                Assert.Equal(5, jeu.Qsi(jeu.Article));
                Assert.NotNull(jeu.ArticleTaille2());
                Assert.Equal(4, jeu.Qsi(jeu.ArticleTaille2().Value));
                // Ordered by qte (0, 2, 3, 4): the zero-quantity line keeps maj 0, and each
                // applied line gets 2.
                Assert.Equal(new object[] { 0, 2, 2, 2 }, Db.Rows($"SELECT maj FROM barrecode WHERE no_barreent = {barre.NoBarreEnt} ORDER BY qte").Select(r => r[0]));
                var stats = ctx.ProgressTraitment.Stats;
                Assert.Equal(new[] { "Inventaire", "Enregistrement des données dans la base" }, stats.Steps.Select(s => s.Titre));
                Assert.Equal(1, stats.CurrentStep);
                Assert.Equal(stats.CurrentTotal, stats.CurrentNbMade);
            }
        }

        [Fact]
        public void ApplyAgainForceMajAndNur()
        {
            var jeu = new Jeu();
            using (var ctx = new ContexteMetier())
            using (var autrePoste = new ContexteReplicateur(nur: 7))
            {
                var barre = jeu.Entete(ctx, jeu.Invent);
                long id = barre.NoBarreEnt.Value;
                barre.AddBarre(ctx, jeu.C1, 3);
                MetierBarre.AddBarre(autrePoste, null, new MetierBarre.BarreCode() { IdParent = id, Code = jeu.C1, Qte = 10, DateModif = DateTime.UtcNow });

                // With Nur true, only the ctx line is applied (3). A plain run then adds only the
                // unapplied 10 (13), and another plain run changes nothing. With the third
                // argument true, every line is applied again: 13 + 13 = 26.
                barre.MAJInvBar(ctx, id, false, Nur: true);
                Assert.Equal(3, jeu.Qsi(jeu.Article));
                barre.MAJInvBar(ctx, id, false);
                Assert.Equal(13, jeu.Qsi(jeu.Article));
                barre.MAJInvBar(ctx, id, false);
                Assert.Equal(13, jeu.Qsi(jeu.Article));
                barre.MAJInvBar(ctx, id, true);
                Assert.Equal(26, jeu.Qsi(jeu.Article));
            }
        }

        [Fact]
        public void CancelTakesBackWhatWasApplied()
        {
            var jeu = new Jeu();
            using (var ctx = new ContexteMetier())
            {
                var barre = jeu.Entete(ctx, jeu.Invent);
                long id = barre.NoBarreEnt.Value;
                barre.AddBarre(ctx, jeu.C1, 3);
                barre.MAJInvBar(ctx, id, false);
                barre.AddBarre(ctx, jeu.C2, 6);
                Db.Exec($"UPDATE invnewarticle SET qsi = qsi + 100 WHERE no_article = {jeu.Article}");

                // Before this call qsi is 3 + 100 = 103. Cancelling takes back only the applied 3,
                // leaving 100, and C2, never applied, creates no article.
                var log = barre.MAJInvBar(ctx, id, true, annuler: true);
                Assert.Equal("Mode annulation", log.Entries[0].Message);
                Assert.Equal(100, jeu.Qsi(jeu.Article));
                Assert.Null(jeu.ArticleTaille2());
                Assert.Equal(new object[] { 0, 0 }, Db.Rows($"SELECT maj FROM barrecode WHERE no_barreent = {id}").Select(r => r[0]));
                // Both lines now have maj 0, so nothing is left to take back.
                barre.MAJInvBar(ctx, id, false, annuler: true);
                Assert.Equal(100, jeu.Qsi(jeu.Article));
            }
        }

        [Fact]
        public void ReportsUnknownDuplicateAndOutOfScopeCodes()
        {
            var jeu = new Jeu();
            using (var ctx = new ContexteMetier())
            {
                var barre = jeu.Entete(ctx, jeu.Invent);
                long id = barre.NoBarreEnt.Value;
                // ZZ is added before AA, yet AA is expected first, so unknown codes are listed
                // sorted. C3 is reported as its upper-cased code_modele and level-1 label, and
                // only C1 is applied, giving qsi 1.
                foreach (var code in new[] { "ZZ" + id, "AA" + id, jeu.CD, jeu.C3, jeu.C1 })
                    barre.AddBarre(ctx, code, 1);
                var log = barre.MAJInvBar(ctx, id, false);
                var warnings = log.Entries.Where(e => e.Level == ULogLevel.Warning).Select(e => e.Message).ToList();
                Assert.Equal(new[]
                {
                    $"Liste des codes barres inconnus dans l'inventaire : 'AA{id}','ZZ{id}'",
                    $"Liste des codes barres en doublons ou de type \"double\" : '{jeu.CD}'",
                    $"ROBE{jeu.Modele2} Femme",
                }, warnings);
                Assert.Equal(1, jeu.Qsi(jeu.Article));

                // entête introuvable : rien n'est appliqué
                var absent = barre.MAJInvBar(ctx, 0, false);
                Assert.Contains(absent.Entries, e => e.Message == "Le fichier d'inventaire spécifié est introuvable !");

                // aucun inventaire choisi : signalé, rien n'est appliqué
                var sansInventaire = jeu.Entete(ctx, null);
                sansInventaire.AddBarre(ctx, jeu.C1, 5);
                var sans = sansInventaire.MAJInvBar(ctx, sansInventaire.NoBarreEnt.Value, false);
                Assert.Contains(sans.Entries, e => e.Message.StartsWith("Aucun inventaire n'a été sélectionné."));
                Assert.Equal(1, jeu.Qsi(jeu.Article));

                // une annulation demandée est journalisée puis relancée
                barre.AddBarre(ctx, jeu.C1, 1);
                // The extra C1 line is pending; the CancelException propagates after an error
                // entry is logged, and qsi stays 1.
                ctx.ProgressTraitment.Stats.CancelRequested = true;
                Assert.Throws<CancelException>(() => barre.MAJInvBar(ctx, id, false));
                Assert.Contains(ctx.Logs.GetUlogInfo().Entries, e => e.Level == ULogLevel.Error && e.Message.StartsWith("[MAJ-INV] Traitement annulé"));
                Assert.Equal(1, jeu.Qsi(jeu.Article));
            }
        }
    }
}
