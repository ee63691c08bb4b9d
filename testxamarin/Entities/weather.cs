/*
 * One weather condition of an hourly record: its short name, description and icon code.
 */
namespace testxamarin.Entities
{
    public class weather
    {
        public int id { get; set; }
        public string main { get; set; }
        public string description { get; set; }
        public string icon { get; set; }
    }
}
