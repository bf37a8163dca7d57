namespace IxroVex.TormeraSync.GenericSync
{
    /// <summary>
    /// Orders payloads in a sorted sync collection: true when existing sorts before candidate.
    /// </summary>
    public delegate bool PayloadComparer<T>(T existing, T candidate);
}
