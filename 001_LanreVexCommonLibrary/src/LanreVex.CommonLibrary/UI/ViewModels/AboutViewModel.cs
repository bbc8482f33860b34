/*
 * Backs an About dialog: the constructor copies the display text from an AboutModelBase and keeps
 * the model, and three commands either close the dialog or hand link opening to that model. Each
 * command is built on the first read of its property and then reused, so the view always binds to
 * one instance.
 */
using LanreVex.CommonLibrary.Properties;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using System;
using System.Windows;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private readonly AboutModelBase _aboutModel;
        private ICommand _openUrlCommand;
        private ICommand _openPrivacyAndLegalNoticesUrlCommand;
        private ICommand _okCommand;

        /// <summary>
        /// Name and extra text are copied only here; these properties have no setter and raise no
        /// change notice, so later edits to the model do not reach the view.
        /// </summary>
        public AboutViewModel(AboutModelBase aboutModelBase)
        {
            CadName = aboutModelBase.CadName;
            AdditionalText = aboutModelBase.AdditionalText;

            _aboutModel = aboutModelBase;
        }

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new CommandHandler(() =>
                    {
                        // Passes true as the dialog result to whatever handles the close request.
                        OnCloseRequested(this, new DialogEventArgs(true));
                    });
                }

                return _okCommand;
            }
        }

        public ICommand OpenUrlCommand
        {
            get
            {
                if (_openUrlCommand == null)
                {
                    _openUrlCommand = new CommandHandler(_aboutModel.OpenCompanySite);
                }

                return _openUrlCommand;
            }
        }

        public ICommand OpenPrivacyAndLegalNoticesUrlCommand
        {
            get
            {
                if (_openPrivacyAndLegalNoticesUrlCommand == null)
                {
                    _openPrivacyAndLegalNoticesUrlCommand = new CommandHandler(_aboutModel.OpenPrivacyAndLegalNotices);
                }

                return _openPrivacyAndLegalNoticesUrlCommand;
            }
        }

        public string CadName { get; }
        public string AdditionalText { get; }
        /// <summary>
        /// Formatted on each read, placing the current calendar year into the resource's format
        /// string.
        /// </summary>
        public string CopyrightLable => string.Format(Resources.LanreVexCopyrightLable, DateTime.Now.Year);

        public Visibility AdditionalTextVisibility
        {
            // Null, empty or whitespace-only text collapses the block so it takes no layout space.
            get => string.IsNullOrWhiteSpace(AdditionalText) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
