/*
 * Fetches the movements from the first of the current month up to today through ClienteApi and
 * overwrites the stored local copy with them. The outcome comes back as a ResultadoSincronizacion,
 * and any exception becomes a failed result carrying its message instead of reaching the caller.
 */
using CalviTra.Mobile.Data;
using CalviTra.Mobile.Modelos;
using CalviTra.Mobile.Services;

namespace CalviTra.Mobile.BackgroundSync;

/// <summary>
/// Downloads the user's report for the current month and keeps it as the local copy.
/// </summary>
public static class SincronizacionMovimientosUsuario
{
    public static async Task<ResultadoSincronizacion> SincronizarAlIngresarAsync(
        ClienteApi clienteApi,
        string codigoUsuario,
        string clave)
    {
        try
        {
            var hoy = DateTime.Today;

            // The UsuarioDashboard carries the same code, so the report is for codigoUsuario
            // itself.
            var movimientos = await clienteApi.ObtenerMovimientosReporteDashboardAsync(
                codigoUsuario,
                clave,
                new DateTime(hoy.Year, hoy.Month, 1),
                hoy,
                new UsuarioDashboard { CodigoOperativo = codigoUsuario });

            // Replaces the whole stored list, even with an empty one.
            MovimientosLocalStore.GuardarDashboardMovimientosReales(movimientos);

            return new ResultadoSincronizacion
            {
                Correcto = true,
                EstadoOperativo = await ClienteApi.ObtenerEstadoOperativoAsync()
            };
        }
        catch (Exception ex)
        {
            return new ResultadoSincronizacion { Mensaje = ex.Message };
        }
    }
}
