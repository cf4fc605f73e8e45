// Stand-in for MPModel.Interfaces.Plugins.IWpfPlugin of the host's MPModel library: what the host
// calls on a WPF plug-in it loads (src/ViewerPlugin.cs exports one), as the viewer implements it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;

namespace MPModel.Interfaces.Plugins
{
    public interface IWpfPlugin
    {
        #region Description and state

        string Name { get; }

        PluginState PluginState { get; }

        IFileSettings FileSettings { get; }

        bool IsVisible { get; }

        bool IsActive { get; set; }

        bool CanOpen { get; }

        bool CanNew { get; }

        bool CanSave { get; }

        bool CanPrint { get; }

        bool CanReloadPanels { get; }

        bool ProjectSettingsSaved { get; }

        #endregion

        #region View and layout

        FrameworkElement UserInterface { get; }

        object GetPluginView();

        void ActivatePlugin();

        void ReinitDockPanels();

        void ReloadPanels();

        void SaveLayout();

        void LoadLayout();

        void ResetLayout();

        #endregion

        #region Files and projects

        void CreateFile();

        void Print();

        bool LoadPluginFile(string filename);

        bool LoadPluginFile(string filename, bool byContactContinuousFlow);

        bool LoadExternPluginFile(string filename);

        bool SaveAsPluginFile(string filename);

        bool LoadProject(XmlReader reader, IProjectSettings settings);

        bool SaveProject(XmlWriter writer, string projectFilename);

        List<KeyValuePair<string, string>> ExportProject(XmlReader reader, string newProjectPath);

        bool CloseProject();

        bool AskForCanClose();

        void OnExit();

        #endregion

        #region Host callbacks

        void OtherPluginCallback(object sender, PluginEventArgs args);

        void StateSpyChanged(PluginEventArgs e);

        void ConnectionChangedCallback(object sender, CouplerEventArgs args);

        object MPManagerServerModeCallback(object sender, PluginEventArgs args);

        #endregion

        #region Events

        event EventHandler<PluginEventArgs> PluginStateChanged;

        event EventHandler<PluginEventArgs> PluginStateSpyChanged;

        event EventHandler<EnablePluginEventArgs> PluginEnableChanged;

        event EventHandler<ProgressBarEventArgs> ProgressBarStateChange;

        #endregion
    }
}
