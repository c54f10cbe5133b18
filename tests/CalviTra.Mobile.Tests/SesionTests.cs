/*
 * Drives the app's login and logout screens end to end and checks the session state each action
 * leaves behind. Each test runs inside EjecutarAsync with a window and finds login controls by
 * their names. Results are read from SesionActual, secure storage, Preferences and ApiClient. A
 * catalogue request is used to test whether the current token is still accepted. Logout goes
 * through the shell flyout and a confirmation dialog, and Dialogos.AceptarSiguientes decides how
 * that dialog is answered.
 */
using System.Net;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Plataforma;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Xunit;
using static CalviTra.Mobile.Tests.Arnes;

namespace CalviTra.Mobile.Tests;

public class SesionTests
{
    /// <summary>
    /// The service is resolved from the running app's container on each call, so every probe uses
    /// whatever token the session holds at that moment.
    /// </summary>
    private static ApiCatalogosService Catalogos() =>
        IPlatformApplication.Current!.Services.GetRequiredService<ApiCatalogosService>();

    /// <summary>
    /// Returns as soon as the confirmation titled "Cerrar sesión" appears, so each caller decides
    /// what to wait for or check afterwards.
    /// </summary>
    private static async Task CerrarSesionAsync(Shell shell)
    {
        // The flyout holds the menu item as a shell item that activates it.
        shell.Items.Where(item => item.Title == "Cerrar sesión").OfType<IMenuItemController>().Single().Activate();

        await Esperar(() => Dialogo("Cerrar sesión") is not null, "la confirmación");
    }

    [Fact]
    public Task IniciarSesionGuardaLaSesionYAbreElDashboard() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);

        var usuario = SesionActual.Usuario!;

        Assert.Equal("usuario.demo", usuario.Login);
        Assert.False(string.IsNullOrWhiteSpace(usuario.Token));
        // The token must also be saved in secure storage under SesionActual.LlaveClave, not only
        // kept on the in-memory user.
        Assert.Equal(usuario.Token, await Equipo.AlmacenSeguro.GetAsync(SesionActual.LlaveClave));

        // The stand-in answers the catalogues only with a live token.
        Assert.NotEmpty(await Catalogos().ObtenerCodigosAsync());
    });

    [Fact]
    public Task CerrarSesionBorraLaCacheYElTokenYVuelveAlLogin() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        // The address is captured before logout so the test can show that logout keeps the
        // configured server.
        var direccion = ApiClient.DireccionServidor;

        await CerrarSesionAsync((Shell)ventana.Page!);
        // The remaining assertions run only after the login page has been reached again.
        await LoginAsync(ventana);

        Assert.Null(SesionActual.Usuario);
        Assert.Null(await Equipo.AlmacenSeguro.GetAsync(SesionActual.LlaveClave));
        // The dashboard's cached movements flag must be removed from Preferences during logout.
        Assert.False(Preferences.Default.ContainsKey("DashboardMovimientosReales"));
        Assert.Equal(direccion, ApiClient.DireccionServidor);

        // A 401 from the catalogue call shows that requests made after logout no longer carry an
        // accepted token.
        var rechazo = await Assert.ThrowsAsync<HttpRequestException>(() => Catalogos().ObtenerCodigosAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, rechazo.StatusCode);
    });

    [Fact]
    public Task CancelarElCierreConservaLaSesion() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        // Declining the next confirmation must leave the shell, the user and the token all
        // working.
        Dialogos.AceptarSiguientes = false;

        await CerrarSesionAsync((Shell)ventana.Page!);

        Assert.IsAssignableFrom<Shell>(ventana.Page);
        Assert.NotNull(SesionActual.Usuario);
        Assert.NotEmpty(await Catalogos().ObtenerCodigosAsync());
    });

    [Fact]
    public Task CadaDatoFaltanteTieneSuMensajeYNoSeEnviaNada() => EjecutarAsync(async ventana =>
    {
        var login = await LoginAsync(ventana);
        var mensaje = Campo<Label>(login, "lblMensaje");
        var ingresar = Campo<Button>(login, "btnIngresar");

        // Validation checks user, password and company in that order, and each step fills one more
        // field to expose the next message.
        ingresar.SendClicked();
        Assert.Equal("Captura el usuario.", mensaje.Text);

        Campo<Entry>(login, "txtUsuario").Text = "usuario.demo";
        ingresar.SendClicked();
        Assert.Equal("Captura la contraseña.", mensaje.Text);

        Campo<Entry>(login, "txtPassword").Text = Contrasena;
        // Setting index -1 clears any preselected company, so only the company check can fail.
        Campo<Picker>(login, "pckEmpresa").SelectedIndex = -1;
        ingresar.SendClicked();
        Assert.Equal("Selecciona la empresa.", mensaje.Text);

        Assert.Null(SesionActual.Usuario);
    });

    [Fact]
    public Task UnRechazoDelServidorMuestraSuMensaje() => EjecutarAsync(async ventana =>
    {
        var login = await LoginAsync(ventana);

        Campo<Entry>(login, "txtUsuario").Text = "usuario.demo";
        // The rejection message is awaited because it arrives only after the server replies.
        Campo<Entry>(login, "txtPassword").Text = "otra";
        Campo<Button>(login, "btnIngresar").SendClicked();

        await Esperar(() => Campo<Label>(login, "lblMensaje").Text == "Usuario o contraseña incorrectos.", "el rechazo");
        Assert.Null(SesionActual.Usuario);
    });

    [Fact]
    public Task SinServidorElLoginMuestraElErrorDeConexion() => EjecutarAsync(async ventana =>
    {
        // The second argument to EjecutarAsync points ApiClient.DireccionServidor at
        // DireccionSinServidor(), so the login page shows a socket error containing "Connection
        // refused".
        await Esperar(() => ventana.Page is NavigationPage { CurrentPage: LoginPage }, "el login");
        var login = (LoginPage)((NavigationPage)ventana.Page!).CurrentPage;

        await Esperar(() => Campo<Label>(login, "lblMensaje").Text.Contains("Connection refused"), "el error de conexión");
        Assert.True(Campo<Border>(login, "pnlMensaje").IsVisible);
    },
    () => ApiClient.DireccionServidor = DireccionSinServidor());

    [Fact]
    public Task VerMuestraLaContrasenaYEnterIniciaSesion() => EjecutarAsync(async ventana =>
    {
        var login = await LoginAsync(ventana);
        var contrasena = Campo<Entry>(login, "txtPassword");
        var ver = Campo<Button>(login, "btnVerContrasena");

        // Each click toggles IsPassword and swaps the caption between "Ver" and "Ocultar".
        ver.SendClicked();
        Assert.False(contrasena.IsPassword);
        Assert.Equal("Ocultar", ver.Text);

        ver.SendClicked();
        Assert.True(contrasena.IsPassword);
        Assert.Equal("Ver", ver.Text);

        Campo<Entry>(login, "txtUsuario").Text = "usuario.demo";
        contrasena.Text = Contrasena;
        // Completing the password entry has to submit the form just as btnIngresar does, which
        // DashboardAsync confirms.
        contrasena.SendCompleted();

        await DashboardAsync(ventana);
    });

    [Fact]
    public Task RecordarUsuarioYEmpresaSobreviveAlCierreYSeOlvidaSinMarcar() => EjecutarAsync(async ventana =>
    {
        var login = await LoginAsync(ventana);
        Campo<CheckBox>(login, "chkRecordar").IsChecked = true;
        // Index 0 is the company with Id 1, so remembering can be told apart from the default
        // company, which has Id 2.
        Campo<Picker>(login, "pckEmpresa").SelectedIndex = 0;
        await IniciarSesionAsync(ventana);
        await CerrarSesionAsync((Shell)ventana.Page!);

        login = await LoginAsync(ventana);
        Assert.Equal("usuario.demo", Campo<Entry>(login, "txtUsuario").Text);
        Assert.Equal(1, ((ApiEmpresaDto)Campo<Picker>(login, "pckEmpresa").SelectedItem).Id);
        Assert.True(Campo<CheckBox>(login, "chkRecordar").IsChecked);

        Campo<CheckBox>(login, "chkRecordar").IsChecked = false;
        await IniciarSesionAsync(ventana);
        await CerrarSesionAsync((Shell)ventana.Page!);

        login = await LoginAsync(ventana);
        Assert.True(string.IsNullOrEmpty(Campo<Entry>(login, "txtUsuario").Text));
        // With remembering turned off, the user name is blank and the picker falls back to Id 2.
        Assert.Equal(2, ((ApiEmpresaDto)Campo<Picker>(login, "pckEmpresa").SelectedItem).Id);
        Assert.False(Campo<CheckBox>(login, "chkRecordar").IsChecked);
    });
}
