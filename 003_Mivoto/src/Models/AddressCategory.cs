using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Models
{
    /// <summary>
    /// A category of the address book (addresses, users, groups): its row in the category list,
    /// and how its entries are filtered, shown and picked.
    /// </summary>
    public class AddressCategory
    {
        public string categoryName { get; set; }
        public Image categoryIcon { get; set; }

        /// <summary>The category's rows that pass the filter text.</summary>
        public Func<string, object[]> getFilteredEntries { get; set; }

        /// <summary>Adds the columns of the category's rows to the grid.</summary>
        public Action<DataGridView> buildGrid { get; set; }

        /// <summary>The recipients of the selected rows.</summary>
        public Func<IEnumerable<AddressEntry>> getSelectedEntries { get; set; }
    }
}
