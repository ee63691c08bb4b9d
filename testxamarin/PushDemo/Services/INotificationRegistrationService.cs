/*
 * Registers this device with the push backend for the given tags.
 */
namespace PushDemo.Services
{
    using System.Threading.Tasks;

    public interface INotificationRegistrationService
    {
        Task RegisterDeviceAsync(params string[] tags);
    }
}
