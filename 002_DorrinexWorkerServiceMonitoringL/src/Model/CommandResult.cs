namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;

    /// <summary>
    /// The worker sets only CommandId, Content and ProcessedOn, so ResultCode stays 0.
    /// </summary>
    public class CommandResult
    {
        public Guid CommandId { get; set; }

        public int ResultCode { get; set; }

        public string Content { get; set; }

        public DateTime ProcessedOn { get; set; }


        /// <summary>
        /// ProcessedOn is left out.
        /// </summary>
        public override string ToString()
        {
            return $"Id={CommandId}, ResultCode={ResultCode}, Content={Content}";
        }

    }
}
