using System;

namespace RepCommon
{
    /// <summary>
    /// Type universel d'un mouvement de stock
    /// </summary>
    public enum TypeUniversalMvt : long
    {
        Aucun = 0,
        Emission = 1,
        Reception = 2,
        EmissionRet = 3,
        ReceptionRet = 4,
        Inventaire = 5
    }

    /// <summary>
    /// Type réel d'un mouvement enregistré
    /// </summary>
    public enum TypeRealMvt
    {
        Aucune = 0,
        Transfert = 1
    }

    /// <summary>
    /// Objet qui suit l'option d'arrondi des quantités
    /// </summary>
    public interface IOptionOArondi
    {
    }

    /// <summary>
    /// Erreur de gestion désignée par son numéro de message
    /// </summary>
    public class UEG_Exception : Exception
    {
        public int NoMessage { get; private set; }

        public UEG_Exception(int noMessage) : base("UEG " + noMessage)
        {
            NoMessage = noMessage;
        }
    }
}
