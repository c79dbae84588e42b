/*
 * Represents one product class as an expandable group in a list: the collection holds its
 * products, and the properties give the header title, the product count and the arrow icon.
 * expandCommand flips Expanded on the class's entry in the shared ProductosAll list. It then
 * rebuilds the visible ProductosExpand list through ExpandProdServices using the current filter.
 */
using myOrder.Models;
using myOrder.Services;
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using System.Linq;
using System.ComponentModel;

namespace myOrder.ViewModels
{
    public class ClaseProdViewModel : ObservableCollection<MyProdsModel>, INotifyPropertyChanged
    {
        private ExpandProdServices expandProdServices;
        public int IdClase { get; set; }
        public string NameClase { get; set; }
        public string ShortNameClase { get; set; }
        private bool _expanded;
        public bool Expanded
        {
            get { return _expanded; }

            set
            {
                // Notifies only on a real change, and also raises StateIcon because that icon is
                // derived from Expanded.
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged("Expanded");
                    OnPropertyChanged("StateIcon");
                }
            }
        }

        public string TituloClase
        {
            get
            {
                // For example, NameClase "Bebidas" with cantProdClase 3 gives "Bebidas (3)".
                return string.Format("{0} ({1})", NameClase, cantProdClase);
            }
        }

        public int cantProdClase { get; set; }

        public string StateIcon
        {
            get
            {
                return Expanded ? "ic_flechaUp.png" : "ic_flechaDn.png";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ClaseProdViewModel()
        {
            expandProdServices = new ExpandProdServices();
        }


        public ICommand expandCommand
        {
            get
            {
                // A new RelayCommand is created on every read of the property.
                return new RelayCommand(expand);
            }
        }


        void expand()
        {
            try
            {
                var index = MainViewModel.GetInstance().LlenaPedido.ProductosExpand.IndexOf(this);

                // Toggles the matching entry in ProductosAll rather than this object. If no class
                // matches, deq is null and the next line throws into the catch below.
                var deq = MainViewModel.GetInstance().ProductosAll.FirstOrDefault(x => x.IdClase == this.IdClase);
                deq.Expanded = !deq.Expanded;
                // Replaces the whole visible list with one rebuilt from the current filter, so the
                // toggled state takes effect.
                MainViewModel.GetInstance().LlenaPedido.ProductosExpand = expandProdServices.UpdateListContent(MainViewModel.GetInstance().LlenaPedido.Filter);

            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("ClaseProd expand", ex.ToString(), "Ok");
                Console.WriteLine(ex);
            }

        }
    }
}
