/*
 * Holds categories in the generic repository and reorders them by their Index property alone,
 * leaving the collection order untouched. Move renumbers every item to 0..n-1 in Index order, then
 * shifts the items between the old and new positions by one.
 */
namespace Autodesk.SmartMonkey.DB
{
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DBAPI;
    using System.Linq;

    [System.Serializable()]
    public class CategoryDataCache : RepositoryBase<CategoryDecorator, CategoryDTO>
    {
        public void Move(CategoryDecorator toMove, int newIdx)
        {
            // Out-of-range targets are ignored before any renumbering happens.
            if (newIdx < 0 || newIdx >= m_items.Count)
            {
                return;
            }

            var items = m_items.OrderBy(x => x.Index).ToArray();
            for (int i = 0; i < items.Count(); ++i)
            {
                items[i].Index = i;
            }

            int curIdx = toMove.Index;
            // Indexes have already been renumbered even when the move turns out to be a no-op,
            // since that step runs before this check.
            if (curIdx < 0 || newIdx == curIdx)
            {
                return;
            }

            // Moving 1 to 3 in [A,B,C,D]: C becomes 1, D becomes 2 and B becomes 3, which gives
            // A,C,D,B.
            if (newIdx > curIdx)
            {
                for (int i = curIdx + 1; i <= newIdx; ++i)
                {
                    items[i].Index -= 1;
                }
            }
            else
            {
                for (int i = newIdx; i < curIdx; ++i)
                {
                    items[i].Index += 1;
                }
            }
            toMove.Index = newIdx;
        }
    }
}
