namespace CalviTra.Mobile.Models;

public sealed class CodigoMovimientoDto
{
    public int Id { get; set; }

    public string Codigo { get; set; } = string.Empty;

    public string Descripcion { get; set; } = string.Empty;

    /// <summary>
    /// The picker text, e.g. "DEP - Depósito bancario".
    /// </summary>
    public string TextoCompleto => $"{Codigo} - {Descripcion}";
}
