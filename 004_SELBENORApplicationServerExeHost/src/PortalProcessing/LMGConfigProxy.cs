/*
 * Wraps the gateway configuration lookups the same way as the client proxy: one LMGConfig is built
 * in the constructor, and each call either rethrows or traces the error as an Error event and
 * returns false.
 */
using System;
using System.Collections.Generic;
using Dorrinex.Service.MessageGateway.LegacyClient;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    class LMGConfigProxy
    {
        private readonly LMGConfig _lmgConfig;
        private bool _throwExceptions;

        public LMGConfigProxy(bool throwExceptions = false)
        {
            _throwExceptions = throwExceptions;
            _lmgConfig = new LMGConfig();
        }

        public bool GetClientConfigurations(Guid organizationId,
            ref List<LMGClientConfiguration> clientConfigurations)
        {
            var result = false;

            try
            {
                // clientConfigurations is not reset here on failure, unlike the description in
                // ReadMessage, so callers must rely on the false result rather than on the list.
                result = _lmgConfig.GetClientConfigurations(organizationId, ref clientConfigurations);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, $"OrganizationId: {organizationId}");
            }

            return result;
        }

        public bool GetQueueName(Guid organizationId, Guid kanzleiId, 
            string baseQueue, ref string queueName)
        {
            var result = false;

            try
            {
                result = _lmgConfig.GetQueueName(organizationId, kanzleiId, baseQueue, ref queueName);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                // The trace text carries both ids, since no message exists to identify the failed
                // lookup.
                TraceWorker.TraceException(e, $"OrganizationId: {organizationId}; KanzleiId: {kanzleiId}");
            }

            return result;
        }
    }
}
