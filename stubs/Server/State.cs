// Stand-in for the hotel's intranet server ("APISecurity") and cash server ("APIMyCash"): the
// in-memory state, loaded from seed.json at start. Other areas add their own lists and helpers here.
using System.Reflection;
using System.Text.Json;
using myOrder.Domain;
using myOrder.Models;

namespace IntranetStub;

/// <summary>Room state ids, as sent in Habita.idEstado (and as KeyValue.idAux in room lists).</summary>
public static class RoomState
{
    public const int Free = 1, Occupied = 2, Maintenance = 3, Dirty = 4, Reserved = 5, Cleaning = 6, Supervision = 7;

    public static string Name(int s) => s switch
    {
        Free => "Libre", Occupied => "Ocupada", Maintenance => "Mantenimiento", Dirty => "Sucia",
        Reserved => "Reservada", Cleaning => "En aseo", Supervision => "Por supervisar", _ => "Desconocido",
    };
}

/// <summary>Activity ids the server gives rooms waiting for cleaning (seed "activities").</summary>
public static class Activity
{
    public const int CheckOut = 1, Returned = 2, TidyUp = 3, Maintenance = 4;
}

public class Room
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Zone { get; set; }
    public int Suite { get; set; }
    public int State { get; set; }
    public int MinutesAgo { get; set; }
    public string Guest { get; set; }
    public int Service { get; set; }
    public int Activity { get; set; }
    public bool Devuelta { get; set; }
    public string CauDevuelta { get; set; }
    public int Camarero { get; set; }
    public DateTime FechaSucia { get; set; }
    public DateTime FechaSale { get; set; }
    public int Vehicle { get; set; }
    public List<Novedad> Novedades { get; set; } = new();
    /// <summary>Seed only: the lines of an occupied room's open order (productId, quantity).</summary>
    public List<OrderLine> Lines { get; set; } = new();
}

public class Suite
{
    public int Id { get; set; }
    public string Name { get; set; }
    public List<byte[]> Images { get; set; } = new();
}

public class Service
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int IdAlquiler { get; set; }
    public bool IsDefault { get; set; }
    public Dictionary<int, decimal> Prices { get; set; } = new();
}

public class OrderLine
{
    public int ProductId { get; set; }
    public string Name { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public string Note { get; set; }
}

public class Order
{
    public string No { get; set; }
    public int Room { get; set; }
    public int Service { get; set; }
    public decimal ServicePrice { get; set; }
    public string Guest { get; set; }
    public string Card { get; set; }
    public string User { get; set; }
    public DateTime Opened { get; set; }
    public DateTime? Closed { get; set; }
    public List<OrderLine> Lines { get; set; } = new();
    public List<BillingPaymentsModel> Payments { get; set; } = new();

    public decimal Total => ServicePrice + Lines.Sum(l => l.Quantity * l.Price);
}

public class Cleaning
{
    public int Id { get; set; }
    public int Room { get; set; }
    public int Camarero { get; set; }
    public int Labor { get; set; }
    public int StartAgo { get; set; }
    public int? EndAgo { get; set; }
    public DateTime Start { get; set; }
    public DateTime? End { get; set; }
    public bool WasOccupied { get; set; }
    public string Observa { get; set; }
    public List<Novedad> Novedades { get; set; } = new();
}

public class SupervisionRecord
{
    public int Room { get; set; }
    public DateTime At { get; set; }
    public bool Apta { get; set; }
    public bool Mto { get; set; }
    public string Failed { get; set; }
    public List<Novedad> Novedades { get; set; } = new();
}

/// <summary>A command the server passed on to a device: lights, mechanism, print.</summary>
public class DeviceCommand
{
    public string Kind { get; set; }
    public int Room { get; set; }
    public int Target { get; set; }
    public int Cause { get; set; }
    public int Machine { get; set; }
    public bool Active { get; set; }
    public DateTime At { get; set; }
}

public class ProductClass
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
}

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int ClassId { get; set; }
    public decimal Price { get; set; }
}

public class Mechanism
{
    public int IdRoom { get; set; }
    public int IdMechanism { get; set; }
    public string Name { get; set; }
    public bool On { get; set; }
}

public class Seed
{
    public int NextOrder { get; set; } = 1;
    public Parametros Parameters { get; set; }
    public List<KeyValue> Zones { get; set; } = new();
    public List<Suite> Suites { get; set; } = new();
    public List<Service> Services { get; set; } = new();
    public List<Room> Rooms { get; set; } = new();
    public List<Cleaning> Cleanings { get; set; } = new();
    public List<KeyValue> Vehicles { get; set; } = new();
    public List<MyCard> Cards { get; set; } = new();
    public List<KeyValue> PaymentForms { get; set; } = new();
    public List<Camarero> Camareros { get; set; } = new();
    public List<AccionCamar> Labores { get; set; } = new();
    public List<KeyValue> Activities { get; set; } = new();
    public List<Novedad> ClaseNovedades { get; set; } = new();
    public List<Novedad> TipoNovedades { get; set; } = new();
    public List<PreguntaListaC> Preguntas { get; set; } = new();
    public PreguntaListaC PreguntasPorNivel { get; set; } = new();
    public List<KeyValue> Bodegas { get; set; } = new();
    public List<StocksModel> Stocks { get; set; } = new();
    public List<ProductClass> ProductClasses { get; set; } = new();
    public List<Product> Products { get; set; } = new();
    public List<Mechanism> Mechanisms { get; set; } = new();
    public List<KeyValue> Causes { get; set; } = new();
}

/// <summary>
/// Everything the server knows. Handlers lock on the instance while they read or change it.
/// </summary>
public class State : Seed
{
    public List<Order> Orders { get; } = new();
    public List<SupervisionRecord> Supervisions { get; } = new();
    public List<DeviceCommand> Commands { get; } = new();

    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null,
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Reads the seed: the given file, else seed.json beside the program, else the embedded copy.</summary>
    public static State Load(string seedFile = null)
    {
        seedFile ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
        using Stream stream = File.Exists(seedFile)
            ? File.OpenRead(seedFile)
            : Assembly.GetExecutingAssembly().GetManifestResourceStream("seed.json");
        var s = JsonSerializer.Deserialize<State>(stream, Json);
        s.Start(DateTime.Now);
        return s;
    }

    /// <summary>Turns the seed's relative times into dates and opens the seeded rooms' orders.</summary>
    void Start(DateTime now)
    {
        foreach (var n in TipoNovedades) FillNovedad(n);
        foreach (var st in Stocks)
        {
            st.Bodega ??= Bodegas.FirstOrDefault(b => b.id == st.BodegaId)?.name;
            st.Producto ??= Products.FirstOrDefault(p => p.Id == st.ProductoId)?.Name;
        }
        var id = 1;
        foreach (var c in Cleanings)
        {
            c.Id = id++;
            c.Start = now.AddMinutes(-c.StartAgo);
            c.End = c.EndAgo is int e ? now.AddMinutes(-e) : null;
        }
        foreach (var r in Rooms.Where(r => r.Camarero == 0))
            r.Camarero = Cleanings.Where(c => c.Room == r.Id && c.End != null).OrderBy(c => c.End).LastOrDefault()?.Camarero ?? 0;
        foreach (var r in Rooms)
        {
            var at = now.AddMinutes(-r.MinutesAgo);
            foreach (var n in r.Novedades) FillNovedad(n);
            if (r.State == RoomState.Occupied)
            {
                var o = OpenOrder(r, r.Service, at);
                foreach (var l in r.Lines)
                {
                    var p = Products.First(x => x.Id == l.ProductId);
                    o.Lines.Add(new OrderLine { ProductId = p.Id, Name = p.Name, Quantity = l.Quantity, Price = p.Price, Note = l.Note });
                }
            }
            else if (r.State != RoomState.Free && r.State != RoomState.Reserved)
            {
                r.FechaSucia = r.FechaSale = at;
            }
        }
    }

    public Room Room(int id) => Rooms.FirstOrDefault(r => r.Id == id);

    public Suite SuiteOf(Room r) => Suites.FirstOrDefault(s => s.Id == r.Suite);

    public Order OpenOrderOf(int room) => Orders.FirstOrDefault(o => o.Room == room && o.Closed == null);

    public Cleaning OpenCleaningOf(int room) => Cleanings.FirstOrDefault(c => c.Room == room && c.End == null);

    public string CamareroName(int id) => Camareros.FirstOrDefault(c => c.IdCamarero == id)?.NameCamarero ?? "";

    /// <summary>Occupies the room and opens an order with the next number.</summary>
    public Order OpenOrder(Room r, int serviceId, DateTime at)
    {
        var svc = Services.First(s => s.Id == serviceId);
        var o = new Order
        {
            No = (NextOrder++).ToString(), Room = r.Id, Service = svc.Id, ServicePrice = svc.Prices[r.Suite],
            Guest = r.Guest, Opened = at,
        };
        Orders.Add(o);
        r.State = RoomState.Occupied;
        r.Service = svc.Id;
        return o;
    }

    /// <summary>Completes an incident with its type's and class's names.</summary>
    public Novedad FillNovedad(Novedad n)
    {
        var t = TipoNovedades.FirstOrDefault(x => x.idNovedad == n.idNovedad);
        if (t != null && t != n)
        {
            n.nameNovedad ??= t.nameNovedad;
            if (n.idClaseNovedad == 0) n.idClaseNovedad = t.idClaseNovedad;
        }
        n.nameClaseNovedad ??= ClaseNovedades.FirstOrDefault(c => c.idClaseNovedad == n.idClaseNovedad)?.nameClaseNovedad;
        return n;
    }

    /// <summary>A room as the app's Habita, with its cleaning when it is in one.</summary>
    public Habita Habita(Room r)
    {
        var c = OpenCleaningOf(r.Id);
        // The last housekeeper shows only where it matters: a returned room or one waiting for supervision.
        var camarero = c?.Camarero ?? (r.Devuelta || r.State == RoomState.Supervision ? r.Camarero : 0);
        var since = c?.Start ?? r.FechaSucia;
        var elapsed = DateTime.Now - since;
        var actId = r.State == RoomState.Occupied ? Activity.TidyUp : r.Activity;
        var act = Activities.FirstOrDefault(a => a.id == actId) ?? new KeyValue { id = 0, name = "" };
        return new Habita
        {
            idMesa = r.Id, nameMesa = r.Name, idSuite = r.Suite, NameSuite = SuiteOf(r)?.Name,
            idEstado = r.State, nameEstado = RoomState.Name(r.State),
            FechaSucia = r.FechaSucia, FechaSale = r.FechaSale,
            idCamarero = camarero, NameCamarero = CamareroName(camarero),
            Actividad = new KeyValue { id = act.id, name = act.name },
            Tiempo = since == default ? "" : $"{(int)elapsed.TotalHours:00}:{elapsed.Minutes:00}",
            idCtrlCama = c?.Id ?? 0, devuelta = r.Devuelta, cauDevuelta = r.CauDevuelta ?? "",
        };
    }
}
