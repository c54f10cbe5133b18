/*
 * One entry of the movement-type catalogue, also ConsultarAsync's filter.
 */
namespace CalviTra.Mobile.Models;

public sealed class TipoMovimientoDto
{
    public int Id { get; set; }

    public string Texto { get; set; } = string.Empty;
}
