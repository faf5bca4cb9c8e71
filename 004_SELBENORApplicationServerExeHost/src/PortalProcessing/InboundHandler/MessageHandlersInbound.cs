/*
 * Builds the list of inbound handlers by reflection: each type of the executing assembly in
 * exactly this namespace that implements IMessageHandlerInbound is created with its parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Helper class for the message handler from the ADA8 base
    /// </summary>
    internal static class MessageHandlersInbound
    {
        /// <summary>
        /// Get all incoming message handlers
        /// </summary>
        public static IEnumerable<IMessageHandlerInbound> GetMessageHandlers()
        {
            var result = new List<IMessageHandlerInbound>();
            // The namespace match is exact, so types in sub-namespaces such as Internals are not
            // scanned.
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Namespace == typeof(MessageHandlersInbound).Namespace);

            foreach (var type in types)
            {
                if (typeof(IMessageHandlerInbound).IsAssignableFrom(type))
                {
                    // Each call returns new instances.
                    if (Activator.CreateInstance(type) is IMessageHandlerInbound handler)
                    {
                        result.Add(handler);
                    }
                }
            }

            return result;
        }
    }
}
