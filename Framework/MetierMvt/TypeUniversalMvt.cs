namespace MetierMvt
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
}
