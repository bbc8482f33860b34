/*
 * Lets the user pick export coordinates and a model name, then either uploads the model or saves
 * it as a .gltf or .glb file. The constructor fills the coordinate text from the model's saved
 * surface coordinates. Each edit to latitude, longitude, model name or the upload switch re-runs
 * UpdateEnableOfOkButton. OkCommandHandler validates the text again, pushes the parsed coordinates
 * into the model, opens a progress view on its own thread and awaits the upload or the save. Only
 * a run that finishes asks the view to close.
 */
using LanreVex.CommonLibrary.Exceptions;
using LanreVex.CommonLibrary.Properties;
using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.Services;
using LanreVex.CommonLibrary.UI.ViewModels.Base;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels
{
    public class ExportViewModel : BaseViewModel
    {
        private readonly ExportModelBase _exportModel;
        private ICommand _closeCommand;
        private ICommand _okCommand;
        private ICommand _uploadToServerCommand;
        private string _latitude;
        private string _longitude;
        private string _modelName;
        private string _invalidModelNameMessage;
        private bool _invalidModelNameMessageVisibility;
        private bool _upload;
        private bool _isOkButtonEnabled;

        public ExportViewModel(ExportModelBase model)
        {
            // The saved coordinates go into the model through its setters before the text fields
            // read Latitude and Longtitude back, so the fields show exactly what the model holds.
            var (lat, lon) = model.GetSavedSurfaceCoordinates();

            // Upload is the starting mode, so OK needs a valid model name until the user switches
            // to saving a file.
            _upload = true;

            _exportModel = model;
            _exportModel.SetLatitude(lat);
            _exportModel.SetLongitude(lon);

            // Invariant culture formats 51.5 as "51.5" whatever the user's locale. The constructor
            // never calls UpdateEnableOfOkButton, so OK stays disabled until a bound property is
            // set.
            _latitude = _exportModel.Latitude.ToString(CultureInfo.InvariantCulture);
            _longitude = _exportModel.Longtitude.ToString(CultureInfo.InvariantCulture);
        }

        public ICommand CloseCommand => _closeCommand ??
            (_closeCommand = new CommandHandler(() => OnCloseRequested(this, new DialogEventArgs(true))));

        public ICommand UploadToServerCommand => _uploadToServerCommand ?? (_uploadToServerCommand = new CommandHandler(() => UploadToServer = !UploadToServer));

        public string Latitude
        {
            get => _latitude;
            set
            {
                _latitude = value;
                UpdateEnableOfOkButton();
                OnPropertyChanged(nameof(Latitude));
            }
        }

        public string Longitude
        {
            get => _longitude;
            set
            {
                _longitude = value;
                UpdateEnableOfOkButton();
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public string ModelName
        {
            get => _modelName;
            set
            {
                // The validator writes its message straight into the backing field and skips the
                // InvalidModelNameMessage setter, which is why the next line announces the change
                // by hand. The message is shown when the name is invalid.
                InvalidModelNameMessageVisibility = !ExportModelBase.IsModelNameValid(value, out _invalidModelNameMessage);
                OnPropertyChanged(nameof(InvalidModelNameMessage));

                _modelName = value;

                UpdateEnableOfOkButton();
                OnPropertyChanged(nameof(ModelName));
            }
        }

        public string InvalidModelNameMessage
        {
            get => _invalidModelNameMessage;
            set
            {
                _invalidModelNameMessage = value;
                OnPropertyChanged(nameof(InvalidModelNameMessage));
            }
        }

        public bool InvalidModelNameMessageVisibility
        {
            get => _invalidModelNameMessageVisibility;
            set
            {
                _invalidModelNameMessageVisibility = value;
                OnPropertyChanged(nameof(InvalidModelNameMessageVisibility));
            }
        }

        public bool UploadToServer
        {
            get => _upload;
            set
            {
                _upload = value;
                UpdateEnableOfOkButton();
                OnPropertyChanged(nameof(UploadToServer));
            }
        }

        public bool IsOkButtonEnabled
        {
            get => _isOkButtonEnabled;
            set
            {
                _isOkButtonEnabled = value;
                OnPropertyChanged(nameof(IsOkButtonEnabled));
            }
        }

        public ICommand OkCommand => _okCommand ?? (_okCommand = new CommandHandler(async () => await OkCommandHandler()));

        public void UpdateEnableOfOkButton()
        {
            // OK needs both coordinate texts non-blank and, only in upload mode, a valid name.
            // With upload off, latitude "12.5" and longitude "" leave it disabled, while "12.5",
            // "30" and no name enable it. This only tests for blank text; parsing happens in
            // OkCommandHandler.
            IsOkButtonEnabled = !string.IsNullOrWhiteSpace(Longitude)
                && !string.IsNullOrWhiteSpace(Latitude)
                && (!_upload || ExportModelBase.IsModelNameValid(ModelName, out _invalidModelNameMessage));
        }

        private async Task OkCommandHandler()
        {
            // The name is checked again and both coordinates are then parsed, since the enable
            // check only looked for blank text. Either failure shows a message and leaves the
            // dialog open.
            if (_upload && !ExportModelBase.IsModelNameValid(ModelName, out _invalidModelNameMessage))
            {
                MessageBox.Show(Resources.InvalidModelNameMessage + Environment.NewLine + Resources.CheckNameAgainMessage);
                return;
            }
            // The && short-circuits, so an invalid latitude skips the longitude check; the single
            // message covers both.
            if (!(ExportModelBase.ValidateCoordinateForLatitude(Latitude, out var lat)
                && ExportModelBase.ValidateCoordinateForLongitude(Longitude, out var lon)))
            {
                MessageBox.Show(Resources.WrongLatitudeMessage + Environment.NewLine + Resources.WrongLongtitudeMessage);
                return;
            }

            // The parsed values replace the constructor's saved coordinates before the upload or
            // the save uses the model.
            _exportModel.SetLatitude(lat);
            _exportModel.SetLongitude(lon);

            try
            {
                // The progress view opens on its own thread before the awaited work starts, and
                // each exit below that stops early closes ProgressBar itself.
                DialogService.ShowInSeparateThread(new ProgressBarViewModel(_exportModel.ProgressBar, 360, 120));
                if (UploadToServer)
                {
                    var viewPath = await _exportModel.UploadToServerAsync(ModelName);
                    // After a successful upload the user can open the returned view path on the
                    // site; answering No just finishes.
                    if (MessageBoxButtonTypes.Yes == MessageBox.Show(MessageBoxButtonTypes.Yes | MessageBoxButtonTypes.No,
                        Resources.SuccesssUploadingModelMessage))
                        _exportModel.ShowModelInSite(viewPath);
                }
                else
                {
                    // FileName is prefilled with ModelName, which may be null or invalid here,
                    // because only upload mode requires a valid name.
                    var dialog = new SaveFileDialog
                    {
                        DefaultExt = ".gltf",
                        Filter = "GLTF graphic format (.gltf)|*.gltf|GLB graphic format (.glb)|*.glb",
                        FileName = ModelName
                    };

                    // Cancelling the file dialog closes the progress view and returns without
                    // closing this dialog.
                    if (dialog.ShowDialog() != true)
                    {
                        _exportModel.ProgressBar?.Close();
                        return;
                    }

                    await _exportModel.SaveToFileAsync(dialog.FileName);
                }
            }
            catch (EmptyModelException)
            {
                // An empty model is reported to the user and the export dialog stays open.
                _exportModel.ProgressBar?.Close();
                MessageBox.Show(MessageBoxButtonTypes.Ok, Resources.ExportEmptyModelErrorMessage);
                return;
            }
            catch (OperationCanceledException ex) when (ex.GetType() == typeof(OperationCanceledException)) 
            {
                // The filter matches only the exact OperationCanceledException type, so derived
                // types such as TaskCanceledException go to the general handler and show an error.
                // Plain cancellation just closes the progress view.
                _exportModel.ProgressBar?.Close();
                return;
            }
            catch (Exception ex)
            {
                _exportModel.ProgressBar?.Close();
                // The details text joins the message, the inner exception's message (blank when
                // there is none) and the stack trace for the message box's details area.
                var details = $"Message: {Environment.NewLine}{ex.Message} {Environment.NewLine}{Environment.NewLine}InnerException: {Environment.NewLine}{ex.InnerException?.Message} {Environment.NewLine}{Environment.NewLine}StackTrace: {Environment.NewLine}{ex.StackTrace}";
                MessageBox.Show(Resources.FailureUploadingModelMessage, details);
                return;
            }

            // This is reached only after a finished upload or save, and the dialog closes with a
            // true result.
            OnCloseRequested(this, new DialogEventArgs(true));
        }
    }
}
