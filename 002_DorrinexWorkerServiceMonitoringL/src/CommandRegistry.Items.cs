/*
 * Fills the base registry with five command items when constructed: restart, disable, enable,
 * monitoring interval change and log file retrieval. Add is inherited from CommandRegistryBase, so
 * lookup and duplicate handling follow that base class.
 */
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;
using Dorrinex.ServiceFoundation.Shared;
using Dorrinex.ServiceFoundation.Shared.ItemRegistration;
using System.ServiceModel;
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;
using Dorrinex.ServiceFoundation.IO;
using Files = System.IO.File;
using System.IO;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    internal class CommandRegistry : CommandRegistryBase
    {
        public CommandRegistry()
        {
            Add(new Items.RestartCommand());
            Add(new Items.DisableCommand());
            Add(new Items.EnableCommand());
            Add(new Items.ChangeMonitoringIntervalCommand());
            Add(new Items.GetLogfileCommand());
        }
    }
}
