/*
 * Wires one viewer plug-in into the shared SimpleIoc container and exposes the resolved view model
 * and controller to bindings. Init must run before Main or Controller is read, because until then
 * the container has no ViewerViewModel or WpfViewerController registered.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

using CommonServiceLocator;

using SymeRex.Business;
using SymeRex.Controller;

using WPFControls;


namespace SymeRex.ViewModel
{
    internal class ViewerViewModelLocator
    {
        private static ViewerViewModelLocator _instance;

        public static ViewerViewModelLocator Instance
        {
            get { return _instance ?? (_instance = new ViewerViewModelLocator()); }
        }

        /// <summary>
        /// The factories capture this plugin, so every later resolution of the plug-in or its model
        /// returns the objects passed here.
        /// </summary>
        public void Init(CViewerPluginBase plugin)
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // The plug-in's own model, so what the controller sets is what the plug-in reads.
            SimpleIoc.Default.Register(() => plugin.Model);

            // MainViewModel's only constructor wants a message box provider.
            SimpleIoc.Default.Register<IMessageBoxProvider, ClassicMessageBoxProvider>();
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<ViewerViewModel>();

            SimpleIoc.Default.Register(() => plugin);
            // Resolves through the container, so the viewer interface is the same default
            // ViewerViewModel instance that Main returns.
            SimpleIoc.Default.Register<IViewerInterface>(() => ServiceLocator.Current.GetInstance<ViewerViewModel>());

            SimpleIoc.Default.Register<WpfViewerController>();
        }

        #region ViewModelInstance

        public ViewerViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ViewerViewModel>();
            }
        }

        public WpfViewerController Controller
        {
            get
            {
                // The container builds the controller on first request from the registrations
                // above.
                return ServiceLocator.Current.GetInstance<WpfViewerController>();
            }
        }

        #endregion

        public void CleanUp()
        {
        }
    }
}
