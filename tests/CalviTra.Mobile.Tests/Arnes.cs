using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Plataforma;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Xunit;

// One phone and one app at a time, as on a device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalviTra.Mobile.Tests;

/// <summary>
/// Starts each test's app on the phone stand-in against the ECC.API stand-in, and drives its
/// pages as a person would.
/// </summary>
internal static class Arnes
{
    public const string Contrasena = "Demo2026";

    /// <summary>
    /// Lazy runs IniciarEccApi once, on first use, even if several threads ask; if it throws, the
    /// same exception is thrown again to every later test.
    /// </summary>
    private static readonly Lazy<string> DireccionEcc = new(IniciarEccApi);

    /// <summary>
    /// A fresh install: empty storage, network on, dialogs accepted, ECC.API at the stand-in.
    /// </summary>
    public static Task EjecutarAsync(Func<Window, Task> prueba, Action? configurar = null)
    {
        // Read before entering the main thread, because IniciarEccApi blocks with Thread.Sleep and
        // .Result and would stall the main thread's queue.
        var direccion = DireccionEcc.Value;

        return Equipo.EjecutarAsync(async () =>
        {
            Equipo.Preferencias.Borrar();
            Equipo.AlmacenSeguro.RemoveAll();
            Equipo.Conectividad.Establecer(NetworkAccess.Internet, ConnectionProfile.WiFi);
            Dialogos.Mostrados.Clear();
            Dialogos.AceptarSiguientes = true;
            SesionActual.Cerrar();

            ApiClient.DireccionServidor = direccion;
            // Runs after the reset and the address, so a test can override them, e.g. set
            // DireccionServidor to DireccionSinServidor() or take the network away before the app
            // starts.
            configurar?.Invoke();

            var ventana = Equipo.IniciarAplicacion();

            await prueba(ventana);

            // Exceptions the main thread caught during the test, such as from async void handlers,
            // fail it.
            Assert.Empty(Equipo.Errores);
        });
    }

    public static string DireccionSinServidor() => $"http://127.0.0.1:{PuertoLibre()}/";

    public static T Campo<T>(object objeto, string nombre)
    {
        // GetField with NonPublic does not return a base class's private fields, so each type up
        // the chain is asked in turn; a wrong T fails the cast.
        for (var tipo = objeto.GetType(); tipo is not null; tipo = tipo.BaseType)
        {
            var campo = tipo.GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic);

            if (campo is not null)
                return (T)campo.GetValue(objeto)!;
        }

        throw new MissingFieldException(objeto.GetType().Name, nombre);
    }

    /// <summary>
    /// Polls every 25 ms; on the main thread each delay lets queued page work run between checks.
    /// With the default 10 seconds, that is about 400 checks before the TimeoutException.
    /// </summary>
    public static async Task Esperar(Func<bool> condicion, string que, int segundos = 10)
    {
        var limite = DateTime.UtcNow.AddSeconds(segundos);

        while (!condicion())
        {
            if (DateTime.UtcNow > limite)
                throw new TimeoutException($"No se cumplió a tiempo: {que}");

            await Task.Delay(25);
        }
    }

    public static async Task<LoginPage> LoginAsync(Window ventana)
    {
        // The login page counts as ready once it is shown inside a NavigationPage and its company
        // picker has items.
        await Esperar(
            () => ventana.Page is NavigationPage { CurrentPage: LoginPage pagina }
                  && Campo<Picker>(pagina, "pckEmpresa").ItemsSource is not null,
            "el login con sus empresas");

        return (LoginPage)((NavigationPage)ventana.Page!).CurrentPage;
    }

    /// <summary>
    /// Signs in through the login page and waits for the dashboard's first load to end.
    /// </summary>
    public static async Task<DashboardPage> IniciarSesionAsync(Window ventana, string usuario = "usuario.demo")
    {
        var login = await LoginAsync(ventana);

        Campo<Entry>(login, "txtUsuario").Text = usuario;
        Campo<Entry>(login, "txtPassword").Text = Contrasena;
        Campo<Button>(login, "btnIngresar").SendClicked();

        return await DashboardAsync(ventana);
    }

    public static async Task<DashboardPage> DashboardAsync(Window ventana)
    {
        await Esperar(() => ventana.Page is Shell { CurrentPage: DashboardPage }, "el dashboard");

        var dashboard = (DashboardPage)((Shell)ventana.Page!).CurrentPage;

        // Both checks are needed: the indicator is also stopped before the load begins, and the
        // company label is filled once the dashboard has loaded.
        await Esperar(
            () => !string.IsNullOrEmpty(Campo<Label>(dashboard, "lblEmpresa").Text)
                  && !Campo<ActivityIndicator>(dashboard, "activityDashboard").IsRunning,
            "la carga del dashboard");

        return dashboard;
    }

    public static async Task<MovimientoEditarPage> EditarAsync(Shell shell, int movimientoId)
    {
        // Pushed directly on the Shell, not through the movements list.
        await shell.Navigation.PushAsync(new MovimientoEditarPage(movimientoId));

        var pagina = (MovimientoEditarPage)shell.CurrentPage;

        await Esperar(() => Campo<Entry>(pagina, "txtId").Text == movimientoId.ToString(), "el movimiento cargado");

        return pagina;
    }

    public static DialogoMostrado? Dialogo(string titulo) =>
        Dialogos.Mostrados.LastOrDefault(dialogo => dialogo.Titulo == titulo);

    /// <summary>
    /// The labels a row template shows for one item, as a list would render it.
    /// </summary>
    public static List<string> Fila(ItemsView lista, object item)
    {
        // A fresh view per call; only Label children of the template's root layout are read, so
        // nested labels are missed.
        var vista = (View)lista.ItemTemplate.CreateContent();
        vista.BindingContext = item;

        return ((Layout)vista).Children.OfType<Label>().Select(etiqueta => etiqueta.Text).ToList();
    }

    public static Button Boton(Element raiz, string texto) =>
        Descendientes(raiz).OfType<Button>().First(boton => boton.Text == texto);

    /// <summary>
    /// Depth first, each child listed before its own descendants.
    /// </summary>
    private static IEnumerable<Element> Descendientes(Element elemento) =>
        ((IElementController)elemento).LogicalChildren.SelectMany(hijo => Descendientes(hijo).Prepend(hijo));

    private static int PuertoLibre()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the caller can
        // bind it.
        var escucha = new TcpListener(IPAddress.Loopback, 0);
        escucha.Start();
        var puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
        escucha.Stop();

        return puerto;
    }

    /// <summary>
    /// Runs the ECC.API stand-in this test build produced, on a free port, for the whole run.
    /// </summary>
    private static string IniciarEccApi()
    {
        // With the tests in tests/CalviTra.Mobile.Tests/bin/Debug/net10.0/, the parent folder name
        // is "Debug". The five ".." climb to the folder that holds tests/, giving
        // stubs/EccApi/bin/Debug/net10.0/EccApi.dll, which must already be built in the same
        // configuration.
        var configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var dll = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "EccApi", "bin", configuracion, "net10.0", "EccApi.dll"));
        var direccion = $"http://127.0.0.1:{PuertoLibre()}/";

        var proceso = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {direccion} --Logging:LogLevel:Default=Warning")
        {
            UseShellExecute = false
        })!;

        // Kills the process and its children when the test host exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => proceso.Kill(true);

        using var http = new HttpClient();

        // Up to 100 tries, 100 ms apart. /api/empresas needs no token, so any successful response
        // means the server is up.
        for (var intento = 0; intento < 100; intento++)
        {
            try
            {
                http.GetAsync(direccion + "api/empresas").Result.EnsureSuccessStatusCode();
                return direccion;
            }
            catch (AggregateException)
            {
                // A refused connection reaches here wrapped by .Result as an AggregateException.
                Thread.Sleep(100);
            }
        }

        throw new InvalidOperationException("El sustituto de ECC.API no respondió.");
    }
}
