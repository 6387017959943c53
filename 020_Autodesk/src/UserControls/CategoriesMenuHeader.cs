/*
 * Exposes, as a static property that bindings can read, the category collection cached for the
 * current user; the cache is looked up again on every read.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using DataContracts = Autodesk.SmartMonkey.Contract.DataContracts;

namespace Autodesk.UserControls
{
    public class CategoriesMenuHeader
    {
        public static ObservableCollection<CategoryDecorator> Categories
        {
            get
            {
                return SmartMonkey.DB.MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId()).Items;
            }
        }
    }
}
