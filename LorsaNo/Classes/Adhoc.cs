/*
 * Checks whether a host answers a ping, and reads and writes text files kept in the user's local
 * application data folder, so a save and a later read of the same file name use the same path.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace LorsaNo.Classes
{
    public class Adhoc
    {
        public static bool IsReachable(String ipaddress)
        {
            Ping ping = new Ping();
            // Waits at most 2000 milliseconds for the echo reply; a timeout or any other
            // non-success status gives false.
            var reply = ping.Send(ipaddress, 2000);
            ping.Dispose();
            if (reply.Status != IPStatus.Success)
                return false;

            return true;
        }

        public string GetResourceTextFile(string filename)
        {
            var result = string.Empty;

            string localpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string localfilename = Path.Combine(localpath, filename);
            // A file that has not been saved yet yields the empty string, not an exception.
            if (File.Exists(localfilename))
            {
                result = File.ReadAllText(localfilename);
            }
            return result;
        }

        public void SaveResourceTextFile(string filename, string value)
        {
            string localpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string localfilename = Path.Combine(localpath, filename);
            File.WriteAllText(localfilename, value);
        }
    }
}
