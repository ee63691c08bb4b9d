/*
 * Holds one inverter log record: identity fields, counters and nullable DC, string-current, AC and
 * temperature readings. Custom binary serialization round-trips only part of it. GetObjectData
 * writes IdProject and Datetime, and the serialization constructor reads both back, so every other
 * property keeps its default after deserialization. The public parameterless
 * constructor is what JSON deserialization and object initializers use.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace WebApi.Models
{
    /// <summary>
    /// [Serializable] must sit alongside ISerializable for formatters to call the custom
    /// constructor and GetObjectData below.
    /// </summary>
    [Serializable()]
    public class DeviceLogPModel : ISerializable
    {

        public String IdProject { get; set; }
        public DateTime? Datetime { get; set; }
        public Double? E_today { get; set; }
        public Double? E_total { get; set; }
        public Double? F { get; set; }
        public int? Fault_code { get; set; }
        public int? TypeDevice { get; set; }
        public int? Name_dv { get; set; }
        /// <summary>
        /// Status is the only non-nullable reading, so a payload that omits it yields 0 rather than
        /// null.
        /// </summary>
        public int Status { get; set; }
        public double? Idc1 { get; set; }
        public double? Idc2 { get; set; }
        public double? Idc3 { get; set; }
        public double? Idc4 { get; set; }
        public double? Idc5 { get; set; }
        public double? Idc6 { get; set; }
        public double? Idc7 { get; set; }
        public double? Idc8 { get; set; }
        public double? Idc9 { get; set; }
        public double? Idc10 { get; set; }
        public double? Idc11 { get; set; }
        public double? Idc12 { get; set; }
        public double? IS1 { get; set; }
        public double? IS3 { get; set; }
        public double? IS5 { get; set; }
        public double? IS7 { get; set; }
        public double? IS9 { get; set; }
        public double? IS11 { get; set; }
        public double? IS13 { get; set; }
        public double? IS15 { get; set; }
        public double? IS17 { get; set; }
        public double? IS19 { get; set; }
        public double? IS21 { get; set; }
        public double? IS23 { get; set; }
        public int? Pdc { get; set; }
        public string SN { get; set; }
        public double? Pac { get; set; }
        public double? Temp { get; set; }
        public int? IdDevice { get; set; }
        public double? Vac1 { get; set; }
        public double? Vac2 { get; set; }
        public double? Vac3 { get; set; }
        public double? Vdc1 { get; set; }
        public double? Vdc2 { get; set; }
        public double? Vdc3 { get; set; }
        public double? Vdc4 { get; set; }
        public double? Vdc5 { get; set; }
        public double? Vdc6 { get; set; }
        public double? Vdc7 { get; set; }
        public double? Vdc8 { get; set; }
        public double? Vdc9 { get; set; }
        public double? Vdc10 { get; set; }
        public double? Vdc11 { get; set; }
        public double? Vdc12 { get; set; }
        public int? IR { get; set; }
        /// <summary>
        /// NumBlock is a long, unlike the other counters, and stays null when the source does not
        /// supply it.
        /// </summary>
        public long? NumBlock { get; set; }

        /// <summary>
        /// Serialization constructor, called by the formatter with the values that GetObjectData
        /// stored. It is private, so ordinary code cannot call it. It pulls the "IdProject" and
        /// "Datetime" entries.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]

        private DeviceLogPModel(SerializationInfo info, StreamingContext context)
        {
            IdProject = info.GetString("IdProject");
            Datetime = (DateTime?)info.GetValue("Datetime", typeof(DateTime?));

        }

        /// <summary>
        /// Explicit interface implementation, so the method is reachable only through an
        /// ISerializable reference. The nullable Datetime is stored as an object under "Datetime",
        /// alongside "IdProject".
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IdProject", IdProject);
            info.AddValue("Datetime", Datetime);
        }
        /// <summary>
        /// Declaring the serialization constructor removes the implicit default one, so this empty
        /// constructor restores it for JSON deserialization and object initializers.
        /// </summary>
        public DeviceLogPModel()
        {
        }
    }
}
