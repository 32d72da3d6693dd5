// Stand-in for Windows' service control tool (SC.exe), which this machine lacks.
// It keeps the service database where Windows keeps it, in the registry
// (HKLM\SYSTEM\CurrentControlSet\Services\<name>, Mono's registry here), and does only the two
// commands the suite runs: "create <name> binPath= .. type= .. start= .. depend= .." and "delete <name>".
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ServiceControl
{
  class Program
  {
    const string ServicesKey = "SYSTEM\\CurrentControlSet\\Services\\";

    static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.WriteLine("[SC] usage: sc create <name> binPath= <path> [type= ..] [start= ..] [depend= ..] | sc delete <name>");
        return 87;
      }
      string name = args[1];
      if (string.Compare(args[0], "create", true) == 0) return Create(name, Options(args));
      if (string.Compare(args[0], "delete", true) == 0) return Delete(name);
      Console.WriteLine("[SC] unknown command " + args[0]);
      return 87;
    }

    // Options come as "key=" followed by its value in the next argument.
    static Dictionary<string, string> Options(string[] args)
    {
      Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      for (int i = 2; i + 1 < args.Length; i += 2)
        options[args[i].TrimEnd('=')] = args[i + 1];
      return options;
    }

    static int Create(string name, Dictionary<string, string> options)
    {
      string binPath;
      if (!options.TryGetValue("binPath", out binPath))
      {
        Console.WriteLine("[SC] CreateService FAILED 87: binPath is required.");
        return 87;
      }
      using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(ServicesKey + name))
      {
        if (existing != null && existing.GetValue("ImagePath") != null)
        {
          Console.WriteLine("[SC] CreateService FAILED 1073: The specified service already exists.");
          return 1073;
        }
      }
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServicesKey + name))
      {
        key.SetValue("ImagePath", binPath, RegistryValueKind.ExpandString);
        key.SetValue("Type", Code(options, "type", "own", new Dictionary<string, int> { { "kernel", 1 }, { "filesys", 2 }, { "own", 16 }, { "share", 32 } }), RegistryValueKind.DWord);
        key.SetValue("Start", Code(options, "start", "demand", new Dictionary<string, int> { { "boot", 0 }, { "system", 1 }, { "auto", 2 }, { "demand", 3 }, { "disabled", 4 } }), RegistryValueKind.DWord);
        string depend;
        if (options.TryGetValue("depend", out depend))
          key.SetValue("DependOnService", depend.Split('/'), RegistryValueKind.MultiString);
      }
      Console.WriteLine("[SC] CreateService SUCCESS");
      return 0;
    }

    static int Code(Dictionary<string, string> options, string option, string fallback, Dictionary<string, int> codes)
    {
      string value;
      if (!options.TryGetValue(option, out value)) value = fallback;
      return codes[value.ToLowerInvariant()];
    }

    static int Delete(string name)
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + name))
      {
        if (key == null)
        {
          Console.WriteLine("[SC] OpenService FAILED 1060: The specified service does not exist as an installed service.");
          return 1060;
        }
      }
      Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + name);
      Console.WriteLine("[SC] DeleteService SUCCESS");
      return 0;
    }
  }
}
