/*
 * Takes the action string of a received notification; the platform's push receiver calls it.
 */
namespace PushDemo.Services
{
    public interface INotificationActionService
    {
        void TriggerAction(string action);
    }
}
