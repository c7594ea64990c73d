/*
 * Reads the device's run/idle state when the window loads and lets the user write a new one. The
 * load handler runs the read through Task.Run and posts the result into CurrentState and the
 * status text. PerformCommand copies RequestedState into a set operation, prepares it and
 * generates its transactions. It then submits the operation to WorkspaceManager with progress
 * reporting and, on success, takes the resulting state from that operation. Both paths share one
 * cancellation field, which CancelCommand and a close during an attempt signal. Property setters
 * here raise PropertyChanged on every assignment, even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using System.Threading;
using SelraNia.Mvvm;
using SelraNia.Models;
using SelraNia.Resources;
using SelraNia.USB;
using SelraNia.USB.Operations;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for SetRunIdleStateView.xaml
    /// </summary>
    public partial class SetRunIdleStateView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Captured in the constructor; both the load-time read and PerformAsync post every UI
        /// change through it.
        /// </summary>
        readonly SynchronizationContext _syncContext;

        #region Private Fields

        /// <summary>
        /// Stays NotDetected until a read or a set succeeds.
        /// </summary>
        byte _currentState = Constants.RunIdle_NotDetected;
        /// <summary>
        /// Value written on the next Set State; it defaults to Run.
        /// </summary>
        byte _requestedState = Constants.RunIdle_Run;

        /// <summary>
        /// Shown while the load-time read is in flight.
        /// </summary>
        string _progressText = "Reading current BridgeWay run/idle state...";
        float _progress = 0.0f;

        string _title = "Set BridgeWay Run/Idle State";
        string _startText = "Click Set State to set the BridgeWay's run/idle state.";
        string _successText = "The BridgeWay run/idle state was successfully set.";
        string _failText = "Unable to read the current run/idle state. Click Set State to set the run/idle state.";
        string _buttonLabel = "Set State";

        /// <summary>
        /// Both operations are created once per window and reused, so each attempt prepares them
        /// again before submitting.
        /// </summary>
        OpGetRunIdleState _getRunIdleStateOp = new OpGetRunIdleState();
        OpSetRunIdleState _setRunIdleStateOp = new OpSetRunIdleState();

        private readonly RelayCommand _performCommand;
        private readonly RelayCommand _cancelCommand;
        private readonly RelayCommand _closeCommand;

        /// <summary>
        /// Replaced by each read and each Set State attempt, and disposed when that attempt's using
        /// block ends.
        /// </summary>
        CancellationTokenSource _cts;

        bool _isPerforming = false;

        #endregion

        #region Constructor

        public SetRunIdleStateView()
        {
            _syncContext = SynchronizationContext.Current;
            _performCommand = new RelayCommand(PerformOperation);
            _cancelCommand = new RelayCommand(CancelOperation);
            _closeCommand = new RelayCommand(OperationAttemptCompleted);

            base.Title = _title;

            InitializeComponent();
        }
        #endregion

        #region Public Properties
        public byte CurrentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                // There is no equality check here: every assignment raises PropertyChanged.
                _currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }

        public byte RequestedState
        {
            get
            {
                return _requestedState;
            }
            set
            {
                _requestedState = value;
                OnPropertyChanged("RequestedState");
            }
        }

        public float Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                this._progress = value;
                if (IsPerforming)
                {
                    // Same formatting as the other views: 42.37 shows as "42.4%", and only while
                    // IsPerforming is true.
                    ProgressText = String.Format("{0:F1}%", _progress);
                }

                // Raised after ProgressText, so listeners see the new text before the new value.
                OnPropertyChanged("Progress");
            }
        }
        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }
        public bool IsPerforming
        {
            get
            {
                return _isPerforming;
            }
            set
            {
                _isPerforming = value;
                OnPropertyChanged("IsPerforming");
            }
        }
        public string StartText
        {
            get
            {
                return _startText;
            }
            set
            {
                _startText = value;
                OnPropertyChanged("StartText");
                // Setting the start text also replaces the status line.
                ProgressText = _startText;
            }
        }
        public string SuccessText
        {
            get
            {
                return _successText;
            }
            set
            {
                _successText = value;
                OnPropertyChanged("SuccessText");
            }
        }
        public string FailText
        {
            get
            {
                return _failText;
            }
            set
            {
                _failText = value;
                OnPropertyChanged("FailText");
            }
        }
        public string ButtonLabel
        {
            get
            {
                return _buttonLabel;
            }
            set
            {
                _buttonLabel = value;
                OnPropertyChanged("ButtonLabel");
            }
        }

        public RelayCommand PerformCommand
        {
            get
            {
                return _performCommand;
            }
        }
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
        }
        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
        }
        #endregion

        #region Private Properties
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
            catch (Exception ex)
            {
            }
        }
        private async Task PerformAsync()
        {
            using (_cts = new CancellationTokenSource()){
                IProgress<float> progressHandler = new Progress<float>(percent => { Progress = percent; });
                _syncContext.Post(o =>
                {
                    // Marks the attempt as running, so a close during it turns into a cancel
                    // request.
                    IsPerforming = true;
                }, null);

                // The byte is copied in on each attempt, so changing RequestedState after this
                // point does not alter the running attempt.
                _setRunIdleStateOp.RequestedRunIdleState = RequestedState;

                // A false from either preparation step ends the attempt before anything is
                // submitted, with its own status message and a progress reset.
                if (_setRunIdleStateOp.PrepareCommands() == false)
                {
                    _syncContext.Post(o =>
                    {
                        IsPerforming = false;
                        Progress = 0;
                        ProgressText = "Failed to prepare commands for set run/idle state operation.";
                    }, null);
                    return;
                }

                if (_setRunIdleStateOp.GenerateTransactions(0) == false)
                {
                    _syncContext.Post(o =>
                    {
                        IsPerforming = false;
                        Progress = 0;
                        ProgressText = "Failed to generate transactions for set run/idle state operation.";
                    }, null);
                    return;
                }

                using (var theTask = WorkspaceManager.Instance.SubmitOperation(_setRunIdleStateOp, progressHandler, _cts.Token))
                {
                    await theTask;
                }

                // Posted so that the state and text updates run on the UI thread.
                _syncContext.Post(o =>
                {
                    IsPerforming = false;

                    if (_setRunIdleStateOp.Status == Transaction.CommunicationStatus.Completed)
                    {
                        // On success, the displayed state comes from the operation's RunIdleState,
                        // not from RequestedState.
                        CurrentState = _setRunIdleStateOp.RunIdleState;
                        ProgressText = SuccessText;
                    }
                    else
                    {
                        Progress = 0;
                        // A fixed message is used here because FailText describes a failed read,
                        // not a failed set.
                        ProgressText = "Unable to set the BridgeWay run/idle state.";
                    }
                }, null);
            }
        }
        
        /// <summary>
        /// Runs the initial read through Task.Run, so the read starts on a pool thread rather than
        /// the UI thread.
        /// </summary>
        private async void WindowLoadedAsync(object sender, RoutedEventArgs e)
        {
            using (var theTask = Task.Run(() =>
            {
                try
                {
                    ReadBridgeWayRunIdleStateAsync();
                }
                catch (Exception ex)
                {
                }
            }))
            {
                await theTask;
            }

        }
        private async void ReadBridgeWayRunIdleStateAsync()
        {
            using (_cts = new CancellationTokenSource())
            {
                _getRunIdleStateOp.PrepareCommands();
                _getRunIdleStateOp.GenerateTransactions(0);
                
                // No progress reporter is passed, so the read leaves Progress and the percent text
                // unchanged.
                using (var theTask = WorkspaceManager.Instance.SubmitOperation(_getRunIdleStateOp, null, _cts.Token))
                {
                    await theTask;
                }

                // Reads never set IsPerforming, so closing the window during a read is not
                // blocked.
                if (_getRunIdleStateOp.Status == Transaction.CommunicationStatus.Completed)
                {
                    _syncContext.Post(o =>
                    {
                        CurrentState = _getRunIdleStateOp.RunIdleState;
                        ProgressText = StartText;
                    }, null);

                }
                else
                {
                    _syncContext.Post(o =>
                    {
                        // Any status other than Completed resets to NotDetected and shows
                        // FailText, which still invites the user to set a state.
                        CurrentState = Constants.RunIdle_NotDetected;
                        ProgressText = FailText;
                    }, null);
                }
            }
        }

        public void CancelOperation()
        {
            // Signals whichever source was created most recently, by either the load-time read or
            // a Set State attempt.
            _cts.Cancel();
        }

        public void OperationAttemptCompleted()
        {
            // DialogResult true is returned to ShowDialog's caller; this window has no separate
            // answer property.
            this.DialogResult = true;
            this.Close();
        }
        #endregion

        #region Event Handlers
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // While an attempt runs, the close is refused and turned into a cancel request.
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
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers here pass the property name explicitly; CallerMemberName fills it in only when
        /// the argument is omitted.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
