/*
 * Posts monitoring data as JSON to a configured monitoring endpoint and reads the reply. A single
 * HttpClient, set up once in the constructor with the base address from settings, a JSON Accept
 * header and Basic authorization, serves both calls. Each call returns the deserialized reply only
 * when the response content type is JSON; otherwise, or on a timeout, it returns null.
 */
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    internal class ServiceCalls
    {
        private HttpClient _client;
        public ServiceCalls()
        {
            _client = new HttpClient();
            _client.BaseAddress = new Uri(Properties.Settings.Default.MonitoringUri);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _client.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse("Basic BASE64_CREDENTIALS_PLACEHOLDER");
        }
        public async Task<LMGInfo> InfoServiceAsync(LMGInfo info)
        {
            try
            {
                // The relative path "info" is resolved against BaseAddress. The status code is
                // traced but not checked, so any response with a JSON body is deserialized.
                HttpResponseMessage response = await _client.PostAsJsonAsync<LMGInfo>("info", info);

                Static.TraceInformation("HttpResponse: StatusCode={0}", response.StatusCode);
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    LMGInfo reply = await response.Content.ReadAsAsync<LMGInfo>();
                    Static.TraceInformation("HttpResponse: String={0}", reply.ToString());
                    return reply;
                }
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException, which HttpClient throws on timeout, is traced and turns
                // into null. Other exceptions propagate to the awaiting caller.
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return null;
        }

        public async Task<CommandResult> CommandResultServiceAsync(CommandResult result)
        {
            try
            {
                // Posts to "commandresult" relative to BaseAddress and handles the reply the same
                // way as InfoServiceAsync.
                HttpResponseMessage response = await _client.PostAsJsonAsync<CommandResult>("commandresult", result);

                Static.TraceInformation("HttpResponse: StatusCode={0}", response.StatusCode);
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    CommandResult reply = await response.Content.ReadAsAsync<CommandResult>();
                    Static.TraceInformation("HttpResponse: String={0}", reply.ToString());
                    return reply;
                }
            }
            catch (TaskCanceledException ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return null;
        }
    }
}
