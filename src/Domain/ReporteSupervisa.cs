/*
 * Plain data for a supervision of one mesa: its date, the apta and mto flags, a list of
 * PreguntaListaC answers and an observable list of Novedad entries.
 */
namespace myOrder.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class ReporteSupervisa
    {
        public int idMesa { get; set; }

        public DateTime fecSupervisa { get; set; }

        public bool apta { get; set; }

        public bool mto { get; set; }

        public List<PreguntaListaC> lsChequeo { get; set; }

        public ObservableCollection<Novedad> novedadesSave { get; set; }
    }
}
