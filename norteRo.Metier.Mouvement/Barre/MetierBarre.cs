/*
 * Manages one barcode-entry header (a barreent row) and its scanned lines (barrecode rows), and
 * applies those lines to a store inventory. Header properties read and write columns through
 * _BarreEnt, which NewClass creates. The AddBarre and AddBarres helpers queue barrecode inserts to
 * the replicator under a parent header id. MAJInvBar reads the header, then resolves each line
 * through code, critcode, invnewcritmod and article. It queues additive qsi updates on
 * invnewarticle and maj flags on barrecode, saves them by block inside one transaction, and logs
 * unknown, duplicate and out-of-inventory codes. The nested BarreEnt and BarreCode types load
 * paged views through AutoSql.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using WebServiceCore;
using WebServiceCore.SQL;
using RepCommon;
using RepMetier;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet.ProgressTraitment;
using logger;
using TemplateObjet;
using RepCommon.Constantes;
using RepGestionSQL.AutoSql;
using TemplateObjet.API;
using RepClient;
using LoadResources;

namespace norteRo.Metier.Mouvement.Barre
{
    /// <summary>
    /// Métier Barre (Inventaire)
    /// </summary>
    [Description("Métier Barre (Inventaire)")]
    public class MetierBarre : RepMetier.CMetier
    {

		/// <summary>
		/// Constructeur
		/// </summary>
		public MetierBarre() : base()
		{
			this.TransactionClient = true;
			RepPriorities = RepCommon.Constantes.RepPriorities.Background;
			// The handler stamps DateModification with the UTC time before each save, so callers
			// never set it (its setter is internal).
			EvAvantSauvegarde += (sender, e) => { DateModification = DateTime.UtcNow; };
		}

		/// <summary>
		/// Construction de la classe métier Barre 
		/// </summary>
		/// <param name="Parent">Class parent</param>
		/// <param name="ContexteCMetier">Contexte de données</param>
		/// <returns>Class métier</returns>
		protected override RepMetier.TClassTable[] NewClass(RepMetier.TClassTable Parent, RepMetier.CMetier.ContexteCMetier ContexteCMetier)
		{
			// The single table wrapper is kept in _BarreEnt because every property below indexes
			// it by column name.
			_BarreEnt = new RepMetier.TClassTable(Parent,  new Ref_BarreEnt(), ContexteCMetier);
			return new RepMetier.TClassTable[] { _BarreEnt };
		}


		/// <summary>
		/// Holds null until NewClass has run, so any property access before then throws
		/// NullReferenceException.
		/// </summary>
		private RepMetier.TClassTable _BarreEnt;
        /// <summary>
        /// Static counter shared by all instances. AddBarre increments it with Interlocked so that
        /// two codeid values built in the same tick still differ.
        /// </summary>
        private static int cptInsert;

		/// <summary>
		/// Numéro de cabls ent
		/// </summary>
		public long? NoBarreEnt
		{
			// Read-only key of the header. The instance AddBarre overloads use it as the parent id
			// of the lines they insert.
			get { return (long?)_BarreEnt["no_barreent"]; }
		}

		/// <summary>
		/// No_magasin
		/// </summary>
		public long? NoMagasin
		{
			get { return (long?)_BarreEnt["no_magasin"]; }
			set { _BarreEnt["no_magasin"] = value; }
		}

		/// <summary>
		/// NoMagasinlien
		/// </summary>
		public long? NoMagasinlien
		{
			get { return (long?)_BarreEnt["no_magasinlien"]; }
			set { _BarreEnt["no_magasinlien"] = value; }
		}

		/// <summary>
		/// No_Inventaire
		/// </summary>
		public long? NoInvent
		{
			get { return (long?)_BarreEnt["no_invent"]; }
			set { _BarreEnt["no_invent"] = value; }
		}

		/// <summary>
		/// no_soldeentete
		/// </summary>
		public long? NoSoldeEntete
		{
			get { return (long?)_BarreEnt["no_soldeentete"]; }
			set { _BarreEnt["no_soldeentete"] = value; }
		}

		/// <summary>
		/// NDemarque
		/// </summary>
		public long? NDemarque
		{
			get { return (long?)_BarreEnt["ndemarque"]; }
			set { _BarreEnt["ndemarque"] = value; }
		}

		/// <summary>
		/// Date de midification
		/// </summary>
		public DateTime DateModification
		{
			// The cast targets a non-nullable DateTime, so a null date_modif column makes this
			// getter throw.
			get { return (DateTime)_BarreEnt["date_modif"]; }
			internal set { _BarreEnt["date_modif"] = value; }
		}

		/// <summary>
		/// Sous-type d'entête
		/// </summary>
		public TypeUniversalMvt? SousType
		{
			get { return (TypeUniversalMvt?)_BarreEnt["soustype"]; }
			// The enum is stored as long?, so a null SousType clears the column.
			set { _BarreEnt["soustype"] = (long?)value; }
		}

		/// <summary>
		/// Coef_pa
		/// </summary>
		public decimal? CoefPa
		{
			get { return (decimal?)_BarreEnt["coef_pa"]; }
			set { _BarreEnt["coef_pa"] = value; }
		}

        /// <summary>
        /// libelle
        /// </summary>
        public string Libelle
        {
            get { return (string)_BarreEnt["libelle"]; }
            // Values are trimmed before storing, so " Rayon A " is saved as "Rayon A". A null
            // value throws NullReferenceException on Trim.
            set { _BarreEnt["libelle"] = value.Trim(); }
        }

		/// <summary>
		/// Type ent
		/// </summary>
		public TypeBarres? TypeEnt
		{
			get { return (TypeBarres?)_BarreEnt["typeent"]; }
			// Stored as long?; Inventaire is written as 0.
			set { _BarreEnt["typeent"] = (long?)value; }
		}

		/// <summary>
		/// Type d'inventaire
		/// </summary>
		[Description("Type d'inventaire")]
		public enum TypeBarres
		{
			/// <summary>
			/// Inventaire
			/// </summary>
			[Description("Inventaire")]
			Inventaire = 0
		}


		/// <summary>
		/// Charge un métier à partir d'un numéro d'entête
		/// </summary>
		/// <param name="Contexte">Contexte métier</param>
		/// <param name="No_BarreEnt">Numéro</param>
		/// <returns>Métier</returns>
		public static MetierBarre LoadFromBarreEnt(ContexteMetier Contexte, long No_BarreEnt)
		{
			// Builds a fresh instance and loads it with a where text made by concatenating the id,
			// so 42 gives "barreent.no_barreent = 42".
			MetierBarre Res = new MetierBarre();
			Res.Load(Contexte,
				new RepMetier.ChampWhere("barreent", "barreent.no_barreent = " + No_BarreEnt, ""));
			return Res;
		}


		#region ListCheckData

		/// <summary>
		/// Contrôle les données avant sauvegarde
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <returns></returns>
		[RepMetier.ErreurAttribut("1 : ")]
		public override List<int> ListCheckData(RepGestionBase.ContexteMetier ContexteMetier)
		{

			// Returns an empty list, so this class adds no data checks of its own before saving.
			List<int> Res = new List<int>();
			return Res;
		}

		#endregion

		/// <summary>
		/// Met à jour l'inventaire à partir d'une saisie par codes-barres
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="noBarreCode"></param>
		/// <param name="ForceMaj"></param>
		/// <param name="Nur"></param>
		/// <param name="annuler"></param>
		/// <returns></returns>
		public ULogInfo MAJInvBar(ContexteMetier ContexteMetier, long noBarreCode, bool ForceMaj, bool Nur = false, bool annuler = false)
		{
            // Everything logged inside this scope goes to ContexteMetier.Logs. The method returns
            // that log at the end instead of throwing for ordinary errors.
            using (ContexteMetier.UseLog("MAJ-INV"))
            {
                var MAJInvUlog = ContexteMetier.Logs;
                // In cancel mode ForceMaj is cleared. The annuler branch of the maj filter below
                // takes precedence anyway.
                if (annuler)
                {
                    MAJInvUlog.Info("Mode annulation");
                    ForceMaj = false;
                }
                ///préparer la barre de progression
                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep("Inventaire".Translate(), "Calcule des inventaires".Translate(), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep("Enregistrement des données dans la base".Translate(), "Enregistre les données des inventaires dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération".Translate(), true));
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);

                MAJInvUlog.Info("Mise à jour du fichier inventaire".Translate());
                // Starts as the context store but is overwritten by the header's store. The final
                // value feeds the article instructions and SauvegardeParBlock.
                string no_magasin = ContexteMetier.RepNoMagasin;
                // Set when a CancelException is caught, so that the finally block rethrows a
                // cancel after the error chain has been logged.
                bool HasCancel = false;
                try
                {
                    // These start as "" so a missing header row is detectable. With no row,
                    // magasin stays "" and the warning below fires, and LibelleInvent "" is not
                    // null. The else-if then fails on magasin == "", so nothing is applied.
                    string LibelleFichier = "";
                    string noInvMagasin = "";
                    string magasin = "";
                    string LibelleInvent = "";
                    // Left joins keep the header row even without a matching store, inventory or
                    // invmagasin row. Columns are read by position: 0 file label, 1 store number,
                    // 2 store order, 3 inventory label, 4 invmagasin id, 5 newformat, 6–8 name,
                    // town, company.
                    ContexteMetier.SQLReader($@"SELECT e.libelle, m.no_magasin, m.code_magasin, i.libelle, im.no_invmagasin, i.newformat, m.nom, m.ville, m.t_nomsociete
FROM barreent AS e 
LEFT JOIN magasin AS m USING(no_magasin) 
LEFT JOIN invent AS i USING (no_invent) 
LEFT JOIN invmagasin AS im ON (im.no_invent = e.no_invent AND im.no_magasin = m.no_magasin)
WHERE e.no_barreent = {noBarreCode}", data =>
                    {
                        LibelleFichier = data.DataReader.GetString(0);

                        no_magasin = data.DataReader.GetString(1);
                        magasin = (string)RepCommon.ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, data.DataReader.GetInt32(2), data.DataReader.GetString(6), data.DataReader.GetString(7), data.DataReader.GetString(8));

                        LibelleInvent = data.DataReader.GetString(3);
                        noInvMagasin = data.DataReader.GetString(4);
                        // newformat is non-null only when an inventory row was joined. Only then
                        // are the format and store-assignment checks made, and they only log
                        // warnings; processing continues.
                        if (!data.DataReader.IsDBNull(5))
                        {
                            if (!data.DataReader.GetBoolean(5))
                            {
                                MAJInvUlog.Warning("L'inventaire n'a pas le bon format".StringFormat());
                            }
                            if (noInvMagasin == null)
                            {
                                MAJInvUlog.Warning("L'inventaire disponible sur ce poste ou le magasin ne correspond pas!".Translate());
                            }
                        }

                    });
                    // An empty magasin means no header row matched noBarreCode.
                    if (magasin == "")
                    {
                        MAJInvUlog.Warning("Le fichier d'inventaire spécifié est introuvable !".Translate());
                    }
                    // A header with no linked inventory logs a warning and updates nothing. Work
                    // goes on only when an invmagasin row and a store name were both found.
                    if (LibelleInvent == null)
                    {
                        MAJInvUlog.Warning("Aucun inventaire n'a été sélectionné. La mise à jour du fichier «{0}» pour le magasin {1} n'est donc pas possible !".StringFormat(LibelleFichier, magasin));
                    }
                    else if ((noInvMagasin != null) && (magasin != ""))
                    {
                        MAJInvUlog.Info("Fichier «{0}», concernant le magasin {1} et l'inventaire «{2}»...".StringFormat(LibelleFichier, magasin, LibelleInvent));

                        //compte les barre codes concernés

                        ContexteMetier.SQLReader($@"SELECT count(*) 
FROM barrecode AS ic 
WHERE no_barreent = '{noBarreCode}' and ({!Nur} or (ic.no_barrecode & 16383) = {ContexteMetier.NUR})", data =>
                        {
                            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, data.DataReader.GetInt64(0));
                        });

                        // critmods collects models found by code but absent from the inventory.
                        // codesd collects codes matched more than once, and codesi collects codes
                        // matched nowhere. All three are only reported after the commit, and
                        // Contains checks keep each entry once.
                        var critmods = new HashSet<long>();
                        var codesd = new List<string>();
                        var codesi = new List<string>();

                        // Yields one row per scanned line and join group. Positions used below: 0
                        // line id, 1 count of matching codes, 2 model from critcode, 3 the same
                        // model if listed in the inventory, 4 scanned code, 5 store article, 6
                        // size label, 7 quantity.
                        var req = $@"SELECT ic.no_barrecode, count(no_code) , cc.no_critmod, inc.no_critmod, ic.code, a.no_article, cc.no_libtaille, ic.qte, ic.maj 
FROM barrecode AS ic
LEFT JOIN barreent as be USING(no_barreent)
LEFT JOIN code AS co ON((co.type <= 2 or co.type = 10) AND ic.code = co.code)
LEFT JOIN critcode AS cc USING(no_code)
LEFT JOIN invnewcritmod AS inc ON(inc.no_critmod = cc.no_critmod AND inc.no_invent = be.no_invent)
LEFT JOIN article AS a ON(cc.no_critmod = a.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin = be.no_magasin)
WHERE be.no_barreent = '{noBarreCode}' and ({!Nur} or (ic.no_barrecode & 16383) = {ContexteMetier.NUR})";

                        // Cancel mode keeps only lines already applied (maj = 2). A normal run
                        // skips them, and ForceMaj keeps every line. For example, a line of qte 3
                        // already applied is added again, giving +3 more on qsi, when ForceMaj is
                        // true.
                        if (annuler)
                        {
                            req += " AND ic.maj = 2";
                        }
                        else if (!ForceMaj)
                        {
                            req += " AND ic.maj <> 2";
                        }
                        req += @" GROUP BY ic.no_barrecode, cc.no_critmod, inc.no_critmod, ic.code, a.no_article, cc.no_libtaille";

                        // Collects every write of the run. Nothing reaches the database until
                        // SauvegardeParBlock runs inside the transaction opened next.
                        var imaginvent = new Instructions();
                        // Every failure path below rolls back and rethrows, so a partial run
                        // leaves invnewarticle and barrecode unchanged.
                        BeginTransation(ContexteMetier, true, true);
                        try
                        {
                            ContexteMetier.SQLReader(req, data =>
                            {
                                string code = data.DataReader.GetString(4).Trim();
                                // No critcode match means the scanned code is unknown. It counts
                                // as processed for progress but is only reported.
                                if (data.DataReader.IsDBNull(2))
                                {
                                    ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                                    if (!codesi.Contains(code))
                                        codesi.Add(code);
                                }
                                else if (data.DataReader.GetInt64(1) > 1)
                                {
                                    if (!codesd.Contains(code))
                                        codesd.Add(code);
                                }
                                else
                                {
                                    ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                                    long CritModCourtID = data.DataReader.GetInt64(2);
                                    // The model exists but is not part of this inventory's
                                    // invnewcritmod list. It is collected for the report and not
                                    // applied.
                                    if (data.DataReader.IsDBNull(3))
                                    {
                                        if (!critmods.Contains(CritModCourtID))
                                            critmods.Add(CritModCourtID);
                                    }
                                    else
                                    {
                                        // When no article exists for this model, size and store,
                                        // the article instruction is queued. This happens even if
                                        // the quantity is zero. The same MagicField object goes
                                        // into both the article instruction and the invnewarticle
                                        // fields, and ins is queued before them.
                                        string noArticle = data.DataReader.GetString(5);

                                        InstArticleSansPrix ins = new InstArticleSansPrix(CritModCourtID.ToString(), no_magasin, data.DataReader.GetString(6));
                                        MagicField no_article;
                                        ins.Fields.Add(no_article = new MagicField("no_article", noArticle == null ? "" : noArticle));
                                        if (noArticle == null)
                                        {
                                            imaginvent.Add(ins);
                                        }
                                        Fields f = new Fields();
                                        f.Add(no_article);
                                        f.Add(new Field("no_invmagasin", noInvMagasin));
                                        // Zero quantities are skipped entirely, so their maj flag
                                        // stays unchanged and a later normal run selects them
                                        // again.
                                        int newqte = data.DataReader.GetInt32(7);
                                        if (newqte != 0)
                                        {

                                            // The "+" update adds to qsi rather than replacing it.
                                            // A line of 5 adds 5 when applied and adds -5 when
                                            // cancelled, returning qsi to its previous value.
                                            f.Add(new UField("qsi", annuler ? -newqte : newqte, "+"));

                                            InstInsertToUpdateMagic newqs = new InstInsertToUpdateMagic("invnewarticle", f);
                                            newqs.ForceUpdateMaster = false;
                                            imaginvent.Add(newqs);//modifie la table invnewarticle pour la compabitibilité avec les fichiers d'inventaire sur site client
                                            // Marks the scanned line with maj = 2 on apply and 0 on
                                            // cancel. This is what the maj filters above read on
                                            // the next run.
                                            InsUpdateMagic InsMajBarre = new InsUpdateMagic("barrecode", new Field[] { new Field("maj", annuler ? 0 : 2) }, data.DataReader.GetString(0));
                                            imaginvent.Add(InsMajBarre);//modifie la table barrecode pour contenir les modification d'inventaire.
                                        }
                                    }
                                }
                            });
                            //enregistrement dans la base


                            int maxByInst = 1000;
                            // Saves the collected instructions in blocks of at most 1000 for this
                            // store as an Inventaire job, still inside the open transaction.
                            SauvegardeParBlock(maxByInst, imaginvent, new string[] { no_magasin }, jobtype: JobTypes.Inventaire);
                            try
                            {

                                // A failing commit is rolled back and rethrown. It then passes
                                // through the outer handlers before reaching the logging catch.
                                Commit();
                            }
                            catch (CancelException)
                            {
                                RollBack();
                                throw;
                            }
                            catch
                            {
                                RollBack();
                                throw;
                            }
                        }
                        catch (CancelException)
                        {
                            RollBack();
                            throw;
                        }
                        catch
                        {
                            RollBack();
                            throw;
                        }

                        // Reported on sorted copies so the log lists codes in order. GenerationIN
                        // joins them into one list text.
                        if (codesi.Count > 0)
                        {
                            var ssci = new List<string>(codesi);
                            ssci.Sort();
                            MAJInvUlog.Warning("Liste des codes barres inconnus dans l'inventaire : {0}".StringFormat(
                                RepCommon.StringSQL.GenerationIN(ssci)));
                        }

                        if (codesd.Count > 0)
                        {
                            var ssci = new List<string>(codesd);
                            ssci.Sort();
                            MAJInvUlog.Warning("Liste des codes barres en doublons ou de type \"double\" : {0}".StringFormat(
                                RepCommon.StringSQL.GenerationIN(ssci)));
                        }
                        // A second query resolves the collected model ids to model codes and their
                        // non-empty level labels, one warning per model.
                        if (critmods.Count > 0)
                        {

                            MAJInvUlog.Info("Les modèles suivants ne font pas partir de l'inventaire : ".Translate());
                            ContexteMetier.SQLReader($@"SELECT mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4
                                                FROM critmod AS cm   
                                                LEFT JOIN modele AS mod ON (mod.no_modele = cm.no_modele) 
                                                LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = cm.no_niveau1)
                                                LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = cm.no_niveau2)
                                                LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = cm.no_niveau3)
                                                LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = cm.no_niveau4)
                                                WHERE cm.no_critmod IN({RepCommon.StringSQL.GenerationIN(critmods)}) 
                                                ORDER BY  mod.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle", data =>
                             {
                                 // The model code is upper-cased, and SansChaineVide drops empty
                                 // level labels before formatting.
                                 MAJInvUlog.Warning("{0} {1}".StringFormat(
                                     data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(),
                                        new[]{
                                         data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")),
                                        data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")),
                                        data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")),
                                        data.DataReader.GetString(data.DataReader.GetOrdinal("niv4")) }.SansChaineVide()));
                             });
                        }
                        MAJInvUlog.Info("Mise à jour terminée".Translate());

                    }
                }
                catch (Exception ex)
                {
                    // Only the cancel case is remembered. Every other exception ends here, its
                    // chain is logged, and the method still returns the log normally.
                    if (ex is CancelException)
                    {
                        HasCancel = true;
                    }
                    for (; ex != null; ex = ex.InnerException)
                    {
                        // Each exception of the inner chain is logged with newlines turned into
                        // <br/>, and its source and stack trace are set in italics.
                        MAJInvUlog.Error($"{ex.Message.Replace("\n", "<br/>")}<br/><br/><i>{ex.Source.Replace("\n", "<br/>")}{ex.StackTrace.Replace("\n", "<br/>")}</i>");
                    }
                }
                finally
                {
                    if (HasCancel)
                    {
                        // A new CancelException(false) replaces the caught one, so callers see a
                        // cancel only after all messages are logged.
                        throw new CancelException(false);
                    }
                }
                // Returns the messages gathered in the MAJ-INV scope, including warnings and
                // logged errors.
                return MAJInvUlog.GetUlogInfo();
            }
        }

        #region MàJ du micro inventaire
        /// <summary>
        /// Ajoute un codebarre au micro inventaire sur base du code
        /// </summary>
        public void AddBarre(ContexteMetier ContexteMetier, string code, int qte = 1)
        {
            // The codeid is the tick count of the UTC time, a dash and the next counter value. Two
            // calls in the same tick therefore still get distinct ids. The line is queued to the
            // replicator with Preview priority as a Barre job, under this header's NoBarreEnt.
            DateTime currentDateTime = DateTime.UtcNow;
            ContexteMetier.SendToReplicateur(new InsInsertMagic("barrecode",
                new Field("no_barreent", this.NoBarreEnt),
                new Field("code", code),
                new Field("qte", qte),
                new Field("date_modif", currentDateTime),
                new Field("codeid", string.Format("{0}-{1}", currentDateTime.Ticks, System.Threading.Interlocked.Increment(ref cptInsert)))
                ), RepPriorities.Preview, JobTypes.Barre);
        }

        /// <summary>
        /// instructions pour ajouter un micro inventaire sur base d'informations
        /// </summary>
        /// <param name="noBarreEnt"></param>
        /// <param name="bc"></param>
        private static InsInsertMagic instructionsBarre(long? noBarreEnt, BarreCode bc)
        {
            // noBarreEnt.Value throws InvalidOperationException when the id is null. The client's
            // own code, quantity, date, codeid and prices are copied as given rather than
            // generated.
            return new InsInsertMagic("barrecode",
                
                new Field("no_barreent", noBarreEnt.Value),
                new Field("code", bc.Code),
                new Field("qte", bc.Qte),
                new Field("date_modif", bc.DateModif),
                new Field("codeid", bc.CodeId),
                new Field("pa", bc.pa),
                new Field("pv", bc.pv)) ;
        }

        /// <summary>
        /// Ajoute un micro inventaire sur base d'informations
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="bc"></param>
        public void AddBarre(ContexteMetier ContexteMetier, BarreCode bc)
        {
            // Uses this header's NoBarreEnt as parent and ignores bc.IdParent. A header with no id
            // throws in instructionsBarre.
            ContexteMetier.SendToReplicateur(instructionsBarre(NoBarreEnt, bc), RepPriorities.Preview, JobTypes.Barre);
        }


        /// <summary>
        /// Ajoute un micro inventaire sur base d'informations
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="session"></param>
        /// <param name="bc"></param>
        public static void AddBarre(ContexteReplicateur ctx, IWebServiceSession session, BarreCode bc)
        {
            // The line's own IdParent is the parent. When it is null nothing is sent and no error
            // is raised.
            if(bc.IdParent != null)
            {
                ctx.SendToReplicateur(instructionsBarre(bc.IdParent, bc), RepPriorities.Preview, JobTypes.Barre);
            }
        }

        /// <summary>
        /// Ajoute un micro inventaire sur base d'informations
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="session"></param>
        /// <param name="bcs"></param>
        public static void AddBarres(ContexteReplicateur ctx, IWebServiceSession session, BarreCodes bcs)
        {
            // All lines are grouped into one Instructions so the replicator receives them in a
            // single call.
            var instructions = new Instructions();
            foreach (var bc in bcs.Datas)
            {
                // Every line is attached to bcs.IdParent, not to its own IdParent. When
                // bcs.IdParent is null the loop adds nothing, and an empty Instructions is still
                // passed on. A null Datas makes the foreach throw.
                if (bcs.IdParent != null)
                {
                    instructions.Add(instructionsBarre(bcs.IdParent, bc));
                }
            }
            ctx.SendToReplicateur(instructions, RepPriorities.Preview, JobTypes.Barre);
        }
        #endregion

        /// <summary>
        /// Référence de la table barreent
        /// </summary>
        private class Ref_BarreEnt : RepMetier.TRefTable
        {
            public Ref_BarreEnt() : base("barreent")
            {
                // Each construction of this barreent reference forces the "quarantaine" behaviour
                // with the default TypeRW on its parent.
                EvConstruction += (sender, e) => { e.Parent.Comportement.Force(default(RepCommon.TypeRW), "quarantaine"); };
            }
        }

        /// <summary>
        /// Class d'Entête barrecode
        /// </summary>
        [Description("Entête de saisie par codes-barres")]
        public class BarreEnt : IAutoSql
        {
            /// <summary>
            /// Identiffiant
            /// </summary>
            [Description("Identiffiant")]
            [AutoSql("{barreent}.no_barreent")]
            public long? Id;

            /// <summary>
            /// Libellé du mouvement
            /// </summary>
            [Description("Libellé de la saisie")]
            [AutoSql("{barreent}.libelle")]
            public string Libelle;
            /// <summary>
            /// Date de modification
            /// </summary>
            [Description("Date de modification")]
            [AutoSql("{barreent}.date_modif")]
            public DateTime DateModification;

            /// <summary>
            /// Désignation du magasin
            /// </summary>
            [Description("Nom du magasin, si disponible")]
            public string Magasin;

            /// <summary>
            /// No du magasin
            /// </summary>
            [Description("Numéro du magasin, si disponible")]
            [AutoSql("{barreent}.no_magasin")]
            public long? NoMagasin;

            /// <summary>
            /// Nom de l'inventaire
            /// </summary>
            [Description("Nom de l'inventaire, si disponible")]
            public string Inventaire { get; set; }


            /// <summary>
            /// Numéro de l'inventaire
            /// </summary>
            [Description("Numéro de l'inventaire, si disponible")]
            public long? NoInvenaire { get; set; }

            /// <summary>
            /// Quantité saisie
            /// </summary>
            [Description("Quantité saisie")]
            [AutoSql("{barreent}.t_qte")]
            public int Qte;

            /// <summary>
            /// Stock Theorique
            /// </summary>
            [Description("Stock Theorique, si disponible")]
            public int? StockTheorique { get; set; }

            /// <summary>
            /// Type Ent
            /// </summary>
            [Description("Type Ent")]
            [AutoSql("{barreent}.typeent")]
            public TypeBarres TypeEnt;

            /// <summary>
            /// Stock Theorique
            /// </summary>
            [Description("Stock Theorique, si disponible")]
            public int? Difference { get; set; }


            /// <summary>
            /// charge les entetes d'inventaires
            /// </summary>
            /// <param name="ctx"></param>
            /// <param name="typeBarres"></param>
            /// <param name="Recherche"></param>
            /// <param name="CodeMagasin"></param>
            /// <param name="pager"></param>
            /// <returns></returns>
            public static PagedResult<BarreEnt> Load(ContexteMetier ctx, TypeBarres? typeBarres, string Recherche, int? CodeMagasin = null, PagerConfig pager = null)
            {
                // Filters use @@Field placeholders that AutoSql maps to columns, and they are
                // joined with AND. With no filters the where text is empty. The type is compared
                // by its integer value, 0 for Inventaire.
                List<string> wheres = new List<string>();
                if (typeBarres != null)
                    wheres.Add(string.Format("@@TypeEnt = '{0}'", (int)typeBarres));
                // Quotes are doubled before the substring match. For example, "l'été" becomes
                // "@@Libelle ilike '%l''été%'".
                if (Recherche != null && Recherche != "")
                    wheres.Add(string.Format("@@Libelle ilike '%{0}%'", Recherche.Replace("'", "''")));
                if (CodeMagasin != null)
                    wheres.Add(string.Format("@@CodeMagasin = '{0}'", CodeMagasin));
                // The header is aliased f and left-joined to magasin, so headers without a store
                // are still returned.
                var sql = new AutoSqlQuery<BarreEnt>("barreent as f LEFT JOIN magasin as m USING(no_magasin)",
                    string.Join(" AND ", wheres), null,
                    null, "");// override by system fields
                var result = PagedQuery<BarreEnt>.Run(ctx, sql, pager);

                // Magasin has no AutoSql mapping, so it is filled afterwards for each returned row
                // from the store cache.
                if (result.Items != null)
                {

                    foreach (var item in result.Items)
                    {
                        NameMagasin(ctx, item);
                    }
                }
                return result;
            }

            /// <summary>
            /// charge une entete d'inventaire
            /// </summary>
            /// <param name="ctx"></param>
            /// <param name="Id"></param>
            /// <returns></returns>
            public static BarreEnt Load(ContexteMetier ctx, string Id)
            {
                List<string> wheres = new List<string>();

                // A null Id gives "@@Id = ''". Any quotes in Id are doubled first.
                wheres.Add(string.Format("@@Id = '{0}'", Id?.Replace("'", "''")));
                var sql = new AutoSqlQuery<BarreEnt>("barreent as f LEFT JOIN magasin as m USING(no_magasin)",
                    string.Join(" AND ", wheres), null,
                    null, "");// override by system fields
                var result = PagedQuery<BarreEnt>.Run(ctx, sql, null);
                // Returns the first matching header with its store name set, or null when nothing
                // matched.
                if (result.Items != null && result.Items.Count > 0)
                {
                    return NameMagasin(ctx, result.Items[0]);
                }
                return null;
            }

            private static BarreEnt NameMagasin(ContexteMetier ctx, BarreEnt item)
            {
                // Looks up the store number in the system cache. An unknown or null store yields
                // the literal "Magasin inconnu" instead of a formatted name.
                var mag = ctx.UserParams.SystemCache.Magasins.GetByNo(item.NoMagasin, false);
                if (mag != null)
                {
                    item.Magasin = (string)RepCommon.ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.OrdreMagasin, mag.Code, mag.Nom, mag.Ville, mag.NomSociete);
                }
                else
                {
                    item.Magasin = "Magasin inconnu";
                }
                // Returns the same object it modified, so Load can return it directly.
                return item;
            }
        }

        /// <summary>
        /// Object d'inserion de code-barres 
        /// </summary>
        [Description("Object d'inserion de code-barres")]
        public class BarreCodes
        {

            /// <summary>
            /// Identiffiant parent
            /// </summary>
            [Description("Identiffiant parent")]
            public long? IdParent;

            /// <summary>
            /// Liste de code-barres
            /// </summary>
            [Description("Liste de code-barres")]
            public BarreCode[] Datas;

        }

        /// <summary>
        /// ligne de code-barres
        /// </summary>
        [Description("ligne de code-barres")]
        public class BarreCode : IAutoSql
        {
            /// <summary>
            /// Identiffiant
            /// </summary>
            [Description("Identiffiant")]
            [AutoSql("{barrecode}.no_barrecode")]
            public long? Id;

            /// <summary>
            /// Identiffiant parent
            /// </summary>
            [Description("Identiffiant parent")]
            [AutoSql("{barrecode}.no_barreent")]
            public long? IdParent;

            /// <summary>
            /// Code barre
            /// </summary>
            [Description("Code barre")]
            [AutoSql("{barrecode}.code")]
            public string Code;

            /// <summary>
            /// Quantité
            /// </summary>
            [Description("Quantité")]
            [AutoSql("{barrecode}.qte")]
            public int Qte;

            /// <summary>
            /// Date de modification
            /// </summary>
            [Description("Date de modification")]
            [AutoSql("{barrecode}.date_modif")]
            public DateTime DateModif;

            /// <summary>
            /// Code d'identification
            /// </summary>
            [Description("Code d'identification")]
            [AutoSql("{barrecode}.codeid")]
            public string CodeId;

            /// <summary>
            /// Prix d'achat
            /// </summary>
            [Description("Prix d'achat")]
            [AutoSql("{barrecode}.pa")]
            public decimal pa;

            /// <summary>
            /// Prix de vente
            /// </summary>
            [Description("Prix de vente")]
            [AutoSql("{barrecode}.pv")]
            public decimal pv;

            /// <summary>
            /// Le code-barre est dans la base
            /// </summary>
            [Description("Le code-barre est dans la base")]
            [AutoSql("{code}.no_code is not null")]
            public decimal IsExist;

            /// <summary>
            /// charge les micro inventaire dont l'entete est en paramètre
            /// </summary>
            /// <param name="ctx"></param>
            /// <param name="idParent"></param>
            /// <param name="Recherche"></param>
            /// <param name="pager"></param>
            /// <returns></returns>
            public static PagedResult<BarreCode> Load(ContexteMetier ctx, long idParent, string Recherche, PagerConfig pager = null)
            {
                List<string> wheres = new List<string>();
                // Lines are always restricted to one header, and an optional code search is added
                // with quotes doubled.
                wheres.Add(string.Format("@@IdParent = '{0}'", idParent));
                
                if (Recherche != null && Recherche != "")
                    wheres.Add(string.Format("@@Code ilike '%{0}%'", Recherche.Replace("'", "''")));


                // IsExist comes from this join with code types below 3. A code matching several
                // such rows can return the line more than once.
                var sql = new AutoSqlQuery<BarreCode>("barrecode as f LEFT JOIN code as c ON(c.code = f.code and c.type < 3)",
                    string.Join(" AND ", wheres), null,
                    null, "");// override by system fields
                // A null pager is replaced by a default one. The sort is then forced to "-Id",
                // overriding any sort the caller set.
                if (pager == null)
                    pager = new PagerConfig();
                pager.Sort = "-Id";
                var result = PagedQuery<BarreCode>.Run(ctx, sql, pager);
                return result;
            }
        }
    }
}
