/*
 * Decides whether passcode-based temporary access is in effect and checks an entered passcode
 * against a stored hash. The static allowAccess flag is set by callers. IsTAccess honours that
 * flag only while temporary access is enabled and a process with a fixed name is running, and
 * clears it otherwise. Passcodes are compared as lowercase hex HMAC-SHA1 digests.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;

namespace UBSharedLibrary
{
    public static class UBTemporaryAccess
    {
        public static bool allowAccess = false;

        /// <summary>
        /// If temporary access is enabled, returns true when shell process is running
        /// (means that user has entered password and enabled device/s). When shell 
        /// is not running returns false. If temporary access is disabled returns false 
        /// always.
        /// </summary>
        public static bool IsTAccess(bool bUseTempAccess)
        {
            bool bAccess = false;
            if (bUseTempAccess)
            {
                // Once the flag is cleared, it stays false until some caller sets it again, even
                // if the process starts running later.
                if (allowAccess && CheckShell())
                {
                    bAccess = true;
                }
                else
                {
                    allowAccess = false;
                    bAccess = false;
                }
            }
            else
            {
                allowAccess = false;
                bAccess = false;
            }
            return bAccess;
        }

        private static bool CheckShell()
        {
            bool IsRunning = false;
            // Any number of matching processes, one or more, counts as running.
            Process[] p = Process.GetProcessesByName("EllaVan USB Blocker");
            if (p.Length > 0)
            {
                IsRunning = true;
            }
            return IsRunning;
        }

        public static bool PasswordHashesAreEqual(string enteredPassword, UBTaskInfoCommon ti)
        {
            bool bRes = false;
            // The entered password is both the message and the key. The comparison is ordinal
            // against tempAccess, so the stored value must come from ComputePasswordHash computed
            // the same way.
            if (ComputePasswordHash(enteredPassword, enteredPassword) == ti.tempAccess)  bRes=true;
            return bRes;
        }
        public static string ComputePasswordHash(string src, string key)
        {
            string result = string.Empty;
            if (src.Length == 0) 
            {
                result = string.Empty;
                return result;
            }
            byte[] encodedOriginalText = Encoding.UTF8.GetBytes(src);
            byte[] secretKey = Encoding.UTF8.GetBytes(key);
            HMACSHA1 hashAlgorithm = new HMACSHA1(secretKey);
            byte[] hashValue = hashAlgorithm.ComputeHash(encodedOriginalText);
            // A 20-byte digest prints as "0A-1B-…". Lowercasing and removing the hyphens gives a
            // 40-character hex string.
            result = BitConverter.ToString(hashValue).ToLower().Replace("-", string.Empty);
            return result;
        }
    }
}
