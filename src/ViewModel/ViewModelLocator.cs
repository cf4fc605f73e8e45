using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

using CommonServiceLocator;

namespace SymeRex.ViewModel
{

    /// <summary>
    /// This class contains static references to the design-time view model
    /// and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        private static ViewModelLocator _instance;


        public static ViewModelLocator Instance
        {
            get { return _instance ?? (_instance = new ViewModelLocator()); }
        }

        /// <summary>
        /// Runs once before any member is first accessed, so the design view model is registered
        /// before Main resolves it.
        /// </summary>
        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<DesignMainViewModel>();
        }

        /// <summary>
        /// Bindings typed to MainViewModel receive the design-time subclass instead.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DesignMainViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
