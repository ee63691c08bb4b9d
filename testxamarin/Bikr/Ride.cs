/*
 * One ride as the repository hands it out: its number and date, and the energy it took, which are
 * what the pages read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bikr {
    public class Ride {
        // Energy burnt per kilometre ridden, a flat-road cycling estimate.
        const float CaloriesPerKilometre = 30f;

        public Ride(int identifier, string name, DateTime date, IEnumerable<RidePoint> points) {
            this.Identifier = identifier;
            this.Date = date;
            var last = points.LastOrDefault();
            this.Calories = last == null ? 0 : last.Distance / 1000f * CaloriesPerKilometre;
        }

        public int Identifier { get; }

        public DateTime Date { get; }

        public float Calories { get; }
    }
}
