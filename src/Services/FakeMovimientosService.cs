/*
 * Serves movement catalogs and bank movement records from static in-memory lists, and offers
 * query, lookup and update operations whose Task results are already completed. The catalog
 * getters turn each stored entry into a newly built DTO. ObtenerPorIdAsync and ConsultarAsync
 * return what CrearCopia produces for each stored movement, not the stored instance. GuardarAsync
 * is the only member that changes state: it overwrites fields of the matching stored movement in
 * place, so later lookups and queries see the edit. Because every list is static, that state is
 * shared by all instances of the class for the life of the process.
 */
using CalviTra.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CalviTra.Mobile.Services
{
    /// <summary>
    /// Has no constructor parameters or instance fields, so every instance reads and writes the
    /// same static lists below.
    /// </summary>
    public sealed class FakeMovimientosService
    {
        /// <summary>
        /// Id 0 is the entry that ConsultarAsync treats as "no type filter", because it filters
        /// only when Id is greater than 0. The Texto values also matter there: the amount search
        /// picks Deposito or Cheques by comparing Texto, not Id, so changing these strings changes
        /// which column is compared.
        /// </summary>
        private static readonly List<TipoMovimientoDto> TiposMovimiento = new()
        {
            new TipoMovimientoDto { Id = 0, Texto = "Todos los movimientos" },
            new TipoMovimientoDto { Id = 1, Texto = "Cargo" },
            new TipoMovimientoDto { Id = 2, Texto = "Cheque" },
            new TipoMovimientoDto { Id = 3, Texto = "Depósito" },
            new TipoMovimientoDto { Id = 4, Texto = "No definido" },
            new TipoMovimientoDto { Id = 5, Texto = "Tarjeta de crédito" },
            new TipoMovimientoDto { Id = 6, Texto = "Transferencia" }
        };

        /// <summary>
        /// Seed movements refer to these through CodigoId and also repeat the Codigo text, and that
        /// repeated text is what the free-text search matches.
        /// </summary>
        private static readonly List<CodigoMovimientoDto> Codigos = new()
        {
            new CodigoMovimientoDto { Id = 1, Codigo = "DEP", Descripcion = "Depósito bancario" },
            new CodigoMovimientoDto { Id = 2, Codigo = "CHQ", Descripcion = "Cheque emitido" },
            new CodigoMovimientoDto { Id = 3, Codigo = "TRF", Descripcion = "Transferencia bancaria" },
            new CodigoMovimientoDto { Id = 4, Codigo = "PAG", Descripcion = "Pago a proveedor" },
            new CodigoMovimientoDto { Id = 5, Codigo = "NID", Descripcion = "Movimiento no identificado" }
        };

        /// <summary>
        /// Seed movements point to these through ReferenciasId and copy the Referencia text into
        /// ClasificadorReferencia.
        /// </summary>
        private static readonly List<ClasificadorReferenciaDto> Clasificadores = new()
        {
            new ClasificadorReferenciaDto { Id = 1, Referencia = "Cliente" },
            new ClasificadorReferenciaDto { Id = 2, Referencia = "Proveedor" },
            new ClasificadorReferenciaDto { Id = 3, Referencia = "Transferencia interna" },
            new ClasificadorReferenciaDto { Id = 4, Referencia = "Impuestos" },
            new ClasificadorReferenciaDto { Id = 5, Referencia = "No identificado" }
        };

        /// <summary>
        /// Seed movements point to these through CuentaBancoId and repeat the account text fields.
        /// Saldo here is not touched when movements are saved.
        /// </summary>
        private static readonly List<CuentaBancoDto> Cuentas = new()
        {
            new CuentaBancoDto { Id = 1, Banco = "Santander", Cuenta = "65504305845", Clabe = "014010655043058450", Saldo = 2446003.13m, Sucursal = "Aguascalientes" },
            new CuentaBancoDto { Id = 2, Banco = "BanBajío", Cuenta = "153059800202", Clabe = "030010153059800202", Saldo = 4810365.08m, Sucursal = "Aguascalientes" },
            new CuentaBancoDto { Id = 3, Banco = "Banorte", Cuenta = "1045879632", Clabe = "072010010458796324", Saldo = 1892430.50m, Sucursal = "Salamanca" },
            new CuentaBancoDto { Id = 4, Banco = "BBVA", Cuenta = "0198457623", Clabe = "012010001984576238", Saldo = 1280000.00m, Sucursal = "Aguascalientes" }
        };

        /// <summary>
        /// Each record carries both catalog Ids and the matching catalog text, and nothing keeps
        /// the two in step, so edits through GuardarAsync must supply both. In the seed rows with
        /// Aplicado true, Transito is 0 and Concilia equals the amount. The rows with Aplicado
        /// false carry the amount in Transito and have Concilia 0. For 273797, SaldoBancaLinea
        /// 1,288,750.00 is SaldoSistema 1,280,000.00 plus Transito 8,750.00.
        /// </summary>
        private static readonly List<MovimientoDto> Movimientos = new()
        {
            new MovimientoDto
            {
                // Id is the lookup key for ObtenerPorIdAsync and GuardarAsync and the sort key for
                // ConsultarAsync. With duplicate Ids, only the first record in list order would be
                // found or updated.
                Id = 273801,
                Folio = string.Empty,
                CuentaBancoId = 1,
                Banco = "Santander",
                CuentaBanco = "65504305845",
                Clabe = "014010655043058450",
                FechaMovimiento = new DateTime(2026, 07, 15),
                FechaEjecucion = new DateTime(2026, 07, 15),
                MovimientoId = 3,
                TipoMovimiento = "Depósito",
                Referencia = "BNET01002607130027702501",
                Concepto = "Juan Pérez Ejemplo",
                Deposito = 38253.32m,
                Cheques = 0m,
                Aplicado = true,
                CodigoId = 1,
                Codigo = "DEP",
                SaldoSistema = 38253.32m,
                SaldoBancaLinea = 38253.32m,
                Transito = 0m,
                Caja = 0m,
                Concilia = 38253.32m,
                ReferenciaBanco = "BNET01002607130027702501",
                Movimiento = "Depósito bancario",
                FechaRegistro = new DateTime(2026, 07, 15, 10, 30, 0),
                Usuario = "usuario.demo",
                ReferenciasId = 1,
                ClasificadorReferencia = "Cliente",
                NoIdentificado = false,
                UsuarioActualizacion = "usuario.demo",
                ReciboElectronico = "REC-273801",
                AsientoContable = "AS-273801",
                BanderaActualizacion = true,
                TienePdfProveedor = false,
                TienePdfFactura = true,
                Sucursal = "Aguascalientes"
            },
            new MovimientoDto
            {
                Id = 273800,
                Folio = string.Empty,
                CuentaBancoId = 1,
                Banco = "Santander",
                CuentaBanco = "65504305845",
                Clabe = "014010655043058450",
                FechaMovimiento = new DateTime(2026, 07, 15),
                FechaEjecucion = new DateTime(2026, 07, 15),
                MovimientoId = 3,
                TipoMovimiento = "Depósito",
                Referencia = "002601002607130000119240",
                Concepto = "Transportes Ejemplo SA de CV",
                Deposito = 24376.82m,
                Cheques = 0m,
                Aplicado = true,
                CodigoId = 1,
                Codigo = "DEP",
                SaldoSistema = 24376.82m,
                SaldoBancaLinea = 24376.82m,
                Transito = 0m,
                Caja = 0m,
                Concilia = 24376.82m,
                ReferenciaBanco = "002601002607130000119240",
                Movimiento = "Depósito bancario",
                FechaRegistro = new DateTime(2026, 07, 15, 11, 10, 0),
                Usuario = "usuario.demo",
                ReferenciasId = 1,
                ClasificadorReferencia = "Cliente",
                NoIdentificado = false,
                UsuarioActualizacion = "usuario.demo",
                ReciboElectronico = "REC-273800",
                AsientoContable = "AS-273800",
                BanderaActualizacion = true,
                TienePdfProveedor = false,
                TienePdfFactura = true,
                Sucursal = "Aguascalientes"
            },
            new MovimientoDto
            {
                Id = 273799,
                Folio = "1507",
                CuentaBancoId = 2,
                Banco = "BanBajío",
                CuentaBanco = "153059800202",
                Clabe = "030010153059800202",
                FechaMovimiento = new DateTime(2026, 07, 14),
                FechaEjecucion = new DateTime(2026, 07, 14),
                MovimientoId = 1,
                TipoMovimiento = "Cargo",
                Referencia = "PROV-1507",
                Concepto = "Pago a proveedor",
                Deposito = 0m,
                Cheques = 12500.00m,
                Aplicado = true,
                CodigoId = 4,
                Codigo = "PAG",
                SaldoSistema = 4810365.08m,
                SaldoBancaLinea = 4810365.08m,
                Transito = 0m,
                Caja = 0m,
                Concilia = 12500.00m,
                ReferenciaBanco = "PAGO-PROV-1507",
                Movimiento = "Pago a proveedor",
                FechaRegistro = new DateTime(2026, 07, 14, 12, 20, 0),
                Usuario = "usuario.demo",
                ReferenciasId = 2,
                ClasificadorReferencia = "Proveedor",
                NoIdentificado = false,
                UsuarioActualizacion = "usuario.demo",
                ReciboElectronico = string.Empty,
                AsientoContable = "AS-14587",
                BanderaActualizacion = true,
                TienePdfProveedor = true,
                TienePdfFactura = true,
                Sucursal = "Aguascalientes"
            },
            new MovimientoDto
            {
                Id = 273798,
                Folio = "5500",
                CuentaBancoId = 3,
                Banco = "Banorte",
                CuentaBanco = "1045879632",
                Clabe = "072010010458796324",
                FechaMovimiento = new DateTime(2026, 07, 14),
                FechaEjecucion = new DateTime(2026, 07, 14),
                MovimientoId = 3,
                TipoMovimiento = "Depósito",
                Referencia = "COORD-LOG-001",
                Concepto = "Coordinadora de logística",
                Deposito = 5500.00m,
                Cheques = 0m,
                Aplicado = false,
                CodigoId = 5,
                Codigo = "NID",
                SaldoSistema = 5500.00m,
                SaldoBancaLinea = 5500.00m,
                Transito = 5500.00m,
                Caja = 0m,
                Concilia = 0m,
                ReferenciaBanco = "COORD-LOG-001",
                Movimiento = "Depósito por identificar",
                FechaRegistro = new DateTime(2026, 07, 14, 13, 15, 0),
                Usuario = "usuario.demo",
                ReferenciasId = 5,
                ClasificadorReferencia = "No identificado",
                NoIdentificado = true,
                UsuarioActualizacion = "usuario.demo",
                ReciboElectronico = string.Empty,
                AsientoContable = string.Empty,
                BanderaActualizacion = false,
                TienePdfProveedor = false,
                TienePdfFactura = false,
                Sucursal = "Salamanca"
            },
            new MovimientoDto
            {
                Id = 273797,
                Folio = string.Empty,
                CuentaBancoId = 4,
                Banco = "BBVA",
                CuentaBanco = "0198457623",
                Clabe = "012010001984576238",
                FechaMovimiento = new DateTime(2026, 07, 13),
                FechaEjecucion = new DateTime(2026, 07, 13),
                MovimientoId = 6,
                TipoMovimiento = "Transferencia",
                Referencia = "SPEI-00987",
                Concepto = "Transferencia bancaria",
                Deposito = 0m,
                Cheques = 8750.00m,
                Aplicado = false,
                CodigoId = 3,
                Codigo = "TRF",
                SaldoSistema = 1280000.00m,
                SaldoBancaLinea = 1288750.00m,
                Transito = 8750.00m,
                Caja = 0m,
                Concilia = 0m,
                ReferenciaBanco = "SPEI-00987",
                Movimiento = "Transferencia bancaria",
                FechaRegistro = new DateTime(2026, 07, 13, 9, 45, 0),
                Usuario = "usuario.demo",
                ReferenciasId = 3,
                ClasificadorReferencia = "Transferencia interna",
                NoIdentificado = false,
                UsuarioActualizacion = "usuario.demo",
                ReciboElectronico = string.Empty,
                AsientoContable = "AS-273797",
                BanderaActualizacion = false,
                TienePdfProveedor = false,
                TienePdfFactura = false,
                Sucursal = "Aguascalientes"
            }
        };

        public Task<IReadOnlyList<TipoMovimientoDto>> ObtenerTiposMovimientoAsync()
        {
            // Builds a fresh DTO per entry and materializes the list with ToList, so a caller that
            // edits the returned items or list cannot alter the static catalog.
            return Task.FromResult((IReadOnlyList<TipoMovimientoDto>)TiposMovimiento
                .Select(item => new TipoMovimientoDto { Id = item.Id, Texto = item.Texto })
                .ToList());
        }

        public Task<IReadOnlyList<CodigoMovimientoDto>> ObtenerCodigosAsync()
        {
            // Uses the same projection as the types catalog: new objects per entry, so callers
            // cannot change the stored codes through the result.
            return Task.FromResult((IReadOnlyList<CodigoMovimientoDto>)Codigos
                .Select(item => new CodigoMovimientoDto
                {
                    Id = item.Id,
                    Codigo = item.Codigo,
                    Descripcion = item.Descripcion
                })
                .ToList());
        }

        public Task<IReadOnlyList<ClasificadorReferenciaDto>> ObtenerClasificadoresAsync()
        {
            // Copies both properties into new objects, which keeps the stored classifiers
            // independent of what callers do with the result.
            return Task.FromResult((IReadOnlyList<ClasificadorReferenciaDto>)Clasificadores
                .Select(item => new ClasificadorReferenciaDto { Id = item.Id, Referencia = item.Referencia })
                .ToList());
        }

        public Task<IReadOnlyList<CuentaBancoDto>> ObtenerCuentasAsync()
        {
            // Copies all six properties, Saldo included, into new objects. A caller changing a
            // returned Saldo does not affect the stored account.
            return Task.FromResult((IReadOnlyList<CuentaBancoDto>)Cuentas
                .Select(item => new CuentaBancoDto
                {
                    Id = item.Id,
                    Banco = item.Banco,
                    Cuenta = item.Cuenta,
                    Clabe = item.Clabe,
                    Saldo = item.Saldo,
                    Sucursal = item.Sucursal
                })
                .ToList());
        }

        public Task<MovimientoDto?> ObtenerPorIdAsync(int movimientoId)
        {
            // Linear search by Id. It yields null when no record matches, and the first record in
            // list order when several do.
            var movimiento = Movimientos.FirstOrDefault(item => item.Id == movimientoId);
            // The null-conditional call makes an unknown Id produce a completed task with a null
            // result instead of an exception. Otherwise the caller gets whatever CrearCopia
            // returns, never the stored reference itself.
            return Task.FromResult(movimiento?.CrearCopia());
        }

        /// <summary>
        /// Updates an existing record only and never inserts. Returns false for an Id that is not
        /// in the list, and true after the overwrite.
        /// </summary>
        public Task<bool> GuardarAsync(MovimientoDto movimiento)
        {
            // A null argument throws before any search, so the false result is reserved for an
            // unknown Id.
            ArgumentNullException.ThrowIfNull(movimiento);

            var movimientoActual = Movimientos.FirstOrDefault(item => item.Id == movimiento.Id);
            if (movimientoActual is null)
            {
                return Task.FromResult(false);
            }

            // Copies the editable fields one by one. String fields are trimmed, so " DEP " is
            // stored as "DEP", and the trimmed text is what the search later matches. Folio,
            // FechaMovimiento, FechaEjecucion, SaldoBancaLinea, Caja, Concilia, FechaRegistro,
            // Usuario, TienePdfProveedor, TienePdfFactura and Sucursal keep their stored values
            // whatever the argument holds.
            movimientoActual.CuentaBancoId = movimiento.CuentaBancoId;
            movimientoActual.Banco = movimiento.Banco.Trim();
            movimientoActual.CuentaBanco = movimiento.CuentaBanco.Trim();
            movimientoActual.Clabe = movimiento.Clabe.Trim();
            movimientoActual.MovimientoId = movimiento.MovimientoId;
            movimientoActual.TipoMovimiento = movimiento.TipoMovimiento.Trim();
            movimientoActual.Referencia = movimiento.Referencia.Trim();
            movimientoActual.Concepto = movimiento.Concepto.Trim();
            movimientoActual.Deposito = movimiento.Deposito;
            movimientoActual.Cheques = movimiento.Cheques;
            movimientoActual.Aplicado = movimiento.Aplicado;
            movimientoActual.CodigoId = movimiento.CodigoId;
            movimientoActual.Codigo = movimiento.Codigo.Trim();
            movimientoActual.SaldoSistema = movimiento.SaldoSistema;
            movimientoActual.Transito = movimiento.Transito;
            movimientoActual.ReferenciaBanco = movimiento.ReferenciaBanco.Trim();
            movimientoActual.Movimiento = movimiento.Movimiento.Trim();
            movimientoActual.ReferenciasId = movimiento.ReferenciasId;
            movimientoActual.ClasificadorReferencia = movimiento.ClasificadorReferencia.Trim();
            movimientoActual.NoIdentificado = movimiento.NoIdentificado;
            movimientoActual.ReciboElectronico = movimiento.ReciboElectronico.Trim();
            movimientoActual.AsientoContable = movimiento.AsientoContable.Trim();
            movimientoActual.UsuarioActualizacion = movimiento.UsuarioActualizacion.Trim();
            // Set to true on every successful save regardless of the incoming value, so a record
            // saved here always reports the flag as set.
            movimientoActual.BanderaActualizacion = true;

            return Task.FromResult(true);
        }

        /// <summary>
        /// Filters by an inclusive date range, an optional type and optional search text, then
        /// returns the matches with the highest Id first.
        /// </summary>
        public Task<IReadOnlyList<MovimientoDto>> ConsultarAsync(DateTime fechaInicial, DateTime fechaFinal, TipoMovimientoDto? tipoMovimiento, string? textoBusqueda)
        {
            // Compares only the Date parts, so both bounds are whole days and inclusive, and the
            // time of day in either argument is ignored. For example, a range from the 14th to the
            // 14th keeps 273799 and 273798. The query stays deferred until the ToList at the end.
            var resultado = Movimientos.Where(movimiento =>
                movimiento.FechaMovimiento.Date >= fechaInicial.Date
                && movimiento.FechaMovimiento.Date <= fechaFinal.Date);

            // A null type or the Id 0 entry means all types. Any other entry keeps only movements
            // whose MovimientoId equals its Id.
            if (tipoMovimiento is not null && tipoMovimiento.Id > 0)
            {
                resultado = resultado.Where(movimiento => movimiento.MovimientoId == tipoMovimiento.Id);
            }

            // Null becomes empty and surrounding spaces are removed before the code decides
            // whether the text is an amount. Whitespace-only input therefore applies no text
            // filter.
            var criterio = (textoBusqueda ?? string.Empty).Trim();
            if (!string.IsNullOrWhiteSpace(criterio))
            {
                // Tries es-MX first, then the invariant culture. NumberStyles.Any accepts group
                // separators, a currency symbol and a sign, so "$38,253.32" parses to 38253.32 and
                // matches the Deposito of 273801. Purely numeric text such as "1507" also parses
                // as an amount, so it is compared with Deposito and Cheques rather than searched
                // in Folio.
                var existeMonto = decimal.TryParse(criterio, NumberStyles.Any, CultureInfo.GetCultureInfo("es-MX"), out var importe)
                                  || decimal.TryParse(criterio, NumberStyles.Any, CultureInfo.InvariantCulture, out importe);

                if (existeMonto)
                {
                    resultado = resultado.Where(movimiento =>
                    {
                        // The column is chosen by the selected type's Texto, read inside the
                        // predicate for each movement. "Depósito" compares only Deposito, and
                        // "Cargo" or "Cheque" compare only Cheques. Any other type, the Id 0 entry
                        // or no type at all compares both columns.
                        var tipoSeleccionado = tipoMovimiento?.Texto ?? string.Empty;
                        if (tipoSeleccionado.Equals("Depósito", StringComparison.OrdinalIgnoreCase))
                        {
                            return movimiento.Deposito == importe;
                        }

                        if (tipoSeleccionado.Equals("Cargo", StringComparison.OrdinalIgnoreCase)
                            || tipoSeleccionado.Equals("Cheque", StringComparison.OrdinalIgnoreCase))
                        {
                            return movimiento.Cheques == importe;
                        }

                        // For example, with no type selected, 12500 matches 273799 through its
                        // Cheques value.
                        return movimiento.Deposito == importe || movimiento.Cheques == importe;
                    });
                }
                else
                {
                    // Case-insensitive substring match on any of these eight fields. For example,
                    // "coord" matches 273798 through Concepto and Referencia. ReferenciaBanco,
                    // Movimiento and ClasificadorReferencia are not searched.
                    resultado = resultado.Where(movimiento =>
                        movimiento.Folio.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.Concepto.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.Referencia.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.CuentaBanco.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.Banco.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.Codigo.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.AsientoContable.Contains(criterio, StringComparison.OrdinalIgnoreCase)
                        || movimiento.ReciboElectronico.Contains(criterio, StringComparison.OrdinalIgnoreCase));
                }
            }

            // Sorting on Id descending puts higher Ids first regardless of FechaMovimiento. ToList
            // runs the whole filter chain here, and each match is passed through CrearCopia before
            // it is returned.
            return Task.FromResult((IReadOnlyList<MovimientoDto>)resultado
                .OrderByDescending(movimiento => movimiento.Id)
                .Select(movimiento => movimiento.CrearCopia())
                .ToList());
        }
    }
}
