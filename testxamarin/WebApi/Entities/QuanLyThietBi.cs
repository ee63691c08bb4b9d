/*
 * Record for one managed device, holding its code, name, type, owner and project ids, note,
 * timestamps, status and image.
 */
using System;

namespace WebApi.Entities
{
    public class QuanLyThietBi
    {
        public long Id { get; set; }

        public string CodeDevice { get; set; }

        public int? IdProject { get; set; }
        public int? IdUser { get; set; }
        public string NameDevice { get; set; }

        public string TypeDevice { get; set; }

        public string Note { get; set; }

        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdateTime { get; set; }

        public int? Status { get; set; }

        public string Image { get; set; }
        public string NameProject { get; set; }
        /// <summary>
        /// Fills only the four display fields, so Id stays 0 and every other field stays null.
        /// </summary>
        public QuanLyThietBi(string namedevice, string codedevice ,string nameproject,string type)
        {
            NameDevice = namedevice;
            CodeDevice = codedevice;
            NameProject = nameproject;
            TypeDevice = type;

        }
        /// <summary>
        /// Leaves every property at its default, for use with object initializers or code that
        /// needs a parameterless constructor.
        /// </summary>
        public QuanLyThietBi()
        {

        }
    }
}
