/*
 * Replaces every occurrence of the current user name and machine name, in any letter case, with
 * ***. Regex.Escape makes their characters match literally.
 */
namespace SoftwareRepairTool.Utils
{
    using System;
    using System.Text.RegularExpressions;

    public static class SecureDataUtils
    {
        public static string MaskClientData(string data)
        {
            foreach (var clientValue in new[] { Environment.UserName, Environment.MachineName })
            {
                data = Regex.Replace(data, Regex.Escape(clientValue), "***", RegexOptions.IgnoreCase);
            }

            return data;
        }
    }
}
