/*
 * Produces the labelled ticks of a time axis for the current viewport. Each ViewportChangedEvent
 * or ChangeUnit call runs Update, which may pick a display unit from the visible span. Update then
 * rebuilds the tick list under a lock and notifies the Steps, StartString and EndString bindings.
 * Ticks are spaced about one fifteenth of the span apart, starting at the viewport start and
 * ending with a tick at the viewport end.
 */
namespace SymeRex.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using GalaSoft.MvvmLight;
    using Utils;

    public class ScaleViewModel : ViewModelBase
    {
        private const int STEP_COUNT = 15;
        private const int STEP_SIZE = 100;

        private readonly ViewportData _data;

        private IList<ScaleStep> _steps;
        private TimeUnit _unit;

        /// <summary>
        /// Created lazily by StepsLock. It guards both the replacement of _steps and its filling,
        /// so the Steps getter never returns a partly built list.
        /// </summary>
        private object _stepsLock;

        public class ScaleStep
        {
            public ScaleStep(double value, double position, double leftMargin, TimeUnit unit)
            {
                Label = TimeFormatter.NanoToString(value, unit);
                LeftPosition = position;
                // Only the left margin is set; negative values shift the label left of its tick
                // position.
                LocalMargin = new Thickness(leftMargin, 0, 0, 0);
            }

            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "It is called using WPF binding")]
            public string Label { get; private set; }
            
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "It is called using WPF binding")]
            public double LeftPosition { get; private set; }
            public Thickness LocalMargin { get; private set; }
        }

        public ScaleViewModel(ViewportData viewportData)
        {
            _data = viewportData;
            if(viewportData != null)
            {
                viewportData.ViewportChangedEvent += ViewportDataOnViewportChangedEvent;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used for data binding")]
        public string StartString
        {
            get { return TimeFormatter.NanoToString(GetStart(), _unit); } 
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used for data binding")]
        public string EndString
        {
            get { return TimeFormatter.NanoToString(GetEnd(), _unit); }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used for data binding")]
        public IList<ScaleStep> Steps
        {
            get
            {
                lock (StepsLock)
                {
                    return _steps;
                }
            }
        }

        public void ChangeUnit(TimeUnit timeUnit)
        {
            _unit = timeUnit;
            Update(true);
        }

        private void ViewportDataOnViewportChangedEvent(object sender, EventArgs eventArgs)
        {
            Update(true);
        }

        private double GetStart()
        {
            // ETU uses the viewport's ETU-based bounds; every other unit, CLK included, uses Start
            // and End.
            return _unit == TimeUnit.ETU ? _data.StartInEtu : _data.Start;
        }

        private double GetEnd()
        {
            return _unit == TimeUnit.ETU ? _data.EndInEtu : _data.End;
        }

        private void ComputeSteps()
        {
            lock (StepsLock)
            {
                _steps = new List<ScaleStep>();
                // With no data, or with start at double.MaxValue or end at double.MinValue, the
                // freshly created list stays empty.
                if(_data==null || GetStart().Equals(double.MaxValue) || GetEnd().Equals(double.MinValue))
                {
                    return;
                }

                var beginning = GetStart();
                var stepCount = StepCount();
                // stepCount is a double, so the loop runs ceiling(stepCount) times. For a span of
                // 3000 the step is 200 and stepCount is 15, so ticks sit at 0, 200 through 2800
                // from the start, then the end tick at 3000 is added.
                for (int i = 0; i < stepCount; i++)
                {
                    _steps.Add(BuildStep(beginning));
                    beginning += Step();
                }
                _steps.Add(BuildStep(GetEnd()));
            }
        }

        protected object StepsLock { get { return _stepsLock ?? (_stepsLock = new object()); } }

        private ScaleStep BuildStep(double value)
        {
            double leftMargin = -20;
            // When start and end coincide both checks match and -50 wins, because the end check
            // runs last.
            if(value.Equals(GetStart()))
            {
                leftMargin = 0;
            }
            if(value.Equals(GetEnd()))
            {
                leftMargin = -50;
            }
            // Positions are measured from the viewport start, in the current unit.
            return new ScaleStep(value, ViewportData.ToViewportRelativeWidth(value - GetStart(), _unit), leftMargin, _unit);
        }

        private void Update(bool shouldUpdate)
        {
            if(!shouldUpdate)
            {
                return;
            }

            // CLK and ETU are kept as chosen. Any other unit is replaced on every update by the
            // unit GetUnit picks for the current span, once there is viewport data to measure it.
            if(_data != null && _unit != TimeUnit.CLK && _unit != TimeUnit.ETU)
            {
                _unit = TimeFormatter.GetUnit(GetEnd() - GetStart());                
            }
            ComputeSteps();
            RaisePropertyChanged("Steps");
            RaisePropertyChanged("StartString");
            RaisePropertyChanged("EndString");
        }


        private double StepCount()
        {
            return (GetEnd() - GetStart())/Step();
        }

        /// <summary>
        /// Above 1500 the formula reduces to span / 15. A span of 10 gives max(10 / 15, 1) = 1, so
        /// StepCount is 10 and ticks fall on every unit. A span of 0 gives step 1 and StepCount 0,
        /// leaving only the end tick.
        /// </summary>
        private double Step()
        {
            var timeSpan = GetEnd() - GetStart();

            if(timeSpan > STEP_SIZE * STEP_COUNT)
            {
                return (timeSpan / (STEP_COUNT * STEP_SIZE))*STEP_SIZE;
            }
            return Math.Max(timeSpan / STEP_COUNT, 1);
        }
    }
}
