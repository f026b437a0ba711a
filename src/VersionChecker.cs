using System;
using System.IO;
using System.Net;
using System.Diagnostics;

namespace ServVulnCheck
{
    /// <summary>
    /// Compares the built-in version with the version string published on the FTP server.
    /// </summary>
    class VersionChecker
    {
        private string _currentVersion;

        public VersionChecker(string currentVersion)
        {
            _currentVersion = currentVersion;
        }

        /// <summary>
        /// Connects to specified address and reads current version of script
        /// </summary>
        /// <returns>Version number on remote address as string</returns>
        public string checkNewVersion()
        {

            FtpWebRequest request = (FtpWebRequest) WebRequest.Create("ftp://ftp.vendor.example/samples/svchecker/ServVulnCheck.ver");
            request.Method = WebRequestMethods.Ftp.DownloadFile;

            FtpWebResponse response;

            try
            {
                response = (FtpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                Trace.WriteLine("EXCEPTION: VersionChecker: WebException");
                Trace.WriteLine("Message: " + e.Message);
                return null;
            }

            Stream responseStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream);

            // ReadLine returns null for an empty file. thisIsOldVersion then treats that as not
            // old.
            string returnString = reader.ReadLine();

            reader.Close();
            responseStream.Close();
            response.Close();

            return returnString;
        }

        /// <summary>
        /// Compares if cur_version is older than check_version
        /// </summary>
        /// <param name="cur_version">Number of current version</param>
        /// <param name="check_version">Number to compare the current
        /// version with</param>
        /// <returns>True if check_version is newer version than
        /// cur_version</returns>
        public bool isOld(string cur_version, string check_version)
        {
            string[] cur_splitted = cur_version.Split('.');
            string[] check_splitted = check_version.Split('.');

            int cur_major = int.Parse(cur_splitted[0]);
            int cur_minor = int.Parse(cur_splitted[1]);
            int cur_build = int.Parse(cur_splitted[2]);

            int check_major = int.Parse(check_splitted[0]);
            int check_minor = int.Parse(check_splitted[1]);
            int check_build = int.Parse(check_splitted[2]);

            // A lower part counts only when the higher parts are equal.
            if (check_major != cur_major)
                return check_major > cur_major;
            else
            if (check_minor != cur_minor)
                    return check_minor > cur_minor;
                else
                    return check_build > cur_build;
        }

        /// <summary>
        /// Combines checkNewVersion() and isOld(String, String) into one function
        /// and determines if used version is old or not.
        /// </summary>
        /// <returns>True if current version is old else false</returns>
        public bool thisIsOldVersion()
        {
            string newVersion = checkNewVersion();
            if (newVersion == null)
                {
                return false;
                }
            return isOld(_currentVersion, newVersion);
        }
    }
}
