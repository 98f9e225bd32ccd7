/*
 * Contract for check-box items: check state, whether checking is allowed, and change notification.
 */
using FormItems.Models;
using System;

namespace FormItems.Abstractions
{
    public interface ICheckBox
    {
        bool IsCheckingEnabled { get; set; }
        bool IsChecked { get; set; }
        event EventHandler<CheckChangedEventArgs> CheckChanged;
    }
}
