/*
 * Loads the room list and the cause list from the API service when constructed, and loads the
 * mechanisms of a room whenever a room is selected or the list is refreshed. Each load reads the
 * base address from the application resource APISecurity and calls ApiServices.GetList. On an
 * unsuccessful response or an exception it shows an alert and returns without replacing the
 * collection it fills. Room selection drives the flow: setting RoomSelected looks up the room's
 * state name in lstRooms, raises the refresh flag and rebuilds CsMechanisms as one
 * SubMecanismosViewModel per mechanism. All loads are async void, so callers never wait for them,
 * and the room and cause loads can finish in either order.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Models;
using myOrder.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    /// <summary>
    /// Rooms with their state, the causes, and the mechanisms of the chosen room. Each mechanism
    /// row (SubMecanismosViewModel) reads RoomSelected and CauseSelected from here when switched on.
    /// </summary>
    public class MecanismosViewModel : BaseViewModel
    {
        #region Attributes
        ApiServices ApiServices;
        /// <summary>
        /// Raw rooms from the last successful room load; the RoomSelected setter searches it by
        /// idMesa for the state name, so it has to be filled before a room is selected.
        /// </summary>
        List<Habita> lstRooms;
        private bool _InProcess;
        private bool _IsRefreshMechanisms;
        private string _StateRoom;
        private KeyValueModel _RoomSelected;
        private KeyValueModel _CauseSelected;
        private ObservableCollection<KeyValueModel> _CsRooms;
        private ObservableCollection<KeyValueModel> _CsCauses;
        private ObservableCollection<SubMecanismosViewModel> _CsMechanisms;
        #endregion

        #region Constructor
        /// <summary>
        /// Neither load is awaited, so the constructor returns at once and CsRooms and CsCauses
        /// stay null until their responses arrive.
        /// </summary>
        public MecanismosViewModel()
        {
            ApiServices = new ApiServices();
            LoadRooms();
            LoadCauses();
        }
        #endregion

        #region Properties
        public bool InProcess
        {
            get => this._InProcess;
            set => SetValue(ref _InProcess, value);
        }
        public bool IsRefreshMechanisms
        {
            get => this._IsRefreshMechanisms;
            set => SetValue(ref _IsRefreshMechanisms, value);
        }
        public string StateRoom
        {
            get => this._StateRoom;
            set => SetValue(ref _StateRoom, value);
        }
        public KeyValueModel RoomSelected
        {
            get => this._RoomSelected;
            set
            {
                SetValue(ref _RoomSelected, value);
                // The state text is taken from lstRooms because the KeyValueModel only carries the
                // state id in AlterId; clearing the selection to null empties the text.
                StateRoom = value == null ? string.Empty : lstRooms.First(x => x.idMesa == value.id).nameEstado;
                // Raised before the load so the list shows its refreshing indicator;
                // LoadMechanisms clears it on every path, including when no room is selected, on
                // failure and on an exception.
                IsRefreshMechanisms = true;
                // Not awaited, so the setter returns before the new mechanisms arrive.
                LoadMechanisms();
            }
        }
        public KeyValueModel CauseSelected
        {
            get => this._CauseSelected;
            set => SetValue(ref _CauseSelected, value);
        }
        public ObservableCollection<KeyValueModel> CsRooms
        {
            get => this._CsRooms;
            set => SetValue(ref _CsRooms, value);
        }
        public ObservableCollection<KeyValueModel> CsCauses
        {
            get => this._CsCauses;
            set => SetValue(ref _CsCauses, value);
        }
        public ObservableCollection<SubMecanismosViewModel> CsMechanisms
        {
            get => this._CsMechanisms;
            set => SetValue(ref _CsMechanisms, value);
        }
        #endregion

        #region Commands
        public ICommand MechanismCommand
        {
            get
            {
                // A new RelayCommand is built on each read, and each one refreshes the mechanisms
                // of whichever room is selected when it runs.
                return new RelayCommand(RefreshMechanisms);
            }
        }
        #endregion

        #region Methods
        private async void LoadRooms()
        {
            try
            {
                string UrlService = Application.Current.Resources["APISecurity"].ToString();
                Response responses = await ApiServices.GetList<Habita>(UrlService, "/api/GetRoomsMechanisms");

                if (!responses.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-RoomsMechanisms", responses.Message, Languages.Accept);
                    return;
                }

                // Result comes back as object and is cast to the list type asked of GetList; it is
                // kept in lstRooms for the state lookup.
                lstRooms = (List<Habita>)responses.Result;
                // AlterId carries the room's state; 1 is a free room, which needs a cause.
                CsRooms = new ObservableCollection<KeyValueModel>(lstRooms.Select(h => new KeyValueModel { id = h.idMesa, name = h.nameMesa, AlterId = h.idEstado }));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Mecanismos LoadRooms", ex.ToString(), "Ok");
            }
        }

        private async void LoadCauses()
        {
            try
            {
                string UrlService = Application.Current.Resources["APISecurity"].ToString();
                Response responses = await ApiServices.GetList<KeyValue>(UrlService, "/api/GetCausesMechanisms");

                if (!responses.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-CausesMechanisms", responses.Message, Languages.Accept);
                    return;
                }

                // Causes carry no state, so only id and name are copied.
                CsCauses = new ObservableCollection<KeyValueModel>(((List<KeyValue>)responses.Result).Select(c => new KeyValueModel { id = c.id, name = c.name }));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Mecanismos LoadCauses", ex.ToString(), "Ok");
            }
        }

        private void RefreshMechanisms()
        {
            // The list binds IsRefreshing one way, so the load sets it and clears it itself.
            InProcess = true;
            // With no room selected this only clears InProcess again, since LoadMechanisms fetches
            // nothing.
            LoadMechanisms();
        }

        private async void LoadMechanisms()
        {
            try
            {
                // With no room selected nothing is fetched, and CsMechanisms keeps whatever it
                // held before.
                if (RoomSelected != null)
                {
                    string UrlService = Application.Current.Resources["APISecurity"].ToString();
                    // The room id goes in the query string, so room 7 asks for
                    // "/api/GetMechanisms?IdRoom=7".
                    Response responses = await ApiServices.GetList<MechanismModel>(UrlService, "/api/GetMechanisms?IdRoom=" + RoomSelected.id.ToString());

                    if (!responses.IsSuccess)
                    {
                        // Both flags are cleared before the alert, so the indicators stop while
                        // the alert is on screen.
                        InProcess = IsRefreshMechanisms = false;
                        await Application.Current.MainPage.DisplayAlert("Error A-Mechanisms", responses.Message, Languages.Accept);
                        return;
                    }

                    // IsActivating is set before IsOn, so a mechanism already on does not start the
                    // activation flow, and stays guarded as after its own activation.
                    CsMechanisms = new ObservableCollection<SubMecanismosViewModel>(((List<MechanismModel>)responses.Result).Select(m => new SubMecanismosViewModel
                    {
                        IdRoom = RoomSelected.id,
                        NameRoom = RoomSelected.name,
                        IdMechanism = m.IdMechanism,
                        NameMechanism = m.NameMechanism,
                        IsActivating = m.Active,
                        IsOn = m.Active,
                    }));
                }

                InProcess = IsRefreshMechanisms = false;
            }
            catch (Exception ex)
            {
                InProcess = IsRefreshMechanisms = false;
                await Application.Current.MainPage.DisplayAlert("Mecanismos LoadMechanisms", ex.ToString(), "Ok");
            }
        }
        #endregion
    }
}
