/*
 * Holds one hourly weather forecast record as public settable properties with no logic, so every
 * value comes from whoever fills it.
 */
namespace testxamarin.Entities
{
   public class Hourly
    {
        /// <summary>
        /// dt, sunrise and sunset stay as raw long numbers; nothing here converts them to a
        /// DateTime.
        /// </summary>
        public long dt { get; set; }
        public long sunrise { get; set; }
        public long sunset { get; set; }
        public double temp { get; set; }
        public double feels_like { get; set; }
        public double pressure { get; set; }
        public double humidity { get; set; }
        public double dew_point { get; set; }
        public double uvi { get; set; }
        public double clouds { get; set; }
        public double visibility { get; set; }
        public double wind_speed { get; set; }
        public double wind_deg { get; set; }
        public double pop { get; set; }

        /// <summary>
        /// Stays null unless something sets it.
        /// </summary>
        public weather[] weather { get; set; }
    }
}
