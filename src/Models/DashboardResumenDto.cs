namespace CalviTra.Mobile.Models;

/// <summary>
/// The dashboard answer for a period: its figures, the totals per account and its movements,
/// newest first.
/// </summary>
public sealed class DashboardResumenDto
{
    public int MovimientosMes { get; set; }

    public decimal DepositosMes { get; set; }

    public decimal CargosMes { get; set; }

    public int CuentasConMovimiento { get; set; }

    public List<DashboardCuentaDto> Cuentas { get; set; } = new();

    public List<DashboardMovimientoDto> UltimosMovimientos { get; set; } = new();
}
