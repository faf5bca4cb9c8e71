/*
 * Builds WCF web service hosts the same way WebServiceHostFactory does. It then hooks each host's
 * Opening event so that, just before the host opens, every endpoint whose binding is a
 * WebHttpBinding gets a CorsSupportBehavior.
 */
using System;
using System.Linq;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SELBENOR.ApplicationServer.ExeHost
{
    public class CorsWebServiceHostFactory : WebServiceHostFactory
    {
        protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var host = base.CreateServiceHost(serviceType, baseAddresses);
            host.Opening += host_Opening;
            return host;
        }

        void host_Opening(object sender, EventArgs e)
        {
            // Endpoints with any other binding are left without the behavior.
            foreach (var se in (sender as System.ServiceModel.ServiceHost).Description.Endpoints.Where(se => se.Binding is System.ServiceModel.WebHttpBinding))
            {
                se.Behaviors.Add(new CorsSupportBehavior());
            }
        }
    }
}
