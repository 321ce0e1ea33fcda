using System.Collections.Generic;

namespace MovieMaker.Models.Interfaces
{
    public interface ICategory
    {
        string CategoryName { get; }
        int SortOrder { get; }

        /// <summary>
        /// "Parent.Child" for a child category, as in a material's CategoryPathName.
        /// </summary>
        string PathName { get; }

        List<ICategory> Children { get; set; }
        string ParentCategoryName { get; set; }
        int Count { get; set; }
    }
}
