/*
 * Picks a list item's template by its runtime type: DataHienHanh items get InverterTemplate, and
 * every other item, null included, gets SanLuongTemplate.
 */
using WebApi.Entities;
using Xamarin.Forms;

namespace testxamarin
{
    public class DatatemplateSelector : DataTemplateSelector
    {
        public DataTemplate SanLuongTemplate { get; set; }
        public DataTemplate InverterTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is DataHienHanh)
                return InverterTemplate;
            else
                return SanLuongTemplate;
        }
    }
}
