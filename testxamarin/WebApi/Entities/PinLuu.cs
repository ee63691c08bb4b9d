/*
 * Plain record for one map pin with coordinates, label, address, other text and a type; every
 * field is nullable except Id, which defaults to 0.
 */
using System;

namespace WebApi.Entities
{
    public class PinLuu
    {
        public int Id { get; set; }
        public int? IdProject { get; set; }
        public double? Latitude { get; set; }
        public double? Longtitude { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public string Mota { get; set; }
        public int? Type { get; set; }
        public int? IdMoRong { get; set; }
    }

}
