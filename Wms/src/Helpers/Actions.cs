/*
 * Action-name prefixes, each equal to its own field name.
 */
namespace Wms.Helpers
{
    public class Actions
    {
        public static string NewProcessAdded = nameof (NewProcessAdded);
        public static string NewItemAdded = nameof (NewItemAdded);
    }
}
