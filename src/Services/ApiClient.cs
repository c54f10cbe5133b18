using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace CalviTra.Mobile.Services;

/// <summary>
/// Sends every request to ECC.API. A request carries the token given to EstablecerToken unless the
/// caller passes its own; a refused request throws HttpRequestException with ECC.API's message and
/// status. When the main address does not answer and a LAN backup address is set, the request is
/// sent there, and later requests keep using it until UsaRespaldoLan is cleared.
/// </summary>
public sealed class ApiClient
{
    /// <summary>
    /// The settings live in their own Preferences container, so clearing the cache leaves them.
    /// </summary>
    public const string ContenedorConfiguracion = "calvitra.configuracion";

    private static readonly JsonSerializerOptions OpcionesJson = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(20) };

    private string? _token;

    public static string DireccionServidor
    {
        get => Preferences.Default.Get(nameof(DireccionServidor), "http://localhost:5080/", ContenedorConfiguracion);
        set => Preferences.Default.Set(nameof(DireccionServidor), value, ContenedorConfiguracion);
    }

    /// <summary>
    /// Empty means there is no backup address.
    /// </summary>
    public static string DireccionRespaldoLan
    {
        get => Preferences.Default.Get(nameof(DireccionRespaldoLan), string.Empty, ContenedorConfiguracion);
        set => Preferences.Default.Set(nameof(DireccionRespaldoLan), value, ContenedorConfiguracion);
    }

    public bool UsaRespaldoLan { get; set; }

    /// <summary>
    /// A null or blank token clears it, so later requests carry none.
    /// </summary>
    public void EstablecerToken(string? token)
    {
        _token = string.IsNullOrWhiteSpace(token) ? null : token;
    }

    public Task<T> GetAsync<T>(string ruta, string? token = null, string? usuario = null) =>
        EnviarAsync<T>(HttpMethod.Get, ruta, null, token, usuario);

    public Task<T> PostAsync<T>(string ruta, object cuerpo, string? token = null, string? usuario = null) =>
        EnviarAsync<T>(HttpMethod.Post, ruta, cuerpo, token, usuario);

    public Task<T> PutAsync<T>(string ruta, object cuerpo, string? token = null, string? usuario = null) =>
        EnviarAsync<T>(HttpMethod.Put, ruta, cuerpo, token, usuario);

    private async Task<T> EnviarAsync<T>(HttpMethod metodo, string ruta, object? cuerpo, string? token, string? usuario)
    {
        var respaldoLan = DireccionRespaldoLan;

        try
        {
            return await EnviarADireccionAsync<T>(UsaRespaldoLan ? respaldoLan : DireccionServidor, metodo, ruta, cuerpo, token, usuario);
        }
        catch (HttpRequestException ex) when (ex.StatusCode is null && !UsaRespaldoLan && !string.IsNullOrWhiteSpace(respaldoLan))
        {
            // The main address did not answer at all; the LAN backup takes over once it answers.
            var respuesta = await EnviarADireccionAsync<T>(respaldoLan, metodo, ruta, cuerpo, token, usuario);

            UsaRespaldoLan = true;

            return respuesta;
        }
    }

    private async Task<T> EnviarADireccionAsync<T>(string direccion, HttpMethod metodo, string ruta, object? cuerpo, string? token, string? usuario)
    {
        using var solicitud = new HttpRequestMessage(metodo, new Uri(new Uri(direccion), ruta));

        var tokenSolicitud = token ?? _token;

        if (tokenSolicitud is not null)
            solicitud.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenSolicitud);

        // ECC.API answers only for the user the token belongs to.
        if (usuario is not null)
            solicitud.Headers.Add("X-Usuario", usuario);

        if (cuerpo is not null)
            solicitud.Content = JsonContent.Create(cuerpo, options: OpcionesJson);

        using var respuesta = await _httpClient.SendAsync(solicitud);

        if (!respuesta.IsSuccessStatusCode)
            throw new HttpRequestException(await LeerMensajeErrorAsync(respuesta), null, respuesta.StatusCode);

        return (await respuesta.Content.ReadFromJsonAsync<T>(OpcionesJson))!;
    }

    /// <summary>
    /// ECC.API explains a refusal as {"mensaje": "..."}; any other body gives the status instead.
    /// </summary>
    private static async Task<string> LeerMensajeErrorAsync(HttpResponseMessage respuesta)
    {
        var estado = $"ECC.API respondió {(int)respuesta.StatusCode} {respuesta.ReasonPhrase}.";

        try
        {
            using var documento = JsonDocument.Parse(await respuesta.Content.ReadAsStringAsync());

            return documento.RootElement.TryGetProperty("mensaje", out var mensaje)
                ? mensaje.GetString() ?? estado
                : estado;
        }
        catch (JsonException)
        {
            return estado;
        }
    }
}
