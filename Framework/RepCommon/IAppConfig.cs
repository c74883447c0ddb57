namespace RepCommon
{
    /// <summary>
    /// Options d'une application, rangées par identifiant d'application
    /// </summary>
    public interface IAppConfig
    {
    }
}
