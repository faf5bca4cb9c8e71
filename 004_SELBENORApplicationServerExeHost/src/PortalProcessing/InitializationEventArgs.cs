/*
 * Carries the final InitializationResultType of the startup checks to handlers of the worker's
 * Finished event.
 */
using System;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    internal class InitializationEventArgs : EventArgs
    {
        public InitializationResultType Result { get; private set; }

        public InitializationEventArgs(InitializationResultType result)
        {
            Result = result;
        }
    }
}
