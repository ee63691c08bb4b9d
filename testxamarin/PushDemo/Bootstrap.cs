/*
 * Registers the three push-notification services at startup; platform code supplies the device
 * installation factory, the other two are built here.
 */
namespace PushDemo
{
    using PushDemo.Services;
    using System;

    public static class Bootstrap
    {
        public static void Begin(Func<IDeviceInstallationService> deviceInstallationService)
        {
            ServiceContainer.Register(deviceInstallationService);
            ServiceContainer.Register<IPushDemoNotificationActionService>(() => new PushDemoNotificationActionService());
            // Only the factory is stored, so Config values are read on first resolve.
            ServiceContainer.Register<INotificationRegistrationService>(() => new NotificationRegistrationService(Config.BackendServiceEndpoint, Config.ApiKey));
        }
    }
}
