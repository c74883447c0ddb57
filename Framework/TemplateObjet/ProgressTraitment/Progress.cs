using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    /// <summary>
    /// Traitement annulé
    /// </summary>
    public class CancelException : Exception
    {
        /// <summary>vrai quand l'annulation vient de l'utilisateur</summary>
        public bool ParUtilisateur { get; private set; }

        public CancelException(bool parUtilisateur) : base("Traitement annulé")
        {
            ParUtilisateur = parUtilisateur;
        }
    }

    /// <summary>
    /// Une étape d'un traitement
    /// </summary>
    public class ProgressStep
    {
        public string Titre { get; private set; }
        public string Description { get; private set; }
        public bool AvecCompteur { get; private set; }

        public ProgressStep(string titre, string description, bool avecCompteur)
        {
            Titre = titre;
            Description = description;
            AvecCompteur = avecCompteur;
        }
    }
}

namespace TemplateObjet.ProgressTraitment
{
    using TemplateObjet;

    /// <summary>
    /// Avancement d'un traitement : étapes, étape en cours, nombre traité sur total
    /// </summary>
    public class ProgressStats
    {
        long _CurrentNbMade;

        public List<ProgressStep> Steps { get; } = new List<ProgressStep>();
        public int CurrentStep { get; private set; }
        public long CurrentTotal { get; private set; }
        /// <summary>l'annulation demandée arrête le traitement au prochain élément traité ou à la prochaine lecture</summary>
        public bool CancelRequested { get; set; }

        public long CurrentNbMade
        {
            get { return _CurrentNbMade; }
            set
            {
                CheckCancel();
                _CurrentNbMade = value;
            }
        }

        public void ClearSteps()
        {
            Steps.Clear();
            ChangeToStep(0, 0);
        }

        public void AddStep(ProgressStep step)
        {
            Steps.Add(step);
        }

        public void ChangeToStep(int step, long total)
        {
            CurrentStep = step;
            CurrentTotal = total;
            _CurrentNbMade = 0;
        }

        /// <summary>
        /// Lève CancelException quand l'annulation est demandée
        /// </summary>
        public void CheckCancel()
        {
            if (CancelRequested)
                throw new CancelException(true);
        }
    }

    public class Progression
    {
        public ProgressStats Stats { get; } = new ProgressStats();
    }
}
