using LanreVex.CommonLibrary.UI.ViewModels;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.Views;
using System;
using System.Collections.Generic;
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
        private static readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>
        {
            { typeof(MainPanelViewModel), typeof(MainPanelView) },
            { typeof(LoginViewModel), typeof(LoginView) },
            { typeof(ExportViewModel), typeof(ExportView) },
            { typeof(AboutViewModel), typeof(AboutView) },
            { typeof(ProgressBarViewModel), typeof(ProgressBarView) },
            { typeof(ViewModels.MessageBox), typeof(MessageBoxView) }
        };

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
            var thread = new Thread(() =>
            {
                IDialog view = CreateView(viewModel, false);
                ((Window)view).Closed += (sender, e) => view.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static IDialog CreateView(BaseViewModel viewModel, bool isModal)
        {
            var view = (IDialog)Activator.CreateInstance(_views[viewModel.GetType()]);
            view.DataContext = viewModel;

            EventHandler<DialogEventArgs> close = (sender, e) => view.Dispatcher.BeginInvoke(new Action(() =>
            {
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
