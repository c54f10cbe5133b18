namespace CalviTra.Mobile.Models;

/// <summary>
/// One account's deposits and charges in the dashboard period.
/// </summary>
public sealed class DashboardCuentaDto
{
    public string Banco { get; set; } = string.Empty;

    public string Cuenta { get; set; } = string.Empty;

    public decimal Depositos { get; set; }

    public decimal Cargos { get; set; }
}
