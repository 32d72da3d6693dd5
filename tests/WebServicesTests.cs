using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using LightClasses;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
  /// <summary>
  /// 021's web site (its .svc files, web.config and bin/) copied to a scratch folder and served by
  /// the web host stand-in on a free port of this machine, as the README starts it.
  /// </summary>
  public sealed class WebSite : IDisposable
  {
    readonly string folder = Programs.NewFolder();
    readonly Process host;
    public readonly string Address;

    public WebSite()
    {
      string source = Path.GetFullPath(Path.Combine(Programs.Output, "../../../../021_WebServer"));
      string site = Path.Combine(folder, "site");
      Directory.CreateDirectory(Path.Combine(site, "bin"));
      foreach (string file in Directory.GetFiles(source, "*.svc"))
        File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
      File.Copy(Path.Combine(source, "web.config"), Path.Combine(site, "web.config"));
      foreach (string file in Directory.GetFiles(Path.Combine(source, "bin")))
        File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      Address = "http://localhost:" + port + "/";
      host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Programs.Output, "WebHost.exe") + "\" \"" + site + "\" " + Address)
        { UseShellExecute = false, RedirectStandardOutput = true });
      // The host names each service once it serves it.
      for (int services = 0; services < 5; services++)
        Assert.Contains(".svc", host.StandardOutput.ReadLine());
    }

    /// <summary>The web services' log (WebTraceListener: the folder logs beside the site).</summary>
    public string Log => File.ReadAllText(Path.Combine(folder, "logs", "WebServices_0log.txt"));

    public EndpointAddress Service(string name) => new EndpointAddress(Address + name + ".svc");

    public void Dispose()
    {
      host.Kill();
      host.WaitForExit();
      Directory.Delete(folder, true);
    }
  }

  public class WebServicesTests : IClassFixture<WebSite>
  {
    readonly WebSite site;

    public WebServicesTests(WebSite site)
    {
      this.site = site;
    }

    // Starts a proxy's asynchronous call as the pages do and waits for its completion event.
    static T Completed<T>(Action<EventHandler<T>> subscribe, Action call) where T : AsyncCompletedEventArgs
    {
      TaskCompletionSource<T> done = new TaskCompletionSource<T>();
      subscribe((sender, e) => done.TrySetResult(e));
      call();
      Assert.True(done.Task.Wait(60000));
      return done.Task.Result;
    }

    // Plays the monitoring service: takes the next refresh request that the web services hand on.
    static Task<string> TakeRequest()
    {
      return Task.Run(() =>
      {
        for (int tries = 0; tries < 200; tries++, Thread.Sleep(100))
          using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\EllaVan\\USBBlocker", true))
          {
            string request = key == null ? null : key.GetValue("UpdateRequest") as string;
            if (request == null)
              continue;
            key.DeleteValue("UpdateRequest");
            return request;
          }
        return null;
      });
    }

    // The status list's page calls: the counts stop at the database layer's hidden SQL; the
    // details view's Refresh hands the request to the monitoring service, then reads the row.
    [Fact]
    public void StatusListCountsStopAtHiddenSqlAndRefreshSingleHandsOnItsRequest()
    {
      var client = new StatusList.WebServer.StatusListServiceClient(new BasicHttpBinding(), site.Service("StatusListService"));
      var count = Completed<StatusList.WebServer.StatusCountCompletedEventArgs>(h => client.StatusCountCompleted += h,
        () => client.StatusCountAsync(GridDataClass.State.AllRight));
      Assert.IsAssignableFrom<FaultException>(count.Error);
      Assert.Contains("ResourceTexts", count.Error.Message);

      Task<string> request = TakeRequest();
      var refreshed = Completed<StatusList.WebServer.RefreshSingleCompletedEventArgs>(h => client.RefreshSingleCompleted += h,
        () => client.RefreshSingleAsync(7));
      Assert.Equal("SELECT * FROM COMPUTER WHERE ID=7", request.Result);
      Assert.Null(refreshed.Error);
      Assert.Null(refreshed.Result);
      client.CloseAsync();
    }

    // The console's save ends with RefreshAll, an empty request for every computer.
    [Fact]
    public void ConsoleRefreshAllHandsOnAnEmptyRequest()
    {
      var client = new AdministrationConsole.WebServer.StatusListServiceClient(new BasicHttpBinding(), site.Service("StatusListService"));
      Task<string> request = TakeRequest();
      var refreshed = Completed<AdministrationConsole.WebServer.RefreshAllCompletedEventArgs>(h => client.RefreshAllCompleted += h,
        () => client.RefreshAllAsync());
      Assert.Equal("", request.Result);
      Assert.True(refreshed.Result);
    }

    // The settings view's defaults: nothing is configured, and the stored password is read from
    // LSA, whose advapi32 this machine lacks; the test connection stops at a hidden string.
    [Fact]
    public void AdministrationDefaultsAndPing()
    {
      var client = new AdministrationConsole.AdministrationService.AdministrationServiceClient(new BasicHttpBinding(), site.Service("AdministrationService"));
      Assert.Null(Completed<AdministrationConsole.AdministrationService.GetDefaultServerCompletedEventArgs>(h => client.GetDefaultServerCompleted += h,
        () => client.GetDefaultServerAsync()).Result);
      Assert.False(Completed<AdministrationConsole.AdministrationService.CloseAfterConfigureCompletedEventArgs>(h => client.CloseAfterConfigureCompleted += h,
        () => client.CloseAfterConfigureAsync()).Result);
      Assert.Contains("advapi32", Completed<AdministrationConsole.AdministrationService.GetDefaultPasswordCompletedEventArgs>(h => client.GetDefaultPasswordCompleted += h,
        () => client.GetDefaultPasswordAsync()).Error.Message);
      var pinged = Completed<AdministrationConsole.AdministrationService.PingedCompletedEventArgs>(h => client.PingedCompleted += h,
        () => client.PingedAsync("localhost,1", "sa", "secret", false));
      Assert.IsAssignableFrom<FaultException>(pinged.Error);
    }

    // The footer's licence: the check needs the USB blocker's product, which stops at Mono's empty
    // system folder; no licence is ever granted.
    [Fact]
    public void LicenseStopsAtTheProduct()
    {
      var client = new StatusList.LicenseService.LicenseServiceClient(new BasicHttpBinding(), site.Service("LicenseService"));
      var license = Completed<StatusList.LicenseService.CurrentLicenseCompletedEventArgs>(h => client.CurrentLicenseCompleted += h,
        () => client.CurrentLicenseAsync());
      Assert.Contains("UBAProduct", license.Error.Message);
    }

    // The console forwards its log lines; they land in the web services' log.
    [Fact]
    public void LogLinesReachTheWebServicesLog()
    {
      var client = new AdministrationConsole.LogService.LogServiceClient(new BasicHttpBinding(), site.Service("LogService"));
      string line = "console line " + Guid.NewGuid();
      Assert.Null(Completed<AsyncCompletedEventArgs>(h => client.WriteLineCompleted += h, () => client.WriteLineAsync(line)).Error);
      Assert.Contains(line, site.Log);
    }

    // The status list's column headers (its page opens the client, asks for three headers, closes
    // it; here the calls wait for the opening, which Mono's client doesn't).
    [Fact]
    public void HeadersForTheGrid()
    {
      var client = new StatusList.HeadersData.HeadersDataClient(new BasicHttpBinding(), site.Service("HeadersData"));
      Assert.Null(Completed<AsyncCompletedEventArgs>(h => client.OpenCompleted += h, () => client.OpenAsync()).Error);
      Assert.Equal("Computer", Completed<StatusList.HeadersData.GetNameHeaderCompletedEventArgs>(h => client.GetNameHeaderCompleted += h,
        () => client.GetNameHeaderAsync()).Result);
      Assert.Equal("Status", Completed<StatusList.HeadersData.GetStatusHeaderCompletedEventArgs>(h => client.GetStatusHeaderCompleted += h,
        () => client.GetStatusHeaderAsync()).Result);
      Assert.Equal("Blocked devices", Completed<StatusList.HeadersData.GetHasBlockedDeviceHeaderCompletedEventArgs>(h => client.GetHasBlockedDeviceHeaderCompleted += h,
        () => client.GetHasBlockedDeviceHeaderAsync()).Result);
      client.CloseAsync();
    }
  }
}
