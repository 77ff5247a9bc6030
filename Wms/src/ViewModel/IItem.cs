/*
 * Contract for an item that exposes its content as an observable dictionary from string keys to
 * objects.
 */
using Common.Core.Tools;

namespace Wms.ViewModel
{
    public interface IItem
    {
        ObservableDictionary<string, object> Content { get; }
    }
}
