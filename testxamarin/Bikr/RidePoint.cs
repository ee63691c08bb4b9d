/*
 * One reading along a ride: position, altitude, elapsed time and distance so far (in metres); the
 * ride reads the distance.
 */
using System;

namespace Bikr {
    public class RidePoint {
        public RidePoint(double latitude, double longitude, double altitude, TimeSpan time, float distance) {
            this.Distance = distance;
        }

        public float Distance { get; }
    }
}
