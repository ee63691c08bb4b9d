/*
 * Mutable static fields, read when the registration service is created.
 */
namespace PushDemo
{
    public static class Config
    {
        public static string BackendServiceEndpoint = System.Environment.GetEnvironmentVariable("SOLAREYE_PUSH_BACKEND") ?? "https://push-backend.example/";
        public static string ApiKey = "API_KEY";
    }
}
