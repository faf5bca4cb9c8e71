/*
 * Holds one named string value tied to an organization Guid; ToString renders all three as a
 * single Id=, Name=, Value= line.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;

    public class LMGInfo
    {
        public Guid OrganizationId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return $"Id={OrganizationId}, Name={Name}, Value={Value}";
        }

    }
}
