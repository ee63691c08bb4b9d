/*
 * The head's push installation: this machine stands in for the device, and a token made at start
 * stands in for the platform's push channel.
 */
namespace testxamarin.Droid
{
    using PushDemo.Models;
    using PushDemo.Services;
    using System;
    using System.Linq;

    public class DeviceInstallationService : IDeviceInstallationService
    {
        static readonly string Token = Guid.NewGuid().ToString("N");

        public DeviceInstallation GetDeviceInstallation(params string[] tags)
        {
            var installation = new DeviceInstallation
            {
                InstallationId = Environment.MachineName,
                Platform = "fcm",
                PushChannel = Token
            };
            installation.Tags.AddRange(tags ?? Enumerable.Empty<string>());
            return installation;
        }
    }
}
