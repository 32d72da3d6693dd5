// Stand-in for the IIS / ASP.NET host of a WCF web application, which this machine lacks (Mono's
// xsp4 4.2 fails to start under Mono 6.8). Like ASP.NET, it runs the application in its own
// application domain whose base is the site folder, with the assemblies from <site>/bin and the
// configuration from <site>/web.config (its <system.serviceModel> endpoints and <appSettings>), and
// serves each <Name>.svc file of the folder, <%@ ServiceHost Service="<type>" %>, with ServiceHost
// at <base address><Name>.svc. No ASP.NET pipeline runs (no HttpContext, no impersonation).
//   WebHost.exe <site folder> <base address, e.g. http://localhost:8080/>
// It runs until it is stopped.
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebHost
{
  class Program
  {
    static void Main(string[] args)
    {
      string site = Path.GetFullPath(args[0]);
      AppDomainSetup setup = new AppDomainSetup();
      setup.ApplicationBase = site;
      setup.PrivateBinPath = "bin";
      setup.ConfigurationFile = Path.Combine(site, "web.config");
      AppDomain application = AppDomain.CreateDomain(Path.GetFileName(site), null, setup);
      Site hosted = (Site)application.CreateInstanceFromAndUnwrap(typeof(Site).Assembly.Location, typeof(Site).FullName);
      hosted.Open(site, args[1]);
      Thread.Sleep(Timeout.Infinite);
    }
  }

  /// <summary>Opens the site's services inside the application's domain.</summary>
  public class Site : MarshalByRefObject
  {
    public void Open(string site, string baseAddress)
    {
      foreach (string svc in Directory.GetFiles(site, "*.svc"))
      {
        string typeName = Regex.Match(File.ReadAllText(svc), "Service=\"([^\"]+)\"").Groups[1].Value;
        Type service = null;
        foreach (string dll in Directory.GetFiles(Path.Combine(site, "bin"), "*.dll"))
          service = service ?? Assembly.Load(AssemblyName.GetAssemblyName(dll)).GetType(typeName);
        ServiceHost host = new ServiceHost(service, new Uri(baseAddress + Path.GetFileName(svc)));
        host.Open();
        Console.WriteLine(host.BaseAddresses[0] + " " + typeName);
      }
    }
  }
}
