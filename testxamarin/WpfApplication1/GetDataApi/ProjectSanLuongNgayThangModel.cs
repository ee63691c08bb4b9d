/*
 * One day's output of a project (or one month's, when Day is 1), as the LuuThongKe statistics
 * calls return it.
 */
namespace WpfApplication1.GetDataApi
{
    public class ProjectSanLuongNgayThangModel
    {
        public double SanLuong { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
