/*
 * Exercises the dashboard's connection panel and ConnectivityService. The UI tests sign in, read
 * the status and detail labels, and then change one thing: the server address, the session token,
 * the simulated network or the stored last-sync time. Each test then waits for the panel or the
 * stored sync notice to follow. Status changes come from the page's own repeating probe, so
 * EsperarEstado allows 12 seconds, which is more than two five-second polling rounds. The last two
 * tests build ConnectivityService directly over a manually set network source to check how it maps
 * states and when it raises change events.
 */
using System.Net;
using System.Net.Sockets;
using CalviTra.Mobile.BackgroundSync;
using CalviTra.Mobile.Data;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Plataforma;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Xunit;
using static CalviTra.Mobile.Tests.Arnes;

namespace CalviTra.Mobile.Tests;

public class ConexionTests
{
    /// <summary>
    /// Preference key holding the UTC time of the last background sync. The sync tests compare it
    /// before and after a step to tell whether a background run happened.
    /// </summary>
    private const string LlaveUltimaSincronizacion = "SincronizacionSegundoPlano.UltimaEjecucionUtc";

    private static string Estado(DashboardPage pagina) => Campo<Label>(pagina, "lblEstadoConexion").Text;

    private static string Detalle(DashboardPage pagina) => Campo<Label>(pagina, "lblDetalleConexion").Text;

    /// <summary>
    /// Passing null as the default means a missing key reads as null. A test can then tell "nothing
    /// stored" apart from "Info" or "Aviso".
    /// </summary>
    private static string? Aviso() => Preferences.Default.Get<string?>("SincronizacionGeneral.Tipo", null);

    /// <summary>
    /// The panel's own polling, every five seconds, starts a probe and shows it once it ended.
    /// </summary>
    private static Task EsperarEstado(DashboardPage pagina, string estado) =>
        Esperar(() => Estado(pagina) == estado, estado, segundos: 12);

    [Fact]
    public Task ElPanelPruebaElServidorLoMuestraConectadoYSinRedLoDice() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);

        // The first polling round reaches the live test server, so the panel settles on this
        // status with the server's detail.
        await EsperarEstado(pagina, "Conectado");
        Assert.Equal("ECC.API disponible.", Detalle(pagina));

        // A server that takes the connection and never answers keeps the new probe running.
        using var mudo = new TcpListener(IPAddress.Loopback, 0);
        mudo.Start();
        // Port 0 lets the system pick a free port, and the real port is read back from the
        // listener. The client then aims at a socket that accepts connections but never replies.
        ApiClient.DireccionServidor = $"http://127.0.0.1:{((IPEndPoint)mudo.LocalEndpoint).Port}/";
        Campo<Button>(pagina, "btnReintentarConexion").SendClicked();

        // While the probe hangs, the panel shows the in-progress state instead of a failure.
        await EsperarEstado(pagina, "Conectando");
        Assert.Equal("Probando conexión con el servidor.", Detalle(pagina));

        // Cutting the simulated network and retrying moves the panel to the offline state even
        // though the earlier probe never answered. The retry button is hidden afterwards.
        Equipo.Conectividad.Establecer(NetworkAccess.None);
        Campo<Button>(pagina, "btnReintentarConexion").SendClicked();

        await Esperar(() => Estado(pagina) == "Sin red", "sin red");
        Assert.Equal("Sin conexión. Las funciones que requieren acceso a la API no están disponibles.", Detalle(pagina));
        Assert.False(Campo<Button>(pagina, "btnReintentarConexion").IsVisible);
    });

    [Fact]
    public Task ElSondeoSeRepiteSoloYSigueLaCaidaYVueltaDelServidor() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);
        await EsperarEstado(pagina, "Conectado");

        // The working address is kept so the same server can be restored later in the test.
        var direccion = ApiClient.DireccionServidor;
        // No click follows this change, so only the panel's repeating probe can notice it.
        ApiClient.DireccionServidor = DireccionSinServidor();

        // A refused connection shows under this status, with the socket error text in the detail.
        await EsperarEstado(pagina, "Usuario no autenticado");
        Assert.Contains("Connection refused", Detalle(pagina));

        ApiClient.DireccionServidor = direccion;

        // Coming back to Conectado on a later round proves the polling keeps going after a
        // failure.
        await EsperarEstado(pagina, "Conectado");
        Assert.Equal("ECC.API disponible.", Detalle(pagina));
    });

    [Fact]
    public Task ConLaDireccionCaidaElRespaldoLanDaLosDatos() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);

        // The month's figures loaded at sign-in even though the main address has no server, so
        // they came through the LAN fallback.
        Assert.Equal("Movimientos del mes", Campo<Label>(pagina, "lblEmpresa").Text);

        await EsperarEstado(pagina, "Servidor por LAN");
        Assert.Equal("ECC.API por LAN disponible.", Detalle(pagina));
    },
    () =>
    {
        // This setup step runs before sign-in. The LAN fallback takes the working address, and the
        // main address gets one with no server behind it.
        ApiClient.DireccionRespaldoLan = ApiClient.DireccionServidor;
        ApiClient.DireccionServidor = DireccionSinServidor();
    });

    [Fact]
    public Task UnTokenRechazadoMuestraPorQueYReintentarVuelveAProbar() => EjecutarAsync(async ventana =>
    {
        var pagina = await IniciarSesionAsync(ventana);
        var reintentar = Campo<Button>(pagina, "btnReintentarConexion");

        // Replacing the session token makes the API refuse the next probe.
        SesionActual.Usuario!.Token = "vencido";

        await EsperarEstado(pagina, "Usuario no autenticado");
        Assert.StartsWith("La sesión no es válida", Detalle(pagina));
        Assert.True(reintentar.IsVisible);

        // The reload is refused too, so the page works on the local copy and stops offering it.
        reintentar.SendClicked();

        // This label change shows the page fell back to local data. The status is checked again so
        // the fallback cannot hide the rejected session.
        await Esperar(() => Campo<Label>(pagina, "lblEmpresa").Text == "Movimientos locales", "la copia local");
        await EsperarEstado(pagina, "Usuario no autenticado");
        Assert.False(reintentar.IsVisible);
    });

    [Fact]
    public Task AbrirElDashboardSincronizaYRegistraElResultado() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);

        // Signing in opens the dashboard, which syncs and stores the result type and message in
        // preferences.
        Assert.Equal("Info", Aviso());
        Assert.Equal("Movimientos sincronizados con ECC.API.", Preferences.Default.Get("SincronizacionGeneral.Mensaje", ""));
        var primeraEjecucion = Preferences.Default.Get(LlaveUltimaSincronizacion, DateTime.MinValue);
        // A last-run time within the past minute shows it was written by this sign-in, not left
        // over from an earlier run.
        Assert.True(primeraEjecucion > DateTime.UtcNow.AddMinutes(-1));

        // Back on the dashboard with ECC.API down: the pending sync fails and says why, and the
        // background sync, run a moment ago, does not start again.
        MovimientosLocalStore.GuardarDashboardMovimientosReales([]);
        ApiClient.DireccionServidor = DireccionSinServidor();
        var shell = (Shell)ventana.Page!;
        // Going to another route and back makes the dashboard appear again.
        await shell.GoToAsync("//Movimientos");
        await shell.GoToAsync("//Dashboard");

        await Esperar(() => Aviso() == "Aviso", "el aviso de la sincronización fallida");
        Assert.Contains("Connection refused", Preferences.Default.Get("SincronizacionGeneral.Mensaje", ""));
        // The stored last-run time is unchanged, so the background sync did not start again.
        Assert.Equal(primeraEjecucion, Preferences.Default.Get(LlaveUltimaSincronizacion, DateTime.MinValue));
    });

    [Fact]
    public Task LaSincronizacionEnSegundoPlanoEsperaSuIntervalo() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);

        var haceUnRato = DateTime.UtcNow.AddMinutes(-10);
        Preferences.Default.Set(LlaveUltimaSincronizacion, haceUnRato);
        SincronizacionEnSegundoPlano.EjecutarSiCorrespondeAhora();
        // Ten minutes ago is still inside the background interval. The call does nothing, and the
        // stored time stays exactly as set.
        Assert.Equal(haceUnRato, Preferences.Default.Get(LlaveUltimaSincronizacion, DateTime.MinValue));

        // The stored result type is removed first, so an "Info" seen later can only come from this
        // background run.
        Preferences.Default.Remove("SincronizacionGeneral.Tipo");
        Preferences.Default.Set(LlaveUltimaSincronizacion, DateTime.UtcNow.AddMinutes(-20));
        // Twenty minutes ago is past the interval, which puts it somewhere between 10 and 20
        // minutes. This call therefore starts a sync that writes a new result and a newer last-run
        // time.
        SincronizacionEnSegundoPlano.EjecutarSiCorrespondeAhora();

        await Esperar(() => Aviso() == "Info", "la sincronización en segundo plano");
        Assert.True(Preferences.Default.Get(LlaveUltimaSincronizacion, DateTime.MinValue) > haceUnRato);
    });

    /// <summary>
    /// Only Internet counts as connected. Its detail names the connection profiles once each, even
    /// though WiFi is passed twice.
    /// </summary>
    [Theory]
    [InlineData(NetworkAccess.Internet, true, "Conectado", "Conexión mediante Wi-Fi, datos móviles.")]
    [InlineData(NetworkAccess.Local, false, "Red local sin Internet", "Las funciones que requieren acceso a la API no están disponibles.")]
    [InlineData(NetworkAccess.ConstrainedInternet, false, "Conexión limitada", "Las funciones que requieren acceso a la API no están disponibles.")]
    [InlineData(NetworkAccess.None, false, "Sin conexión", "Las funciones que requieren acceso a la API no están disponibles.")]
    [InlineData(NetworkAccess.Unknown, false, "Estado de red desconocido", "Las funciones que requieren acceso a la API no están disponibles.")]
    public void ConnectivityServiceDaElEstadoConSusMensajes(NetworkAccess acceso, bool conectado, string mensaje, string detalle)
    {
        var red = new ConectividadManual();
        red.Establecer(acceso, ConnectionProfile.WiFi, ConnectionProfile.Cellular, ConnectionProfile.WiFi);

        using var servicio = new ConnectivityService(red);
        var estado = servicio.ObtenerEstado();

        Assert.Equal((conectado, acceso, mensaje, detalle), (estado.Conectado, estado.Acceso, estado.Mensaje, estado.Detalle));
        Assert.Equal(conectado, servicio.TieneInternet);
    }

    [Fact]
    public void ConnectivityServiceAvisaCadaCambioHastaDispose()
    {
        var red = new ConectividadManual();
        var servicio = new ConnectivityService(red);
        var avisos = new List<EstadoConexionDto>();
        servicio.EstadoConexionCambio += (_, e) => avisos.Add(e.Estado);

        red.Establecer(NetworkAccess.Internet);
        // Calling Dispose a second time must not throw. After disposal, the change to None raises
        // no event, so only the Internet notice is recorded.
        servicio.Dispose();
        servicio.Dispose();
        red.Establecer(NetworkAccess.None);

        var aviso = Assert.Single(avisos);
        Assert.Equal("Acceso a Internet disponible.", aviso.Detalle);
    }
}
