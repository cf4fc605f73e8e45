/*
 * Initializes the MVVM Light dispatcher helper once, before the application type is first used.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace SymeRex
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
        static App()
        {
            DispatcherHelper.Initialize();
        }
    }
}
