/*
 * Holds 31 made-up rides, built once with random readings, which are read back newest first or by
 * id, along with one fixed goal ride.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bikr {
    public class SampleRideRepository : IRideRepository {
        private IEnumerable<Ride> rides;

        public SampleRideRepository() {
            var date = DateTime.Now;

            // Each ride's date is set 24 to 127 hours before the previous one, so ids 1 to 31 run
            // from newest to oldest; ToArray fixes the set.
            this.rides = Enumerable.Range(0, 31)
                .Select(x => GenerateRide(
                            id: x + 1,
                            name: "Place" + x,
                            date: date = date.AddHours(-random.Next(24, 128))))
                .ToArray();
        }

        static Ride GenerateRide(int id, string name, DateTime date) {
            var time = TimeSpan.Zero;
            var altitude = random.Next(-50, 100);
            var distance = 0f;
            
            // There are 40 to 79 points per ride, and each point adds exactly one minute, since
            // Next's upper bound is exclusive.
            var point = Enumerable.Range(0, random.Next(40, 80))
                .Select(x => new RidePoint(
								random.Next(),
								random.Next(), 
                                altitude += random.Next(-10, 10),
                                time = time + TimeSpan.FromMinutes(random.Next(1, 2)),
                                distance += random.Next(400, 500)));

            return new Ride(id, name, date, point);
        }
        private static Random random = new Random();
        public IEnumerable<Ride> GetAll() =>
            this.rides.OrderByDescending(x => x.Date);

        public Ride Find(int id) =>
            this.rides.FirstOrDefault(x => x.Identifier == id);

		public Ride GetGoals() =>
			new Ride(0, "Goals", DateTime.Now, new[] 
			{
				new RidePoint(0, 0, 2000, TimeSpan.FromHours(1.5), 60000)
			});
    }
}
