/*
 * Holds the lowercase operation words create, update and delete as shared string constants.
 */
namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals
{
    /// <summary>
    /// OperationNames
    /// </summary>
    internal class OperationNames
    {
        public const string OperationCreate = "create";
        public const string OperationUpdate = "update";
        public const string OperationDelete = "delete";
    }
}
