namespace myOrder.Services
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using myOrder.ViewModels;

    public class ExpandProdServices
    {
        /// <summary>
        /// Rebuilds the visible list from MainViewModel.ProductosAll: every class stays as a header
        /// counting its products that match the filter, and only the expanded ones carry them.
        /// </summary>
        public ObservableCollection<ClaseProdViewModel> UpdateListContent(string filter)
        {
            var expand = new ObservableCollection<ClaseProdViewModel>();
            var todos = MainViewModel.GetInstance().ProductosAll;
            if (todos == null)
            {
                return expand;
            }

            foreach (var clase in todos)
            {
                var prods = clase.Where(p => string.IsNullOrWhiteSpace(filter)
                    || (p.NameProducto ?? string.Empty).ToLower().Contains(filter.Trim().ToLower())).ToList();
                var grupo = new ClaseProdViewModel
                {
                    IdClase = clase.IdClase,
                    NameClase = clase.NameClase,
                    ShortNameClase = clase.ShortNameClase,
                    Expanded = clase.Expanded,
                    cantProdClase = prods.Count,
                };
                if (clase.Expanded)
                {
                    prods.ForEach(p => grupo.Add(p));
                }
                expand.Add(grupo);
            }

            return expand;
        }
    }
}
