/*
 * Holds a fixed product title that CreateExportOptions attaches to ExportOptions.
 */
namespace Lorrono
{
    public class Product
    {
        public string pd_title = "IncrediMail Contact Converter";
    }
}
