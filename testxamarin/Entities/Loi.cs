/*
 * Holds one inverter fault record as settable properties; the empty constructor leaves every value
 * at its default.
 */
using System;
namespace testxamarin.Entities
{
    public class Loi
    {
        public Loi()
        {

        }
        /// <summary>
        /// Nullable members can stay null when a value is absent, while SoPhut, SumPac and Datetime
        /// fall back to zero or DateTime.MinValue.
        /// </summary>
        public Int32? Fault_code { set; get; }
        public String IdProject { set; get; }
        public String SN { set; get; }
        public int? Status { set; get; }
        public int SoPhut { set; get; }
        public double SumPac { set; get; }
        public DateTime Datetime { get; set; }
        public int? IdDevice { get; set; }

    }
}
