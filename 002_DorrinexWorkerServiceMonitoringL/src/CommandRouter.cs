/*
 * Logs each incoming command with its id and parameters and hands it to a registry created
 * together with the router. Creating that registry rebuilds the shared command table, and the
 * returned task is the registry's result.
 */
using Dorrinex.ServiceFoundation.Shared;
using Dorrinex.ServiceFoundation.Shared.ItemRegistration;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    class CommandRouter
    {
        private CommandRegistry _registry = new CommandRegistry();

        public CommandRouter()
        { }

        public Task<bool> TryExecute(Command command)
        {
            // Joined only for the log line; a null parameter list prints as empty.
            var parameters = command.Parameters != null ? string.Join(",", command.Parameters) : "";
            Static.TraceInformation($"{this.GetType().Name}.TryExecute Command {command.Name} with Id '{command.CommandId}' and parameters: {parameters}");

            //find route
            return _registry.ExecuteCommand(command);
        }
    }
}
