using System;
using System.Configuration;
using System.Diagnostics;

/// <summary>
/// Runs the agent installer for a remote computer: the program of the setting "InstallerPath"
/// with the arguments of "InstallerArguments", where {0} stands for the computer's name.
/// </summary>
internal static class ScriptRunner
{
    /// <summary>Null when the setting is missing.</summary>
    public static string GetInstallerPath()
    {
        return ConfigurationManager.AppSettings["InstallerPath"];
    }

    /// <summary>Null when the setting is missing.</summary>
    public static string GetInstallerArguments()
    {
        return ConfigurationManager.AppSettings["InstallerArguments"];
    }

    /// <summary>
    /// Runs path with arguments for machine in workingDirectory (empty: the current folder) and
    /// gives its output. installed tells whether it ended with exit code 0; error is empty then,
    /// else the error output or the exit code, or why it couldn't start.
    /// </summary>
    public static string Run(string path, string workingDirectory, string arguments, string machine, out bool installed, out string error)
    {
        installed = false;
        try
        {
            ProcessStartInfo start = new ProcessStartInfo(path, string.Format(arguments, machine));
            start.WorkingDirectory = workingDirectory;
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string errors = string.Empty;
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) errors += e.Data + Environment.NewLine; };
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                installed = process.ExitCode == 0;
                error = installed ? string.Empty : (errors.Trim().Length > 0 ? errors.Trim() : "exit code " + process.ExitCode);
                return output;
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return string.Empty;
        }
    }
}
