/*
 * Hosts a cancellable progress window: CancelToken hands out the token of one source, which
 * CancelCommand and closing both signal, and Dispose releases that source.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SelraNia.Mvvm;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for UploadProgressView.xaml
    /// </summary>
    public partial class UploadProgressView : Window, IDisposable
    {
        private readonly RelayCommand _cancelCommand;
        public UploadProgressView()
        {
            _cancelCommand = new RelayCommand(CancelOperation);
            InitializeComponent();
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
        }

        public CancellationToken CancelToken
        {
            get
            {
                // Every read returns a token from the same source, so all holders observe one
                // cancellation.
                return _cts.Token;
            }
        }

        public void CancelOperation()
        {
            _cts.Cancel();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing always signals cancellation and never blocks the close.
            _cts.Cancel();
            base.OnClosing(e); // don't cancel close.
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Only the token source is released; the finalizer path does nothing.
            _cts.Dispose();
        }

        CancellationTokenSource _cts = new CancellationTokenSource();
    }
}
