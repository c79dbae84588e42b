/*
 * Holds the table id and name and the order id for binding, and on request loads the rooms
 * currently occupied, as reported by the API, into Rooms.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class OrdersViewModel : BaseViewModel
    {
        #region Attributes
        private ApiServices             apiService;
        private int                     _idMesa;
        private string                  _nameMesa;
        public int?                     _idPedido;
        private ObservableCollection<Habita>   _Rooms;
        #endregion

        #region Constructors

        public OrdersViewModel()
        {
            // apiService is the only field set here; Rooms stays null until GetRooms succeeds.
            apiService                      = new ApiServices();
        }

        #endregion

        #region Properties

        public int idMesa
        {
            get { return this._idMesa; }
            set { SetValue(ref _idMesa , value); }
        }
        public int? idPedido
        {
            get { return this._idPedido; }
            set { SetValue(ref _idPedido , value); }
        }

        public string nameMesa
        {
            get { return this._nameMesa; }
            set { SetValue(ref _nameMesa, value); }
        }

        public ObservableCollection<Habita> Rooms
        {
            get => _Rooms;
            set => SetValue(ref _Rooms, value);
        }

        #endregion

        /// <summary>
        /// async void, so callers cannot await it or see its errors. Each call fetches again, and a
        /// failed response shows the message and leaves Rooms as it was.
        /// </summary>
        public async void GetRooms()
        {
            try
            {
                string appJerarquia = App.Current.Resources["APISecurity"].ToString();

                Response response = await apiService.GetList<Habita>(appJerarquia, "/api/GetRoomOccupied", "");
                if (!response.IsSuccess)
                {
                    await App.Current.MainPage.DisplayAlert("Error A-RoomOccupied", response.Message, "Ok");
                    return;
                }
                // The result is cast to List<Habita> and wrapped in a new collection, so Rooms is
                // replaced through its setter rather than updated in place.
                Rooms = new ObservableCollection<Habita>((List<Habita>)response.Result);

            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Orders GetRooms", ex.ToString(), "Ok");
            }
        }

    }
}
