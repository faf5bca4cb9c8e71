/*
 * Adds a public parameterless constructor to the generated settings class.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties {
    
    
    internal sealed partial class Settings {
        public Settings() {
        }
    }
}
