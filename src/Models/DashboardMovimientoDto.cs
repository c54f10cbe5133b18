using System.Globalization;

namespace CalviTra.Mobile.Models;

/// <summary>
/// One movement of the dashboard answer. The project file also names it ApiDashboardMovimientoDto,
/// the row that the dashboard's latest-movements template binds.
/// </summary>
public sealed class DashboardMovimientoDto
{
    public int Id { get; set; }

    public DateTime Fecha { get; set; }

    public string Banco { get; set; } = string.Empty;

    public string Cuenta { get; set; } = string.Empty;

    public string TipoMovimiento { get; set; } = string.Empty;

    public string Concepto { get; set; } = string.Empty;

    public decimal Deposito { get; set; }

    public decimal Cargo { get; set; }

    /// <summary>
    /// A deposit shows positive and a charge negative, in es-MX currency.
    /// </summary>
    public string ImporteTexto =>
        (Deposito - Cargo).ToString("C2", CultureInfo.GetCultureInfo("es-MX"));

    public string FechaTexto =>
        Fecha.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
}
