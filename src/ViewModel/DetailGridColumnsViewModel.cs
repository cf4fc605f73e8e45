/*
 * Wraps a DetailGridColumnsModel and exposes each of its DetailColumn entries as a bindable
 * property. Each property reads from the model, writes back to it, and raises PropertyChanged
 * under its own name. The view model keeps no column state of its own, so whichever model it
 * currently holds answers every getter. GetDetailColumn turns a caption string into one of these
 * properties, so code that only has the caption can still reach the matching column. StartDate is
 * the one setter that also moves the model's visibility handler from the old column to the new
 * one.
 */
using GalaSoft.MvvmLight;
using SymeRex.Model;

namespace SymeRex.ViewModel
{
    public class DetailGridColumnsViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// The only backing store for every column property, so swapping it through Model changes
        /// what every getter returns at once.
        /// </summary>
        private DetailGridColumnsModel _model;
        #endregion

        #region Constructors

        public DetailGridColumnsViewModel()
        {
            // Starts from a fresh model, so the column properties have something to read as soon
            // as the view model is built.
            _model = new DetailGridColumnsModel();
        }

        public DetailGridColumnsViewModel(DetailGridColumnsModel model)
        {
            // The caller's model is stored as given and must not be null, because every column
            // getter and setter dereferences it.
            _model = model;
        }

        #endregion

        #region Methods

        public DetailGridColumnsModel Model
        {
            get { return _model; }
            // Replacing the model raises no change notification, so bound views keep showing the
            // old columns until each property is raised again.
            set { _model = value; }
        }

        public DetailColumn StartDate
        {
            get { return _model.StartDate; }
            set
            {
                // The handler comes off the outgoing column first so that column no longer reaches
                // the model once it is replaced. Then the new column is stored, the change is
                // announced, and the handler goes onto the new column. A null value is stored and
                // announced, and then the re-subscribe on the next-but-one line throws.
                _model.StartDate.VisibilityChanged -= _model.Column_VisibilityChanged;
                _model.StartDate = value;
                RaisePropertyChanged("StartDate");
                _model.StartDate.VisibilityChanged += _model.Column_VisibilityChanged;
            }
        }

        public DetailColumn Title
        {
            get { return _model.Title; }
            set
            {
                // Unlike StartDate, this and the remaining setters only assign and notify, and no
                // visibility handler moves between columns.
                _model.Title = value;
                RaisePropertyChanged("Title");
            }
        }

        public DetailColumn Sender
        {
            get { return _model.Sender; }
            set
            {
                _model.Sender = value;
                RaisePropertyChanged("Sender");
            }
        }

        public DetailColumn Protocol
        {
            get { return _model.Protocol; }
            set
            {
                _model.Protocol = value;
                RaisePropertyChanged("Protocol");
            }
        }

        public DetailColumn BytesCount
        {
            get { return _model.BytesCount; }
            set
            {
                _model.BytesCount = value;
                RaisePropertyChanged("BytesCount");
            }
        }

        public DetailColumn EndDate
        {
            get { return _model.EndDate; }
            set
            {
                _model.EndDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public DetailColumn Error
        {
            get { return _model.Error; }
            set
            {
                _model.Error = value;
                RaisePropertyChanged("Error");
            }
        }

        public DetailColumn Duration
        {
            get { return _model.Duration; }
            set
            {
                _model.Duration = value;
                RaisePropertyChanged("Duration");
            }
        }

        public DetailColumn RawByte
        {
            get { return _model.RawByte; }
            set
            {
                _model.RawByte = value;
                RaisePropertyChanged("RawByte");
            }
        }

        public DetailColumn Fdt
        {
            get { return _model.Fdt; }
            set
            {
                _model.Fdt = value;
                RaisePropertyChanged("Fdt");
            }
        }


        public DetailColumn BitRate
        {
            get { return _model.BitRate; }
            set
            {
                _model.BitRate = value;
                RaisePropertyChanged("BitRate");
            }
        }

        public DetailColumn Egt
        {
            get { return _model.Egt; }
            set
            {
                _model.Egt = value;
                RaisePropertyChanged("Egt");
            }
        }

        public DetailColumn SofHigh
        {
            get { return _model.SofHigh; }
            set
            {
                _model.SofHigh = value;
                RaisePropertyChanged("SofHigh");
            }
        }

        public DetailColumn SofLow
        {
            get { return _model.SofLow; }
            set
            {
                _model.SofLow = value;
                RaisePropertyChanged("SofLow");
            }
        }

        public DetailColumn TR0
        {
            get { return _model.TR0; }
            set
            {
                _model.TR0 = value;
                RaisePropertyChanged("TR0");
            }
        }

        public DetailColumn TR1
        {
            get { return _model.TR1; }
            set
            {
                _model.TR1 = value;
                RaisePropertyChanged("TR1");
            }
        }

        public DetailColumn TFSOFF
        {
            get { return _model.TFSOFF; }
            set
            {
                _model.TFSOFF = value;
                RaisePropertyChanged("TFSOFF");
            }
        }

        public DetailColumn Eof
        {
            get { return _model.Eof; }
            set
            {
                _model.Eof = value;
                RaisePropertyChanged("Eof");
            }
        }


        /// <summary>
        /// Matching is exact and case-sensitive on display captions, which often differ from the
        /// property names. For example, "Raw Bytes" returns RawByte, "Bytes Count" returns
        /// BytesCount and "tFSOFF" returns TFSOFF, while "raw bytes" or "Raw Bytes " falls through
        /// to the default branch.
        /// </summary>
        public DetailColumn GetDetailColumn(string name)
        {
            switch (name)
            {
                case "Start Date":
                    return StartDate;
                case "Title":
                    return Title;
                case "Sender":
                    return Sender;
                case "Protocol":
                    return Protocol;
                case "Bytes Count":
                    return BytesCount;
                case "End Date":
                    return EndDate;
                case "Duration":
                    return Duration;
                case "Error":
                    return Error;
                case "Raw Bytes":
                    return RawByte;
                case "FDT":
                    return Fdt;
                case "Bit Rate":
                    return BitRate;
                case "EGT":
                    return Egt;
                case "SOF Low":
                    return SofLow;
                case "SOF High":
                    return SofHigh;
                case "TR0":
                    return TR0;
                case "TR1":
                    return TR1;
                case "EOF":
                    return Eof;
                case "tFSOFF":
                    return TFSOFF;
                // Any caption not listed yields null, so callers must check the result before
                // using it.
                default:
                    return null;
            }
        }

        #endregion
    }
}
