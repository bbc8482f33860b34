/*
 * Maps each view model to its WPF window and binds the two: the view model becomes the
 * DataContext, and its close and show requests are carried out on the window's own Dispatcher.
 * Show and ShowDialog open the window on the calling thread, while ShowInSeparateThread gives it a
 * dedicated STA thread with its own message loop. The handlers are removed when the window closes,
 * so the view model no longer reaches that window.
 */
using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.Views;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LanreVex.CommonLibrary.UI.Services
{
    /// <summary>
    /// Opens the WPF view of each view model; the view closes through its Dispatcher when the view model asks.
    /// </summary>
    public class DialogService : IDialogService
    {
        public void Show(BaseViewModel viewModel)
        {
            CreateView(viewModel, false).Show();
        }

        public bool? ShowDialog(BaseViewModel viewModel)
        {
            return CreateView(viewModel, true).ShowDialog();
        }

        public void ShowInSeparateThread(BaseViewModel viewModel)
        {
            // Signaled once the window exists and its Closed handler is attached, so the caller
            // returns only after that point.
            var viewIsListening = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                IDialog view = CreateView(viewModel, false);
                ((Window)view).Closed += (sender, e) => view.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                viewIsListening.Set();
                // Runs this thread's message loop until the shutdown queued on Closed ends it,
                // which lets the thread finish.
                Dispatcher.Run();
            });

            // WPF windows need an STA thread, and as a background thread it does not keep the
            // process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            viewIsListening.Wait();
        }

        private static IDialog CreateView(BaseViewModel viewModel)
        {
            switch (viewModel)
            {
                case MainPanelViewModel _:
                    return new MainPanelView();
                case LoginViewModel _:
                    return new LoginView();
                case ExportViewModel _:
                    return new ExportView();
                case AboutViewModel _:
                    return new AboutView();
                case ProgressBarViewModel _:
                    return new ProgressBarView();
                case ViewModels.MessageBox _:
                    return new MessageBoxView();
                default:
                    throw new ArgumentException("No view shows " + viewModel.GetType().Name, nameof(viewModel));
            }
        }

        private static IDialog CreateView(BaseViewModel viewModel, bool isModal)
        {
            IDialog view = CreateView(viewModel);
            view.DataContext = viewModel;

            // Requests are queued on the window's Dispatcher, so a view model may raise them from
            // any thread.
            EventHandler<DialogEventArgs> close = (sender, e) => view.Dispatcher.BeginInvoke(new Action(() =>
            {
                // On a modal window, setting DialogResult closes it and hands the value back from
                // ShowDialog; a null result, or a modeless window, just closes.
                if (isModal && e.DialogResult.HasValue)
                {
                    view.DialogResult = e.DialogResult;
                }
                else
                {
                    view.Close();
                }
            }));
            EventHandler show = (sender, e) => view.Dispatcher.BeginInvoke(new Action(view.Show));

            viewModel.OnCloseRequest += close;
            viewModel.OnShowRequest += show;
            ((Window)view).Closed += (sender, e) =>
            {
                viewModel.OnCloseRequest -= close;
                viewModel.OnShowRequest -= show;
            };

            return view;
        }
    }
}
