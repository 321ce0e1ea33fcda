/*
 * A node of the material category tree: a name, a sort order, a material count and child nodes.
 * PathName joins the parent's name with the node's own name.
 */
using MovieMaker.Models.Interfaces;
using System.Collections.Generic;

namespace MovieMaker.Models.CustomerListBoxModel
{
    public class MaterialModelCategory : ICategory
    {
        /// <summary>
        /// The icon and the new flag are for the host's views, which this library does not hold.
        /// </summary>
        public MaterialModelCategory(string name, bool isDefault, int sortOrder, string icon, int count, bool isNew)
            : this(name, isDefault, sortOrder)
        {
            Count = count;
        }

        public MaterialModelCategory(string name, int sortOrder, int count)
            : this(name, false, sortOrder)
        {
            Count = count;
        }

        /// <summary>
        /// The other constructors chain to this one, so every node starts with an empty, non-null
        /// Children list.
        /// </summary>
        public MaterialModelCategory(string name, bool isDefault, int sortOrder)
        {
            CategoryName = name;
            Default = isDefault;
            SortOrder = sortOrder;
            Children = new List<ICategory>();
        }

        public string CategoryName { get; private set; }
        public int SortOrder { get; private set; }
        public bool Default { get; set; }
        public List<ICategory> Children { get; set; }
        public string ParentCategoryName { get; set; }
        public int Count { get; set; }

        public string PathName
        {
            get
            {
                // Joins one level only: parent "Parent" and name "Child" give "Parent.Child". A
                // deeper node shows only what its ParentCategoryName holds.
                return string.IsNullOrEmpty(ParentCategoryName) ? CategoryName : ParentCategoryName + "." + CategoryName;
            }
        }
    }
}
