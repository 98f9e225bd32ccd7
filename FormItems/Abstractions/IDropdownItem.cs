/*
 * Contract for items that offer a list of options with one selected option; FormRenderer fills
 * both.
 */
using TordaVex.Models;
using System.Collections.ObjectModel;

namespace FormItems.Abstractions
{
    public interface IDropdownItem
    {
        ObservableCollection<DropdownOption> ItemsSource { get; set; }
        DropdownOption SelectedOption { get; set; }
    }
}
