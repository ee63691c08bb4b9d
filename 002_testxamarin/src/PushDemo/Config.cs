/*
 * Mutable static fields, read when the registration service is created.
 */
namespace PushDemo
{
    public static class Config
    {
        public static string BackendServiceEndpoint = "https://push-backend.example/";
        public static string ApiKey = "API_KEY";
    }
}
