// Stand-in for ECC.API, the company server: a minimal API on this machine that answers what the
// app asks. Companies and movements are the app's own sample services (FakeLoginService and
// FakeMovimientosService, compiled in from src/), so saved edits last while it runs. Sign-in checks
// the users below and issues a token per sign-in; every other route needs a live token, and the
// X-Usuario header, when sent, must be that token's user.
// Start: dotnet run --project stubs/EccApi -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var login = new FakeLoginService();
var datos = new FakeMovimientosService();
var sesiones = new ConcurrentDictionary<string, UsuarioSesionDto>();

// Login, password, profile and the profile's access flag.
var usuarios = new[]
{
    (Login: "usuario.demo", Contrasena: "Demo2026", Perfil: "Administrador", Bandera: "2"),
    (Login: "salamanca", Contrasena: "Demo2026", Perfil: "Salamanca", Bandera: "4"),
    (Login: "lectura", Contrasena: "Demo2026", Perfil: "Lectura1", Bandera: "5"),
    (Login: "captura", Contrasena: "Demo2026", Perfil: "Captura", Bandera: "6")
};

app.MapGet("/api/empresas", async () =>
    (await login.ObtenerEmpresasAsync())
        .Select(empresa => new ApiEmpresaDto { Id = empresa.Id, Empresa = empresa.Nombre }));

app.MapPost("/api/login", async (SolicitudLogin solicitud) =>
{
    var empresa = (await login.ObtenerEmpresasAsync()).FirstOrDefault(item => item.Id == solicitud.EmpresaId);
    var indice = Array.FindIndex(usuarios, item =>
        item.Login.Equals(solicitud.Usuario?.Trim(), StringComparison.OrdinalIgnoreCase)
        && item.Contrasena == solicitud.Contrasena);

    if (empresa is null)
        return new ResultadoLoginDto { Mensaje = "La empresa seleccionada no existe." };

    if (indice < 0)
        return new ResultadoLoginDto { Mensaje = "Usuario o contraseña incorrectos." };

    var sesion = (await login.IniciarSesionAsync(usuarios[indice].Login, solicitud.Contrasena!, empresa))!;

    sesion.UsuarioId = indice + 1;
    sesion.NombreCompleto = $"Usuario {usuarios[indice].Login}";
    sesion.PerfilId = indice + 1;
    sesion.Perfil = usuarios[indice].Perfil;
    sesion.BanderaAcceso = usuarios[indice].Bandera;
    sesion.Token = Guid.NewGuid().ToString("N");

    sesiones[sesion.Token] = sesion;

    return new ResultadoLoginDto { Exitoso = true, Usuario = sesion };
});

var api = app.MapGroup("/api").AddEndpointFilter(async (contexto, siguiente) =>
{
    var solicitud = contexto.HttpContext.Request;
    var autorizacion = solicitud.Headers.Authorization.ToString();
    var usuario = solicitud.Headers["X-Usuario"].ToString();

    var valida = autorizacion.StartsWith("Bearer ", StringComparison.Ordinal)
        && sesiones.TryGetValue(autorizacion["Bearer ".Length..], out var sesion)
        && (usuario.Length == 0 || usuario.Equals(sesion.Login, StringComparison.OrdinalIgnoreCase));

    return valida
        ? await siguiente(contexto)
        : Results.Json(new { mensaje = "La sesión no es válida o ya venció. Inicie sesión nuevamente." }, statusCode: 401);
});

api.MapGet("/estado", () => new { servidor = "ECC.API" });

api.MapGet("/catalogos/tipos-movimiento", () => datos.ObtenerTiposMovimientoAsync());
api.MapGet("/catalogos/codigos", () => datos.ObtenerCodigosAsync());
api.MapGet("/catalogos/clasificadores", () => datos.ObtenerClasificadoresAsync());
api.MapGet("/catalogos/cuentas", () => datos.ObtenerCuentasAsync());

api.MapPost("/movimientos/consulta", (ConsultaMovimientos consulta) =>
    datos.ConsultarAsync(consulta.FechaInicial, consulta.FechaFinal, consulta.TipoMovimiento, consulta.TextoBusqueda));

// An unknown id answers a JSON null, as the sample service gives null.
api.MapGet("/movimientos/{id:int}", async (int id) =>
    await datos.ObtenerPorIdAsync(id) is { } movimiento
        ? Results.Json(movimiento)
        : Results.Content("null", "application/json"));

api.MapPut("/movimientos/{id:int}", (int id, MovimientoDto movimiento) =>
{
    movimiento.Id = id;
    return datos.GuardarAsync(movimiento);
});

// The period's figures, per-account totals and movements, newest first.
api.MapGet("/dashboard", async (DateTime fechaInicial, DateTime fechaFinal) =>
{
    var movimientos = await datos.ConsultarAsync(fechaInicial, fechaFinal, null, null);

    return new DashboardResumenDto
    {
        MovimientosMes = movimientos.Count,
        DepositosMes = movimientos.Sum(movimiento => movimiento.Deposito),
        CargosMes = movimientos.Sum(movimiento => movimiento.Cheques),
        CuentasConMovimiento = movimientos.Select(movimiento => movimiento.CuentaBancoId).Distinct().Count(),
        Cuentas = movimientos
            .GroupBy(movimiento => (movimiento.Banco, movimiento.CuentaBanco))
            .Select(grupo => new DashboardCuentaDto
            {
                Banco = grupo.Key.Banco,
                Cuenta = grupo.Key.CuentaBanco,
                Depositos = grupo.Sum(movimiento => movimiento.Deposito),
                Cargos = grupo.Sum(movimiento => movimiento.Cheques)
            })
            .ToList(),
        UltimosMovimientos = movimientos
            .OrderByDescending(movimiento => movimiento.FechaMovimiento)
            .ThenByDescending(movimiento => movimiento.Id)
            .Select(movimiento => new DashboardMovimientoDto
            {
                Id = movimiento.Id,
                Fecha = movimiento.FechaMovimiento,
                Banco = movimiento.Banco,
                Cuenta = movimiento.CuentaBanco,
                TipoMovimiento = movimiento.TipoMovimiento,
                Concepto = movimiento.Concepto,
                Deposito = movimiento.Deposito,
                Cargo = movimiento.Cheques
            })
            .ToList()
    };
});

app.Run();

record SolicitudLogin(string? Usuario, string? Contrasena, int EmpresaId);

record ConsultaMovimientos(DateTime FechaInicial, DateTime FechaFinal, TipoMovimientoDto? TipoMovimiento, string? TextoBusqueda);
