/*
 * Turns the user's choice in the mass-delete warning dialog into one call on SyncApplication. Each
 * handler first closes the view. It then uses actingOnDeletes as an atomic flag, so only one
 * choice at a time is queued to a thread-pool thread. The flag is cleared after that call returns.
 * The view's Close event goes to the same handler as Ask Me Later.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using log4net;

#endregion

namespace Tellerix.Application {
    internal class DeleteWarningsPresenter : IDisposable {
        private readonly IDeleteWarningView deleteWarningsView;
        private readonly SyncApplication application;
        private readonly ILog logger;
        
        /// <summary>
        /// An int rather than a bool, because the Interlocked calls below work on int; 1 means a
        /// queued call has not finished yet.
        /// </summary>
        private int actingOnDeletes; // 0 = false; 1 = true
        
        public DeleteWarningsPresenter(
            SyncApplication application, IErrorList deleteWarnings, IDeleteWarningView deleteWarningsView) {
            ErrorCheck.NotNull(application, "application");
            ErrorCheck.NotNull(deleteWarnings, "deleteWarnings");
            ErrorCheck.NotNull(deleteWarningsView, "deleteWarningView");

            logger = LoggerFactory.GetLogger(LoggerType.General);
            logger.Debug("Delete Warnings View started");

            this.application = application;
            this.deleteWarningsView = deleteWarningsView;

            this.deleteWarningsView.AskMeLaterClickedEvent += OnAskMeLaterClicked;
            this.deleteWarningsView.NoClickedEvent += OnNoClicked;
            this.deleteWarningsView.YesClickedEvent += OnYesClicked;
            // Closing the dialog counts as Ask Me Later and leads to IgnoreMassDeleteWarnings.
            this.deleteWarningsView.CloseClickedEvent += OnAskMeLaterClicked;
        }

        public void Dispose() {
            deleteWarningsView.AskMeLaterClickedEvent -= OnAskMeLaterClicked;
            deleteWarningsView.NoClickedEvent -= OnNoClicked;
            deleteWarningsView.YesClickedEvent -= OnYesClicked;
            deleteWarningsView.CloseClickedEvent -= OnAskMeLaterClicked;

            GC.SuppressFinalize(this);
        }

        private void OnAskMeLaterClicked(object sender, EventArgs e) {
            logger.Debug("'Ask Me Later' clicked to proceed with deletes in mass delete warnings dialog.");
            deleteWarningsView.ExitView();
            // CompareExchange writes 1 only when the value is 0 and returns the old value. With
            // two quick clicks, the first sees 0 and queues the work, and the second sees 1 and
            // only logs. The application call runs off the UI thread.
            if (Interlocked.CompareExchange(ref actingOnDeletes, 1, 0) == 0) {
                ThreadPool.QueueUserWorkItem(x => {
                    application.IgnoreMassDeleteWarnings();
                    // Clearing the flag only after the call returns lets a later choice run, but
                    // never while an earlier one is still in progress.
                    Interlocked.Exchange(ref actingOnDeletes, 0);
                });
            } else {
                logger.Debug("'Ask Me Later' click ignored; already clicked.");
            }
        }

        private void OnNoClicked(object sender, EventArgs e) {
            logger.Debug("'No' clicked to proceed with deletes in mass delete warnings dialog.");
            deleteWarningsView.ExitView();
            if (Interlocked.CompareExchange(ref actingOnDeletes, 1, 0) == 0) {
                ThreadPool.QueueUserWorkItem(x => {
                    // "No" declines the delayed deletes, while "Yes" below proceeds with them.
                    application.DoNotProceedWithDelayedDeletes();
                    Interlocked.Exchange(ref actingOnDeletes, 0);
                });
            } else {
                logger.Debug("'No' click ignored; already clicked.");
            }
        }

        private void OnYesClicked(object sender, EventArgs e) {
            logger.Debug("'Yes' clicked to proceed with deletes in mass delete warnings dialog.");
            deleteWarningsView.ExitView();
            if (Interlocked.CompareExchange(ref actingOnDeletes, 1, 0) == 0) {
                ThreadPool.QueueUserWorkItem(x => {
                    application.ProceedWithDelayedDeletes();
                    Interlocked.Exchange(ref actingOnDeletes, 0);
                });
            } else {
                logger.Debug("'Yes' click ignored; already clicked.");
            }
        }
    }
}
