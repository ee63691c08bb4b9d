/*
 * Source of rides for the pages; SampleRideRepository is the one in use.
 */
using System.Collections.Generic;

namespace Bikr {
    public interface IRideRepository {
        IEnumerable<Ride> GetAll();
    }
}
