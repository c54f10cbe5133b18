/*
 * Checks the dashboard's figures in two cases: loaded from the server and rebuilt from the local
 * copy. The local-copy tests store movements with MovimientosLocalStore and mark the background
 * sync as just run. They then refresh against an address with no server and read the labels and
 * lists. The server test compares the labels with the sample movements service for the current
 * month. The last test checks the warnings shown when the saved session has no user, a blank login
 * or no stored password.
 */
using System.Globalization;
using CalviTra.Mobile.Data;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Modelos;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Plataforma;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Xunit;
using static CalviTra.Mobile.Tests.Arnes;

namespace CalviTra.Mobile.Tests;

public class DashboardTests
{
    /// <summary>
    /// Both dates are read once, when the class is first used. InicioMes is the first day of the
    /// current month.
    /// </summary>
    private static readonly DateTime Hoy = DateTime.Today;
    private static readonly DateTime InicioMes = new(Hoy.Year, Hoy.Month, 1);

    /// <summary>
    /// Formats amounts the way the labels do, using the es-MX currency pattern.
    /// </summary>
    private static string Moneda(decimal importe) => importe.ToString("C2", CultureInfo.GetCultureInfo("es-MX"));

    private static string Texto(DashboardPage pagina, string etiqueta) => Campo<Label>(pagina, etiqueta).Text;

    /// <summary>
    /// The day offset is capped at Hoy.Day - 1, so a movement never falls after today. For example,
    /// on the 5th, day 11 becomes AddDays(4), which is the 5th itself. On the 1st of the month
    /// every movement lands on the 1st.
    /// </summary>
    private static MovimientoDashboard Local(int dia, string tipo, decimal ingreso, decimal cargo, string cuenta) => new()
    {
        Fecha = InicioMes.AddDays(Math.Min(dia, Hoy.Day - 1)),
        TipoMovimiento = tipo,
        Descripcion = $"Movimiento {dia}",
        IngresoBanco = ingreso,
        CargoBanco = cargo,
        Codigo = cuenta,
        NombreCuenta = "Banco " + cuenta,
        BasesDatos = "Banco " + cuenta
    };

    /// <summary>
    /// The background sync counts as just run, so it cannot replace a local copy a test prepares.
    /// </summary>
    private static void SincronizacionRecienteEnSegundoPlano() =>
        Preferences.Default.Set("SincronizacionSegundoPlano.UltimaEjecucionUtc", DateTime.UtcNow);

    /// <summary>
    /// Pulls to refresh with ECC.API unreachable, so the page falls back to the local copy.
    /// </summary>
    private static async Task RefrescarSinServidorAsync(DashboardPage pagina)
    {
        ApiClient.DireccionServidor = DireccionSinServidor();
        // Setting IsRefreshing starts the same reload a pull gesture would.
        Campo<RefreshView>(pagina, "refreshDashboard").IsRefreshing = true;

        await Esperar(() => Texto(pagina, "lblEmpresa") == "Movimientos locales", "las cifras locales");
        // Also waiting for the refresh to end keeps later assertions from racing the rest of the
        // reload.
        await Esperar(() => !Campo<RefreshView>(pagina, "refreshDashboard").IsRefreshing, "el fin de la recarga");
    }

    [Fact]
    public Task LaCargaEnLineaMuestraCifrasCuentasYGuardaLaCopiaLocal() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);

        // What ECC.API holds for this month: its own sample data, the same as in this process.
        var delMes = await new FakeMovimientosService().ConsultarAsync(InicioMes, Hoy, null, null);

        Assert.Equal($"{delMes.Count:N0}", Texto(pagina, "lblMovimientos"));
        Assert.Equal(Moneda(delMes.Sum(movimiento => movimiento.Deposito)), Texto(pagina, "lblDepositos"));
        Assert.Equal(Moneda(delMes.Sum(movimiento => movimiento.Cheques)), Texto(pagina, "lblCargos"));
        Assert.Equal($"{InicioMes:dd/MM/yyyy} al {Hoy:dd/MM/yyyy}", Texto(pagina, "lblPeriodo"));
        Assert.Equal("Usuario usuario.demo", Texto(pagina, "lblUsuario"));
        Assert.Equal("Movimientos del mes", Texto(pagina, "lblEmpresa"));

        var cuentas = Campo<CollectionView>(pagina, "cvCuentas");
        await Esperar(() => cuentas.ItemsSource is List<CuentaBanco> { Count: 4 }, "las cuentas");
        // Fila gives the texts of the row shown for that item, here the bank name and account
        // number.
        Assert.Equal(["BanBajío", "153059800202"], Fila(cuentas, ((List<CuentaBanco>)cuentas.ItemsSource)[0]));

        // The online load also rewrote the local copy, with one entry per movement of the month.
        Assert.Equal(delMes.Count, MovimientosLocalStore.ObtenerMovimientosLocalesOperativos().Count);
        // The account list is stored under a key built from the login in upper case.
        Assert.True(Preferences.Default.ContainsKey("CuentasBancoDashboard_USUARIO.DEMO"));
    });

    [Fact]
    public Task SinServidorMuestraLaCopiaLocalDelMesConSusUltimosMovimientos() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);

        // Twelve movements this month on two accounts, and one of the month before.
        var locales = Enumerable.Range(0, 12)
            .Select(dia => Local(dia, dia % 2 == 0 ? "DEP" : "CHQ", dia % 2 == 0 ? 100 : 0, dia % 2 == 0 ? 0 : 40, dia < 6 ? "111" : "222"))
            .ToList();
        // This previous-month movement carries 999 on a third account. It must not reach the
        // totals, which count only this month.
        var anterior = Local(0, "DEP", 999, 0, "333");
        anterior.Fecha = InicioMes.AddDays(-1);
        MovimientosLocalStore.GuardarDashboardMovimientosReales([.. locales, anterior]);

        await RefrescarSinServidorAsync(pagina);

        // Even days 0 to 10 are six deposits of 100, giving 600. Odd days 1 to 11 are six charges
        // of 40, giving 240. Days 0 to 5 use account 111 and days 6 to 11 use account 222, so
        // there are 2 accounts.
        Assert.Equal("12", Texto(pagina, "lblMovimientos"));
        Assert.Equal(Moneda(600), Texto(pagina, "lblDepositos"));
        Assert.Equal(Moneda(240), Texto(pagina, "lblCargos"));
        Assert.Equal("2", Texto(pagina, "lblCuentas"));

        var ultimos = (List<MovimientoDashboard>)Campo<CollectionView>(pagina, "cvUltimosMovimientos").ItemsSource;
        // Only the ten newest of the twelve movements are listed, newest first.
        Assert.Equal(10, ultimos.Count);
        Assert.Equal(ultimos.OrderByDescending(movimiento => movimiento.Fecha), ultimos);
        Assert.DoesNotContain(ultimos, movimiento => movimiento.Fecha < InicioMes);

        var fila = Fila(Campo<CollectionView>(pagina, "cvUltimosMovimientos"), ultimos[0]);
        Assert.Equal([ultimos[0].Descripcion, ultimos[0].ImporteTexto, ultimos[0].Fecha.ToString("dd/MM/yyyy")], fila);
    },
    SincronizacionRecienteEnSegundoPlano);

    [Fact]
    public Task LasCifrasLocalesSiguenElTipoElMontoYLaCuenta() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);

        var sinTipoDeposito = Local(0, "", 7, 0, "AB");
        sinTipoDeposito.Descripcion = "Depósito de cliente";
        var sinTipoCargo = Local(0, "", 0, 5, "ab");
        sinTipoCargo.Beneficiario = "Nota de debito";
        var depositoQueMencionaCheque = Local(0, "DEP", 11, 0, "CD");
        depositoQueMencionaCheque.Descripcion = "Cheque depositado";
        var montoPrimero = Local(0, "CHQ", 0, 900, "CD");
        // Monto is set alongside a 900 charge; the expected totals show that 13 is counted
        // instead.
        montoPrimero.Monto = 13;

        MovimientosLocalStore.GuardarDashboardMovimientosReales([sinTipoDeposito, sinTipoCargo, depositoQueMencionaCheque, montoPrimero]);

        await RefrescarSinServidorAsync(pagina);

        // Deposits: 7 from the typeless movement whose description mentions a deposit, plus 11
        // from the DEP one despite its "Cheque" description, giving 18. Charges: 5 from the
        // typeless one whose payee mentions a debit note, plus 13 from Monto, giving 18.
        Assert.Equal(Moneda(18), Texto(pagina, "lblDepositos"));
        Assert.Equal(Moneda(18), Texto(pagina, "lblCargos"));
        // Codes and databases are compared ignoring case: "AB" and "ab" are one account.
        Assert.Equal("2", Texto(pagina, "lblCuentas"));
    },
    SincronizacionRecienteEnSegundoPlano);

    [Fact]
    public Task SinUsuarioSinCodigoOSinClaveAvisaYNoCarga() => EjecutarAsync(async ventana =>
    {
        async Task AbrirYEsperarAviso(string titulo)
        {
            // Recorded dialogs are cleared first, so the wait below can only match a warning from
            // this attempt. The empty movements label then shows nothing was loaded.
            Dialogos.Mostrados.Clear();
            App.MostrarAplicacionPrincipal();

            await Esperar(() => Dialogo(titulo) is not null, titulo);

            var pagina = (DashboardPage)((Shell)ventana.Page!).CurrentPage;
            Assert.True(string.IsNullOrEmpty(Texto(pagina, "lblMovimientos")));
        }

        // Only the login page is reached and no session is saved, so the first attempt has no
        // user.
        await LoginAsync(ventana);

        await AbrirYEsperarAviso("Usuario no seleccionado");

        await SesionActual.GuardarAsync(new UsuarioSesionDto { Login = " ", Token = "sin-codigo" });
        await AbrirYEsperarAviso("Usuario no válido");

        await SesionActual.GuardarAsync(new UsuarioSesionDto { Login = "usuario.demo", Token = "sin-clave" });
        // Removing the stored password leaves a session with a login and a token but no password.
        Equipo.AlmacenSeguro.Remove(SesionActual.LlaveClave);
        await AbrirYEsperarAviso("Credenciales incompletas");
    });
}
