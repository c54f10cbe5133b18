namespace CalviTra.Mobile.Modelos;

/// <summary>
/// A user whose movements the dashboard shows, by the code ECC.API knows them by.
/// </summary>
public sealed class UsuarioDashboard
{
    public string? CodigoOperativo { get; set; }
}
