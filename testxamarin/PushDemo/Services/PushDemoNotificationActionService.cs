/*
 * Wraps a notification action string in a PushDemoAction as its idproject.
 */
namespace PushDemo.Services
{
    using global::PushDemo.Models;
    using System;

    public class PushDemoNotificationActionService : IPushDemoNotificationActionService, INotificationActionService
    {
        /// <summary>
        /// Starts with an empty delegate, so the event is never null and needs no null check.
        /// </summary>
        public event EventHandler<PushDemoAction> ActionTriggered = delegate { };

        public void TriggerAction(string action)
        {
            var pushDemoAction = new PushDemoAction();
            pushDemoAction.idproject = action;
            ActionTriggered.Invoke(this, pushDemoAction);
        }
    }
}
