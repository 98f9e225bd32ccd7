using System.Windows;

namespace TordaVex
{
    public partial class App : Application
    {
    }
}
