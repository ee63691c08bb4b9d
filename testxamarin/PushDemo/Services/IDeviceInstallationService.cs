/*
 * Supplied by the platform head: describes this device's push installation.
 */
namespace PushDemo.Services
{
    using global::PushDemo.Models;

    public interface IDeviceInstallationService
    {
        DeviceInstallation GetDeviceInstallation(params string[] tags);
    }
}
