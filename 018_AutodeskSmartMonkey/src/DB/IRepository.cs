using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.SmartMonkey.DB
{
    //a Repository put a key to an item and retrieve an item
    //TItem: the item Type
    //TDTO: the dto used to compair
    public interface IRepository<TDecorator, TDto>
    {
        /// <summary>
        /// Live collection suitable for UI binding; Add and Remove act on it.
        /// </summary>
        ObservableCollection<TDecorator> Items { get; }
        /// <summary>
        /// token is optional and defaults to null.
        /// </summary>
        TDecorator Get(string key, string token = null);
        TDecorator Get(TDto dto);
        void Add(TDecorator item);
        /// <summary>
        /// Bulk removal by key reports nothing back, unlike Remove(item), which returns a bool.
        /// </summary>
        void Remove(IEnumerable<string> keys);
        bool Remove(TDecorator item);
    }
}
