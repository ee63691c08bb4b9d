/*
 * Holds one meter reading as a flat record: a project id, timestamp, serial number and device
 * fields, plus many nullable numeric readings, each of which can be absent (null). A string
 * indexer reads or writes any property by its name through reflection, so callers can loop over a
 * list of property names instead of naming each one in code.
 */
using System;

namespace WebApi.Entities
{
    [Serializable]
    public class MeterModel
    {
        public string IdProject { get; set; }
        public DateTime? Datetime { get; set; }
        public double? Ua { get; set; }
        public double? Ub { get; set; }
        public double? Uc { get; set; }
        public double? ULN { get; set; }
        public double? U12 { get; set; }
        public double? U23 { get; set; }

        public double? U31 { get; set; }
        public double? ULL { get; set; }
        public double? Ia { get; set; }
        public double? Ib { get; set; }
        public double? Ic { get; set; }
        public double? It { get; set; }

        public double? Pa { get; set; }
        public double? Pb { get; set; }
        public double? Pc { get; set; }

        public double? Sa { get; set; }
        public double? Sb { get; set; }
        public double? Sc { get; set; }
        public double? Qa { get; set; }
        public double? Qb { get; set; }
        public double? Qc { get; set; }
        public double? Pt { get; set; }
        public double? St { get; set; }
        public double? Qt { get; set; }
        public double? PF1 { get; set; }
        public double? PF2 { get; set; }
        public double? PF3 { get; set; }
        public double? PFt { get; set; }

        public double? ImpPt { get; set; }
        public double? ImpSt { get; set; }
        public double? ImpQt { get; set; }
        public double? ExpPt { get; set; }
        public double? ExpSt { get; set; }
        public double? ExpQt { get; set; }

        public double? Urat { get; set; }
        public double? Irat { get; set; }

        public double? ImpPt_today { get; set; }
        public double? ExpPt_today { get; set; }
        public double? ImpSt_today { get; set; }
        public double? ExpSt_today { get; set; }
        public double? ImpQt_today { get; set; }
        public double? ExpQt_today { get; set; }

        public double? F { get; set; }
        public int? Fault_code { get; set; }
        public int? TypeDevice { get; set; }
        public int? Name_dv { get; set; }

        /// <summary>
        /// Status is the only non-nullable value-type property, so a record where it was never set
        /// reports 0 here rather than null.
        /// </summary>
        public int Status { get; set; }

        public int? Pdc { get; set; }


        public string SN { get; set; }
        public int? IdDevice { get; set; }

        public long? NumBlock { get; set; }

        /// <summary>
        /// Looks up the property by its exact, case-sensitive name on every access; reading a
        /// nullable property returns null, or the boxed underlying value (a double, not a double?).
        /// </summary>
        public Object this[string propertyName]
        {
            // A name with no matching public property makes GetProperty return null, so the access
            // throws NullReferenceException.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // The setter fails the same way on an unknown name; assigning null clears a nullable
            // property.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }
    }
}
