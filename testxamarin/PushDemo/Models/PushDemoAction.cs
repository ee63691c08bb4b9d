/*
 * Holds the action string passed to TriggerAction, in a public field.
 */
namespace PushDemo.Models
{
    public class PushDemoAction
    {
        public string idproject;
    }
}
