/*
 * Holds a list of user controls; the constructor seeds it with one CheckedBox 80 wide.
 */
using TordaVex.FormItems;
using System.Collections.Generic;
using System.Windows.Controls;

namespace FormItems.Models
{
    public class VirtualForm
    {
        public List<UserControl> Items = new List<UserControl>();

        public VirtualForm()
        {
            Items.Add(new CheckedBox { Width = 80 }); 
        }
    }
}
