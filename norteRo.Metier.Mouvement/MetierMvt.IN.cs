/*
 * Applies imported transfer lines (DicLignes) to the open transfer orders loaded from the
 * database, and saves the result, either in order mode (Cde) or in the other mode, which the
 * code's own comments call emitter delivery and reception. ImportationTransfertAJourX loads the
 * orders under "model-emitter-receiver" keys. Without Reliquat, it first pads the import so that
 * every order line is visited. It then crosses each imported size with each order, queuing
 * per-store update and insert instructions in DicInst and collecting lines in DicLigneTra and
 * movement numbers in DicMvtValide. In order mode the collected lines become transfers through
 * CreateTransfert, split through an intermediate depot when the depot option applies; otherwise
 * one movement is opened and correction instructions are queued. The instruction lists are saved
 * through the first MetierMvt of DicMetierMvt, then every movement is committed, or rolled back on
 * cancellation or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using LoadResources;
using logger;
using RepClient;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        /// <summary>
        /// DicLignes is changed in place: it is padded when Reliquat is false, and its size
        /// quantities are passed by ref to CalculMiseAJour. DicModeleErreur collects a RefErreur
        /// for each size that can't be applied. DicMetierMvt receives the movements created, and on
        /// failure every entry in it is rolled back, including any the caller put there.
        /// </summary>
        public static void ImportationTransfertAJourX(ContexteMetier ContexteMetier, Dictionary<string, LigneTra> DicLignes,
           Dictionary<string, MetierMvt> DicMetierMvt, string Libelle, decimal Coef_Pa,
           List<long> BonCdes, bool Reliquat, bool Preparation, DateTime? DateValidite, Instructions ListInsPlus, ULog ulog, bool Cde, Dictionary<string, RefErreur> DicModeleErreur)
        {
            // Progress is reset to two steps and placed on step 0, whose range is the number of
            // imported lines.
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de la validation du bon"), true));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, DicLignes.Count);
            try
            {
                GetNomMagasin(ContexteMetier);
                #region Generation des données

                // DicBon maps "No_CritMod-No_MagasinE-No_MagasinR" to the order lines for that
                // key, each keyed by a long. LectureBonMaj fills it and DicLigMvt from
                // DateValidite and BonCdes. DicLigMvt holds sets of movement numbers grouped by a
                // long key, and outside order mode it drives the correction instructions.
                Dictionary<string, Dictionary<long, LigneTra>> DicBon = new Dictionary<string, Dictionary<long, LigneTra>>();
                Dictionary<long, HashSet<long>> DicLigMvt = new Dictionary<long, HashSet<long>>();
                LectureBonMaj(ContexteMetier, DicBon, DicLigMvt, DateValidite, BonCdes);
                // DicInst holds one instruction list per store key. DicMvtValide holds, per
                // cleBon, the movement numbers touched in order mode. DicLigneTra holds, per
                // CalculCleUniciteCritere key, the lines that become new transfers in order mode
                // or receive added sizes in the other mode.
                Dictionary<string, Instructions> DicInst = new Dictionary<string, Instructions>();
                Dictionary<string, HashSet<long>> DicMvtValide = new Dictionary<string, HashSet<long>>();
                Dictionary<string, LigneTra> DicLigneTra = new Dictionary<string, LigneTra>();

                #region Vérification

                // Without Reliquat, every order line must appear in the import. Missing lines are
                // added as CloneZero copies and missing sizes as CloneZero sizes, so the main loop
                // visits them and CalculMiseAJour receives them with their quantity. With
                // Reliquat, order lines absent from the import are left alone.
                if (!Reliquat)
                {
                    foreach (Dictionary<long, LigneTra> dicOriginels in DicBon.Values)
                    {
                        foreach (LigneTra o in dicOriginels.Values)
                        {
                            // The key is built exactly like cleBon below; otherwise padded lines
                            // would not find their orders.
                            string k = string.Format("{0}-{1}-{2}", o.No_CritMod, o.No_MagasinE, o.No_MagasinR);
                            if (!DicLignes.ContainsKey(k))
                            {
                                LigneTra ligneTra = o.CloneZero();
                                DicLignes.Add(k, ligneTra);
                            }
                            else
                            {
                                // For a line already imported, only the order sizes it lacks are
                                // added, so the imported quantities are kept. Size keys are the
                                // size order as a string, the same form used for order sizes
                                // below.
                                foreach (LigneTra.CTailles taille in o.Tailles.Values)
                                {
                                    if (!DicLignes[k].Tailles.ContainsKey(taille.Ordre.ToString()))
                                    {
                                        DicLignes[k].Tailles.Add(taille.Ordre.ToString(), taille.CloneZero());
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                foreach (LigneTra ligneCourante in DicLignes.Values)
                {
                    // cleBon groups all orders for one model and store pair. An imported line with
                    // no open order yields one RefErreur per size and is otherwise skipped.
                    string cleBon = string.Format("{0}-{1}-{2}", ligneCourante.No_CritMod, ligneCourante.No_MagasinE,
                        ligneCourante.No_MagasinR);
                    if (!DicBon.ContainsKey(cleBon))
                    {
                        foreach (LigneTra.CTailles tailleCourante in ligneCourante.Tailles.Values)
                        {
                            RefErreur.Add(DicModeleErreur, new RefErreur(ligneCourante.No_CritMod, tailleCourante.No_LibTaille, ligneCourante.No_MagasinR, ligneCourante.No_MagasinE, tailleCourante.Qte));
                        }
                        continue;
                    }

                    // LesTaillesRestant holds, per size order, the counts returned by CleTaille
                    // for the orders of this key. Each match decrements its counter before
                    // CalculMiseAJour, so the value passed reflects the orders left after the
                    // current one. The else-if below treats a size order absent from it as new to
                    // this key.
                    Dictionary<int, int> LesTaillesRestant = CleTaille(DicBon[cleBon]);

                    // Every order of the key is crossed with every imported size. Because
                    // tailleCourante.Qte is passed by ref, one order may lower it before the next
                    // order is visited.
                    foreach (KeyValuePair<long, LigneTra> valeurBon in DicBon[cleBon])
                    {
                        foreach (LigneTra.CTailles tailleCourante in ligneCourante.Tailles.Values)
                        {
                            // Orders sharing a CalculCleUniciteCritere key feed one DicLigneTra
                            // line.
                            string cleBonLine = CalculCleUniciteCritere(valeurBon.Value);

                            #region Vérification

                            // In order mode with Reliquat, a size whose remaining quantity is zero
                            // is skipped for this order, so once earlier orders have used the
                            // quantity up, later ones are left unchanged.
                            if (Cde)
                            {
                                if (Reliquat && tailleCourante.Qte == 0)
                                {
                                    continue;
                                }

                                // The first order for a cleBonLine creates its line with
                                // CloneZero, and later ones only add the sizes it lacks. Every
                                // order on that line must give the same CalculClePrix, or
                                // UEG_Exception stops the whole import and the outer catch rolls
                                // back and rethrows.
                                if (!DicLigneTra.ContainsKey(cleBonLine))
                                {
                                    DicLigneTra.Add(cleBonLine, valeurBon.Value.CloneZero());
                                }
                                else
                                {
                                    foreach (KeyValuePair<string, LigneTra.CTailles> line in valeurBon.Value.Tailles)
                                    {
                                        if (!DicLigneTra[cleBonLine].Tailles.ContainsKey(line.Key))
                                        {
                                            // A copy of the size, with no quantity and no detail
                                            // number, is added to DicLigneTra; the order's own
                                            // size keeps its quantity and detail number.
                                            DicLigneTra[cleBonLine].Tailles.Add(line.Key, line.Value.CloneZero());
                                        }
                                    }

                                    if (CalculClePrix(valeurBon.Value) != CalculClePrix(DicLigneTra[cleBonLine]))
                                    {
                                        throw new UEG_Exception(150995046);
                                    }
                                }
                            }

                            #endregion

                            // The order holds this size. CalculMiseAJour fills QteValide,
                            // QteCommandeValide and QteAValider from Reliquat, the order size, the
                            // remaining count and the imported quantity, which it receives by ref.
                            if (valeurBon.Value.Tailles.ContainsKey(tailleCourante.Ordre.ToString()))
                            {
                                LesTaillesRestant[tailleCourante.Ordre] = LesTaillesRestant[tailleCourante.Ordre] - 1;
                                LigneTra.CTailles ligneBon = valeurBon.Value.Tailles[tailleCourante.Ordre.ToString()];

                                int QteValide = 0, QteCommandeValide = 0, QteAValider = 0;
                                CalculMiseAJour(Reliquat, valeurBon.Value.Tailles[tailleCourante.Ordre.ToString()],
                                    LesTaillesRestant[tailleCourante.Ordre],
                                    ref tailleCourante.Qte, ref QteValide, ref QteCommandeValide, ref QteAValider);
                                // Nothing is written when both QteValide and QteAValider are zero,
                                // even if QteCommandeValide is not.
                                if (QteValide != 0 || QteAValider != 0)
                                {
                                    if (Cde)
                                    {
                                        // In order mode the validated quantity is added to the
                                        // size of the collected line. The indexer needs that size
                                        // key, which the clone or the size merge above put there.
                                        DicLigneTra[cleBonLine].Tailles[tailleCourante.Ordre.ToString()].Qte += QteValide;
                                    }

                                    // reajusteField collects "+" increments for this order's
                                    // mvtdet row, written in one update below.
                                    List<Field> reajusteField = new List<Field>();

                                    if (QteValide != 0)
                                    {
                                        reajusteField.Add(new UField("qt_mvt", QteValide, "+"));
                                    }
                                    // A nonzero QteCommandeValide also lowers a counter in article
                                    // by QteCommandeValide + QteAValider: qtraem at the emitting
                                    // store outside order mode, qcip at the receiving store in
                                    // order mode. For example, 3 and 2 add -5. The instruction is
                                    // queued under that store's key.
                                    if (QteCommandeValide != 0)
                                    {
                                        reajusteField.Add(new UField("qt_mvtcde", QteCommandeValide, "+"));
                                        if (!Cde) //en livraison emetteur Qte Cde à reajuster chez le reception
                                        {
                                            InsUpdateConditionMagic insert = new InsUpdateConditionMagic("article", new[] { new UField("qtraem", -(QteCommandeValide + QteAValider), "+") },
                                                                        "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                                        new Field("no_magasin", valeurBon.Value.No_MagasinE),
                                                                        new Field("no_libtaille", ligneBon.No_LibTaille),
                                                                        new Field("no_critmod", valeurBon.Value.No_CritMod));
                                            insert.Erreur = false;
                                            insert.MAJUpdate = false;
                                            AddIns(DicInst, valeurBon.Value.No_MagasinE, insert);
                                        }
                                        else //en cde au magasin recepteur
                                        {
                                            InsUpdateConditionMagic insert = new InsUpdateConditionMagic("article", new[] { new UField("qcip", -(QteCommandeValide + QteAValider), "+") },
                                                                        "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                                        new Field("no_magasin", valeurBon.Value.No_MagasinR),
                                                                        new Field("no_libtaille", ligneBon.No_LibTaille),
                                                                        new Field("no_critmod", valeurBon.Value.No_CritMod));
                                            insert.Erreur = false;
                                            insert.MAJUpdate = false;
                                            AddIns(DicInst, valeurBon.Value.No_MagasinR, insert);
                                        }
                                    }

                                    // Outside order mode, when more is validated than counted
                                    // against the order and OptionsModificationEmetteur is set,
                                    // the surplus is added to qt_mvt of the mirror movement's
                                    // details. The subquery finds the mvtmagasin with the same
                                    // no_mvtent, swapped stores and opposite sens, then its
                                    // details for this model and for the emitting store's article
                                    // of this size. With QteValide 5 and QteCommandeValide 3, 2 is
                                    // added.
                                    if (!Cde && QteCommandeValide < QteValide)
                                    {
                                        if (ContexteMetier.UserParams.GetBool("OptionsModificationEmetteur"))
                                        {
                                            InsUpdateConditionMagic insert = new InsUpdateConditionMagic("mvtdet",
                                                new[] { new UField("qt_mvt", QteValide - QteCommandeValide, "+") },
                                                string.Concat("no_mvtdet IN(",
                                                @"SELECT no_mvtdet ",
                                                    @"FROM mvtdet AS d ",
                                                    @"LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ",
                                                    @"LEFT JOIN article AS a ON(d.no_article  = a.no_article) ",
                                                    @"WHERE l.no_mvtmagasin IN(",
                                                    @"SELECT m2.no_mvtmagasin ",
                                                    @"FROM mvtmagasin AS m LEFT JOIN mvtmagasin As m2 ON(m2.no_mvtent = m.no_mvtent AND m.no_magasin = m2.no_magasinlien AND m.no_magasinlien = m2.no_magasin AND m2.sens = -m.sens)",
                                                        @" WHERE m.no_mvtmagasin = {0}) AND l.no_critmod = {1} AND a.no_magasin = {2} AND a.no_libtaille = {3})"),
                                                new Field("no_mvtmagasin", valeurBon.Value.No_MvtMagasin),
                                                new Field("no_critmod", valeurBon.Value.No_CritMod),
                                                new Field("no_magasin", valeurBon.Value.No_MagasinE),
                                                new Field("no_libtaille", ligneBon.No_LibTaille));
                                            insert.Erreur = false;
                                            AddIns(DicInst, valeurBon.Value.No_MagasinE, insert);
                                        }
                                      
                                    }

                                    // The article counter is adjusted here only when
                                    // QteCommandeValide is zero, because otherwise the block above
                                    // already included QteAValider in its amount. Each size
                                    // therefore changes article once at most; with
                                    // QteCommandeValide 0 and QteAValider 4, -4 is added.
                                    if (QteAValider != 0)
                                    {
                                        reajusteField.Add(new UField("qt_a", QteAValider, "+"));
                                        if (QteCommandeValide == 0)
                                        {
                                            if (!Cde)
                                            {
                                                InsUpdateConditionMagic insert = new InsUpdateConditionMagic("article", new[] { new UField("qtraem", -(QteCommandeValide + QteAValider), "+") },
                                                                            "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                                            new Field("no_magasin", valeurBon.Value.No_MagasinE),
                                                                            new Field("no_libtaille", ligneBon.No_LibTaille),
                                                                            new Field("no_critmod", valeurBon.Value.No_CritMod));
                                                insert.Erreur = false;
                                                insert.MAJUpdate = false;
                                                AddIns(DicInst, valeurBon.Value.No_MagasinE, insert);
                                            }
                                            else
                                            {
                                                InsUpdateConditionMagic insert = new InsUpdateConditionMagic("article", new[] { new UField("qcip", -(QteCommandeValide + QteAValider), "+") },
                                                                            "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                                            new Field("no_magasin", valeurBon.Value.No_MagasinR),
                                                                            new Field("no_libtaille", ligneBon.No_LibTaille),
                                                                            new Field("no_critmod", valeurBon.Value.No_CritMod));
                                                insert.Erreur = false;
                                                insert.MAJUpdate = false;
                                                AddIns(DicInst, valeurBon.Value.No_MagasinR, insert);
                                            }
                                        }
                                    }

                                    // The mvtdet increments are queued under the receiving store
                                    // and target the detail number of the order size.
                                    if (reajusteField.Count > 0)
                                    {
                                        AddIns(DicInst, valeurBon.Value.No_MagasinR,
                                               new InsUpdateMagic("mvtdet", reajusteField.ToArray(), ligneBon.No_MvtDet.ToString()));
                                        // In order mode the order's movement number is recorded
                                        // under cleBon for CreateTransfert.
                                        if (Cde)
                                        {
                                            if (!DicMvtValide.ContainsKey(cleBon))
                                            {
                                                DicMvtValide.Add(cleBon, new HashSet<long>());
                                            }
                                            if (!DicMvtValide[cleBon].Contains(valeurBon.Value.No_MvtMagasin))
                                            {
                                                DicMvtValide[cleBon].Add(valeurBon.Value.No_MvtMagasin);
                                            }
                                        }
                                        else
                                        {
                                            // Outside order mode each validated quantity also gets
                                            // a mvtdetdate row with both quantities and a value
                                            // date: DateValidite when given, otherwise the order's
                                            // DateTra.
                                            if (QteValide != 0)
                                            {
                                                Fields valeurInsertDateMvtDet = new Fields();
                                                valeurInsertDateMvtDet.Add(new Field("no_mvtdet", ligneBon.No_MvtDet));
                                                valeurInsertDateMvtDet.Add(new Field("qt_mvt", QteValide));
                                                valeurInsertDateMvtDet.Add(new Field("qt_mvtcde", QteCommandeValide));
                                                valeurInsertDateMvtDet.Add(new Field("datevaleur", DateValidite ?? valeurBon.Value.DateTra));
                                                AddIns(DicInst, valeurBon.Value.No_MagasinR,
                                                   new InsInsertMagic("mvtdetdate", valeurInsertDateMvtDet.ToArray()));
                                            }
                                        }
                                    }
                                }
                            }
                            else if (!LesTaillesRestant.ContainsKey(tailleCourante.Ordre))
                            {
                                #region Transfert validé, encoure d'enregistrement

                                // Reached when the order lacks this size and its size order is not
                                // in LesTaillesRestant. In order mode the size is added once per
                                // cleBonLine. A non-Pm line gets Metamorphose of the first size
                                // enumerated in it, carrying the imported order, label and
                                // quantity. A Pm line gets the imported size object itself, so
                                // later changes to its Qte show in the collected line. The
                                // movement is recorded as for a validated size.
                                if (Cde)
                                {
                                    LigneTra.CTailles ligneTaille = null;
                                    if (!valeurBon.Value.Pm)
                                    {
                                        foreach (LigneTra.CTailles item in DicLigneTra[cleBonLine].Tailles.Values)
                                        {
                                            ligneTaille = item.Metamorphose(tailleCourante.Ordre, tailleCourante.No_LibTaille, tailleCourante.Qte);
                                            break;
                                        }
                                        if (!DicLigneTra[cleBonLine].Tailles.ContainsKey(tailleCourante.Ordre.ToString()))
                                        {
                                            DicLigneTra[cleBonLine].Tailles.Add(tailleCourante.Ordre.ToString(), ligneTaille);
                                        }
                                    }
                                    else
                                    {
                                        if (!DicLigneTra[cleBonLine].Tailles.ContainsKey(tailleCourante.Ordre.ToString()))
                                        {
                                            DicLigneTra[cleBonLine].Tailles.Add(tailleCourante.Ordre.ToString(), tailleCourante);
                                        }
                                    }
                                    if (!DicMvtValide.ContainsKey(cleBon))
                                    {
                                        DicMvtValide.Add(cleBon, new HashSet<long>());
                                    }
                                    if (!DicMvtValide[cleBon].Contains(valeurBon.Value.No_MvtMagasin))
                                    {
                                        DicMvtValide[cleBon].Add(valeurBon.Value.No_MvtMagasin);
                                    }
                                }
                                #endregion
                                else //En Réception, transfert validé en Cde, pas encoré traité en Liv
                                {
                                    // Outside order mode, when segmentation is active and the
                                    // context is not TLR, a size whose two stores are not both in
                                    // MagasinsSegmentation is reported in DicModeleErreur and
                                    // skipped for this order.
                                    if (!ContexteMetier.IsTLR && ContexteMetier.IsSegmentation
                                        && (!ContexteMetier.MagasinsSegmentation.Contains((long)valeurBon.Value.No_MagasinE)
                                        || !ContexteMetier.MagasinsSegmentation.Contains((long)valeurBon.Value.No_MagasinR)))
                                    {
                                        //problème de segmentation donc erreur
                                        RefErreur.Add(DicModeleErreur, new RefErreur(ligneCourante.No_CritMod, tailleCourante.No_LibTaille, ligneCourante.No_MagasinR, ligneCourante.No_MagasinE, tailleCourante.Qte));
                                        continue;
                                    }
                                    cleBonLine = CalculCleUniciteCritere(valeurBon.Value);
                                    #region Vérification
                                    // This is the same creation and price check as in order mode,
                                    // but here an existing line gains no sizes from the order.
                                    if (!DicLigneTra.ContainsKey(cleBonLine))
                                    {
                                        DicLigneTra.Add(cleBonLine, valeurBon.Value.CloneZero());
                                    }
                                    else if (CalculClePrix(valeurBon.Value) != CalculClePrix(DicLigneTra[cleBonLine]))
                                    {
                                        throw new UEG_Exception(150995046);
                                    }
                                    #endregion

                                    // A non-Pm line builds the new size from its first size that
                                    // has a detail number (No_MvtDet not 0), or else from its
                                    // first size. Dictionary.Add throws if the size order is
                                    // already there. Adding the size order to LesTaillesRestant
                                    // makes later orders of this key skip both branches, so the
                                    // size is created once per cleBon. A Pm line does not mark it,
                                    // so each later order reaches this branch again.
                                    if (!valeurBon.Value.Pm)
                                    {
                                        LigneTra.CTailles ligneTaille = null;
                                        foreach (LigneTra.CTailles item in DicLigneTra[cleBonLine].Tailles.Values)
                                        {
                                            if (item.No_MvtDet == 0)
                                                continue;
                                            ligneTaille = item.Metamorphose(tailleCourante.Ordre, tailleCourante.No_LibTaille, tailleCourante.Qte);
                                            break;
                                        }
                                        if (ligneTaille == null)
                                        {
                                            foreach (LigneTra.CTailles item in DicLigneTra[cleBonLine].Tailles.Values)
                                            {
                                                ligneTaille = item.Metamorphose(tailleCourante.Ordre, tailleCourante.No_LibTaille, tailleCourante.Qte);
                                                break;
                                            }
                                        }
                                        DicLigneTra[cleBonLine].Tailles.Add(tailleCourante.Ordre.ToString(), ligneTaille);
                                        LesTaillesRestant.Add(tailleCourante.Ordre, 1);
                                    }
                                    else
                                    {
                                        DicLigneTra[cleBonLine].Tailles.Add(tailleCourante.Ordre.ToString(), tailleCourante);
                                    }
                                    // AjoutTailleTranfert receives the order's movement number,
                                    // the collected line, the size order and quantity,
                                    // DicMetierMvt and DicInst, plus the
                                    // OptionsModificationEmetteur flag.
                                    AjoutTailleTranfert(ContexteMetier, valeurBon.Value.No_MvtMagasin.ToString(), DicLigneTra[cleBonLine],
                                        DicMetierMvt, tailleCourante.Ordre, tailleCourante.Qte, DicInst, ContexteMetier.UserParams.GetBool("OptionsModificationEmetteur"));
                                }
                            }
                        }
                    }
                }
                // DicInstCorr holds correction instruction lists per group key and is filled only
                // outside order mode.
                Dictionary<string, Instructions> DicInstCorr = new Dictionary<string, Instructions>();
                if (Cde)
                {
                    // Without OptionsRRTParDepot, or when preparing, all collected lines go to one
                    // CreateTransfert call with DicMvtValide and the caller's DicMetierMvt.
                    if (!ContexteMetier.UserParams.LocalComportement.OptionsRRTParDepot || Preparation)
                    {
                        CreateTransfert(ContexteMetier, DicLigneTra, ulog, DicMvtValide, Coef_Pa, Libelle, Preparation, DicInst, DicMetierMvt);
                    }
                    else
                    {
                        // Séparation du transfert en fonction de la société d'entrée et de la sortie dans le cas d'un transfert entre 2 dépôts d'une même société.
                        Dictionary<string, long?> dicSociete = new Dictionary<string, long?>();
                        // The three groups are the direct transfers, the emitter-to-depot leg and
                        // the depot-to-receiver leg, each keyed by cleBon.
                        Dictionary<string, LigneTra> dicLigneTraRRT = new Dictionary<string, LigneTra>();
                        Dictionary<string, LigneTra> dicLigneTraEMIRET = new Dictionary<string, LigneTra>();
                        Dictionary<string, LigneTra> dicLigneTraRECEMI = new Dictionary<string, LigneTra>();

                        // On crée un dictionnaire de nature de transfert en fonction des magasins.
                        foreach (LigneTra mtr in DicLigneTra.Values)
                        {
                            // dicSociete caches one query on the emitting store per
                            // emitter-receiver pair. Column 0 is true when the emitter's company
                            // equals the receiver's (the receiver's is used only if its code_depot
                            // differs from the emitter's number) and the emitter's code_depot
                            // differs from the receiver. A true value or a null code_depot gives
                            // null, meaning no split; otherwise code_depot is the intermediate
                            // store.
                            string clemagasin = string.Format("{0}-{1}", mtr.No_MagasinE, mtr.No_MagasinR);
                            if (!dicSociete.ContainsKey(clemagasin))
                            {
                                //Pour tous les dépôts.
                                if (ContexteMetier.UserParams.LocalComportement.OptionsRRTParDepot)
                                {
                                    ContexteMetier.SQLReader(string.Format("SELECT (no_societe = COALESCE((SELECT no_societe FROM magasin WHERE no_magasin = {1} AND code_depot <> {0}), no_societe)) and code_depot <> {1}, code_depot FROM magasin WHERE no_magasin = {0}", mtr.No_MagasinE, mtr.No_MagasinR),
                                        data =>
                                        dicSociete.Add(clemagasin, data.DataReader.GetBoolean(0) || data.DataReader.IsDBNull(1)
                                        ? (long?)null
                                        : data.DataReader.GetInt64(1)));
                                }
                                else
                                {
                                    // Uniquement pour les dépôts spécial
                                    dicSociete.Add(clemagasin, null);
                                }
                            }

                            // The key is rebuilt from the line's own stores, so several
                            // DicLigneTra lines may fall on the same cleBon.
                            string cleBon = string.Format("{0}-{1}-{2}", mtr.No_CritMod, mtr.No_MagasinE, mtr.No_MagasinR);

                            // Lines with no depot, or whose depot is one of their two stores, are
                            // copied into the direct group. The first line per cleBon wins and
                            // later ones with that key are skipped. Sizes are shared by reference,
                            // not copied.
                            if (!dicSociete[clemagasin].HasValue || dicSociete[clemagasin] == mtr.No_MagasinE || dicSociete[clemagasin] == mtr.No_MagasinR)
                            {
                                //Si la société est la même pour tous les magasins
                                //On créé le transfert comme d'habitude.
                                if (dicLigneTraRRT.ContainsKey(cleBon))
                                {
                                    continue;
                                }
                                LigneTra ligne = new LigneTra();
                                ligne.No_MagasinE = mtr.No_MagasinE;
                                ligne.No_MagasinR = mtr.No_MagasinR;
                                ligne.No_CritMod = mtr.No_CritMod;
                                ligne.DateTra = mtr.DateTra;
                                ligne.No_Collection = mtr.No_Collection;
                                ligne.Coef_Pa = mtr.Coef_Pa;
                                ligne.TypeUniversalMvt = mtr.TypeUniversalMvt;
                                foreach (var taille in mtr.Tailles)
                                {
                                    ligne.Tailles.Add(taille.Key, taille.Value);
                                }
                                dicLigneTraRRT.Add(cleBon, ligne);
                            }
                            else
                            {
                                if (!dicLigneTraEMIRET.ContainsKey(cleBon))
                                {
                                    //Le transfert est séparée en 2:
                                    LigneTra ligne = new LigneTra();
                                    ligne.No_MagasinE = mtr.No_MagasinE;
                                    ligne.No_MagasinR = dicSociete[clemagasin];
                                    ligne.No_CritMod = mtr.No_CritMod;
                                    ligne.DateTra = mtr.DateTra;
                                    ligne.No_Collection = mtr.No_Collection;
                                    ligne.Coef_Pa = 1m; //CoefPA inversé de base à 1.
                                    ligne.TypeUniversalMvt = TypeUniversalMvt.EmissionRet;
                                    foreach (var taille in mtr.Tailles)
                                    {
                                        ligne.Tailles.Add(taille.Key, taille.Value);
                                    }
                                    dicLigneTraEMIRET.Add(cleBon, ligne);
                                }

                                if (!dicLigneTraRECEMI.ContainsKey(cleBon))
                                {
                                    LigneTra ligne = new LigneTra();
                                    ligne.No_MagasinE = dicSociete[clemagasin];
                                    ligne.No_MagasinR = mtr.No_MagasinR;
                                    ligne.No_CritMod = mtr.No_CritMod;
                                    ligne.DateTra = mtr.DateTra;
                                    ligne.No_Collection = mtr.No_Collection;
                                    ligne.Coef_Pa = mtr.Coef_Pa;
                                    ligne.TypeUniversalMvt = mtr.TypeUniversalMvt;
                                    foreach (var taille in mtr.Tailles)
                                    {
                                        ligne.Tailles.Add(taille.Key, taille.Value);
                                    }
                                    dicLigneTraRECEMI.Add(cleBon, ligne);
                                }
                            }

                        }

                        // Création du premier jot
                        if (dicLigneTraRRT.Count > 0)
                        {
                            // Preparation is passed as false; this branch runs only when it is
                            // already false.
                            CreateTransfert(ContexteMetier, dicLigneTraRRT, ulog, DicMvtValide, Coef_Pa, Libelle, false, DicInst, DicMetierMvt);
                        }

                        // Création des transferts
                        if (dicLigneTraEMIRET.Count > 0)
                        {
                            // The movement sets are rekeyed to match the stores of this leg. Each
                            // "model-E-R" key whose pair is in dicSociete becomes "model-E-depot",
                            // and sets that land on the same key are merged. Other keys are kept.
                            Dictionary<string, HashSet<long>> dicMvtValideLigne = new Dictionary<string, HashSet<long>>();
                            foreach (KeyValuePair<string, HashSet<long>> pair in DicMvtValide)
                            {
                                // keySplit holds model, emitter and receiver, so the pair looked
                                // up is emitter-receiver.
                                string[] keySplit = pair.Key.Split('-');
                                string keyNext = string.Format("{0}-{1}", keySplit[1], keySplit[2]);
                                if (dicSociete.ContainsKey(keyNext))
                                {
                                    string key = string.Format("{0}-{1}-{2}", keySplit[0], keySplit[1], dicSociete[keyNext]);
                                    if (!dicMvtValideLigne.ContainsKey(key))
                                    {
                                        dicMvtValideLigne.Add(key, new HashSet<long>());
                                    }
                                    foreach (long value in pair.Value)
                                    {
                                        if (!dicMvtValideLigne[key].Contains(value))
                                        {
                                            dicMvtValideLigne[key].Add(value);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!dicMvtValideLigne.ContainsKey(pair.Key))
                                        dicMvtValideLigne.Add(pair.Key, new HashSet<long>());
                                    foreach (long value in pair.Value)
                                    {
                                        if (!dicMvtValideLigne[pair.Key].Contains(value))
                                        {
                                            dicMvtValideLigne[pair.Key].Add(value);
                                        }
                                    }
                                }
                            }
                            Dictionary<string, MetierMvt> newDicMetierMvt = new Dictionary<string, MetierMvt>();
                            // This leg gets its own MetierMvt dictionary, merged into DicMetierMvt
                            // with the suffix "-1" so its keys don't clash with the direct
                            // transfers; Dictionary.Add would throw on a repeated key.
                            CreateTransfert(ContexteMetier, dicLigneTraEMIRET, ulog, dicMvtValideLigne, Coef_Pa, Libelle, false, DicInst, newDicMetierMvt);

                            foreach (KeyValuePair<string, MetierMvt> pair in newDicMetierMvt)
                            {
                                DicMetierMvt.Add(pair.Key + "-1", pair.Value);
                            }
                        }

                        // Metier mvt de livraison
                        if (dicLigneTraRECEMI.Count > 0)
                        {
                            Dictionary<string, MetierMvt> newDicMetierMvt = new Dictionary<string, MetierMvt>();
                            Dictionary<string, HashSet<long>> dicMvtValideLigne = new Dictionary<string, HashSet<long>>();
                            foreach (KeyValuePair<string, HashSet<long>> pair in DicMvtValide)
                            {
                                string[] keySplit = pair.Key.Split('-');
                                string keyNext = string.Format("{0}-{1}", keySplit[1], keySplit[2]);
                                if (dicSociete.ContainsKey(keyNext))
                                {
                                    // The same remapping is done for the second leg, this time to
                                    // "model-depot-R"; its movements are merged with the suffix
                                    // "-2".
                                    string key = string.Format("{0}-{1}-{2}", keySplit[0], dicSociete[keyNext], keySplit[2]);
                                    if (!dicMvtValideLigne.ContainsKey(key))
                                    {
                                        dicMvtValideLigne.Add(key, new HashSet<long>());
                                    }
                                    foreach (long value in pair.Value)
                                    {
                                        if (!dicMvtValideLigne[key].Contains(value))
                                        {
                                            dicMvtValideLigne[key].Add(value);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!dicMvtValideLigne.ContainsKey(pair.Key))
                                        dicMvtValideLigne.Add(pair.Key, new HashSet<long>());
                                    foreach (long value in pair.Value)
                                    {
                                        if (!dicMvtValideLigne[pair.Key].Contains(value))
                                        {
                                            dicMvtValideLigne[pair.Key].Add(value);
                                        }
                                    }
                                }
                            }
                            CreateTransfert(ContexteMetier, dicLigneTraRECEMI, ulog, dicMvtValideLigne, Coef_Pa, Libelle, false, DicInst, newDicMetierMvt);

                            foreach (KeyValuePair<string, MetierMvt> pair in newDicMetierMvt)
                            {
                                DicMetierMvt.Add(pair.Key + "-2", pair.Value);
                            }
                        }
                    }
                }
                else
                {
                    // Outside order mode one movement of TypeRealMvt.Aucune is opened under the
                    // empty key. When its transaction's EvCloture fires, SetValideMvt is called
                    // with false.
                    MetierMvt metierMvt = CreateMvt(ContexteMetier, TypeRealMvt.Aucune);
                    DicMetierMvt.Add("", metierMvt);
                    metierMvt.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture +=
                        delegate
                        {
                            metierMvt.SetValideMvt(ContexteMetier, false);
                        };

                    // Each non-empty DicLigMvt group gets its own instruction list under the
                    // group's number, which is later split on '-' like the store keys of DicInst.
                    foreach (var pair in DicLigMvt)
                    {
                        if (pair.Value.Count > 0)
                        {
                            string key = pair.Key.ToString();
                            if (!DicInstCorr.ContainsKey(key))
                            {
                                DicInstCorr.Add(key, new Instructions());
                            }
                            foreach (long value in pair.Value)
                            {
                                // A movement gets maj = 2 only when nothing is left open on it.
                                // With t_qt_cde 10, t_qt_mvtcde 6 and t_qt_a 4 the difference is 0
                                // and the row is updated; with t_qt_a 3 it is 1 and the row is
                                // left.
                                InsUpdateConditionMagic ins = new InsUpdateConditionMagic("mvtmagasin", new Field[]
                            { new Field("maj", 2)},
                                    "no_mvtmagasin = {0} AND (t_qt_cde - t_qt_mvtcde - t_qt_a) <= 0",
                                     new Field("no_mvtmagasin", value));
                                ins.Erreur = false;
                                DicInstCorr[key].Add(ins);
                                if (!Cde) // Réception
                                {
                                    // On aligne la date sur les dates des transferts dans le cas d'une correction.
                                    Field fieldDatevaleur = new Field("datevaleur", "GREATEST(COALESCE((SELECT min(dd.datevaleur) FROM mvtdetdate AS dd LEFT JOIN mvtdet AS d USING(no_mvtdet) LEFT JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin = mvtmagasin.no_mvtmagasin), mvtmagasin.datevaleur), mvtmagasin.t_dateoriginale)");
                                    fieldDatevaleur.IsNumeric = true;
                                    ins = new InsUpdateConditionMagic("mvtmagasin", new Field[]
                            { fieldDatevaleur},
                                        "no_mvtmagasin = {0}",
                                            new Field("no_mvtmagasin", value));
                                    ins.Erreur = false;
                                    DicInstCorr[key].Add(ins);
                                }

                            }
                        }
                    }
                }

                #endregion

                #region Sauvegarde

                try
                {
                    // Extra instructions are saved in blocks of 30 through the first movement
                    // only. Its JobTypes is restored afterwards, whether the save succeeds or
                    // throws.
                    if (ListInsPlus != null && ListInsPlus.Count > 0)
                    {
                        foreach (KeyValuePair<string, MetierMvt> pair in DicMetierMvt)
                        {
                            var currentJob = pair.Value.JobTypes;
                            try
                            {
                                pair.Value.SauvegardeParBlock(30, ListInsPlus);
                                break;
                            }
                            finally
                            {
                                pair.Value.JobTypes = currentJob;
                            }
                        }
                    }
                    // All per-store lists go through the first movement in blocks of 30, each with
                    // its key split on '-' as the store list. Empty lists are skipped.
                    if (DicInst.Count > 0)
                    {
                        foreach (KeyValuePair<string, MetierMvt> pair in DicMetierMvt)
                        {
                            foreach (var keyPair in DicInst)
                            {
                                if (keyPair.Value.Count > 0)
                                {
                                    pair.Value.SauvegardeParBlock(30, keyPair.Value, keyPair.Key.Split('-'));
                                }
                            }
                            break;
                        }
                    }
                    // Parcourt du dictionnaire des correction à envoyer
                    if (DicInstCorr.Count > 0)
                    {
                        // Correction lists follow the same path after the store lists, again
                        // through the first movement only.
                        foreach (KeyValuePair<string, MetierMvt> pair in DicMetierMvt)
                        {
                            foreach (var keyPair in DicInstCorr)
                            {
                                if (keyPair.Value.Count > 0)
                                {
                                    pair.Value.SauvegardeParBlock(30, keyPair.Value, keyPair.Key.Split('-'));
                                }
                            }
                            break;
                        }
                    }
                    // Commit runs only after every list was saved; an exception before it leaves
                    // all movements uncommitted and leads to a rollback below.
                    foreach (KeyValuePair<string, MetierMvt> pair in DicMetierMvt)
                    {
                        pair.Value.Commit();
                    }
                }
                catch (CancelException)
                {
                    // A cancellation during saving rolls back every movement in DicMetierMvt, and
                    // the method then returns normally.
                    foreach (MetierMvt metierMvt in DicMetierMvt.Values)
                    {
                        metierMvt.RollBack();
                    }
                }
                catch
                {
                    // Any other error during saving rolls back and rethrows; the outer catch then
                    // calls RollBack on each movement a second time before rethrowing again.
                    foreach (MetierMvt metierMvt in DicMetierMvt.Values)
                    {
                        metierMvt.RollBack();
                    }
                    throw;
                }

                #endregion
            }
            catch (CancelException)
            {
                // A cancellation raised while the data is generated ends here with a rollback of
                // every movement and no rethrow.
                foreach (MetierMvt metierMvt in DicMetierMvt.Values)
                {
                    metierMvt.RollBack();
                }
            }
            catch
            {
                // Any other error, such as the UEG_Exception from a price key mismatch, rolls back
                // every movement and is rethrown to the caller.
                foreach (MetierMvt metierMvt in DicMetierMvt.Values)
                {
                    metierMvt.RollBack();
                }
                throw;
            }

        }
    }
}
