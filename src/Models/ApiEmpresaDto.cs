namespace CalviTra.Mobile.Models;

/// <summary>
/// A company as ECC.API lists it for the login picker, which shows Empresa.
/// </summary>
public sealed class ApiEmpresaDto
{
    public int Id { get; set; }

    public string Empresa { get; set; } = string.Empty;
}
