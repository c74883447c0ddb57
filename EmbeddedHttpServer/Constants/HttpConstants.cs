namespace EmbeddedHttpServer.Constants
{
    /// <summary>
    /// Politique de compression des réponses (gzip)
    /// </summary>
    public enum HttpZipTransferPolicy
    {
        /// <summary>compressé si le client l'accepte et que le contenu est du texte</summary>
        Auto,
        /// <summary>jamais compressé</summary>
        Never,
        /// <summary>compressé dès que le client l'accepte</summary>
        Always
    }

    /// <summary>
    /// Type de lien avec une adresse distante
    /// </summary>
    public enum LinkType
    {
        /// <summary>boucle locale</summary>
        Local,
        /// <summary>une adresse de cette machine</summary>
        Host,
        /// <summary>une machine du sous-réseau local</summary>
        LAN,
        /// <summary>au-delà</summary>
        WAN
    }
}
