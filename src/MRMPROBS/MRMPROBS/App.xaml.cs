using System.Windows;

namespace AppHost
{
    public partial class App : Application
    {
    }
}
