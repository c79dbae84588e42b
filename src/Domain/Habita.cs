/*
 * Plain data for one mesa with its suite, state, dates, assigned camarero and current Actividad.
 * idSuite and devuelta are nullable, so a missing value stays distinct from 0 or false. It also
 * nests a CamarIn and a CamarOut record and a viewDetail flag.
 */
namespace myOrder.Domain
{
    using System;

    public class Habita
    {
        public int idMesa { get; set; }

        public string nameMesa { get; set; }

        public int? idSuite { get; set; }

        public string NameSuite { get; set; }

        public int idEstado { get; set; }

        public string nameEstado { get; set; }

        public DateTime FechaSucia { get; set; }

        public DateTime FechaSale { get; set; }

        public int idCamarero { get; set; }

        public string NameCamarero { get; set; }

        /// <summary>
        /// Reuses KeyValue, so the activity carries an id, a name and optional image bytes.
        /// </summary>
        public KeyValue Actividad { get; set; }

        public string Tiempo { get; set; }

        public int idCtrlCama { get; set; }

        public bool? devuelta { get; set; }

        public string cauDevuelta { get; set; }

        public bool viewDetail { get; set; }

        public CamarIn camarInSave { get; set; }

        public CamarOut camarOutSave { get; set; }
    }
}
