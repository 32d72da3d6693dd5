using System;
using System.Net.Sockets;

/// <summary>
/// Tells whether a computer answers on the network: a connection to its file-sharing port (SMB,
/// TCP 445), where its shares are reached.
/// </summary>
internal sealed class NetworkPathResolver
{
    private const int FileSharingPort = 445;

    /// <summary>timeout in milliseconds; failureReason is empty on success.</summary>
    public bool Connect(string machine, int timeout, out string failureReason)
    {
        try
        {
            using (TcpClient client = new TcpClient())
            {
                IAsyncResult connecting = client.BeginConnect(machine, FileSharingPort, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(timeout))
                {
                    failureReason = "No answer from " + machine + " within " + timeout + " ms.";
                    return false;
                }
                client.EndConnect(connecting);
                failureReason = string.Empty;
                return true;
            }
        }
        catch (Exception ex)
        {
            failureReason = ex.Message;
            return false;
        }
    }
}
