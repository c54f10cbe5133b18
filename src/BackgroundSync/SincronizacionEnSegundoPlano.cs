using CalviTra.Mobile.Services;

namespace CalviTra.Mobile.BackgroundSync;

/// <summary>
/// Starts the user's sync without waiting for it, at most once per interval (the last start is kept
/// in Preferences), and only with a real connection and saved credentials; the outcome is
/// registered as the sync notice or info.
/// </summary>
public static class SincronizacionEnSegundoPlano
{
    private const string LlaveUltimaEjecucionUtc = "SincronizacionSegundoPlano.UltimaEjecucionUtc";

    private static readonly TimeSpan Intervalo = TimeSpan.FromMinutes(15);

    public static void EjecutarSiCorrespondeAhora()
    {
        var ultimaEjecucion = Preferences.Default.Get(LlaveUltimaEjecucionUtc, DateTime.MinValue);

        if (DateTime.UtcNow - ultimaEjecucion < Intervalo || !ConectividadEquipo.HayConexionReal())
            return;

        Preferences.Default.Set(LlaveUltimaEjecucionUtc, DateTime.UtcNow);

        _ = EjecutarAsync();
    }

    private static async Task EjecutarAsync()
    {
        var credenciales = await ClienteApi.ObtenerCredencialesGuardadasAsync();

        if (string.IsNullOrWhiteSpace(credenciales.CodigoUsuario) ||
            string.IsNullOrWhiteSpace(credenciales.Clave))
            return;

        var resultado = await SincronizacionMovimientosUsuario.SincronizarAlIngresarAsync(
            new ClienteApi(),
            credenciales.CodigoUsuario,
            credenciales.Clave);

        if (resultado.Correcto)
            ConexionPerfilEquipoService.RegistrarInfoGeneralSincronizacion(resultado.EstadoOperativo);
        else
            ConexionPerfilEquipoService.RegistrarAvisoGeneralSincronizacion(resultado.Mensaje);
    }
}
