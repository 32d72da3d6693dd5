using System;
using System.IO;

/// <summary>
/// The agent's installer package: the copy in the product's folder (pathSrc) and the one in the
/// share the computers install it from (pathDest), both named msiName.
/// </summary>
public sealed class AgentDistributive
{
    public readonly string pathSrc;
    public readonly string pathDest;

    /// <summary>
    /// domain and domainController name the policy the package serves; the copy needs only the
    /// two folders.
    /// </summary>
    public AgentDistributive(string domain, string domainController, string sourceFolder, string destinationFolder, string msiName)
    {
        pathSrc = Path.Combine(sourceFolder, msiName);
        pathDest = Path.Combine(destinationFolder, msiName);
    }

    /// <summary>
    /// True when the share holds no package or one whose bytes differ from the source's. A
    /// missing or unreadable source throws SourceFileNotFound or ReadSourceFile, an unreadable
    /// share copy CompareMsiFiles.
    /// </summary>
    public static bool MsiFilesAreDifferent(string sourcePath, string destinationPath)
    {
        byte[] source = ReadSource(sourcePath);
        if (!File.Exists(destinationPath))
            return true;
        byte[] destination;
        try
        {
            destination = File.ReadAllBytes(destinationPath);
        }
        catch (Exception e)
        {
            throw Failure(AgentDistributiveException.Sources.CompareMsiFiles, e);
        }
        if (source.Length != destination.Length)
            return true;
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] != destination[i])
                return true;
        }
        return false;
    }

    /// <summary>
    /// Copies the source package over the share's; a failed write throws CopyMsiFile.
    /// </summary>
    public void RefreshDistributiveStorage()
    {
        byte[] source = ReadSource(pathSrc);
        try
        {
            File.WriteAllBytes(pathDest, source);
        }
        catch (Exception e)
        {
            throw Failure(AgentDistributiveException.Sources.CopyMsiFile, e);
        }
    }

    private static byte[] ReadSource(string sourcePath)
    {
        if (!File.Exists(sourcePath))
            throw Failure(AgentDistributiveException.Sources.SourceFileNotFound, new FileNotFoundException(sourcePath + " not found.", sourcePath));
        try
        {
            return File.ReadAllBytes(sourcePath);
        }
        catch (Exception e)
        {
            throw Failure(AgentDistributiveException.Sources.ReadSourceFile, e);
        }
    }

    private static AgentDistributiveException Failure(AgentDistributiveException.Sources source, Exception cause)
    {
        AgentDistributiveException failure = new AgentDistributiveException(cause.Message, cause);
        failure.Source = source.ToString();
        return failure;
    }
}

/// <summary>
/// A failed step of AgentDistributive; Source names the step (a Sources member).
/// </summary>
public sealed class AgentDistributiveException : Exception
{
    public enum Sources
    {
        SourceFileNotFound,
        CompareMsiFiles,
        CopyMsiFile,
        ReadSourceFile
    }

    public AgentDistributiveException(string message)
        : base(message)
    {
    }

    public AgentDistributiveException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// The package could not be put into the group policy; the cause is the inner exception.
/// </summary>
public sealed class DeploymentException : Exception
{
    public DeploymentException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// A file's access rights could not be changed; the cause is the inner exception.
/// </summary>
public sealed class AccessException : Exception
{
    public AccessException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
