/*
 * Frame-error statistics: total and invalid frame counts, plus a list of error types. Each error
 * type holds its EventError entries and a copy of the total frame count.
 */
using System.Collections.Generic;

namespace SymeRex.Model.Statistiques
{
    public class ErrorsRepository
    {
        public ErrorsRepository()
        {
            Errors = new List<ErrorType>();
        }

        private int _totalFrames;
        public int TotalFrames
        {
            get
            {
                return _totalFrames;
            }
            // A changed total is pushed into the TotalNr of every error type already in Errors.
            // Types added afterwards keep their own TotalNr until the total changes again.
            set
            {
                if (_totalFrames == value)
                {
                    return;
                }
                _totalFrames = value;
                foreach (var error in Errors)
                {
                    error.TotalNr = _totalFrames;
                }
            }
        }

        public int InvalidFrames { get; set; }

        public List<ErrorType> Errors { get; private set; }
    }



    public class ErrorType
    {
        public ErrorType(string key)
        {
            Key = key;
            ErrorsNr = new List<EventError>();
        }

        public string Key { get; set; }

        public List<EventError> ErrorsNr { get; private set; }

        public int TotalNr { get; set; }
    }
}
