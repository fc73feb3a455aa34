/*
 * Defines the Lorrono.Lisense type: an empty class with no members.
 */
namespace Lorrono
{
    /// <summary>
    /// Empty class; CreateExportOptions only assigns a new instance as License.
    /// </summary>
    public class Lisense
    {
    }
}
