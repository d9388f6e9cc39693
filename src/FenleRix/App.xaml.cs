using System.Windows;

namespace FenleRix
{
    public partial class App : Application
    {
    }
}
