using System;
using System.Diagnostics;

namespace WELVEVIK
{
    /// <summary>
    /// The /xmlconfig switch: the settings the tool starts with (Program.ti, as read from the
    /// registry) go to the console as XML, before the main window opens.
    /// </summary>
    internal static class xmlconfigconsole
    {
        public static void mainConfig()
        {
            Trace.TraceInformation(Program.MethodName());
            Console.Out.WriteLine(PrivaLio.XmlUtility.Obj2XmlStr(Program.ti));
            Console.Out.Flush();
        }
    }
}
