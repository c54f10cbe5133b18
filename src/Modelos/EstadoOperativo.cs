namespace CalviTra.Mobile.Modelos;

/// <summary>
/// What the dashboard's connection panel shows: the network, the probe of ECC.API and whether the
/// last dashboard data request failed.
/// </summary>
public sealed class EstadoOperativo
{
    public bool RedDisponible { get; set; }

    public string? UltimoErrorRed { get; set; }

    public bool ProbandoConexionLocal { get; set; }

    public bool ServidorDisponible { get; set; }

    public bool UsaRespaldoLan { get; set; }

    public string UltimaFuente { get; set; } = string.Empty;

    public string? UltimoErrorAutenticacion { get; set; }

    public bool OperandoSinConexion { get; set; }
}
