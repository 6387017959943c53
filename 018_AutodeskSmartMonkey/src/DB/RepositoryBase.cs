namespace Autodesk.SmartMonkey.DB
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A base class of a repository.
    /// </summary>
    [System.Serializable()]
    public class RepositoryBase<TDecorator, TDto> : IRepository<TDecorator, TDto> where TDecorator : ISynchable<TDto>
    {
        /// <summary>
        /// Observable so that bound views see adds and removes directly.
        /// </summary>
        protected ObservableCollection<TDecorator> m_items;

        public RepositoryBase()
        {
            m_items = new ObservableCollection<TDecorator>();
        }

        /// <summary>
        /// Gets enumerable of the collection.
        /// </summary>
        public ObservableCollection<TDecorator> Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// Get item by id string.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public virtual TDecorator Get(string key, string token = null)
        {
            // Linear search by GetId; returns the default value when no item matches. The token
            // argument is not used here.
            return Items.FirstOrDefault(x => x.GetId() == key);
        }

        /// <summary>
        /// Get item whose transfered object is identical with aritifact.
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public TDecorator Get(TDto dto)
        {
            // Matches on IdenticalWith rather than on id, so the decorator decides what counts as
            // the same DTO.
            return Items.FirstOrDefault(x => x.IdenticalWith(dto));
        }

        /// <summary>
        ///  Add an object into the repository.
        /// </summary>
        /// <param name="item"></param>
        public void Add(TDecorator item)
        {
            m_items.Add(item);
        }

        /// <summary>
        /// Remove the objects with the given keys.
        /// </summary>
        /// <param name="keys"></param>
        public void Remove(IEnumerable<string> keys)
        {
            // Unknown keys are skipped; only matching items are removed.
            foreach (var key in keys)
            {
                var artifact = Get(key);
                if (artifact != null)
                {
                    m_items.Remove(artifact);
                }
            }
        }

        /// <summary>
        /// Remove an item from this cache. 
        /// The cache is in memory only, does not need to change data base.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(TDecorator item)
        {
            return m_items.Remove(item);
        }

    }
}
