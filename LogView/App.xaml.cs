using System.Windows;

namespace LogView
{
    public partial class App : Application
    {
    }
}
