using System.Globalization;

namespace CalviTra.Mobile.Modelos;

/// <summary>
/// A movement of the dashboard report, also kept as the local copy. TipoMovimiento is "DEP" for a
/// deposit and "CHQ" for a charge; Codigo and BasesDatos name its account.
/// </summary>
public sealed class MovimientoDashboard
{
    public DateTime Fecha { get; set; }

    public string TipoMovimiento { get; set; } = string.Empty;

    public string Descripcion { get; set; } = string.Empty;

    public string Beneficiario { get; set; } = string.Empty;

    public string ConceptoParteFrancés { get; set; } = string.Empty;

    public string ConceptoParteFrances { get; set; } = string.Empty;

    public decimal Monto { get; set; }

    public decimal MontoTransaccion { get; set; }

    public decimal CargoBanco { get; set; }

    public decimal IngresoBanco { get; set; }

    public string Codigo { get; set; } = string.Empty;

    public string BasesDatos { get; set; } = string.Empty;

    public string NombreCuenta { get; set; } = string.Empty;

    // The latest-movements template binds these three, as it does on ApiDashboardMovimientoDto.
    public string Concepto => Descripcion;

    public string ImporteTexto =>
        (IngresoBanco - CargoBanco).ToString("C2", CultureInfo.GetCultureInfo("es-MX"));

    public string FechaTexto =>
        Fecha.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
}
