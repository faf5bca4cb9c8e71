// Stand-in for the worker-service host's local gateway client (outside): channel factories for the
// gateway's endpoints, one per endpoint name and queue, kept for the life of the process.
using System.Collections.Generic;
using System.ServiceModel;

namespace Dorrinex.WorkerService.MessageGateway.ImplementationLocal
{
    public static class ChannelFactoryCache
    {
        private static readonly Dictionary<string, ChannelFactory> _factories = new Dictionary<string, ChannelFactory>();

        /// <summary>
        /// The factory for the client endpoint named <paramref name="endpoint"/> in the program's
        /// .config, shared by all callers for the same queue key. Callers must not close it.
        /// </summary>
        public static ChannelFactory<T> GetFactory<T>(string endpoint, string queueKey)
        {
            string key = typeof(T).FullName + "|" + endpoint + "|" + queueKey;
            lock (_factories)
            {
                if (!_factories.TryGetValue(key, out ChannelFactory factory))
                {
                    factory = new ChannelFactory<T>(endpoint);
                    _factories[key] = factory;
                }
                return (ChannelFactory<T>)factory;
            }
        }
    }
}
