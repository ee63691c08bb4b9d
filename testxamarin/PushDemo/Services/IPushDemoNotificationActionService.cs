/*
 * Raises ActionTriggered with each notification action the app receives.
 */
namespace PushDemo.Services
{
    using global::PushDemo.Models;
    using System;

    public interface IPushDemoNotificationActionService : INotificationActionService
    {
        event EventHandler<PushDemoAction> ActionTriggered;
    }
}
