using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace PELRARA.CircularProgressBar
{
    // Data behind a dashboard tile's circular progress bar: set Value, then StartCommand runs the
    // bar up from 0 to Value (about one second).
    public class MainViewModel : INotifyPropertyChanged
    {
        private int value;
        private DispatcherTimer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public ICommand StartCommand { get; }

        public MainViewModel()
        {
            StartCommand = new StartProgressCommand(this);
        }

        private bool IsRunning
        {
            get { return timer != null; }
        }

        private void Start()
        {
            int target = Value;
            if (target <= 0)
                return;
            int step = Math.Max(1, target / 25);
            Value = 0;
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
            timer.Tick += (s, e) =>
            {
                int next = Math.Min(target, Value + step);
                Value = next;
                if (next >= target)
                {
                    timer.Stop();
                    timer = null;
                    CommandManager.InvalidateRequerySuggested();
                }
            };
            timer.Start();
        }

        private sealed class StartProgressCommand : ICommand
        {
            private readonly MainViewModel model;

            public StartProgressCommand(MainViewModel model)
            {
                this.model = model;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return !model.IsRunning;
            }

            public void Execute(object parameter)
            {
                if (CanExecute(parameter))
                    model.Start();
            }
        }
    }
}
