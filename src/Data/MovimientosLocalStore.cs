using System.Text.Json;
using CalviTra.Mobile.Modelos;

namespace CalviTra.Mobile.Data;

/// <summary>
/// The local copy of the last dashboard report, as JSON in Preferences, for when ECC.API cannot be
/// reached. Reading gives an empty list while none was saved.
/// </summary>
public static class MovimientosLocalStore
{
    private const string LlaveMovimientos = "DashboardMovimientosReales";

    public static void GuardarDashboardMovimientosReales(List<MovimientoDashboard> movimientos)
    {
        Preferences.Default.Set(LlaveMovimientos, JsonSerializer.Serialize(movimientos));
    }

    public static List<MovimientoDashboard> ObtenerMovimientosLocalesOperativos()
    {
        var json = Preferences.Default.Get(LlaveMovimientos, string.Empty);

        return string.IsNullOrWhiteSpace(json)
            ? []
            : JsonSerializer.Deserialize<List<MovimientoDashboard>>(json) ?? [];
    }
}
