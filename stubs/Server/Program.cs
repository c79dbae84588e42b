// Stand-in for the hotel's intranet server ("APISecurity") and cash server ("APIMyCash"): one
// ASP.NET minimal API serving both, on an in-memory state loaded from seed.json (State.cs).
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:49300
//
// Endpoints (all under /api), with the app class that calls each:
//   Cash server (APIMyCash)
//   GET  GetCardsEnabled                          RegistroViewModel
//   Start
//   GET  GetImagesZones                           MainViewModel (the login waits for it)
//   GET  GetImagesSuites                          MainViewModel
//   GET  GetPaymentForms                          MainViewModel, FacturacionViewModel
//   GET  GetParameters                            MainViewModel
//   Check-in
//   GET  GetHabsDispo?idZona=                     HabsInitViewModel
//   GET  GetServicios?idSuite=                    RegistroViewModel
//   GET  GetVehiculos                             RegistroViewModel
//   POST PostRegistro (Registro)                  RegistroViewModel      -> KeyValue, name = order number
//   Billing and orders
//   GET  GetRoomsBilling                          FacturacionViewModel
//   GET  GetDataRoom?IdRoom=&IdOrdenPedido=       FacturacionViewModel   -> [BillingModel]
//   POST PostBilling (BillingModel)               FacturacionViewModel
//   GET  GetRoomOccupied                          OrdersViewModel
//   Housekeeping
//   GET  GetActivities                            CamarInViewModel
//   GET  GetHabSucias?IdZona=&IsAllRooms=         CamarInViewModel
//   GET  GetCamareros                             CamarInViewModel, CamarOutViewModel
//   GET  GetLabores                               CamarInViewModel
//   GET  GetHabCamar[?pIdCamar=]                  CamarOutViewModel, subCamarInViewModel
//   POST PostCamarIn (CamarIn)                    subCamarInViewModel
//   POST PostCamarOut (CamarOut)                  subCamarOutViewModel, NovedadViewModel
//   GET  GetTipNovedad                            CamarOutViewModel, NovedadViewModel
//   GET  GetClaseNovedad                          CamarOutViewModel, NovedadViewModel
//   Supervision
//   GET  GetHabsSupervisa                         SupervisionMainViewModel
//   POST PostLucesOn (Luces)                      SupervisionViewModel
//   GET  GetListaChequeo                          SupervisionViewModel
//   GET  GetPreguntasPorNivel                     SupervisionViewModel
//   POST PostSupervisa (ReporteSupervisa)         SupervisionViewModel, NovedadViewModel
//   Traceability
//   GET  GetWaiters                               TrazabilidadViewModel
//   GET  GetTraceability?IdCamarera=&Desde=&Hasta= TrazabilidadViewModel
//   Orders
//   GET  GetProductos                             LlenaPedidoViewModel   -> [MyProdsModel]
//   GET  GetHabsHuesp                             LlenaPedidoViewModel   -> [HabHuesp]
//   POST PostPedido (Pedido)                      LlenaPedidoViewModel   -> KeyValue, name = order number
//   Stocks
//   GET  GetBodegas                               StocksViewModel
//   GET  GetStocks?bodegaId=                      StocksViewModel
//   GET  PrintStocks?MaquinaId=&BodegaId=         StocksViewModel
//   Mechanisms
//   GET  GetRoomsMechanisms                       MecanismosViewModel    -> [Habita] with state
//   GET  GetCausesMechanisms                      MecanismosViewModel
//   GET  GetMechanisms?IdRoom=                    MecanismosViewModel    -> [MechanismModel] with on/off
//   POST PostMechanism (MechanismModel)           SubMecanismosViewModel
//
// GETs answer a JSON array of the app class (property names as the C# classes spell them); POSTs
// answer 200 with a KeyValue JSON; errors answer 400/404 with a plain-text message.
using System.Globalization;
using System.Text.Json;
using IntranetStub;
using myOrder.Domain;
using myOrder.Models;

IntranetServer.Create(null, args).Run();

/// <summary>Builds the server; tests run it in-process with Create(url) and read StateOf(app).</summary>
public static class IntranetServer
{
    public const string DefaultUrl = "http://127.0.0.1:49300";

    /// <summary>A server on url (or --urls from args, else DefaultUrl), with a fresh state from the seed.</summary>
    public static WebApplication Create(string url, string[] args = null, string seedFile = null)
    {
        var builder = WebApplication.CreateBuilder(args ?? Array.Empty<string>());
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });
        var s = State.Load(seedFile);
        builder.Services.AddSingleton(s);
        var app = builder.Build();
        app.Use(async (ctx, next) =>
        {
            try { await next(); }
            catch (Exception e) when (!ctx.Response.HasStarted)
            {
                ctx.Response.StatusCode = 500;
                await ctx.Response.WriteAsync("Error del servidor: " + e.Message);
            }
        });
        MapStart(app, s);
        MapCheckIn(app, s);
        MapBilling(app, s);
        MapHousekeeping(app, s);
        MapSupervision(app, s);
        MapTraceability(app, s);
        MapOrders(app, s);
        MapStocks(app, s);
        MapMechanisms(app, s);
        return app;
    }

    public static State StateOf(WebApplication app) => app.Services.GetRequiredService<State>();

    // ---------- helpers ----------

    public static IResult Json(object o) => Results.Json(o, State.Json);

    public static IResult Err(int code, string msg) => Results.Text(msg, "text/plain; charset=utf-8", null, code);

    public static IResult Done(int id, string name) => Json(new KeyValue { id = id, name = name });

    /// <summary>GET path: f runs under the state's lock.</summary>
    public static void Get(WebApplication app, State s, string path, Func<HttpRequest, IResult> f) =>
        app.MapGet("/api/" + path, (HttpRequest rq) => { lock (s) return f(rq); });

    /// <summary>POST path with a JSON body of T: f runs under the state's lock; a missing or bad body is a 400.</summary>
    public static void Post<T>(WebApplication app, State s, string path, Func<T, IResult> f) where T : class =>
        app.MapPost("/api/" + path, async (HttpRequest rq) =>
        {
            T body;
            try { body = await JsonSerializer.DeserializeAsync<T>(rq.Body, State.Json); }
            catch (JsonException e) { return Err(400, $"{path}: JSON inválido ({e.Message})"); }
            if (body == null) return Err(400, $"{path}: falta el cuerpo {typeof(T).Name}");
            lock (s) return f(body);
        });

    /// <summary>An int query parameter, or null when absent or not a number.</summary>
    public static int? QInt(HttpRequest rq, string key) => int.TryParse(rq.Query[key], out var v) ? v : null;

    static IResult NoRoom(int id) => Err(404, $"No existe la habitación {id}");

    // ---------- start: zones, suites, payment forms, parameters, cards ----------

    static void MapStart(WebApplication app, State s)
    {
        Get(app, s, "GetImagesZones", rq => Json(s.Zones));
        Get(app, s, "GetImagesSuites", rq => Json(s.Suites.Select(x => new SuitesModel
        {
            id = x.Id, Imagen = x.Images.FirstOrDefault(), Imagenes = x.Images,
        })));
        Get(app, s, "GetPaymentForms", rq => Json(s.PaymentForms));
        Get(app, s, "GetParameters", rq => Json(new[] { s.Parameters }));
        // Cash server: the cards enabled for check-in, with the room each one is linked to.
        Get(app, s, "GetCardsEnabled", rq => Json(s.Cards.Where(c => c.State == 1)));
    }

    // ---------- check-in ----------

    static void MapCheckIn(WebApplication app, State s)
    {
        Get(app, s, "GetHabsDispo", rq =>
        {
            if (QInt(rq, "idZona") is not int zone) return Err(400, "GetHabsDispo: falta idZona");
            return Json(s.Rooms.Where(r => r.Zone == zone && (r.State == RoomState.Free || r.State == RoomState.Reserved))
                .Select(s.Habita));
        });
        Get(app, s, "GetServicios", rq =>
        {
            if (QInt(rq, "idSuite") is not int suite) return Err(400, "GetServicios: falta idSuite");
            return Json(s.Services.Where(x => x.Prices.ContainsKey(suite)).Select(x => new KeyValue
            {
                id = x.Id, name = $"{x.Name} ${x.Prices[suite]:0}", idAux = x.IdAlquiler, valDefecto = x.IsDefault,
            }));
        });
        Get(app, s, "GetVehiculos", rq => Json(s.Vehicles));
        Post<Registro>(app, s, "PostRegistro", reg =>
        {
            var id = reg.mesa?.idMesa ?? 0;
            var r = s.Room(id);
            if (r == null) return NoRoom(id);
            if (r.State != RoomState.Free && r.State != RoomState.Reserved)
                return Err(400, $"La habitación {r.Name} no está libre ({RoomState.Name(r.State)})");
            var svc = s.Services.FirstOrDefault(x => x.Id == reg.idServicio);
            if (svc == null || !svc.Prices.ContainsKey(r.Suite))
                return Err(400, $"El servicio {reg.idServicio} no existe para la suite de la habitación {r.Name}");
            MyCard card = null;
            if (!string.IsNullOrEmpty(reg.IdTarjeta))
            {
                card = s.Cards.FirstOrDefault(c => c.CodeCard == reg.IdTarjeta && c.State == 1);
                if (card == null) return Err(400, $"La tarjeta {reg.IdTarjeta} no está habilitada");
                if (card.IdMesa != 0 && card.IdMesa != r.Id)
                    return Err(400, $"La tarjeta {reg.IdTarjeta} está en uso en la habitación {card.IdMesa}");
            }
            r.Guest = reg.identifica;
            r.Vehicle = reg.idTipoCar;
            r.Devuelta = false;
            r.CauDevuelta = null;
            var o = s.OpenOrder(r, svc.Id, DateTime.Now);
            o.Card = reg.IdTarjeta;
            o.User = reg.nameUsu;
            if (card != null) card.IdMesa = r.Id;
            return Done(r.Id, o.No);
        });
    }

    // ---------- billing and orders ----------

    static void MapBilling(WebApplication app, State s)
    {
        Get(app, s, "GetRoomsBilling", rq => Json(s.Rooms.Where(r => s.OpenOrderOf(r.Id) != null).OrderBy(r => r.Id)
            .Select(r => new KeyValue { id = r.Id, name = r.Name, idAux = int.TryParse(s.OpenOrderOf(r.Id).No, out var n) ? n : 0 })));
        // IdOrdenPedido is the app's last order number, which may belong to another room: the
        // room's own open order is what is billed.
        Get(app, s, "GetDataRoom", rq =>
        {
            if (QInt(rq, "IdRoom") is not int id) return Err(400, "GetDataRoom: falta IdRoom");
            var r = s.Room(id);
            if (r == null) return NoRoom(id);
            var o = s.OpenOrderOf(id);
            if (o == null) return Err(404, $"La habitación {r.Name} no tiene una orden abierta");
            return Json(new[] { new BillingModel
            {
                IdHabitacion = r.Id, IdOrdenPedido = o.No, Suite = s.SuiteOf(r)?.Name, Entrada = o.Opened,
                TotalPendiente = o.Total, TotalPago = o.Payments.Sum(p => p.Valor), CsFrmPagos = new(),
            } });
        });
        Post<BillingModel>(app, s, "PostBilling", b =>
        {
            var r = s.Room(b.IdHabitacion);
            if (r == null) return NoRoom(b.IdHabitacion);
            var o = s.OpenOrderOf(r.Id);
            if (o == null) return Err(400, $"La habitación {r.Name} no tiene una orden abierta");
            var pays = b.CsFrmPagos ?? new();
            if (pays.Count == 0) return Err(400, "Ingrese pagos.");
            decimal withChange = 0;
            foreach (var p in pays)
            {
                // The app posts a form's alternate id (idAux); its own id is taken too.
                var f = s.PaymentForms.FirstOrDefault(x => x.idAux == p.FrmPago?.id)
                        ?? s.PaymentForms.FirstOrDefault(x => x.id == p.FrmPago?.id);
                if (f == null) return Err(400, $"Forma de pago desconocida: {p.FrmPago?.id}");
                if (p.Valor <= 0) return Err(400, $"Valor inválido para {f.name}");
                if (f.valDefecto == true) withChange += p.Valor;
            }
            var paid = pays.Sum(p => p.Valor);
            if (paid < o.Total) return Err(400, $"Los pagos ({paid:0}) no cubren el valor pendiente ({o.Total:0}).");
            if (paid - o.Total > withChange) return Err(400, "Los pagos establecidos no permiten retornar cambio.");
            var now = DateTime.Now;
            o.Payments = pays;
            o.Closed = now;
            o.User = b.Usuario ?? o.User;
            foreach (var c in s.Cards.Where(c => c.IdMesa == r.Id)) c.IdMesa = 0;
            r.State = RoomState.Dirty;
            r.FechaSucia = r.FechaSale = now;
            r.Activity = Activity.CheckOut;
            r.Guest = null;
            r.Devuelta = false;
            r.CauDevuelta = null;
            return Done(r.Id, o.No);
        });
        Get(app, s, "GetRoomOccupied", rq => Json(s.Rooms.Where(r => r.State == RoomState.Occupied).Select(s.Habita)));
    }

    // ---------- housekeeping ----------

    static void MapHousekeeping(WebApplication app, State s)
    {
        Get(app, s, "GetActivities", rq => Json(s.Activities));
        Get(app, s, "GetCamareros", rq => Json(s.Camareros));
        Get(app, s, "GetLabores", rq => Json(s.Labores));
        Get(app, s, "GetTipNovedad", rq => Json(s.TipoNovedades));
        Get(app, s, "GetClaseNovedad", rq => Json(s.ClaseNovedades));
        // Rooms waiting for cleaning in a zone (-1 all); IsAllRooms adds occupied rooms and rooms
        // in maintenance. Rooms already in a cleaning are in GetHabCamar instead.
        Get(app, s, "GetHabSucias", rq =>
        {
            if (QInt(rq, "IdZona") is not int zone) return Err(400, "GetHabSucias: falta IdZona");
            var all = bool.TryParse(rq.Query["IsAllRooms"], out var a) && a;
            return Json(s.Rooms
                .Where(r => zone == -1 || r.Zone == zone)
                .Where(r => s.OpenCleaningOf(r.Id) == null)
                .Where(r => r.State == RoomState.Dirty || all && (r.State == RoomState.Occupied || r.State == RoomState.Maintenance))
                .Select(s.Habita));
        });
        Get(app, s, "GetHabCamar", rq =>
        {
            var who = QInt(rq, "pIdCamar");
            return Json(s.Cleanings.Where(c => c.End == null && (who == null || c.Camarero == who))
                .OrderBy(c => c.Start).Select(c => s.Habita(s.Room(c.Room))));
        });
        Post<CamarIn>(app, s, "PostCamarIn", ci =>
        {
            var r = s.Room(ci.idMesa);
            if (r == null) return NoRoom(ci.idMesa);
            if (s.Camareros.All(c => c.IdCamarero != ci.idCamarera)) return Err(400, $"No existe el camarero {ci.idCamarera}");
            if (s.Labores.All(l => l.IdAccion != ci.idLabor)) return Err(400, $"No existe la labor {ci.idLabor}");
            if (s.OpenCleaningOf(r.Id) != null) return Err(400, $"La habitación {r.Name} ya está en aseo");
            if (r.State != RoomState.Dirty && r.State != RoomState.Occupied && r.State != RoomState.Maintenance)
                return Err(400, $"La habitación {r.Name} no está para asear ({RoomState.Name(r.State)})");
            if (s.Cleanings.Any(c => c.End == null && c.Camarero == ci.idCamarera))
                return Err(400, "Camarer@ ocupad@ con otra habitación");
            var c = new Cleaning
            {
                Id = s.Cleanings.Count == 0 ? 1 : s.Cleanings.Max(x => x.Id) + 1, Room = r.Id, Camarero = ci.idCamarera,
                Labor = ci.idLabor, Start = DateTime.Now, WasOccupied = r.State == RoomState.Occupied,
            };
            s.Cleanings.Add(c);
            if (!c.WasOccupied) r.State = RoomState.Cleaning;
            return Done(c.Id, r.Name);
        });
        // Ends the cleaning (by idCtrlCamar, else the room's open one); the room goes to
        // supervision, or stays occupied when it was a tidy-up of an occupied room.
        Post<CamarOut>(app, s, "PostCamarOut", co =>
        {
            var c = s.Cleanings.FirstOrDefault(x => x.End == null && co.idCtrlCamar > 0 && x.Id == co.idCtrlCamar)
                    ?? s.OpenCleaningOf(co.idMesa);
            if (c == null) return Err(404, $"No hay aseo abierto para la habitación {co.idMesa} (control {co.idCtrlCamar})");
            if (co.idMesa > 0 && co.idMesa != c.Room)
                return Err(400, $"El control {co.idCtrlCamar} es de la habitación {c.Room}, no de la {co.idMesa}");
            var novs = (co.novedadesSave ?? new()).Select(s.FillNovedad).ToList();
            if (novs.Any(n => s.TipoNovedades.All(t => t.idNovedad != n.idNovedad)))
                return Err(400, "Tipo de novedad desconocido");
            var r = s.Room(c.Room);
            c.End = DateTime.Now;
            c.Observa = co.observa;
            c.Novedades = novs;
            r.Novedades.AddRange(novs);
            r.Camarero = c.Camarero;
            if (!c.WasOccupied) r.State = RoomState.Supervision;
            return Done(c.Id, RoomState.Name(r.State));
        });
    }

    // ---------- supervision ----------

    static void MapSupervision(WebApplication app, State s)
    {
        Get(app, s, "GetHabsSupervisa", rq => Json(s.Rooms.Where(r => r.State == RoomState.Supervision).Select(s.Habita)));
        Post<Luces>(app, s, "PostLucesOn", l =>
        {
            var r = s.Room(l.numHab);
            if (r == null) return NoRoom(l.numHab);
            s.Commands.Add(new DeviceCommand { Kind = "Luces", Room = r.Id, Active = true, At = DateTime.Now });
            foreach (var m in s.Mechanisms.Where(m => m.IdRoom == r.Id && m.Name.StartsWith("Luces"))) m.On = true;
            return Done(r.Id, "Luces encendidas");
        });
        Get(app, s, "GetListaChequeo", rq => Json(s.Preguntas));
        Get(app, s, "GetPreguntasPorNivel", rq => Json(new[] { s.PreguntasPorNivel }));
        // Fit frees the room; not fit sends it back to cleaning as returned, with the failed items
        // (lsChequeo rows with cumple true: the app marks a failed item that way); mto puts it in
        // maintenance with its incidents.
        Post<ReporteSupervisa>(app, s, "PostSupervisa", rep =>
        {
            var r = s.Room(rep.idMesa);
            if (r == null) return NoRoom(rep.idMesa);
            if (r.State != RoomState.Supervision)
                return Err(400, $"La habitación {r.Name} no está por supervisar ({RoomState.Name(r.State)})");
            var novs = (rep.novedadesSave ?? new()).Select(s.FillNovedad).ToList();
            var failed = string.Join(", ", (rep.lsChequeo ?? new()).Where(q => q.cumple)
                .Select(q => q.name ?? s.Preguntas.FirstOrDefault(p => p.id == q.id)?.name));
            var now = DateTime.Now;
            s.Supervisions.Add(new SupervisionRecord
            {
                Room = r.Id, At = now, Apta = rep.apta && !rep.mto, Mto = rep.mto, Failed = failed, Novedades = novs,
            });
            if (rep.mto)
            {
                r.State = RoomState.Maintenance;
                r.Activity = Activity.Maintenance;
                r.Novedades = novs;
                r.FechaSucia = now;
            }
            else if (rep.apta)
            {
                r.State = RoomState.Free;
                r.Devuelta = false;
                r.CauDevuelta = null;
                r.Novedades = new();
            }
            else
            {
                r.State = RoomState.Dirty;
                r.Activity = Activity.Returned;
                r.Devuelta = true;
                r.CauDevuelta = failed == "" ? "No apta" : failed;
                r.FechaSucia = now;
            }
            return Done(r.Id, RoomState.Name(r.State));
        });
    }

    // ---------- traceability ----------

    static readonly string[] DateFormats = { "yyyy-MM-dd H:m", "yyyy-MM-dd H:m:s", "yyyy-MM-dd", "yyyy-MM-ddTH:m:s" };

    static DateTime? ParseDate(string v) =>
        DateTime.TryParseExact(v?.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    static void MapTraceability(WebApplication app, State s)
    {
        Get(app, s, "GetWaiters", rq => Json(s.Camareros));
        // Cleaning records whose time span meets [Desde, Hasta] (Hasta counts to the end of its
        // minute); IdCamarera -1 is every housekeeper.
        Get(app, s, "GetTraceability", rq =>
        {
            var who = QInt(rq, "IdCamarera") ?? -1;
            if (ParseDate(rq.Query["Desde"]) is not DateTime from) return Err(400, "GetTraceability: Desde inválido");
            if (ParseDate(rq.Query["Hasta"]) is not DateTime to) return Err(400, "GetTraceability: Hasta inválido");
            to = to.AddMinutes(1);
            var now = DateTime.Now;
            return Json(s.Cleanings
                .Where(c => (who == -1 || c.Camarero == who) && c.Start < to && (c.End ?? now) >= from)
                .OrderBy(c => c.Start)
                .Select(c =>
                {
                    var r = s.Room(c.Room);
                    return new TraceabilityWaiterModel
                    {
                        NameCamarera = s.CamareroName(c.Camarero), IdMesas = r?.Name ?? c.Room.ToString(),
                        NameSuite = r == null ? "" : s.SuiteOf(r)?.Name,
                        NameTipoLabor = s.Labores.FirstOrDefault(l => l.IdAccion == c.Labor)?.NameAccion,
                        FecIngreso = c.Start.ToString("yyyy-MM-dd HH:mm"), FecSalida = c.End?.ToString("yyyy-MM-dd HH:mm") ?? "",
                    };
                }));
        });
    }

    // ---------- orders ----------

    static void MapOrders(WebApplication app, State s)
    {
        Get(app, s, "GetProductos", rq => Json(s.Products.OrderBy(p => p.ClassId).ThenBy(p => p.Name).Select(p =>
        {
            var c = s.ProductClasses.FirstOrDefault(x => x.Id == p.ClassId);
            return new
            {
                IdProducto = p.Id, IdClase = p.ClassId, NameClase = c?.Name, ShortNameClase = c?.ShortName,
                NameProducto = p.Name, Costo = p.Price,
            };
        })));
        // Occupied rooms with their guest, checked in when the room's open order was opened.
        Get(app, s, "GetHabsHuesp", rq => Json(s.Rooms.Where(r => r.State == RoomState.Occupied && s.OpenOrderOf(r.Id) != null)
            .OrderBy(r => r.Id).Select(r => new HabHuesp
            {
                idMesa = r.Id, NameMesa = r.Name, idZona = r.Zone, NameTitular = r.Guest,
                CheckInn = s.OpenOrderOf(r.Id).Opened.ToString("dd/MM/yy HH:mm"),
            })));
        // Adds the lines, priced from their products, to the room's open order (the room's own,
        // whatever order number the app sends).
        Post<Pedido>(app, s, "PostPedido", p =>
        {
            var r = s.Room(p.idMesa);
            if (r == null) return NoRoom(p.idMesa);
            var o = s.OpenOrderOf(r.Id);
            if (o == null) return Err(400, $"La habitación {r.Name} no tiene una orden abierta");
            var lines = p.detalle ?? new();
            if (lines.Count == 0) return Err(400, "El pedido no tiene productos");
            if (lines.Any(l => l.cant <= 0 || s.Products.All(x => x.Id != l.idProducto)))
                return Err(400, "Producto o cantidad inválidos");
            foreach (var l in lines)
            {
                var prod = s.Products.First(x => x.Id == l.idProducto);
                o.Lines.Add(new OrderLine { ProductId = prod.Id, Name = prod.Name, Quantity = l.cant, Price = prod.Price, Note = l.aclaracion });
            }
            return Done(r.Id, o.No);
        });
    }

    // ---------- stocks ----------

    static void MapStocks(WebApplication app, State s)
    {
        Get(app, s, "GetBodegas", rq => Json(s.Bodegas));
        Get(app, s, "GetStocks", rq =>
        {
            var id = QInt(rq, "bodegaId");
            if (id == null || s.Bodegas.All(b => b.id != id)) return Err(404, $"No existe la bodega {rq.Query["bodegaId"]}");
            return Json(s.Stocks.Where(x => x.BodegaId == id));
        });
        // Records the print command for the machine's printer and answers the printed list.
        Get(app, s, "PrintStocks", rq =>
        {
            var id = QInt(rq, "BodegaId");
            if (id == null || s.Bodegas.All(b => b.id != id)) return Err(404, $"No existe la bodega {rq.Query["BodegaId"]}");
            s.Commands.Add(new DeviceCommand { Kind = "Imprimir", Target = id.Value, Machine = QInt(rq, "MaquinaId") ?? 0, At = DateTime.Now });
            return Json(s.Stocks.Where(x => x.BodegaId == id));
        });
    }

    // ---------- mechanisms ----------

    static void MapMechanisms(WebApplication app, State s)
    {
        Get(app, s, "GetRoomsMechanisms", rq => Json(s.Rooms.OrderBy(r => r.Id).Select(s.Habita)));
        Get(app, s, "GetCausesMechanisms", rq => Json(s.Causes));
        Get(app, s, "GetMechanisms", rq =>
        {
            if (QInt(rq, "IdRoom") is not int id) return Err(400, "GetMechanisms: falta IdRoom");
            if (s.Room(id) == null) return NoRoom(id);
            return Json(s.Mechanisms.Where(m => m.IdRoom == id).OrderBy(m => m.IdMechanism).Select(m => new MechanismModel
            {
                IdRoom = m.IdRoom, IdMechanism = m.IdMechanism, NameMechanism = m.Name, Active = m.On,
            }));
        });
        Post<MechanismModel>(app, s, "PostMechanism", m =>
        {
            var r = s.Room(m.IdRoom);
            if (r == null) return NoRoom(m.IdRoom);
            var mech = s.Mechanisms.FirstOrDefault(x => x.IdRoom == m.IdRoom && x.IdMechanism == m.IdMechanism);
            if (mech == null) return Err(404, $"La habitación {r.Name} no tiene el mecanismo {m.IdMechanism}");
            if (m.IdCause != 0 && s.Causes.All(c => c.id != m.IdCause)) return Err(400, $"No existe la causa {m.IdCause}");
            if (r.State == RoomState.Free && m.IdCause == 0) return Err(400, "Habitación libre, seleccione causa");
            mech.On = m.Active;
            s.Commands.Add(new DeviceCommand
            {
                Kind = "Mecanismo", Room = r.Id, Target = m.IdMechanism, Cause = m.IdCause, Active = m.Active, At = DateTime.Now,
            });
            return Done(m.IdMechanism, $"{mech.Name} {(m.Active ? "activado" : "desactivado")}");
        });
    }
}
