/*
 * Backs a dialog that holds a frequency, a factor and a choice among three frequency presets. The
 * FrequencyValue setter also raises notifications for IsThreeMHZ, IsFiveMHZ and IsCustomMHZ, so
 * bindings that show the preset choice refresh together. ChangeUnit resolves the frequency from
 * the preset and shows the values in a modal message.
 */
namespace SymeRex.ViewModel
{
  using GalaSoft.MvvmLight;
  using GalaSoft.MvvmLight.Command;
  using MPModel.Tools.Wpf;

  internal class UnitToEtuDialogViewModel : ViewModelBase
  {
    private const string UNITCHANGELABEL = "Please enter frenquency and/or Fi,Di factors to be used at the\nbeginning of the log for a correct Etu viewing.";

    #region UnitFields
    private float _frequency;
    private int _fdFactors;
    private FREQUENCYVALUE _frequencyValue;
    #endregion UnitFields

    #region UnitCommands
        public RelayCommand ChangeUnitCommand
        {
            get;
            protected set;
        }
    #endregion UnitCommands

    #region UnitConstructors
    public UnitToEtuDialogViewModel()
    {
      // The defaults are Frequency 5, FDFactors 372 and the THREEMHZ preset.
      this.ChangeUnitCommand = new RelayCommand(ChangeUnit);
      this.Frequency = 5;
      this.FDFactors = 372;
      this.FrequencyValue = FREQUENCYVALUE.THREEMHZ;
    }
    #endregion UnitConstructors

    #region UnitProperties
    public string UnitChangeLabel
    {
      get
      {
        return UNITCHANGELABEL;
      }
    }
    public float Frequency
    {
      get
      {
        return this._frequency;
      }
      set
      {
        this._frequency = value;
        RaisePropertyChanged("Frequency");
      }
    }

    public int FDFactors
    {
      get
      {
        return this._fdFactors;
      }
      set
      {
        this._fdFactors = value;
        RaisePropertyChanged("FDFactors");
      }
    }

    public FREQUENCYVALUE FrequencyValue
    {
      get
      {
        return this._frequencyValue;
      }

      set
      {
        this._frequencyValue = value;
                // The three flags are computed from FrequencyValue, so they must be announced
                // whenever it changes.
                RaisePropertyChanged("FrequencyValue");
                RaisePropertyChanged("IsThreeMHZ");
                RaisePropertyChanged("IsFiveMHZ");
                RaisePropertyChanged("IsCustomMHZ");
      }
    }

    public bool IsThreeMHZ
    {
      get
      {
        return FrequencyValue == FREQUENCYVALUE.THREEMHZ;
      }
    }

    public bool IsFiveMHZ
    {
      get
      {
        return FrequencyValue == FREQUENCYVALUE.FIVEMHZ;
      }
    }

    public bool IsCustomMHZ
    {
      get
      {
        return FrequencyValue == FREQUENCYVALUE.CUSTOM;
      }
    }

    #endregion UnitProperties

    #region UnitMethods
    private void ChangeUnit()
    {
      // The THREEMHZ preset sets 3.57, so with the defaults the message ends in "3.57,372".
      // FIVEMHZ sets 5, and CUSTOM keeps whatever Frequency already holds.
      Frequency = IsThreeMHZ ? 3.57f : IsFiveMHZ ? 5 : Frequency;
      MessageBoxTools.ShowModal("change unit with params : " + Frequency + "," + FDFactors);
    }
    #endregion UnitMethods

    public enum FREQUENCYVALUE
    {
      THREEMHZ,
      FIVEMHZ,
      CUSTOM,
    }
  }
}
