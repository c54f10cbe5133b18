// Stand-in for the phone: these machines have no MAUI workload and no device, so this plays the
// platform under the app. It gives MAUI a main thread with its dispatcher, in-memory Preferences
// and SecureStorage, a connectivity whose state is set by hand, a screen reader that keeps what
// it was told, and dialogs that answer with a chosen button and keep what they showed. As the
// host it starts the app (CreateMauiApp, IPlatformApplication.Current, IApplication.CreateWindow)
// and does what a renderer must for the pages to live: a window handler with the app's services,
// pages marked as shown, and the Shell's current page created. Nothing is drawn.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace CalviTra.Mobile.Plataforma;

public static class Equipo
{
    private static readonly HiloPrincipal Hilo = new();

    static Equipo()
    {
        DispatcherProvider.SetCurrent(new ProveedorDespachador(Hilo));

        // MAUI's own setters for these are internal; a platform build plugs them in the same way.
        Conectar(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => Hilo.EsActual), (Action<Action>)Hilo.Encolar);
        Conectar(typeof(Preferences), "SetDefault", Preferencias);
        Conectar(typeof(SecureStorage), "SetDefault", AlmacenSeguro);
        Conectar(typeof(Connectivity), "SetCurrent", Conectividad);
        Conectar(typeof(SemanticScreenReader), "SetDefault", LectorPantalla);
    }

    public static PreferenciasMemoria Preferencias { get; } = new();

    public static AlmacenSeguroMemoria AlmacenSeguro { get; } = new();

    public static ConectividadManual Conectividad { get; } = new();

    public static LectorPantallaMemoria LectorPantalla { get; } = new();

    /// <summary>
    /// What the main thread's queue threw, as a platform would report an unhandled exception.
    /// </summary>
    public static ConcurrentQueue<Exception> Errores => Hilo.Errores;

    /// <summary>
    /// Runs the work on the main thread, where its awaits also come back, and waits for it.
    /// </summary>
    public static Task EjecutarAsync(Func<Task> trabajo)
    {
        var fin = new TaskCompletionSource();

        Hilo.Encolar(async () =>
        {
            try
            {
                await trabajo();
                fin.SetResult();
            }
            catch (Exception ex)
            {
                fin.SetException(ex);
            }
        });

        return fin.Task;
    }

    /// <summary>
    /// The host's start, on the main thread: builds the app, publishes it as the platform
    /// application and opens its window.
    /// </summary>
    public static Window IniciarAplicacion()
    {
        var mauiApp = MauiProgram.CreateMauiApp();
        var aplicacion = mauiApp.Services.GetRequiredService<IApplication>();

        IPlatformApplication.Current = new AplicacionEquipo(mauiApp.Services, aplicacion);

        var ventana = (Window)aplicacion.CreateWindow(null);

        var manejador = new ManejadorVentana();
        manejador.SetMauiContext(new MauiContext(mauiApp.Services));
        ventana.Handler = manejador;

        // MAUI drops the window's dialog subscription whenever its page changes, just before the
        // new page is added, so it is plugged in again as each page arrives.
        ventana.DescendantAdded += (_, e) =>
        {
            if (e.Element == ventana.Page)
                Dialogos.Suscribir(ventana);

            Mostrar(e.Element);
        };

        Dialogos.Suscribir(ventana);
        Mostrar(ventana.Page);

        return ventana;
    }

    /// <summary>
    /// A page added to the window counts as shown, so its dialogs go out at once; a Shell gets its
    /// current page created whenever it navigates, as the platform's Shell view does.
    /// </summary>
    private static void Mostrar(Element? elemento)
    {
        if (elemento is Page pagina)
            pagina.IsPlatformEnabled = true;

        if (elemento is not Shell shell)
            return;

        shell.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Shell.CurrentState))
                CrearPaginaActual(shell);
        };

        CrearPaginaActual(shell);
    }

    private static void CrearPaginaActual(Shell shell)
    {
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController contenido)
            contenido.GetOrCreateContent();
    }

    private static void Conectar(Type tipo, string metodo, params object[] argumentos)
    {
        tipo.GetMethod(metodo, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, argumentos);
    }

    private sealed record AplicacionEquipo(IServiceProvider Services, IApplication Application) : IPlatformApplication;

    /// <summary>
    /// The window's handler: it carries the app's services to the pages, and the window is its own
    /// platform view.
    /// </summary>
    private sealed class ManejadorVentana() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow>())
    {
        protected override object CreatePlatformElement() => VirtualView;
    }
}

/// <summary>
/// One thread that runs queued work in order, with a synchronization context that queues there.
/// </summary>
internal sealed class HiloPrincipal
{
    private readonly BlockingCollection<Action> _cola = new();
    private readonly Thread _hilo;

    public HiloPrincipal()
    {
        _hilo = new Thread(Ejecutar) { IsBackground = true, Name = "Hilo principal" };
        _hilo.Start();
    }

    public ConcurrentQueue<Exception> Errores { get; } = new();

    public bool EsActual => Thread.CurrentThread == _hilo;

    public void Encolar(Action accion) => _cola.Add(accion);

    private void Ejecutar()
    {
        SynchronizationContext.SetSynchronizationContext(new ContextoHiloPrincipal(this));

        foreach (var accion in _cola.GetConsumingEnumerable())
        {
            try
            {
                accion();
            }
            catch (Exception ex)
            {
                Errores.Enqueue(ex);
                Console.Error.WriteLine($"Excepción no controlada en el hilo principal: {ex}");
            }
        }
    }

    private sealed class ContextoHiloPrincipal(HiloPrincipal hilo) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => hilo.Encolar(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}

internal sealed class ProveedorDespachador(HiloPrincipal hilo) : IDispatcherProvider
{
    private readonly Despachador _despachador = new(hilo);

    public IDispatcher? GetForCurrentThread() => _despachador;
}

internal sealed class Despachador(HiloPrincipal hilo) : IDispatcher
{
    public bool IsDispatchRequired => !hilo.EsActual;

    public bool Dispatch(Action action)
    {
        hilo.Encolar(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => hilo.Encolar(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new TemporizadorDespachador(hilo);
}

internal sealed class TemporizadorDespachador(HiloPrincipal hilo) : IDispatcherTimer
{
    private Timer? _temporizador;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => _temporizador is not null;

    public event EventHandler? Tick;

    public void Start()
    {
        Stop();
        _temporizador = new Timer(_ => hilo.Encolar(Disparar), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        _temporizador?.Dispose();
        _temporizador = null;
    }

    private void Disparar()
    {
        if (!IsRepeating)
            Stop();

        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Preferences kept in memory, one set of keys per shared name (null is the default container).
/// </summary>
public sealed class PreferenciasMemoria : IPreferences
{
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object?>> _contenedores = new();

    public bool ContainsKey(string key, string? sharedName = null) => Contenedor(sharedName).ContainsKey(key);

    public void Remove(string key, string? sharedName = null) => Contenedor(sharedName).TryRemove(key, out _);

    public void Clear(string? sharedName = null) => Contenedor(sharedName).Clear();

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        // As on a device, storing null removes the key.
        if (value is null)
            Remove(key, sharedName);
        else
            Contenedor(sharedName)[key] = value;
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        Contenedor(sharedName).TryGetValue(key, out var valor) && valor is T guardado
            ? guardado
            : defaultValue;

    /// <summary>
    /// Every container at once, as when the app is installed anew.
    /// </summary>
    public void Borrar() => _contenedores.Clear();

    private ConcurrentDictionary<string, object?> Contenedor(string? nombre) =>
        _contenedores.GetOrAdd(nombre ?? string.Empty, _ => new());
}

public sealed class AlmacenSeguroMemoria : ISecureStorage
{
    private readonly ConcurrentDictionary<string, string> _valores = new();

    public Task<string?> GetAsync(string key) =>
        Task.FromResult(_valores.TryGetValue(key, out var valor) ? valor : null);

    public Task SetAsync(string key, string value)
    {
        _valores[key] = value ?? throw new ArgumentNullException(nameof(value));
        return Task.CompletedTask;
    }

    public bool Remove(string key) => _valores.TryRemove(key, out _);

    public void RemoveAll() => _valores.Clear();
}

/// <summary>
/// The device's network, Internet over Wi-Fi until Establecer says otherwise.
/// </summary>
public sealed class ConectividadManual : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles { get; private set; } = [ConnectionProfile.WiFi];

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public void Establecer(NetworkAccess acceso, params ConnectionProfile[] perfiles)
    {
        NetworkAccess = acceso;
        ConnectionProfiles = perfiles;

        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(acceso, perfiles));
    }
}

public sealed class LectorPantallaMemoria : ISemanticScreenReader
{
    public ConcurrentQueue<string> Anuncios { get; } = new();

    public void Announce(string text) => Anuncios.Enqueue(text);
}

public sealed record DialogoMostrado(string? Titulo, string? Mensaje, string? Aceptar, string? Cancelar);

/// <summary>
/// The window's dialogs: each alert is kept and answered at once, with the accept button while
/// AceptarSiguientes is true (an alert without one closes with its only button).
/// </summary>
public static class Dialogos
{
    public static ConcurrentQueue<DialogoMostrado> Mostrados { get; } = new();

    public static bool AceptarSiguientes { get; set; } = true;

    /// <summary>
    /// MAUI hands dialogs to its window's alert subscription, an internal interface; the stand-in
    /// plugs in a proxy of it, as a platform build plugs in its own.
    /// </summary>
    internal static void Suscribir(Window ventana)
    {
        var administrador = typeof(Window)
            .GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!
            .GetValue(ventana)!;

        var interfaz = administrador.GetType().Assembly
            .GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription")!;

        administrador.GetType()
            .GetField("_subscription", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(administrador, DispatchProxy.Create(interfaz, typeof(SuscripcionDialogos)));
    }

    public class SuscripcionDialogos : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? metodo, object?[]? argumentos)
        {
            if (argumentos?[1] is not AlertArguments alerta)
                throw new NotSupportedException($"El equipo simulado no atiende {metodo?.Name}.");

            Mostrados.Enqueue(new DialogoMostrado(alerta.Title, alerta.Message, alerta.Accept, alerta.Cancel));
            alerta.SetResult(alerta.Accept is not null && AceptarSiguientes);

            return null;
        }
    }
}
