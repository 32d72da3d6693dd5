using System;
using System.Text;
using UBSharedLibrary;

namespace USBBlocker
{
    /// <summary>
    /// This class is used to manage a temporary access session.
    /// </summary>
    public class Unlocker : MarshalByRefObject
    {
        public Unlocker() { }

        /// <summary>
        /// This function is used to validate a password.
        /// </summary>
        /// <param name="passw">
        /// Password to be validated.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the given password is valid or not.
        /// </returns>
        public bool PasswordIsTrue(string passw)
        {
            bool retVal = false;
            try
            {
                // Task info is rebuilt before each check, so the password is compared against
                // freshly loaded data rather than a stale copy.
                TelraLia.InterfaceUBAgent.ubTi = new TelraLia.UBTaskInfoAgent(false, true);
                UBTemporaryAccess.allowAccess = UBTemporaryAccess.PasswordHashesAreEqual(passw, TelraLia.InterfaceUBAgent.ubTi) == true;
                if (UBTemporaryAccess.allowAccess == true)
                {
                    System.Diagnostics.Trace.TraceInformation(StringResources.GetString(787214436));
                    // Runs only after access is granted, so the server is told of the new state.
                    TelraLia.InterfaceUBAgent.OnHeartbeatEvent();
                    TelraLia.InterfaceUBAgent.Driver.SetUnrestricted(true);
                }
                else
                    System.Diagnostics.Trace.TraceInformation(StringResources.GetString(787214421));
                retVal = UBTemporaryAccess.allowAccess;
            }
            catch (Exception exc)
            {
                // Any failure makes the method return false, whatever allowAccess was set to
                // before the throw.
                System.Diagnostics.Trace.TraceInformation(exc.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// This function is used to break an ongoing temporary access session.
        /// </summary>
        /// <returns>
        /// An empty string on success, otherwise the error message.
        /// </returns>
        public string BreakTemporaryAccess()
        {
            string retVal = string.Empty;
            try
            {
                // Access is cleared before the heartbeat so the server sees the session as ended.
                UBTemporaryAccess.allowAccess = false;
                TelraLia.InterfaceUBAgent.ubTi = new TelraLia.UBTaskInfoAgent(false, true);
                System.Diagnostics.Trace.WriteLine(StringResources.GetString(787214515));
                TelraLia.InterfaceUBAgent.OnHeartbeatEvent();
                // retVal is still empty here, so access stays off.
                UBTemporaryAccess.allowAccess = retVal.Length > 0;
            }
            catch (Exception exc)
            {
                // On failure access is forced off, and the non-empty message tells the caller
                // something went wrong.
                UBTemporaryAccess.allowAccess = false;
                retVal = exc.Message;
                System.Diagnostics.Trace.TraceInformation(exc.ToString());
            }
            return retVal;
        }
    }
}
