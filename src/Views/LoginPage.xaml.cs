/*
 * Drives sign-in: on first appearance it loads the company list from ApiLoginService, picks a
 * default company and restores any remembered user, then validates the fields and calls the same
 * service to sign in. Two flags hold the page state: _empresasCargadas decides whether the list is
 * loaded again, and _loginEnProceso stops overlapping sign-ins. CambiarEstadoCarga locks the
 * inputs around each service call, and MostrarMensaje shows errors or progress. A successful
 * sign-in saves the session, stores or forgets the remembered login and switches to the main
 * application.
 */
using System.Net.Http;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;

namespace CalviTra.Mobile.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// The remembered login has its own Preferences container, so clearing the cache at sign-out
    /// leaves it.
    /// </summary>
    private const string ContenedorUsuarioRecordado = "calvitra.usuario-recordado";

    private readonly ApiLoginService _loginService;

    /// <summary>
    /// Set only after a successful load, so a failed load is retried the next time the page
    /// appears.
    /// </summary>
    private bool _empresasCargadas;
    /// <summary>
    /// Both the button and the password entry's Completed event start a sign-in, so this flag drops
    /// a second request while one is awaiting.
    /// </summary>
    private bool _loginEnProceso;

    /// <summary>
    /// Resolves the service from the application's service provider; GetRequiredService throws if
    /// it is not registered.
    /// </summary>
    public LoginPage()
        : this(IPlatformApplication.Current.Services.GetRequiredService<ApiLoginService>())
    {
    }

    public LoginPage(ApiLoginService loginService)
    {
        InitializeComponent();

        _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
    }

    /// <summary>
    /// Errors cannot escape this async void override, because CargarEmpresasAsync catches every
    /// exception itself.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (!_empresasCargadas)
        {
            await CargarEmpresasAsync();
        }
    }

    private async Task CargarEmpresasAsync()
    {
        CambiarEstadoCarga(true, "Cargando empresas...");

        try
        {
            var empresas = await _loginService.ObtenerEmpresasAsync();

            pckEmpresa.ItemsSource = empresas.ToList();

            // One company is selected directly. With several, the one whose Id is 2 is chosen, or
            // index 0 if it is absent. With none, nothing is selected and sign-in stops at
            // "Selecciona la empresa."
            if (empresas.Count == 1)
            {
                pckEmpresa.SelectedIndex = 0;
            }
            else if (empresas.Count > 1)
            {
                var indiceEmpresa = empresas.ToList().FindIndex(empresa => empresa.Id == 2);

                pckEmpresa.SelectedIndex = indiceEmpresa >= 0 ? indiceEmpresa : 0;
            }

            // Runs after the default choice so that a remembered company that is still listed
            // overrides it.
            AplicarUsuarioRecordado(empresas);

            _empresasCargadas = true;

            MostrarMensaje(string.Empty, false);
        }
        catch (HttpRequestException ex)
        {
            _empresasCargadas = false;

            MostrarMensaje(
                string.IsNullOrWhiteSpace(ex.Message)
                    ? "No fue posible conectar con ECC.API."
                    : ex.Message,
                true);
        }
        catch (TaskCanceledException)
        {
            _empresasCargadas = false;

            MostrarMensaje("La API tardó demasiado en responder.", true);
        }
        catch (Exception ex)
        {
            _empresasCargadas = false;

            MostrarMensaje(ex.Message, true);
        }
        finally
        {
            // Passing false only unlocks the controls and leaves the message as it is, so any
            // error set in a catch stays visible.
            CambiarEstadoCarga(false, string.Empty);
        }
    }

    private async void BtnIngresar_Clicked(object sender, EventArgs e)
    {
        await IniciarSesionAsync();
    }

    private async void TxtPassword_Completed(object sender, EventArgs e)
    {
        await IniciarSesionAsync();
    }

    private void BtnVerContrasena_Clicked(object sender, EventArgs e)
    {
        txtPassword.IsPassword = !txtPassword.IsPassword;

        // The button text names the next action: "Ver" while the password is masked, "Ocultar"
        // while it is shown.
        btnVerContrasena.Text = txtPassword.IsPassword
            ? "Ver"
            : "Ocultar";
    }

    private async Task IniciarSesionAsync()
    {
        if (_loginEnProceso)
        {
            return;
        }

        // The user is trimmed but the password is not. A password made only of spaces still fails
        // the whitespace check below.
        var usuario = txtUsuario.Text?.Trim() ?? string.Empty;
        var password = txtPassword.Text ?? string.Empty;
        // Null when nothing is selected.
        var empresaSeleccionada = pckEmpresa.SelectedItem as ApiEmpresaDto;

        if (string.IsNullOrWhiteSpace(usuario))
        {
            MostrarMensaje("Captura el usuario.", true);
            txtUsuario.Focus();
            return;
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            MostrarMensaje("Captura la contraseña.", true);
            txtPassword.Focus();
            return;
        }

        if (empresaSeleccionada is null)
        {
            MostrarMensaje("Selecciona la empresa.", true);
            pckEmpresa.Focus();
            return;
        }

        // Set only after validation passes, so an early return never leaves sign-in blocked.
        _loginEnProceso = true;

        CambiarEstadoCarga(true, "Validando acceso...");

        try
        {
            var resultado = await _loginService.IniciarSesionAsync(
                usuario,
                password,
                empresaSeleccionada.Id);

            // A result counts as a failure if it is not successful or carries no user. The return
            // still runs the finally block.
            if (!resultado.Exitoso || resultado.Usuario is null)
            {
                MostrarMensaje(
                    string.IsNullOrWhiteSpace(resultado.Mensaje)
                        ? "El usuario o la contraseña no son válidos."
                        : resultado.Mensaje,
                    true);

                return;
            }

            // The session is saved before the login is remembered and before navigation.
            await SesionActual.GuardarAsync(resultado.Usuario);

            // Stores the trimmed user name, which is what AplicarUsuarioRecordado later puts back
            // in the field.
            GuardarUsuarioRecordado(usuario, empresaSeleccionada.Id);

            MostrarMensaje(string.Empty, false);

            App.MostrarAplicacionPrincipal();
        }
        catch (HttpRequestException ex)
        {
            MostrarMensaje(
                string.IsNullOrWhiteSpace(ex.Message)
                    ? "No fue posible conectar con ECC.API."
                    : ex.Message,
                true);
        }
        catch (TaskCanceledException)
        {
            MostrarMensaje("La API tardó demasiado en responder.", true);
        }
        catch (Exception ex)
        {
            // Unexpected errors keep their own text after a fixed prefix.
            MostrarMensaje("No fue posible iniciar sesión. " + ex.Message, true);
        }
        finally
        {
            // Reset in finally, so every outcome allows another attempt.
            _loginEnProceso = false;

            CambiarEstadoCarga(false, string.Empty);
        }
    }

    /// <summary>
    /// A remembered login fills the user, selects its company when it is listed and checks the box.
    /// </summary>
    private void AplicarUsuarioRecordado(IReadOnlyList<ApiEmpresaDto> empresas)
    {
        var usuario = Preferences.Default.Get("Usuario", string.Empty, ContenedorUsuarioRecordado);

        if (string.IsNullOrWhiteSpace(usuario))
        {
            return;
        }

        // Falls back to 0 when no company was stored. If the stored Id is no longer listed, the
        // current selection stays.
        var empresaId = Preferences.Default.Get("EmpresaId", 0, ContenedorUsuarioRecordado);
        var indiceEmpresa = empresas.ToList().FindIndex(empresa => empresa.Id == empresaId);

        if (indiceEmpresa >= 0)
        {
            pckEmpresa.SelectedIndex = indiceEmpresa;
        }

        txtUsuario.Text = usuario;
        chkRecordar.IsChecked = true;
    }

    /// <summary>
    /// Checked at a successful sign-in, the user and company are kept; unchecked, they are
    /// forgotten.
    /// </summary>
    private void GuardarUsuarioRecordado(string usuario, int empresaId)
    {
        if (!chkRecordar.IsChecked)
        {
            // Clears the whole remembered-login container, which holds only these two keys here.
            Preferences.Default.Clear(ContenedorUsuarioRecordado);
            return;
        }

        Preferences.Default.Set("Usuario", usuario, ContenedorUsuarioRecordado);
        Preferences.Default.Set("EmpresaId", empresaId, ContenedorUsuarioRecordado);
    }

    /// <summary>
    /// The remember checkbox and the show-password button are not locked here and stay usable while
    /// a call runs.
    /// </summary>
    private void CambiarEstadoCarga(bool cargando, string mensaje)
    {
        btnIngresar.IsEnabled = !cargando;
        txtUsuario.IsEnabled = !cargando;
        txtPassword.IsEnabled = !cargando;
        pckEmpresa.IsEnabled = !cargando;

        pnlCarga.IsVisible = cargando;

        activityLogin.IsRunning = cargando;

        // An empty message keeps the current one, and nothing is shown when loading ends.
        if (cargando && !string.IsNullOrWhiteSpace(mensaje))
        {
            MostrarMensaje(mensaje, false);
        }
    }

    private void MostrarMensaje(string mensaje, bool esError)
    {
        lblMensaje.Text = mensaje;

        // An empty or whitespace message hides both the label and its panel.
        var hayMensaje = !string.IsNullOrWhiteSpace(mensaje);

        lblMensaje.IsVisible = hayMensaje;
        pnlMensaje.IsVisible = hayMensaje;

        // The colours are set every time, choosing the error palette or the information palette
        // from esError.
        lblMensaje.TextColor = esError
            ? Color.FromArgb("#C13D32")
            : Color.FromArgb("#52667A");

        pnlMensaje.BackgroundColor = esError
            ? Color.FromArgb("#FFF2F2")
            : Color.FromArgb("#EEF4FA");

        pnlMensaje.Stroke = esError
            ? Color.FromArgb("#F2B8BC")
            : Color.FromArgb("#C9D9E8");
    }
}
