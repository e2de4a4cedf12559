using System.Windows;

namespace DrataZa
{
    public partial class App : Application
    {
    }
}
