/*
 * Tab-order data for one item; only Index raises a change notification, so changes to the name or
 * coordinates do not refresh bindings.
 */
using System;

namespace TordaVex.Models
{
    public class TabIndexInfo : ObservableObject
    {
        private int index;
        public string ItemName { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Index
        {
            get => index;
            set
            {
                index = value;
                NotifyPropertyChanged(nameof(Index));
            }
        }
    }
}
