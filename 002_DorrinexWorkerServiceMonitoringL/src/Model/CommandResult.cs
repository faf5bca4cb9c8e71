/*
 * Outcome of one processed command, built by the worker and sent through
 * CommandResultServiceAsync.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;

    public class CommandResult
    {
        public enum ResultCodes
        {
            Success = 0,
            CommandNotFound = 1,
            CommandFailed = 2,
        }

        public Guid CommandId { get; set; }

        /// <summary>
        /// Plain int; the worker never sets it, so the results it sends carry 0, which matches
        /// Success.
        /// </summary>
        public int ResultCode { get; set; }

        public string Content { get; set; }

        public DateTime ProcessedOn { get; set; }


        public override string ToString()
        {
            return $"Id={CommandId}, ResultCode={ResultCode}, Content={Content}";
        }

    }
}
