// The host on the phone stand-in: starts the app, waits while the login page loads its companies
// and prints the page on screen, then ends. ECC.API's address is the app's setting; the first
// argument, when given, sets it.
using CalviTra.Mobile.Plataforma;
using CalviTra.Mobile.Services;

await Equipo.EjecutarAsync(async () =>
{
    if (args.Length > 0)
        ApiClient.DireccionServidor = args[0];

    var ventana = Equipo.IniciarAplicacion();

    // The login page ends its load with its companies listed, or with a message saying why not.
    for (var intento = 0; intento < 100 && !CargaTerminada(ventana); intento++)
        await Task.Delay(200);

    var pagina = ventana.Page is NavigationPage navegacion ? navegacion.CurrentPage : ventana.Page;

    Console.WriteLine($"Página en pantalla: {pagina?.GetType().Name}");

    foreach (var elemento in Visibles(pagina))
    {
        switch (elemento)
        {
            case Picker picker:
                Console.WriteLine($"  [{picker.Title}] {string.Join(" | ", picker.Items)}"
                    + (picker.SelectedIndex >= 0 ? $"  (seleccionada: {picker.Items[picker.SelectedIndex]})" : string.Empty));
                break;
            case Label { Text.Length: > 0 } etiqueta:
                Console.WriteLine($"  {etiqueta.Text}");
                break;
            case Button boton:
                Console.WriteLine($"  ({boton.Text})");
                break;
        }
    }
});

static bool CargaTerminada(Window ventana)
{
    var visibles = Visibles(ventana.Page).ToList();

    return !visibles.Any(elemento => elemento is ActivityIndicator { IsRunning: true })
        && visibles.Any(elemento => elemento is Picker { ItemsSource: not null } || elemento.StyleId == "pnlMensaje");
}

static IEnumerable<Element> Visibles(Element? elemento)
{
    if (elemento is null || elemento is VisualElement { IsVisible: false })
        yield break;

    yield return elemento;

    foreach (var hijo in ((IElementController)elemento).LogicalChildren.SelectMany(Visibles))
        yield return hijo;
}
