/*
 * Posts payloads to an upload endpoint over HTTP: the constructor fixes the base address and
 * headers once, and Upload builds the body from a TransferServiceConfiguration and reports the
 * response status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dorrinex.WorkerService.Contract;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    internal class FileTransfer
    {
        /// <summary>
        /// Owned per instance and reused for every upload, so the headers set in the constructor
        /// apply to all requests.
        /// </summary>
        HttpClient _client;

        public FileTransfer(string endpoint)
        {
            _client = new HttpClient();
            _client.BaseAddress = new Uri(endpoint);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/octet-stream"));
            // Every request carries the same fixed Basic authorization header.
            _client.DefaultRequestHeaders.Authorization = System.Net.Http.Headers.AuthenticationHeaderValue.Parse("Basic BASIC_AUTH_CREDENTIALS_PLACEHOLDER");
        }

        public async Task<HttpStatusCode?>  Upload(TransferServiceConfiguration config)
        {
            HttpContent content = config.Create();

            // A relative URI resolved against BaseAddress, with instance id and type sent as query
            // parameters.
            var uri = $"upload?instanceId={config.InstanceId}&type={config.Type}";

            try
            {
                HttpResponseMessage response = await _client.PostAsync(uri, content);

                // Any response yields its status code, error statuses included, because PostAsync
                // does not throw on them; null means the request was cancelled or timed out, and
                // other exceptions propagate.
                return response.StatusCode;
            }
            catch (TaskCanceledException e)
            {
                Static.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.ToString());
            }

            return null;
        }
    }
}
