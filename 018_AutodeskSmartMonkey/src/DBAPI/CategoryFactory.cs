namespace Autodesk.SmartMonkey.DBAPI
{
    using System.Collections;
    using System.Collections.Generic;
    using Autodesk.SmartMonkey.Contract.DataContracts;

    public class CategoryFactory
    {
        public static CategoryDecorator GenerateCategory(CategoryDTO cat, ICollection<CategoryDecorator> list)
        {
            CategoryDecorator categoryDeco = new CategoryDecorator(cat);

            // the user can assume the catagory is sorted by their insert time, but not assume it is sorted by name
            categoryDeco.Index = list.Count;

            return categoryDeco;
        }
    }
}
