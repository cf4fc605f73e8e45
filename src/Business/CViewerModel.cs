/*
 * Holds a viewer's settings: the public properties without XmlIgnore are the ones XmlSerializer
 * writes, while the XmlIgnore ones live only at runtime. The temporary log path setters delete the
 * file the previous path named before storing the new one, so each replacement cleans up after
 * itself. ConfigSaved raises ConfigSavedChanged only when its value really changes.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Ioc;
using MPModel.Tools;
using Alphaleonis.Win32.Filesystem;
#endregion


namespace SymeRex.Business {
  public class CViewerModel {
    #region Private Fields
    private readonly HistoricalList<string> _recentConfigFiles;
    private bool _configSaved;
    private string _tempMplogPath;
    private string _tempSuperimposedMplogPath;
    #endregion


    #region Dependency Injection Constructors
    [PreferredConstructor]
    public CViewerModel()
    {
      _recentConfigFiles = new HistoricalList<string>();
      AssemblyDecodersName = new List<string>();
    }

    /// <summary>
    /// this() runs first, so AssemblyDecodersName still gets an empty list; its freshly built
    /// recent list is then replaced by recentFiles, and a null argument makes RecentConfigFiles
    /// return null.
    /// </summary>
    public CViewerModel(HistoricalList<string> recentFiles) : this()

    {
      _recentConfigFiles = recentFiles;
    }
    #endregion
    #region Serialized Public Properties

    public List<string> AssemblyDecodersName { get; set; }

    public string MplogPath { get; set; }

    public string SuperimposedMplogPath { get; set; }

    public string TemporaryMplogPath {
      get {
        return _tempMplogPath;
      }
      // Assigning the same path again deletes that file while keeping the path; a failed delete is
      // ignored so the new value is still stored.
      set {
        if (!string.IsNullOrEmpty(_tempMplogPath)) {
          try {
            File.Delete(_tempMplogPath);
          }
          catch {
            
          }
        }
        _tempMplogPath = value;
      }
    }

    public string TemporarySuperimposedMplogPath {
      get {
        return _tempSuperimposedMplogPath;
      }
      set {
        // Same rule as TemporaryMplogPath: the old file is deleted before the new path is kept.
        if (!string.IsNullOrEmpty(_tempSuperimposedMplogPath)) {
          try {
            File.Delete(_tempSuperimposedMplogPath);
          }
          catch {
            
          }
        }
        _tempSuperimposedMplogPath = value;
      }
    }
    public bool IsContact { get; set; }
    #endregion

    #region Public Properties
    [XmlIgnore]
    public bool ConfigSaved {
      get {
        return _configSaved;
      }
      set {
        // Assigning the current value again raises no event.
        if (_configSaved != value)
        {
          _configSaved = value;
          OnConfigSavedChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// The getter has no setter, so callers can change the list's contents but not swap the
    /// instance.
    /// </summary>
    [XmlIgnore]
    public HistoricalList<string> RecentConfigFiles {
      get {
        return _recentConfigFiles;
      }
    }

    [XmlIgnore]
    public bool IsSuperimposed { get; set; }
    #endregion

    #region Events
    public event EventHandler ConfigFilenameChanged;
    protected virtual void OnConfigFilenameChanged(EventArgs e) {
      // Copying to a local keeps the null check valid if the last subscriber leaves before the
      // call.
      EventHandler handler = ConfigFilenameChanged;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler ConfigSavedChanged;
    protected virtual void OnConfigSavedChanged(EventArgs e)
    {
      EventHandler handler = ConfigSavedChanged;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler EventConfigChanged;
    protected virtual void OnConfigChanged(EventArgs e)
    {
      EventHandler handler = EventConfigChanged;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler ViewerListChanged;
    protected virtual void OnViewerListChanged(EventArgs e)
    {
      EventHandler handler = ViewerListChanged;
      if (handler != null)
        handler(this, e);
    }
    #endregion 
  }
}
