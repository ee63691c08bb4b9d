/*
 * Sends the device installation, with its tags, to the push backend; a failed call throws, so the
 * returned task faults.
 */
namespace PushDemo.Services
{
    using Newtonsoft.Json;
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    public class NotificationRegistrationService : INotificationRegistrationService
    {
        /// <summary>
        /// Relative path, resolved against the BaseAddress set in the constructor.
        /// </summary>
        const string RequestUrl = "api/notifications/installations";

        readonly HttpClient _client;

        public NotificationRegistrationService(string baseApiUri, string apiKey)
        {
            _client = new HttpClient { BaseAddress = new Uri(baseApiUri) };
            // Every request from this client carries the key in the "apikey" header.
            _client.DefaultRequestHeaders.Add("apikey", apiKey);
        }

        public async Task RegisterDeviceAsync(params string[] tags)
        {
            // The platform head must have registered its IDeviceInstallationService in
            // ServiceContainer before this runs.
            var deviceInstallation = ServiceContainer.Resolve<IDeviceInstallationService>().GetDeviceInstallation(tags);
            var content = new StringContent(JsonConvert.SerializeObject(deviceInstallation), Encoding.UTF8, "application/json");
            var response = await _client.PutAsync(RequestUrl, content);
            response.EnsureSuccessStatusCode();
        }
    }
}
