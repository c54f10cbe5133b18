/*
 * Provides a fixed in-memory dashboard summary and wraps it in a completed task, so callers can
 * await it without any I/O. Each call builds a new object. The movement dates come from
 * DateTime.Today at call time, so they move forward with the current day instead of staying fixed.
 */
using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Services;

public sealed class FakeDashboardService
{
    /// <summary>
    /// CuentasConMovimiento is 4, matching the four rows in Cuentas. When editing a row, also
    /// update the totals: for example, 420350.25 + 360000.00 + 275000.50 + 190000.00 gives the
    /// 1245350.75 in DepositosMes.
    /// </summary>
    public Task<DashboardResumenDto> ObtenerDashboardAsync()
    {
        // The per-account totals add up to the monthly deposits and charges, but the movement
        // count of 245 is not derived from the four listed movements.
        var dashboard = new DashboardResumenDto
        {
            MovimientosMes = 245,
            DepositosMes = 1245350.75m,
            CargosMes = 985220.40m,
            CuentasConMovimiento = 4,
            Cuentas = new()
            {
                new DashboardCuentaDto { Banco = "Santander", Cuenta = "65504305845", Depositos = 420350.25m, Cargos = 315200.10m },
                new DashboardCuentaDto { Banco = "BanBajío", Cuenta = "153059800202", Depositos = 360000.00m, Cargos = 280500.00m },
                new DashboardCuentaDto { Banco = "Banorte", Cuenta = "1045879632", Depositos = 275000.50m, Cargos = 205400.30m },
                new DashboardCuentaDto { Banco = "BBVA", Cuenta = "0198457623", Depositos = 190000.00m, Cargos = 184120.00m }
            },
            UltimosMovimientos = new()
            {
                new DashboardMovimientoDto { Id = 273801, Fecha = DateTime.Today, Banco = "Santander", Cuenta = "65504305845", TipoMovimiento = "Depósito", Concepto = "Cliente de Prueba Uno", Deposito = 38253.32m },
                new DashboardMovimientoDto { Id = 273800, Fecha = DateTime.Today, Banco = "Santander", Cuenta = "65504305845", TipoMovimiento = "Depósito", Concepto = "Transportes Ejemplo", Deposito = 24376.82m },
                new DashboardMovimientoDto { Id = 273799, Fecha = DateTime.Today.AddDays(-1), Banco = "BanBajío", Cuenta = "153059800202", TipoMovimiento = "Cargo", Concepto = "Pago a proveedor", Cargo = 12500.00m },
                new DashboardMovimientoDto { Id = 273798, Fecha = DateTime.Today.AddDays(-1), Banco = "Banorte", Cuenta = "1045879632", TipoMovimiento = "Depósito", Concepto = "Coordinadora de logística", Deposito = 8750.00m }
            }
        };

        // Task.FromResult returns an already completed task, so an await on it continues without
        // yielding.
        return Task.FromResult(dashboard);
    }
}
