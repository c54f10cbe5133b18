namespace CalviTra.Mobile.Models;

/// <summary>
/// A bank account of the catalogue; Saldo is its current balance.
/// </summary>
public sealed class CuentaBancoDto
{
    public int Id { get; set; }

    public string Banco { get; set; } = string.Empty;

    public string Cuenta { get; set; } = string.Empty;

    public string Clabe { get; set; } = string.Empty;

    public decimal Saldo { get; set; }

    public string Sucursal { get; set; } = string.Empty;

    /// <summary>
    /// The picker text, e.g. "Santander - 65504305845".
    /// </summary>
    public string TextoCompleto => $"{Banco} - {Cuenta}";
}
