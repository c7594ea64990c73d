using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelraNia.Mvvm;
using System.Threading.Tasks;
using SelraNia.USB.Operations;
using System.Windows;
using SelraNia.Models;

namespace SelraNia.Views
{
    public partial class OperationProgressView : Window, INotifyPropertyChanged
    {
        public OperationProgressView(OperationBase operation)
        {
            // Captures the context of the creating thread, so the window must be built on the UI
            // thread for later posts to run there.
            _syncContext = SynchronizationContext.Current;
            _performCommand = new RelayCommand(PerformOperation);
            _cancelCommand = new RelayCommand(CancelOperation);
            _closeCommand = new RelayCommand(OperationAttemptCompleted);

            Title = _title;
            _operation = operation;

            InitializeComponent();
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// The text follows the percentage only while IsPerforming is true; otherwise only the
        /// number changes. Example: 12.34 shows as "12.3%", using the current culture's decimal
        /// separator.
        /// </summary>
        public float Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;

                // Set ProgressText; only set when IsPerforming
                if (IsPerforming)
                {
                    ProgressText = String.Format("{0:F1}%", _progress);
                }

                OnPropertyChanged();
            }
        }

        public String ProgressText
        {
            get { return _progressText; }
            set { _progressText = value; OnPropertyChanged(); }
        }

        public Boolean IsPerforming
        {
            get { return _isPerforming; }
            set { _isPerforming = value; OnPropertyChanged(); }
        }
        #endregion

        /// <summary>
        /// Initial text for "Ready to perform operation", "Click start to begin" and when cancelled
        /// </summary>
        public String StartText
        {
            get { return _startText; }
            // Assigning StartText also replaces the progress text shown.
            set { _startText = value; OnPropertyChanged(); ProgressText = _startText; }
        }

        /// <summary>
        /// Text to be set when operation is successful
        /// </summary>
        public String SuccessText
        {
            get { return _successText; }
            set { _successText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Text to be set when operation fails
        /// </summary>
        public String FailText
        {
            get { return _failText; }
            set { _failText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Label for the perform button
        /// </summary>
        public String ButtonLabel
        {
            get { return _buttonLabel; }
            set { _buttonLabel = value; OnPropertyChanged(); }
        }

        public RelayCommand PerformCommand
        {
            get { return _performCommand; }
        }

        public RelayCommand CancelCommand
        {
            get { return _cancelCommand; }
        }

        public RelayCommand CloseCommand
        {
            get { return _closeCommand; }
        }

        /// <summary>
        /// Started by PerformCommand on the UI thread, so the progress reporter posts to the UI
        /// thread in order, and the catch sees whatever PerformAsync throws.
        /// </summary>
        private async void PerformOperation()
        {
            try
            {
                await PerformAsync();
            }
            catch (Exception)
            {
                
            }
        }

        private async Task PerformAsync()
        {
            // Each reported percentage goes through the Progress setter, which also updates the
            // text.
            IProgress<float> progressObj = new Progress<float>((percent) => {
                Progress = percent;
            });

            // Set IsPerforming on UI Thread
            _syncContext.Post(new SendOrPostCallback(o =>
            {
                IsPerforming = true;
            }), null);

            // Do the work of the operation
            _cts = new CancellationTokenSource();
            await WorkspaceManager.Instance.SubmitOperation(_operation, progressObj, _cts.Token);

            // Set IsPerforming and Status on UI Thread
            _syncContext.Post(new SendOrPostCallback(o =>
            {
                IsPerforming = false;

                if (_operation.Status == USB.Transaction.CommunicationStatus.Completed)
                {
                    ProgressText = SuccessText;
                }
                else
                {
                    Progress = 0;
                    ProgressText = FailText;
                }
            }), null);
        }

        public void CancelOperation()
        {
            // Signals the token passed to SubmitOperation. Each run makes a fresh source, so a
            // cancelled run does not cancel the next one.
            _cts.Cancel();
        }

        public void OperationAttemptCompleted()
        {
            // ShowDialog returns true whatever the operation's status was.
            DialogResult = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing during a run is refused and turned into a cancel request; the window must be
            // closed again once the run ends.
            if (IsPerforming)
            {
                e.Cancel = true;
                CancelOperation();
            }
            else
            {
                base.OnClosing(e);
            }
        }



        private readonly SynchronizationContext _syncContext;
        private readonly RelayCommand _performCommand;
        private readonly RelayCommand _cancelCommand;
        private readonly RelayCommand _closeCommand;

        private bool _isPerforming;
        private float _progress;
        /// <summary>
        /// Shown until StartText is assigned, which replaces it.
        /// </summary>
        private String _progressText = "Ready to perform operation...";
        private String _title = "Perform Operation";

        private String _startText = "Click Start to begin the operation.";
        private String _successText = "The operation completed successfully.";
        private String _failText = "The operation failed.";
        private String _buttonLabel = "Perform";
        CancellationTokenSource _cts = new CancellationTokenSource();

        OperationBase _operation;
    }
}
