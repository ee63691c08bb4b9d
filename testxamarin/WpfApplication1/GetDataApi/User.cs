/*
 * The signed-in user as the authenticate call returns it; token is sent as the bearer token on
 * every later call.
 */
namespace WpfApplication1.GetDataApi
{
    public class User
    {
        public int Id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string username { get; set; }
        public string token { get; set; }
    }
}
