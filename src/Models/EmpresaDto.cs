namespace CalviTra.Mobile.Models;

/// <summary>
/// A company of the sample sign-in, by its own name.
/// </summary>
public sealed class EmpresaDto
{
    public int Id { get; set; }

    public string Nombre { get; set; } = string.Empty;
}
