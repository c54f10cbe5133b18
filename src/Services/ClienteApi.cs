using System.Text.Json;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Modelos;
using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Services;

/// <summary>
/// The dashboard's access to ECC.API through the registered ApiClient, and the connection status
/// its panel shows. Each call sends codigo as the user and clave as the session token. The summary,
/// the report and the latest rows all come from one dashboard answer; with test data enabled that
/// answer and the accounts come from the sample services and nothing is sent.
/// </summary>
public sealed class ClienteApi
{
    private const string FuenteServidor = "ECC.API";
    private const string FuenteRespaldoLan = "ECC.API por LAN";
    private const string FuenteDatosPrueba = "Datos de prueba";

    // The probe of ECC.API gives null when it answered, else why it did not. A status read after it
    // ended starts the next one and, while that runs, reports the ended one (_sondeoTerminado).
    private static Task<string?>? _sondeo;
    private static Task<string?>? _sondeoTerminado;
    private static string? _claveSondeada;

    private static bool _operandoSinConexion;

    private readonly ApiClient _apiClient = ObtenerApiClient();

    /// <summary>
    /// A setting, off by default, in the settings container.
    /// </summary>
    public static bool UsandoDatosPruebaHabilitados
    {
        get => Preferences.Default.Get(nameof(UsandoDatosPruebaHabilitados), false, ApiClient.ContenedorConfiguracion);
        set => Preferences.Default.Set(nameof(UsandoDatosPruebaHabilitados), value, ApiClient.ContenedorConfiguracion);
    }

    /// <summary>
    /// The login and token SesionActual.GuardarAsync saved; null where nothing is saved.
    /// </summary>
    public static async Task<(string? CodigoUsuario, string? Clave)> ObtenerCredencialesGuardadasAsync() =>
        (await SecureStorage.Default.GetAsync(SesionActual.LlaveCodigoUsuario),
         await SecureStorage.Default.GetAsync(SesionActual.LlaveClave));

    /// <summary>
    /// With a network, each read after the last probe ended starts a new probe of ECC.API with the
    /// session's credentials. The session's first probe, and the first after
    /// InvalidarCachesInterconexionTemporales, reports ProbandoConexionLocal until it ends; later
    /// ones report the previous answer meanwhile.
    /// </summary>
    public static Task<EstadoOperativo> ObtenerEstadoOperativoAsync()
    {
        if (UsandoDatosPruebaHabilitados)
        {
            return Task.FromResult(new EstadoOperativo
            {
                RedDisponible = true,
                ServidorDisponible = true,
                UltimaFuente = FuenteDatosPrueba
            });
        }

        var red = ConectividadEquipo.ObtenerEstado();

        if (!red.Conectado)
        {
            return Task.FromResult(new EstadoOperativo
            {
                UltimoErrorRed = $"{red.Mensaje}. {red.Detalle}",
                OperandoSinConexion = _operandoSinConexion
            });
        }

        var clave = UsuarioSesion.Clave;

        if (_sondeo is null || _claveSondeada != clave)
        {
            _claveSondeada = clave;
            _sondeoTerminado = null;
            _sondeo = SondearAsync(UsuarioSesion.CodigoUsuario, clave);
        }
        else if (_sondeo.IsCompleted)
        {
            _sondeoTerminado = _sondeo;
            _sondeo = SondearAsync(UsuarioSesion.CodigoUsuario, clave);
        }

        var sondeo = _sondeo.IsCompleted ? _sondeo : _sondeoTerminado ?? _sondeo;
        var apiClient = ObtenerApiClient();

        return Task.FromResult(new EstadoOperativo
        {
            RedDisponible = true,
            ProbandoConexionLocal = !sondeo.IsCompleted,
            ServidorDisponible = sondeo.IsCompleted && sondeo.Result is null,
            UsaRespaldoLan = apiClient.UsaRespaldoLan,
            UltimaFuente = apiClient.UsaRespaldoLan ? FuenteRespaldoLan : FuenteServidor,
            UltimoErrorAutenticacion = sondeo.IsCompleted ? sondeo.Result : null,
            OperandoSinConexion = _operandoSinConexion
        });
    }

    /// <summary>
    /// Forgets the probe and the LAN choice, so the next status read probes the main address again.
    /// </summary>
    public static void InvalidarCachesInterconexionTemporales()
    {
        _sondeo = null;
        ObtenerApiClient().UsaRespaldoLan = false;
    }

    public async Task<ResumenDashboard> ObtenerDashboardAsync(string codigoUsuario, string clave, DateTime fechaInicial, DateTime fechaFinal)
    {
        var resumen = await ObtenerResumenAsync(codigoUsuario, clave, fechaInicial, fechaFinal);

        return new ResumenDashboard
        {
            TotalDepositos = resumen.DepositosMes,
            TotalCargos = resumen.CargosMes,
            CantidadMovimientos = resumen.MovimientosMes,
            CantidadCuentas = resumen.CuentasConMovimiento,
            Usuario = SesionActual.Usuario?.NombreCompleto ?? string.Empty,
            Empresa = SesionActual.Usuario?.Empresa ?? string.Empty
        };
    }

    /// <summary>
    /// The period's movements of the selected user, each account named by its number (Codigo) and
    /// bank (NombreCuenta and BasesDatos), as the catalogue accounts are.
    /// </summary>
    public async Task<List<MovimientoDashboard>> ObtenerMovimientosReporteDashboardAsync(string codigoUsuario, string clave, DateTime fechaInicial, DateTime fechaFinal, UsuarioDashboard usuarioSeleccionado)
    {
        var resumen = await ObtenerResumenAsync(usuarioSeleccionado.CodigoOperativo ?? codigoUsuario, clave, fechaInicial, fechaFinal);

        return resumen.UltimosMovimientos
            .Select(movimiento => new MovimientoDashboard
            {
                Fecha = movimiento.Fecha,
                TipoMovimiento = movimiento.Deposito > 0 ? "DEP" : "CHQ",
                Descripcion = movimiento.Concepto,
                IngresoBanco = movimiento.Deposito,
                CargoBanco = movimiento.Cargo,
                Codigo = movimiento.Cuenta,
                NombreCuenta = movimiento.Banco,
                BasesDatos = movimiento.Banco
            })
            .ToList();
    }

    public async Task<List<CuentaBanco>> ObtenerCuentasBancoSeguroAsync(string codigoUsuario, string clave)
    {
        var cuentas = UsandoDatosPruebaHabilitados
            ? await new FakeMovimientosService().ObtenerCuentasAsync()
            : await _apiClient.GetAsync<List<CuentaBancoDto>>("api/catalogos/cuentas", clave, codigoUsuario);

        return cuentas
            .Select(cuenta => new CuentaBanco
            {
                Codigo = cuenta.Cuenta,
                Nombre = cuenta.Banco,
                Descripcion = cuenta.Sucursal,
                BasesDatos = cuenta.Banco
            })
            .ToList();
    }

    public async Task<List<ApiDashboardMovimientoDto>> ObtenerUltimosMovimientosDashboardAsync(string codigoUsuario, string clave, DateTime fechaInicial, DateTime fechaFinal) =>
        (await ObtenerResumenAsync(codigoUsuario, clave, fechaInicial, fechaFinal)).UltimosMovimientos;

    /// <summary>
    /// A failed request marks the app as working without connection until one succeeds.
    /// </summary>
    private async Task<DashboardResumenDto> ObtenerResumenAsync(string codigoUsuario, string clave, DateTime fechaInicial, DateTime fechaFinal)
    {
        if (UsandoDatosPruebaHabilitados)
            return await new FakeDashboardService().ObtenerDashboardAsync();

        try
        {
            var resumen = await _apiClient.GetAsync<DashboardResumenDto>(
                $"api/dashboard?fechaInicial={fechaInicial:yyyy-MM-dd}&fechaFinal={fechaFinal:yyyy-MM-dd}",
                clave,
                codigoUsuario);

            _operandoSinConexion = false;

            return resumen;
        }
        catch
        {
            _operandoSinConexion = true;
            throw;
        }
    }

    private static async Task<string?> SondearAsync(string? codigoUsuario, string? clave)
    {
        if (string.IsNullOrWhiteSpace(codigoUsuario) || string.IsNullOrWhiteSpace(clave))
            return "No hay una sesión iniciada en el equipo.";

        try
        {
            await ObtenerApiClient().GetAsync<JsonElement>("api/estado", clave, codigoUsuario);

            return null;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    private static ApiClient ObtenerApiClient() =>
        IPlatformApplication.Current!.Services.GetRequiredService<ApiClient>();
}
