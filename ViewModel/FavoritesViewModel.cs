/*
 * Wraps one favorites record for editing: the title, URL, description and realm id read and write
 * straight through to the wrapped model, and each change is raised to the view. Save, Remove and
 * the two Update methods send insert, delete or update database messages carrying that model
 * through the base class's message provider, while the save and cancel commands only post save or
 * cancel notices. The title setter validates against its Required rule and records the first error
 * for the property, and the dirty flag decides whether the closing Update sends anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    public class FavoritesViewModel : ViewModelBase, IViewModel
    {
        #region Local Variables

        private readonly ILogService logService = new FileLogService(typeof(FavoritesViewModel));

        /// <summary>
        /// Every property reads and writes this model, and each database message carries it.
        /// </summary>
        private FavoritesModel _favoritesModel;
        private ICommand _saveFavoritesCommand;
        private ICommand _cancelFavoritesCommand;

        public int ID { get; set; }

        #endregion

        #region Construction/ Initialization

        /// <summary>
        /// Initializes the view model from a favorites model.
        /// </summary>
        public FavoritesViewModel(IQBFactory factory, FavoritesModel favoritesModel)
            : base(factory)
        {
            _favoritesModel = favoritesModel;

            // Assigning the model's own title back hits the equality check in the setter, so
            // construction neither validates nor marks the item dirty; the Url setter has no such
            // check and raises its change notice.
            this.FavoritesTitle = _favoritesModel.Title;
            this.Url = _favoritesModel.Url;
        }

        #endregion

        #region Properties and Commands

        [Required(AllowEmptyStrings = false)]
        public string FavoritesTitle
        {
            get { return _favoritesModel.Title; }
            set
            {
                // An unchanged title returns before validation, so neither the errors nor the
                // dirty flag move.
                if (_favoritesModel.Title == value)
                    return;

                // Validation sees the trimmed text but the untrimmed value is stored: a title of
                // two spaces trims to empty, fails the Required rule and records an error, yet is
                // still written to the model and marks the item dirty.
                Validate("FavoritesTitle", value.Trim());
                _favoritesModel.Title = value;
                OnPropertyChanged("FavoritesTitle");
                // The button state is derived from the title, so its change is raised as well.
                OnPropertyChanged("IsButtonEnabled");
                IsDirty = true;
            }
        }

        public string Url
        {
            get { return _favoritesModel.Url; }
            set
            {
                _favoritesModel.Url = value;
                OnPropertyChanged("Url");
            }
        }

        public string Description
        {
            get { return _favoritesModel.Description; }
            set
            {
                // Null or empty input is ignored, so this setter cannot clear the description; the
                // realm id setter below follows the same rule.
                if (string.IsNullOrEmpty(value)) return;
                if (_favoritesModel.Description.CompareTo(value) == 0) return;

                _favoritesModel.Description = value;
                OnPropertyChanged("Description");
            }
        }

        public string RealmId
        {
            get { return _favoritesModel.RealmId; }
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                if (_favoritesModel.RealmId.CompareTo(value) == 0) return;

                _favoritesModel.RealmId = value;
                OnPropertyChanged("RealmId");
            }
        }

        public bool IsButtonEnabled
        {
            // Tests the raw title without trimming, so a title of only spaces enables the button
            // while CanSave still refuses it.
            get { return !string.IsNullOrEmpty(FavoritesTitle); }
        }

        public ICommand SaveFavoritesCommand
        {
            get
            {
                if (_saveFavoritesCommand == null)
                    _saveFavoritesCommand = new RelayCommand(i => OnSave(i), CanSave);

                return _saveFavoritesCommand;
            }
        }

        private void OnSave(object param)
        {
            SaveFavoritesMessage saveFavoritesMessage = new SaveFavoritesMessage();
            // The notice carries only the title; unlike Save, no database message is sent here.
            saveFavoritesMessage.Message = this.FavoritesTitle;

            MessageProvider.Notify(saveFavoritesMessage);
        }

        private bool CanSave(object param)
        {
            // Trims before testing, so a title made only of spaces cannot be saved.
            return !string.IsNullOrEmpty(FavoritesTitle.Trim());
        }

        public static string StrToolbarFavoritesCancel
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesCancel"]; }
        }

        public static string StrToolbarFavoritesSave
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesSave"]; }
        }

        public ICommand CancelFavoritesCommand
        {
            get
            {
                if (_cancelFavoritesCommand == null)
                    _cancelFavoritesCommand = new RelayCommand(i => OnCancel(i), null);

                return _cancelFavoritesCommand;
            }
        }

        private void OnCancel(object param)
        {
            CancelFavoritesMessage cancelFavoritesMessage = new CancelFavoritesMessage();
            MessageProvider.Notify(cancelFavoritesMessage);
        }

        public void Save()
        {
            // Cleared before the insert goes out, so a later closing Update with no further edits
            // sends nothing.
            IsDirty = false;
            FavoritesDBMessage favoritesMsgToDB = new FavoritesDBMessage(this._favoritesModel,
                                                                         FavoritesDBMessage.Action.INSERT);
            MessageProvider.Notify(favoritesMsgToDB);
        }

        public void Remove()
        {
            FavoritesDBMessage favoritesMsgToDB = new FavoritesDBMessage(this._favoritesModel,
                                                                        FavoritesDBMessage.Action.DELETE);
            MessageProvider.Notify(favoritesMsgToDB);
        }

        /// <summary>
        /// This is the case where, the existing favorites
        /// are changed by row editing
        /// </summary>
        /// <param name="favoritesModel"></param>
        public void Update(FavoritesModel favoritesModel)
        {
            // Equal titles end here, so a row edit that changes nothing sends no message.
            if (favoritesModel.Title.Equals(_favoritesModel.Title))
                return;
            // Goes through the title setter, so the new title is validated and the item is marked
            // dirty until the message below is sent.
            this.FavoritesTitle = favoritesModel.Title;

            // The edit message carries the wrapped model, which keeps its Id and now has the new
            // title.
            FavoritesDBMessage favoritesMsgToDB = new FavoritesDBMessage(_favoritesModel,
                                                                        FavoritesDBMessage.Action.UPDATE);
            MessageProvider.Notify(favoritesMsgToDB);
            // Cleared after sending, so the closing Update does not send the same change a second
            // time.
            this.IsDirty = false;
        }

        /// <summary>
        /// This update called for pressing close button
        /// After editing the existing favorites listbox item.
        /// </summary>
        public void Update()
        {
            // Only an edited item sends an update: after a title change IsDirty is true, one
            // UPDATE goes out and the flag is cleared, so a second call does nothing.
            if (!IsDirty) return;
            IsDirty = false;

            FavoritesDBMessage favoritesMsgToDB = new FavoritesDBMessage(_favoritesModel,
                                                                        FavoritesDBMessage.Action.UPDATE);
            MessageProvider.Notify(favoritesMsgToDB);
        }

        #endregion

        #region Validation

        private void Validate(string propertyName, object value)
        {
            try
            {
                List<ValidationResult> removed;
                // Old errors for the property are removed first, and the view told, so a
                // now-valid value leaves no error shown.
                if (_errors.TryRemove(propertyName, out removed))
                    OnErrorsChanged(propertyName);
                var results = new List<ValidationResult>();
                var vc = new ValidationContext(this) { MemberName = propertyName };
                // Returns when the value passes or yields no results; otherwise only the first
                // error message is kept.
                if (Validator.TryValidateProperty(value, vc, results) || results.Count <= 0)
                    return;

                // Whether or not the key already exists, the property ends up with a fresh
                // one-item list holding that first message.
                _errors.AddOrUpdate(propertyName, new List<ValidationResult>() { new ValidationResult((results[0].ErrorMessage)) }, (key, existingVal) =>
                {
                    return new List<ValidationResult>() { new ValidationResult((results[0].ErrorMessage)) };
                });

                // Raised again once the new error is recorded.
                OnErrorsChanged(propertyName);
            }
            catch (Exception ex)
            {
                // Any exception during validation is reported here and swallowed, so the title
                // setter still goes on to store the value.
                ExceptionHandlerViewModel.HandleViewModelException(ex, "FavoritesViewModel");
            }
        }
        #endregion
    }
}
