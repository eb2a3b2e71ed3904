using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Xunit;

namespace AMESRestful.Tests;

// The site as the README's start command serves it; started here unless it already answers.
public class Site : IDisposable
{
    /// <summary>
    /// Five levels up from the test output folder, the folder holding start.sh and the run folder.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    /// <summary>
    /// The long timeout allows for slow first requests while the site warms up.
    /// </summary>
    public readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:5080/"), Timeout = TimeSpan.FromMinutes(2) };
    private readonly Process started;
    private Process scada;

    public Site()
    {
        // A site that already answers is reused and left running, since started stays null and
        // Dispose kills nothing.
        if (Answers()) return;
        started = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { WorkingDirectory = Root });
        // Polls once a second for up to five minutes, giving up early if start.sh has exited.
        for (var until = DateTime.Now.AddMinutes(5); !Answers(); Thread.Sleep(1000))
        {
            if (DateTime.Now > until || started.HasExited) throw new Exception("the site did not start");
        }
    }

    private bool Answers()
    {
        // A refused connection surfaces from .Result as an AggregateException, which means the
        // site is not up yet.
        try { return Http.GetAsync("api/values").Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    public (HttpStatusCode, JsonElement) Post(string path, string body)
    {
        var response = Http.PostAsync(path, new StringContent(body, Encoding.UTF8, "application/json")).Result;
        // The body is always parsed as JSON, so every answer under test, errors included, must be
        // JSON.
        return (response.StatusCode, JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement);
    }

    public string Get(string path) => WebUtility.HtmlDecode(Http.GetStringAsync(path).Result);

    public static string[] Log(string kind)
    {
        // On Linux the Windows-style path is not rooted and backslashes are not separators.
        // Path.Combine therefore yields one file named C:\Logs\AMESRestfulReceive_A.csv inside
        // run.
        var path = Path.Combine(Root, "run", @"C:\Logs\AMESRestfulReceive_" + kind + ".csv");
        // A log not yet written reads as no lines, so Contains assertions fail instead of
        // throwing.
        return File.Exists(path) ? File.ReadAllLines(path) : [];
    }

    private static readonly HttpClient Scada = new()
    {
        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("scada:scada123"))) }
    };

    // The tags that the SCADA stand-in holds for the project
    public static Dictionary<string, string> ScadaTags() =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(Scada.GetStringAsync("http://127.0.0.1:5082/SetTagValue/AMES").Result);

    // Stops the SCADA stand-in while the action runs, then starts it again
    public void WithoutScada(Action action)
    {
        Process.Start("pkill", "-f ScadaStub.dll").WaitForExit();
        action();
        scada = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(Root, "run/stub/ScadaStub.dll"), "5082", "scada", "scada123"]) { RedirectStandardOutput = true });
        scada.StandardOutput.ReadLine(); // it listens once it says so
    }

    public void Dispose()
    {
        scada?.Kill();
        // Kill(true) takes the whole process tree that bash started, not just the shell.
        started?.Kill(true);
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }
