namespace CalviTra.Mobile.Modelos;

/// <summary>
/// The dashboard figures as the server summarises them.
/// </summary>
public sealed class ResumenDashboard
{
    public decimal TotalDepositos { get; set; }

    public decimal TotalCargos { get; set; }

    public int CantidadMovimientos { get; set; }

    public int CantidadCuentas { get; set; }

    public string Usuario { get; set; } = string.Empty;

    public string Empresa { get; set; } = string.Empty;
}
