/*
 * Plain data holders with public fields and no behaviour for catalog records: a product filter,
 * products, stock readings per product and store, promotions and their per-product prices, photo
 * sizes, and reference lists such as categories, classifications, stores, brands, seasons, sizes
 * and themes. Nearly every record carries a nullable DateModification. Each class whose name ends
 * in Complete or Complet derives from its shorter form, keeping all of its fields and adding one
 * or two.
 */
using System;

// Modèles échangés avec les routes Catalog/, Stocks/ et Media/ de l'API WebConnect
namespace ApiCatalog.Model
{
    /// <summary>Filtre sur les produits : seuls les champs renseignés filtrent</summary>
    public class FiltreProduit
    {
        public string Code;
        /// <summary>
        /// Nullable, so an unset filter value stays null and can be told apart from a real number
        /// 0.
        /// </summary>
        public long? NoMarque;
        public long? NoCollection;
        public long? NoSaison;
    }

    public class Produit
    {
        /// <summary>
        /// A plain long, so a Produit built without a number has No equal to 0 rather than null.
        /// </summary>
        public long No;
        public string Code;
        public string Libelle;
        public long? NoMarque;
        public long? NoCollection;
        public long? NoSaison;
        public DateTime? DateModification;
    }

    public class ReleveStock
    {
        public long NoProduit;
        public long NoMagasin;
        /// <summary>
        /// Decimal rather than an integer type, so a quantity such as 2.5 keeps its fraction.
        /// </summary>
        public decimal Quantite;
        public DateTime? DateModification;
    }

    public class Promotion
    {
        public string CodePromotion;
        public string Libelle;
        public bool Actif;
        public DateTime? DateModification;
    }

    /// <summary>
    /// Ties one CodePromotion to one NoProduit, so a promotion covering three products is carried
    /// as three DetailPromotion objects, each with its own Prix and Actif.
    /// </summary>
    public class DetailPromotion
    {
        public string CodePromotion;
        public long NoProduit;
        public decimal Prix;
        public bool Actif;
        public DateTime? DateModification;
    }

    /// <summary>
    /// With no explicit values the members are numbered in declared order: Original is 0, Grande 1,
    /// Moyenne 2 and Miniature 3. Original is therefore also the value of an unset PhotoSize field.
    /// </summary>
    public enum PhotoSize
    {
        Original,
        Grande,
        Moyenne,
        Miniature
    }
}

namespace norteRo.Metier.BaseSetup.MetierCategorie
{
    public class WebConnectCategorie
    {
        public long No;
        public string Code;
        public string Libelle;
        public DateTime? DateModification;
    }

    public class WebConnectCategorieComplete : WebConnectCategorie
    {
        /// <summary>
        /// Nullable, so a category without a parent holds null rather than 0.
        /// </summary>
        public long? NoParent;
    }
}

namespace norteRo.Metier.BaseSetup.MetierClassification
{
    public class WebConnectClassification
    {
        public long No;
        public string Code;
        public string Libelle;
        public long? NoParent;
        public int Niveau;
        public DateTime? DateModification;
    }

    public class WebConnectClassificationComplete : WebConnectClassification
    {
        public string LibelleComplet;
    }
}

namespace norteRo.Metier.BaseSetup.MetierCollection
{
    public class WebConnectCollection
    {
        public long No;
        public string Code;
        public string Libelle;
        public DateTime? DateModification;
    }
}

namespace norteRo.Metier.BaseSetup.MetierGroupeThemes
{
    public class WebConnectGroupeThemes
    {
        public long No;
        public string Libelle;
        public DateTime? DateModification;
    }
}

namespace norteRo.Metier.BaseSetup.MetierMagasin
{
    public class WebConnectMagasin
    {
        public long No;
        public string Code;
        public string Nom;
        public DateTime? DateModification;
    }

    public class WebConnectMagasinComplet : WebConnectMagasin
    {
        public string Adresse;
        public string Ville;
    }
}

namespace norteRo.Metier.BaseSetup.MetierMarque
{
    public class WebConnectMarque
    {
        public long No;
        public string Code;
        public string Libelle;
        public DateTime? DateModification;
    }

    public class WebConnectMarqueComplete : WebConnectMarque
    {
        public string Description;
    }
}

namespace norteRo.Metier.BaseSetup.MetierNiveau
{
    public class WebConnectNiveau
    {
        public long No;
        public string Code;
        public string Libelle;
        public DateTime? DateModification;
    }

    public class WebConnectNiveauComplete : WebConnectNiveau
    {
        public long? NoParent;
    }
}

namespace norteRo.Metier.BaseSetup.MetierSaison
{
    public class WebConnectSaison
    {
        public long No;
        public string Code;
        public string Libelle;
        public DateTime? DateModification;
    }
}

namespace norteRo.Metier.BaseSetup.MetierTaille
{
    public class WebConnectTaille
    {
        public long No;
        public string Libelle;
        /// <summary>
        /// A plain int that is 0 when not set, so sizes left unset all share the same Ordre.
        /// </summary>
        public int Ordre;
        public DateTime? DateModification;
    }
}

namespace norteRo.Metier.BaseSetup.MetierTheme
{
    public class WebConnectTheme
    {
        public long No;
        public string Libelle;
        public long? NoGroupe;
        public DateTime? DateModification;
    }

    public class WebConnectThemeComplete : WebConnectTheme
    {
        public string LibelleGroupe;
    }
}
