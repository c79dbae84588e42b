/*
 * Drives the order page through the shared MainViewModel instance. The constructor starts loading
 * the occupied rooms and the products from the server; choosing a zone filters the rooms. Products
 * are grouped by class into MainViewModel.ProductosAll, and ExpandProdServices builds the visible
 * list from there. AddItem and ChangeItem keep MyOrder's lines, and Totaliza recomputes the item
 * count and amount after each change. SaveOrder checks for a room and lines, asks for
 * confirmation, posts a Pedido, then clears the order and closes its modal pages.
 */
namespace myOrder.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;
    using myOrder.Domain;
    using myOrder.Helpers;
    using myOrder.Models;
    using myOrder.Services;
    using myOrder.Tools;
    using myOrder.Views;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;

    /// <summary>
    /// The order page: zone and occupied room with its guest, the products grouped by class, and
    /// the order's lines that are posted as charges to the room.
    /// </summary>
    public class LlenaPedidoViewModel : BaseViewModel
    {
        #region Attributes
        private ApiServices apiService;
        private ExpandProdServices expandProdServices;
        /// <summary>
        /// Above 0, this room is preselected once the rooms load, and after a successful save the
        /// page leaves for billing or clears gOrdenPedido.
        /// </summary>
        private int idMesa;
        /// <summary>
        /// Every occupied room with its guest, as loaded. ZoneSelected filters it into
        /// InfoHabHuesp. It stays null until LoadHabsHuesp succeeds.
        /// </summary>
        private List<HabHuesp> lstHabsHuesp;

        private string _Filter;
        private bool _IsRefreshProducts;
        private int _CantProds;
        private decimal _MontoPedido;
        private KeyValueModel _ZoneSelected;
        private HabHuesp _HuespActual;
        private ObservableCollection<KeyValueModel> _MachinesZoneLst;
        private ObservableCollection<HabHuesp> _InfoHabHuesp;
        /// <summary>
        /// The list that is shown, rebuilt by ExpandProdServices from MainViewModel.ProductosAll on
        /// search and on reload.
        /// </summary>
        private ObservableCollection<ClaseProdViewModel> _ProductosExpand;
        #endregion

        #region Constructors
        /// <summary>
        /// An idMesa above 0 (opened from a check-in) chooses that room once the rooms arrive.
        /// </summary>
        public LlenaPedidoViewModel(int idMesa)
        {
            this.idMesa = idMesa;
            apiService = new ApiServices();
            expandProdServices = new ExpandProdServices();
            // MyOrder exists from the start, so AddItem and Totaliza work before either load ends.
            MyOrder = new ObservableCollection<subMyOrderViewModel>();
            // A null gContextLabel becomes an empty string here instead of raising an error.
            gContextLabelUpper = (MainViewModel.GetInstance().gContextLabel ?? string.Empty).ToUpper();
            // Copies only zones with a positive id, ordered by id, as id and name pairs. The first
            // of them becomes the default zone once the rooms load.
            MachinesZoneLst = new ObservableCollection<KeyValueModel>(MainViewModel.GetInstance().CsImageZones
                .Where(z => z.id > 0).OrderBy(z => z.id).Select(z => new KeyValueModel { id = z.id, name = z.name }));
            // Both loads are async void: each returns at its first await, so neither list is ready
            // when the constructor ends, and rooms and products may arrive in either order.
            LoadHabsHuesp();
            LoadProductos();
        }
        #endregion

        #region Properties
        public string gContextLabelUpper { get; set; }

        public ObservableCollection<KeyValueModel> MachinesZoneLst
        {
            get { return _MachinesZoneLst; }
            set { SetValue(ref _MachinesZoneLst, value); }
        }

        public KeyValueModel ZoneSelected
        {
            get { return _ZoneSelected; }
            set
            {
                SetValue(ref _ZoneSelected, value);
                // Rebuilds InfoHabHuesp with the zone's rooms sorted by name; a null zone, or no
                // rooms loaded yet, gives an empty list. The rebuild runs even when the same zone
                // is set again, because only the notification depends on a change.
                InfoHabHuesp = new ObservableCollection<HabHuesp>((lstHabsHuesp ?? new List<HabHuesp>())
                    .Where(h => value != null && h.idZona == value.id).OrderBy(h => h.NameMesa));
            }
        }

        public ObservableCollection<HabHuesp> InfoHabHuesp
        {
            get { return _InfoHabHuesp; }
            set { SetValue(ref _InfoHabHuesp, value); }
        }

        public HabHuesp HuespActual
        {
            get { return _HuespActual; }
            set { SetValue(ref _HuespActual, value); }
        }

        public string Filter
        {
            get { return _Filter; }
            // Changing Filter alone does not refresh the list; SearchCommand or a product reload
            // applies it.
            set { SetValue(ref _Filter, value); }
        }

        /// <summary>
        /// True while LoadProductos runs.
        /// </summary>
        public bool IsRefreshProducts
        {
            get { return _IsRefreshProducts; }
            set { SetValue(ref _IsRefreshProducts, value); }
        }

        public ObservableCollection<ClaseProdViewModel> ProductosExpand
        {
            get { return _ProductosExpand; }
            set { SetValue(ref _ProductosExpand, value); }
        }

        /// <summary>
        /// Lines are only added, removed or cleared, never replaced, so anything bound to this
        /// collection keeps the same instance.
        /// </summary>
        public ObservableCollection<subMyOrderViewModel> MyOrder { get; set; }

        /// <summary>
        /// Sum of the lines' quantities, kept by Totaliza.
        /// </summary>
        public int CantProds
        {
            get { return _CantProds; }
            set { SetValue(ref _CantProds, value); }
        }

        /// <summary>
        /// Sum of the lines' Valor, kept by Totaliza.
        /// </summary>
        public decimal MontoPedido
        {
            get { return _MontoPedido; }
            set { SetValue(ref _MontoPedido, value); }
        }
        #endregion

        #region Commands
        public ICommand SearchCommand
        {
            // Applies the current Filter to MainViewModel.ProductosAll without asking the server
            // again.
            get { return new RelayCommand(() => ProductosExpand = expandProdServices.UpdateListContent(Filter)); }
        }

        public ICommand RefreshProdsCommand
        {
            // Reloads products from the server; each class keeps its expanded state.
            get { return new RelayCommand(LoadProductos); }
        }

        public ICommand showItemsCommand
        {
            get { return new RelayCommand(ShowItems); }
        }

        /// <summary>
        /// Opens the same order list page as showItemsCommand.
        /// </summary>
        public ICommand runOrderCommand
        {
            get { return new RelayCommand(ShowItems); }
        }

        public ICommand saveOrderCommand
        {
            get { return new RelayCommand(SaveOrder); }
        }

        public ICommand cancelCommand
        {
            // Empties the order and resets the count and amount to 0; nothing is sent to the
            // server.
            get { return new RelayCommand(ClearOrder); }
        }

        public ICommand ShowInfoHuespCommand
        {
            get { return new RelayCommand(ShowInfoHuesp); }
        }

        public ICommand PrintStocksCommand
        {
            get { return new RelayCommand(PrintStocks); }
        }
        #endregion

        #region Methods
        private async void LoadHabsHuesp()
        {
            try
            {
                // The base address comes from the APISecurity resource; a missing key or a null
                // value throws into the catch below.
                var url = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiService.GetList<HabHuesp>(url, "/api/GetHabsHuesp", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-HabsHuesp", response.Message, Languages.Accept);
                    // On failure lstHabsHuesp keeps its earlier value and no zone is chosen.
                    return;
                }

                lstHabsHuesp = (List<HabHuesp>)response.Result;
                // With idMesa 0 or below nothing matches, so hab is null.
                var hab = lstHabsHuesp.FirstOrDefault(h => idMesa > 0 && h.idMesa == idMesa);
                // With hab null the first zone is chosen; otherwise it is the zone holding hab.
                // E.g. idMesa 12 in zone 3 picks zone 3, and the setter fills InfoHabHuesp with
                // zone 3's rooms. If hab's zone is not in the list, the zone is null and the room
                // list is empty.
                ZoneSelected = MachinesZoneLst.FirstOrDefault(z => hab == null || z.id == hab.idZona);
                // Runs after ZoneSelected, so InfoHabHuesp already holds the zone's rooms and is
                // never null here. With hab null no room is chosen, and the user picks one.
                HuespActual = InfoHabHuesp.FirstOrDefault(h => hab != null && h.idMesa == hab.idMesa);
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed cast, is shown in full rather than thrown,
                // because an async void method has no caller to catch it.
                await Application.Current.MainPage.DisplayAlert("LlenaPedido LoadHabsHuesp", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Fills MainViewModel.ProductosAll with one group per class, keeping which were expanded.
        /// </summary>
        private async void LoadProductos()
        {
            try
            {
                // Set first, so it is true while the request runs; it is cleared on failure and
                // again after the try.
                IsRefreshProducts = true;
                var url = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiService.GetList<MyProdsModel>(url, "/api/GetProductos", "");
                if (!response.IsSuccess)
                {
                    IsRefreshProducts = false;
                    await Application.Current.MainPage.DisplayAlert("Error A-Productos", response.Message, Languages.Accept);
                    return;
                }

                // The previous groups are read before being replaced, so each class keeps its
                // Expanded state across reloads.
                var anterior = MainViewModel.GetInstance().ProductosAll;
                var todos = new ObservableCollection<ClaseProdViewModel>();
                // GroupBy keeps the order in which each IdClase first appears; a class's name and
                // short name come from its first product.
                foreach (var clase in ((List<MyProdsModel>)response.Result).GroupBy(p => p.IdClase))
                {
                    // E.g. products of classes 5, 5 and 2 give group 5 with cantProdClase 2, then
                    // group 2 with 1. A class that is new in this load starts collapsed.
                    var grupo = new ClaseProdViewModel
                    {
                        IdClase = clase.Key,
                        NameClase = clase.First().NameClase,
                        ShortNameClase = clase.First().ShortNameClase,
                        cantProdClase = clase.Count(),
                        Expanded = anterior?.FirstOrDefault(x => x.IdClase == clase.Key)?.Expanded ?? false,
                    };
                    foreach (var prod in clase)
                    {
                        // Each group holds all of its products; UpdateListContent later keeps them
                        // only in expanded classes.
                        grupo.Add(prod);
                    }
                    todos.Add(grupo);
                }

                // Stored in MainViewModel, so UpdateListContent and later reloads read the same
                // groups.
                MainViewModel.GetInstance().ProductosAll = todos;
                // The current Filter is applied again, so a search survives a reload.
                ProductosExpand = expandProdServices.UpdateListContent(Filter);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("LlenaPedido LoadProductos", ex.ToString(), "Ok");
            }
            // Runs after a success and after a caught exception; the failure branch above already
            // cleared it before returning.
            IsRefreshProducts = false;
        }

        /// <summary>
        /// Adds cant of a product to the order: to the line of the same product and note, else as a
        /// new line.
        /// </summary>
        public void AddItem(MyProdsModel prod, int cant, string aclaracion)
        {
            // A null note and an empty note count as the same, so plusOrderCommand's empty note
            // joins a line added with no note. Product 7 with note "sin hielo" and product 7 with
            // no note stay as two lines.
            var linea = MyOrder.FirstOrDefault(x => x.IdProducto == prod.IdProducto && (x.Aclaracion ?? string.Empty) == (aclaracion ?? string.Empty));
            if (linea == null)
            {
                // The quantity is not set here; ChangeItem below adds cant to a new line the same
                // way as to an existing one.
                MyOrder.Add(new subMyOrderViewModel
                {
                    IdProducto = prod.IdProducto,
                    Producto = prod.NameProducto,
                    Imagen = prod.Imagen,
                    ValorUnit = prod.Costo,
                    Aclaracion = aclaracion,
                });
                // Last() is the line just added, since Add appends.
                linea = MyOrder.Last();
            }
            ChangeItem(linea, cant);
        }

        /// <summary>
        /// Changes the quantity of a line; a line left at 0 leaves the order. Then the item count
        /// and the total follow.
        /// </summary>
        public void ChangeItem(subMyOrderViewModel linea, int cambio)
        {
            // cambio may be negative. Cant 2 with cambio -1 leaves 1; Cant 1 with cambio -3 gives
            // -2, which removes the line.
            linea.Cant += cambio;
            if (linea.Cant <= 0)
            {
                MyOrder.Remove(linea);
            }
            // Runs after the removal, so a removed line no longer counts.
            Totaliza();
        }

        private void ClearOrder()
        {
            MyOrder.Clear();
            // On the empty list this sets both totals to 0.
            Totaliza();
        }

        public void Totaliza()
        {
            // Both totals are recomputed in full from the lines each time, not adjusted by the
            // change. E.g. lines of 2 and 3 units worth 10 and 4.5 give 5 units and 14.5.
            CantProds = MyOrder.Sum(x => x.Cant);
            MontoPedido = MyOrder.Sum(x => x.Valor);
        }

        private async void ShowItems()
        {
            // A new MyOrderViewModel is stored before the page is pushed, replacing any earlier
            // one.
            MainViewModel.GetInstance().MyOrderProducts = new MyOrderViewModel();
            await Application.Current.MainPage.Navigation.PushModalAsync(new MyOrderPage());
        }

        /// <summary>
        /// Posts the order's lines for the chosen room, on its open order (gOrdenPedido when the
        /// page came from a check-in).
        /// </summary>
        public async void SaveOrder()
        {
            try
            {
                var main = MainViewModel.GetInstance();
                // Checks run in order: room, then lines, then confirmation. The first that fails
                // ends the method with nothing sent.
                if (HuespActual == null)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Seleccione " + main.gContextLabel + ".", "Ok");
                    return;
                }
                if (MyOrder.Count == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", "No hay productos en el pedido.", "Ok");
                    return;
                }
                // With two buttons, DisplayAlert returns true for "Si".
                if (!await Application.Current.MainPage.DisplayAlert("", "¿Desea guardar el pedido de " + main.gContextLabel + " " + HuespActual.NameMesa + " ?", "Si", "No"))
                {
                    return;
                }

                // Each line sends only its product id, quantity and note; the unit price and Valor
                // shown on the page are not sent.
                var pedido = new Pedido
                {
                    idMesa = HuespActual.idMesa,
                    nOrdenPedido = main.gOrdenPedido,
                    idApp = main.MyApp.IdApp,
                    idMaquina = main.MyApp.IdMaquina,
                    nameUsu = main.MyApp.NameUser,
                    detalle = MyOrder.Select(x => new DetallePedido { idProducto = x.IdProducto, cant = x.Cant, aclaracion = x.Aclaracion }).ToList(),
                };
                var url = Application.Current.Resources["APISecurity"].ToString();
                // PostBool joins prefix and controller into "/api/PostPedido"; only the success
                // flag and message of the answer are used.
                var response = await apiService.PostBool(url, "/api", "/PostPedido", pedido);
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error AP-Pedido", response.Message, Languages.Accept);
                    return;
                }

                // The order is cleared only after the server accepts it, so a failure keeps the
                // lines for another try.
                await Application.Current.MainPage.DisplayAlert("Guardado", "Guardado correctamente", Languages.Accept);
                ClearOrder();
                // Closes MyOrderPage if saving started from it, so the check below sees the page
                // beneath.
                if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is MyOrderPage)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }

                // Opened from a check-in (as a modal page): it leaves and billing follows, as
                // after the check-in itself.
                if (idMesa > 0 && Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is LlenaPedidoPage2)
                {
                    // Closes this page itself; the check above ensures it is the top modal page.
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    // With gInFactura set, billing for the same room opens next and gOrdenPedido
                    // is kept. Otherwise gOrdenPedido is emptied, so a later SaveOrder does not
                    // send this order number again.
                    if (main.gInFactura)
                    {
                        main.FacturacionViewModel = new FacturacionViewModel(idMesa);
                        await Application.Current.MainPage.Navigation.PushModalAsync(new FacturacionPage());
                    }
                    else
                    {
                        main.gOrdenPedido = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shown in full, as in the loads, since nothing awaits this async void method.
                await Application.Current.MainPage.DisplayAlert("LlenaPedido SaveOrder", ex.ToString(), "Ok");
            }
        }

        private async void ShowInfoHuesp()
        {
            if (HuespActual == null)
            {
                await Application.Current.MainPage.DisplayAlert("", "Seleccione " + MainViewModel.GetInstance().gContextLabel + ".", "Ok");
                return;
            }
            // The popup text is the guest name, then lines for the check-in and check-out dates,
            // then Gustos; it is stored before the popup is pushed.
            MainViewModel.GetInstance().TextPopUp = HuespActual.NameTitular + "\nIngreso: " + HuespActual.CheckInn
                + "\nSalida: " + HuespActual.CheckOut + "\n" + HuespActual.Gustos;
            // The second argument asks Rg.Plugins.Popup to animate the popup.
            await PopupNavigation.Instance.PushAsync(new InfoHuespPopUp(), true);
        }

        private async void PrintStocks()
        {
            MainViewModel.GetInstance().StocksInfo = new StocksViewModel();
            // Unlike the other pages opened here, this one is pushed onto the navigation stack
            // rather than shown as a modal page.
            await Application.Current.MainPage.Navigation.PushAsync(new StocksPage());
        }
        #endregion
    }
}
