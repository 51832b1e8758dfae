/*
 * Finds the repository by walking up from the build output to the folder holding example/start,
 * then runs that script under bash with tests/pages. The constructor polls Menu.aspx once a second
 * for up to three minutes and stops once the answer is not 502. Through IClassFixture, one
 * instance serves all of MenuTests and is disposed after them.
 */
using System.Diagnostics;
using System.Net;

namespace AMenu.Tests;

/// <summary>Serves tests/pages through example/start for the tests, and ends the whole process tree after.</summary>
public sealed class SiteFixture : IDisposable
{
    private readonly Process server;

    /// <summary>
    /// The tests request relative paths such as "Menu.aspx", which resolve against this base
    /// address.
    /// </summary>
    public HttpClient Client { get; } = new() { BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(2) };

    public SiteFixture()
    {
        string repository = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repository, "example", "start")))
        {
            // Trimming the trailing slash makes GetDirectoryName go up one level rather than only
            // drop the separator.
            repository = Path.GetDirectoryName(repository.TrimEnd('/'))!;
        }
        server = Process.Start("bash", new[] { Path.Combine(repository, "example", "start"), Path.Combine(repository, "tests", "pages") });
        for (DateTime deadline = DateTime.UtcNow.AddMinutes(3); ; Thread.Sleep(1000))
        {
            // If the script exits or time runs out, whatever it started is killed before the
            // throw.
            if (server.HasExited || DateTime.UtcNow > deadline)
            {
                Dispose();
                throw new InvalidOperationException("example/start did not serve tests/pages");
            }
            try
            {
                // nginx answers 502 until Mono listens
                if (Client.GetAsync("Menu.aspx").Result.StatusCode != HttpStatusCode.BadGateway) break;
            }
            catch (AggregateException)
            {
                // not listening yet
            }
        }
    }

    public void Dispose()
    {
        // The whole tree is killed because the script's children, such as nginx and Mono, would
        // otherwise outlive bash.
        server.Kill(entireProcessTree: true);
        server.WaitForExit();
    }
}
