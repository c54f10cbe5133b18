/*
 * One entry of the classifier catalogue: an Id and its reference.
 */
namespace CalviTra.Mobile.Models;

public sealed class ClasificadorReferenciaDto
{
    public int Id { get; set; }

    public string Referencia { get; set; } = string.Empty;
}
