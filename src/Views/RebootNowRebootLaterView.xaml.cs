/*
 * Runs one device operation in a modal dialog and then asks whether to reboot now or later.
 * PerformCommand passes the operation to WorkspaceManager along with a progress reporter and a
 * cancellation token. The bindable properties then show progress, success or failure, and the
 * enable flags move the user from Perform to Cancel to the two reboot buttons. UserChoice carries
 * the answer back to whoever shows the dialog, for reading after it closes. Closing is refused
 * while an attempt runs and becomes a cancel request instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using System.Threading;
using SelraNia.Mvvm;
using SelraNia.Models;
using SelraNia.USB;
using SelraNia.USB.Operations;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for RebootNowRebootLaterView.xaml
    /// </summary>
    public partial class RebootNowRebootLaterView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Captured on the constructing thread. PerformAsync posts every UI-state change through
        /// this context.
        /// </summary>
        readonly SynchronizationContext _syncContext;

        #region Events

        /// <summary>
        /// Raised through Set, so bindings update only for properties whose value actually changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //
        // Raises our Property Changed Event
        //
        private void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local before the null check so that the check and the call use the same
            // delegate even if subscribers change in between.
            PropertyChangedEventHandler eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //
        // This method checks if the Property already matches the desired value.  Sets the property and
        // notifies listeners only when necessary.
        //
        protected bool Set<T>(ref T backingField, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without raising, so setting IsPerforming to true twice
            // raises PropertyChanged only once.
            if (EqualityComparer<T>.Default.Equals(backingField, value))
                return false;

            backingField = value;
            // The name comes from CallerMemberName, so a setter calling Set(ref field, value)
            // raises for its own property name.
            RaisePropertyChanged(propertyName);
            return true;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Status shown before the first attempt; assigning StartText replaces it.
        /// </summary>
        string _progressText = "Ready to perform operation...";
        float _progress = 0.0f;

        string _title = "Perform Operation";
        string _startText = "Click Start to begin the operation.";
        string _successText = "The operation completed successfully.";
        string _failText = "The operation failed.";
        string _buttonLabel = "Perform";

        /// <summary>
        /// Default answer, kept unless one of the two reboot commands runs.
        /// </summary>
        RebootNowOrLaterChoice _choice = RebootNowOrLaterChoice.Cancel;

        /// <summary>
        /// Supplied by the caller and submitted unchanged on each attempt; its Status after the
        /// attempt decides success or failure.
        /// </summary>
        OperationBase _operation = null;

        /// <summary>
        /// Initial button state: only Perform is enabled until an attempt starts.
        /// </summary>
        bool _isPerformButtonEnabled = true;
        bool _isCancelButtonEnabled = false;
        bool _areRebootButtonsEnabled = false;

        private readonly RelayCommand _performCommand;
        private readonly RelayCommand _cancelCommand;
        private readonly RelayCommand _closeCommand;
        private readonly RelayCommand _rebootNowCommand;
        private readonly RelayCommand _rebootLaterCommand;

        /// <summary>
        /// Each Perform attempt makes a fresh source, so a cancelled attempt does not cancel the
        /// next. CancelOperation and OnClosing both signal the latest.
        /// </summary>
        CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// True from the start of an attempt until its result is posted; it gates both the percent
        /// text and OnClosing.
        /// </summary>
        bool _isPerforming = false;

        #endregion

        #region Constructor

        public RebootNowRebootLaterView(OperationBase operation)
        {
            // The window must be constructed on the UI thread so that Post in PerformAsync reaches
            // that thread.
            _syncContext = SynchronizationContext.Current;
            _performCommand = new RelayCommand(PerformOperation);
            _cancelCommand = new RelayCommand(CancelOperation);
            _closeCommand = new RelayCommand(OperationAttemptCompleted);
            _rebootNowCommand = new RelayCommand(RebootNow);
            _rebootLaterCommand = new RelayCommand(RebootLater);
            _operation = operation;

            base.Title = _title;

            InitializeComponent();
        }
        #endregion

        #region Public Properties
        public float Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                // The percent text is written only while an attempt runs, e.g. 42.37 becomes
                // "42.4%"; outside an attempt the status line is left alone.
                Set(ref _progress, value);
                if (IsPerforming)
                {
                    ProgressText = String.Format("{0:F1}%", _progress);
                }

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
                Set(ref _progressText, value);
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
                Set(ref _isPerforming, value);
            }
        }
        public bool IsPerformButtonEnabled
        {
            get
            {
                return _isPerformButtonEnabled;
            }
            set
            {
                Set(ref _isPerformButtonEnabled, value);
            }
        }
        public bool IsCancelButtonEnabled
        {
            get
            {
                return _isCancelButtonEnabled;
            }
            set
            {
                Set(ref _isCancelButtonEnabled, value);
            }
        }

        public bool AreRebootButtonsEnabled
        {
            get
            {
                return _areRebootButtonsEnabled;
            }
            set
            {
                Set(ref _areRebootButtonsEnabled, value);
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
                Set(ref _startText, value);
                // Setting the start text also shows it at once as the status line.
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
                Set(ref _successText, value);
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
                Set(ref _failText, value);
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
                Set(ref _buttonLabel, value);
            }
        }
        /// <summary>
        /// Stays Cancel when the dialog is closed by CloseCommand or the window's close box. Only the
        /// two reboot commands set it.
        /// </summary>
        public RebootNowOrLaterChoice UserChoice
        {
            get
            {
                return _choice;
            }
            private set
            {
                _choice = value;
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
        public RelayCommand RebootNowCommand
        {
            get
            {
                return _rebootNowCommand;
            }
        }

        public RelayCommand RebootLaterCommand
        {
            get
            {
                return _rebootLaterCommand;
            }
        }
        #endregion

        #region Public Methods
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
            // Each report sets Progress, which also rewrites ProgressText while IsPerforming is
            // true.
            IProgress<float> progressHandler = new Progress<float>(percent => { Progress = percent; });
            // Disables Perform and the reboot buttons and enables Cancel for the duration of the
            // attempt.
            _syncContext.Post(o =>
            {
                IsPerforming = true;
                IsPerformButtonEnabled = false;
                IsCancelButtonEnabled = true;
                AreRebootButtonsEnabled = false;
            }, null);

            _cts = new CancellationTokenSource();
            // The awaited task yields no value here; the outcome is read from _operation.Status
            // afterwards.
            using (var theTask = WorkspaceManager.Instance.SubmitOperation(_operation, progressHandler, _cts.Token))
            {
                await theTask;
            }

            _syncContext.Post(o =>
            {
                // Cleared first so that the later Progress reset on failure does not turn the
                // status into "0.0%".
                IsPerforming = false;
                // Any status other than Completed is treated as failure and re-enables Perform for
                // another attempt.
                if (_operation.Status == Transaction.CommunicationStatus.Completed)
                {
                    // Success disables Perform and Cancel, so the operation cannot be run again;
                    // only the reboot choices or closing remain.
                    ProgressText = SuccessText;
                    IsPerformButtonEnabled = false;
                    IsCancelButtonEnabled = false;
                    AreRebootButtonsEnabled = true;
                }
                else
                {
                    // Reset before FailText is assigned, so FailText is the status left showing.
                    Progress = 0.0f;
                    ProgressText = FailText;
                    IsPerformButtonEnabled = true;
                    IsCancelButtonEnabled = false;
                    AreRebootButtonsEnabled = false;
                }
            }, null);
        }

        public void CancelOperation()
        {
            // Signals the token that was passed with the latest SubmitOperation call.
            _cts.Cancel();
        }
        public void OperationAttemptCompleted()
        {
            // Leaves UserChoice at Cancel, so ShowDialog's caller sees true with no reboot choice.
            this.DialogResult = true;
            this.Close();
        }
        public void RebootNow()
        {
            // Written to the field directly, which has the same effect as the private setter of
            // UserChoice.
            _choice = RebootNowOrLaterChoice.RebootNow;

            this.DialogResult = true;
            this.Close();
        }
        public void RebootLater()
        {
            _choice = RebootNowOrLaterChoice.RebootLater;

            this.DialogResult = true;
            this.Close();
        }
        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (IsPerforming)
            {
                // The close is refused and a cancel is requested instead. The window stays open
                // until the attempt's result is posted, after which a second close goes through.
                e.Cancel = true;
                CancelOperation();
            }
            else
            {
                base.OnClosing(e);
            }
        }
    }
}
