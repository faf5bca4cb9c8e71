namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    /// <summary>
    /// Describes everything we can happen during the processing
    /// of a single inbound message
    /// </summary>
    public enum InitializationResultType
    {
        Unknown = 0,
        Successfull = 1,
        Failed = 2,
        Skipped = 3
    }

    /// <summary>
    /// Outcome of one handler run; the values differ from InitializationResultType, so do not cast
    /// between them.
    /// </summary>
    internal enum HandlerResultType
    {
        Successfull = 1,
        Retry = 2,
        Failed = 3,
        OutOfMemory = 4,
    }
}
