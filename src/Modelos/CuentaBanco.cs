namespace CalviTra.Mobile.Modelos;

/// <summary>
/// A bank account of the dashboard list; Codigo and BasesDatos together identify it.
/// </summary>
public sealed class CuentaBanco
{
    public string Codigo { get; set; } = string.Empty;

    public string Nombre { get; set; } = string.Empty;

    public string Descripcion { get; set; } = string.Empty;

    public string Alias { get; set; } = string.Empty;

    public string Hoja { get; set; } = string.Empty;

    public string BasesDatos { get; set; } = string.Empty;
}
