/*
 * Plain data holders with public fields and no behaviour for customers, covering how they are
 * identified, filtered and given a new card. They also cover mailing lists, prepaid cards,
 * vouchers, connection and catalog information, stock transfers with their confirmations,
 * reservations with payments, and sales. Several pairs split a base class named Updateable or
 * Creation, which holds the core fields, from a subclass that adds fields such as
 * DateModification, Termine or Paiements.
 */
using System;
using System.Collections.Generic;

// Modèles échangés avec les routes Clients/, Config/, Stocks/ et Ventes/ de l'API WebConnect
namespace ralrifen_Clients.MetierClient
{
    public class WebConnectClientUpdateable
    {
        /// <summary>
        /// Nullable, so a client without a number yet can carry null here; WebConnectClient
        /// inherits this same nullable No.
        /// </summary>
        public long? No;
        public string Nom;
        public string Prenom;
        public string Email;
        public string CodeCarte;
    }

    public class WebConnectClient : WebConnectClientUpdateable
    {
        public DateTime? DateModification;
    }

    /// <summary>Identifie un client par l'un de ses champs renseignés</summary>
    public class WebConnectClientId
    {
        public long? No;
        public string Email;
        public string CodeCarte;
    }

    public class WebConnectFiltreClient
    {
        public string Nom;
        public string Email;
    }

    public class WebConnectCarteFideliteModification
    {
        /// <summary>nouveau code de la carte du client</summary>
        public string CodeCarte;
    }
}

namespace norteRo.Metier.MetierCliDiffusion
{
    public class WebConnecListDiffusionId
    {
        public long No;
        public string Libelle;
    }
}

namespace ralrifen_Ventes.MetierCPCarte
{
    public class WebConnectCartePrePayeeClient
    {
        public string CodeCarte;
        public long NoClient;
        /// <summary>
        /// Decimal, so a balance such as 12.50 keeps both of its decimals.
        /// </summary>
        public decimal Solde;
        public DateTime? DateModification;
    }
}

namespace norteRo.Metier.Vente.MetierBon
{
    public class WebConnectBonClientUpdateable
    {
        public string CodeBon;
        public long NoClient;
        public decimal Montant;
    }

    public class WebConnectBonClient : WebConnectBonClientUpdateable
    {
        public DateTime? DateModification;
    }
}

namespace ApiPolaris.WebConnect.Models
{
    public class InfoConnect
    {
        public string Structure;
        /// <summary>
        /// Null unless set; otherwise it holds store numbers as longs.
        /// </summary>
        public List<long> Magasins;
    }

    public class InfoCatalogue
    {
        public string Titre;
        public string Url;
    }
}

namespace norteRo.Metier.Mouvement.MetierMvt
{
    public class WebConnectTransfertCreation
    {
        public string RefTransfert;
        public long NoMagasinEmetteur;
        public long NoMagasinRecepteur;
        /// <summary>quantité par numéro de produit</summary>
        public Dictionary<long, decimal> Quantites;
    }

    /// <summary>
    /// Inherits RefTransfert, both store numbers and Quantites, and adds Termine, which is false
    /// when not set.
    /// </summary>
    public class WebConnectTransfert : WebConnectTransfertCreation
    {
        public bool Termine;
        public DateTime? DateModification;
    }

    public class WebConnectConfirmationTransfertCreation
    {
        public string RefTransfert;
        /// <summary>quantité reçue par numéro de produit</summary>
        public Dictionary<long, decimal> QuantitesRecues;
    }

    /// <summary>
    /// Carries back only the reference and Termine, without any quantities.
    /// </summary>
    public class WebConnectConfirmationTransfertCreationReponse
    {
        public string RefTransfert;
        public bool Termine;
    }
}

namespace ralrifen_Ventes.CdeClient.WebConnect
{
    public class WebConnectReservationCreation
    {
        public string CodeReservation;
        public long NoClient;
        public long NoMagasin;
        public decimal Montant;
    }

    public class WebConnectReservationPaiements
    {
        public string ModePaiement;
        public decimal Montant;
    }

    /// <summary>
    /// Paiements holds one entry per payment, so two payments of 30 and 20 give two
    /// WebConnectReservationPaiements entries with those Montant values.
    /// </summary>
    public class WebConnectReservation : WebConnectReservationCreation
    {
        public List<WebConnectReservationPaiements> Paiements;
        public DateTime? DateModification;
    }

    /// <summary>
    /// Both fields are nullable, so either number may be left out of the filter.
    /// </summary>
    public class WebConnectFiltreReservation
    {
        public long? NoClient;
        public long? NoMagasin;
    }
}

namespace ralrifen_Ventes.MetierDebit
{
    public class WebConnectVenteUpdateable
    {
        public string CodeVente;
        public long NoClient;
        public long NoMagasin;
        public decimal Montant;
    }

    public class WebConnectVente : WebConnectVenteUpdateable
    {
        public DateTime? DateModification;
    }
}
