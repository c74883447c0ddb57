namespace WebServiceCore
{
    /// <summary>
    /// Session d'un appel de service web
    /// </summary>
    public interface IWebServiceSession
    {
        string Utilisateur { get; }
    }
}
