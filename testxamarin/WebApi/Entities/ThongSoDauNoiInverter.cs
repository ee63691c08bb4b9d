/*
 * Holds one inverter's string readings: an id, serial number, the project id in both integer and
 * string form, a type, and 24 numbered groups of four nullable values (HinhAnhN, SoTamN, SoKwTamN,
 * CanhBaoN for N from 1 to 24). The string indexer reads and writes any of these by name through
 * reflection, so callers can build names such as "SoTam" + n in a loop instead of touching 96
 * properties one by one.
 */
using System;
namespace WebApi.Entities
{
    public class ThongSoDauNoiInverter
    {
        /// <summary>
        /// Resolves the name on every access with exact, case-sensitive matching. Example: n = 7
        /// gives "SoKwTam7", which reads that property; n = 0 or n = 25 gives a name with no
        /// property, GetProperty returns null and the access throws NullReferenceException.
        /// </summary>
        public Object this[string propertyName]
        {
            // An unset nullable property comes back as null; a set one comes back boxed as its
            // underlying type, so SoTam3 yields a double and CanhBao3 a long.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            // Assigning null clears a nullable property; an unknown name fails the same way as in
            // the getter.
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }
        /// <summary>
        /// Id is non-nullable and defaults to 0 when never set.
        /// </summary>
        public int Id { get; set; }
        public string SN { get; set; }

        /// <summary>
        /// The project id is kept twice, as IdProjectInt and IdProjectString; nothing in this class
        /// keeps them in step, so setting one leaves the other unchanged.
        /// </summary>
        public int? IdProjectInt { get; set; }

        public string IdProjectString { get; set; }

        public int? Type { get; set; }
        /// <summary>
        /// Group 1 is declared first and groups 24 down to 2 follow; every group has the same four
        /// types (int?, double?, double?, Int64?), so code that loops over groups can treat them
        /// alike.
        /// </summary>
        public int? HinhAnh1 { get; set; }

        public double? SoTam1 { get; set; }

        public double? SoKwTam1 { get; set; }

        public Int64? CanhBao1 { get; set; }
        public int? HinhAnh24 { get; set; }

        public double? SoTam24 { get; set; }

        public double? SoKwTam24 { get; set; }

        public Int64? CanhBao24 { get; set; }


        public int? HinhAnh23 { get; set; }

        public double? SoTam23 { get; set; }
        public double? SoKwTam23 { get; set; }

        public Int64? CanhBao23 { get; set; }
        public int? HinhAnh22 { get; set; }
        public double? SoTam22 { get; set; }
        public double? SoKwTam22 { get; set; }

        public Int64? CanhBao22 { get; set; }
        public int? HinhAnh21 { get; set; }
        public double? SoTam21 { get; set; }
        public double? SoKwTam21 { get; set; }

        public Int64? CanhBao21 { get; set; }

        public int? HinhAnh20 { get; set; }

        public double? SoTam20 { get; set; }

        public double? SoKwTam20 { get; set; }

        public Int64? CanhBao20 { get; set; }


        public int? HinhAnh19 { get; set; }
        public double? SoTam19 { get; set; }
        public double? SoKwTam19 { get; set; }

        public Int64? CanhBao19 { get; set; }

        public int? HinhAnh18 { get; set; }

        public double? SoTam18 { get; set; }

        public double? SoKwTam18 { get; set; }

        public Int64? CanhBao18 { get; set; }

        public int? HinhAnh17 { get; set; }

        public double? SoTam17 { get; set; }

        public double? SoKwTam17 { get; set; }

        public Int64? CanhBao17 { get; set; }

        public int? HinhAnh16 { get; set; }
        public double? SoTam16 { get; set; }
        public double? SoKwTam16 { get; set; }

        public Int64? CanhBao16 { get; set; }
        public int? HinhAnh15 { get; set; }

        public double? SoTam15 { get; set; }

        public double? SoKwTam15 { get; set; }

        public Int64? CanhBao15 { get; set; }

        public int? HinhAnh14 { get; set; }

        public double? SoTam14 { get; set; }

        public double? SoKwTam14 { get; set; }

        public Int64? CanhBao14 { get; set; }

        public int? HinhAnh13 { get; set; }

        public double? SoTam13 { get; set; }

        public double? SoKwTam13 { get; set; }

        public Int64? CanhBao13 { get; set; }


        public int? HinhAnh12 { get; set; }

        public double? SoTam12 { get; set; }

        public double? SoKwTam12 { get; set; }

        public Int64? CanhBao12 { get; set; }
        public int? HinhAnh11 { get; set; }

        public double? SoTam11 { get; set; }
        public double? SoKwTam11 { get; set; }

        public Int64? CanhBao11 { get; set; }
        public int? HinhAnh10 { get; set; }
        public double? SoTam10 { get; set; }
        public double? SoKwTam10 { get; set; }

        public Int64? CanhBao10 { get; set; }
        public int? HinhAnh9 { get; set; }
        public double? SoTam9 { get; set; }
        public double? SoKwTam9 { get; set; }

        public Int64? CanhBao9 { get; set; }
        public int? HinhAnh8 { get; set; }
        public double? SoTam8 { get; set; }
        public double? SoKwTam8 { get; set; }

        public Int64? CanhBao8 { get; set; }
        public int? HinhAnh7 { get; set; }
        public double? SoTam7 { get; set; }

        public double? SoKwTam7 { get; set; }

        public Int64? CanhBao7 { get; set; }
        public int? HinhAnh6 { get; set; }
        public double? SoTam6 { get; set; }
        public double? SoKwTam6 { get; set; }

        public Int64? CanhBao6 { get; set; }
        public int? HinhAnh5 { get; set; }
        public double? SoTam5 { get; set; }
        public double? SoKwTam5 { get; set; }

        public Int64? CanhBao5 { get; set; }
        public int? HinhAnh4 { get; set; }

        public double? SoTam4 { get; set; }

        public double? SoKwTam4 { get; set; }

        public Int64? CanhBao4 { get; set; }

        public int? HinhAnh3 { get; set; }
        public double? SoTam3 { get; set; }
        public double? SoKwTam3 { get; set; }

        public Int64? CanhBao3 { get; set; }

        public int? HinhAnh2 { get; set; }

        public double? SoTam2 { get; set; }

        public double? SoKwTam2 { get; set; }

        public Int64? CanhBao2 { get; set; }



    }
}
