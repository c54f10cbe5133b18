/*
 * Holds one movement as ECC.API or FakeMovimientosService hands it to ApiMovimientosService, and
 * as GuardarAsync sends it back whole in a PUT. The read-only text properties derive display
 * strings from it: dates as dd/MM/yyyy in the invariant culture, and money as es-MX currency with
 * two decimals.
 */
using System.Globalization;

namespace CalviTra.Mobile.Models;

/// <summary>
/// One bank movement. Deposits keep their amount in Deposito; charges and cheques in Cheques.
/// </summary>
public sealed class MovimientoDto
{
    /// <summary>
    /// GuardarAsync puts Id in the request address, and ObtenerPorIdAsync looks movements up by it.
    /// </summary>
    public int Id { get; set; }

    public string Folio { get; set; } = string.Empty;

    public int CuentaBancoId { get; set; }

    public string Banco { get; set; } = string.Empty;

    public string CuentaBanco { get; set; } = string.Empty;

    public string Clabe { get; set; } = string.Empty;

    public DateTime FechaMovimiento { get; set; }

    public DateTime FechaEjecucion { get; set; }

    public int MovimientoId { get; set; }

    public string TipoMovimiento { get; set; } = string.Empty;

    public string Referencia { get; set; } = string.Empty;

    public string Concepto { get; set; } = string.Empty;

    public decimal Deposito { get; set; }

    public decimal Cheques { get; set; }

    public bool Aplicado { get; set; }

    public int CodigoId { get; set; }

    public string Codigo { get; set; } = string.Empty;

    public decimal SaldoSistema { get; set; }

    public decimal SaldoBancaLinea { get; set; }

    public decimal Transito { get; set; }

    public decimal Caja { get; set; }

    public decimal Concilia { get; set; }

    public string ReferenciaBanco { get; set; } = string.Empty;

    public string Movimiento { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the other two dates it is nullable, so a missing registration date stays null instead
    /// of becoming DateTime.MinValue.
    /// </summary>
    public DateTime? FechaRegistro { get; set; }

    public string Usuario { get; set; } = string.Empty;

    public int ReferenciasId { get; set; }

    public string ClasificadorReferencia { get; set; } = string.Empty;

    public bool NoIdentificado { get; set; }

    public string UsuarioActualizacion { get; set; } = string.Empty;

    public string ReciboElectronico { get; set; } = string.Empty;

    public string AsientoContable { get; set; } = string.Empty;

    public bool BanderaActualizacion { get; set; }

    public bool TienePdfProveedor { get; set; }

    public bool TienePdfFactura { get; set; }

    public string Sucursal { get; set; } = string.Empty;

    /// <summary>
    /// Only FechaMovimiento has a text form; the day and month always take two digits.
    /// </summary>
    public string FechaTexto =>
        FechaMovimiento.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// For example, 1288750.00 gives "$1,288,750.00" under the es-MX culture.
    /// </summary>
    public string SaldoBancaLineaTexto =>
        SaldoBancaLinea.ToString("C2", CultureInfo.GetCultureInfo("es-MX"));

    /// <summary>
    /// Online balance less system balance, e.g. 1,288,750.00 - 1,280,000.00 gives "$8,750.00".
    /// </summary>
    public string DiferenciaSaldoTexto =>
        (SaldoBancaLinea - SaldoSistema).ToString("C2", CultureInfo.GetCultureInfo("es-MX"));

    /// <summary>
    /// Every member is a value or a string, so the shallow copy shares nothing that can change.
    /// </summary>
    public MovimientoDto CrearCopia() => (MovimientoDto)MemberwiseClone();
}
