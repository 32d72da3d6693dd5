/*
 * Joins every command-line argument, each followed by a space, and starts the resulting string as
 * a process.
 */
using System.Text;
using System.Diagnostics;

sealed class ProcessLauncher {
    static void Main(string[] args) {
        StringBuilder target = new StringBuilder();
        foreach (string arg in args)
            target.Append(arg).Append(' ');
        Process.Start(target.ToString());
    }
}
