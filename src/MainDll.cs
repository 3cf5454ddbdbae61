/*
 * Exposes a license gate to unmanaged callers. License fetches a JSON record for an account and
 * product, records when the check ran, and sets a shared static flag when the returned day count
 * is not negative. Near or after expiry it asks the user, through message boxes, whether to open a
 * purchase page. getValue, also exported, returns one of the passed values picked by a selector,
 * but only while getStatus sees the flag set and the last License call is recent enough; otherwise
 * it returns 0.
 */
using System;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Reflection;
using RGiesecke.DllExport;


namespace TalveLia
{
    public class MainDll
    {

        /// <summary>
        /// Registers a resolver that answers only requests for Newtonsoft.Json by reading the whole
        /// embedded resource into a byte array and loading it. Other names get null, so normal
        /// probing continues. Returns false, after showing the exception, only if registration
        /// itself throws.
        /// </summary>
        public static bool initek()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((sender, args) => {
               if (new AssemblyName(args.Name).Name != "Newtonsoft.Json") return null;
               using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TalveLia.Newtonsoft.Json.dll"))
               {
                   byte[] assemblyBytes = new byte[stream.Length];
                   stream.Read(assemblyBytes, 0, assemblyBytes.Length);
                   return Assembly.Load(assemblyBytes);
               }
           });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Written by License and read by getStatus; it stays false until a License call sees a
        /// non-negative day count.
        /// </summary>
        private static bool isLicenceOk = false;
        /// <summary>
        /// Set at the start of every License call, even one whose request later fails.
        /// </summary>
        private static DateTime lastCheck = DateTime.Now;

        static bool getStatus()
        {
            try
            {
                // Example: after a check at 09:00, calls succeed until 01:01 the next day; after
                // that getValue returns 0 until License runs again.
                if (DateTime.Now - lastCheck > new TimeSpan(16, 1, 0))
                {
                    return false;
                }
                return isLicenceOk;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns 1 when the license is active and the user sees no prompt or declines it. Returns
        /// -1 on expiry, when the user chooses to buy, or on any exception; buying or expiry also
        /// clears the flag.
        /// </summary>
        [DllExport("License", CallingConvention = CallingConvention.Winapi)]
        private static int License(
            [MarshalAs(UnmanagedType.LPTStr)] string AccountName,
            [MarshalAs(UnmanagedType.LPTStr)] string ProductName,
            [MarshalAs(UnmanagedType.LPTStr)] string baseURL,
            [MarshalAs(UnmanagedType.LPTStr)] string title, bool showInfo)
        {

            lastCheck = DateTime.Now;

            bool Lang = false;

            try
            {

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                using (WebClient client = new WebClient())
                {

                    // Account and product are appended without URL encoding, so they must already
                    // be valid query text.
                    string URL = baseURL + "/?acc=" + AccountName + "&cn=" + ProductName;

                    string txtJSON = client.DownloadString(URL);

                    ResponseJSON data = JsonConvert.DeserializeObject<ResponseJSON>(txtJSON);

                    string url = data.url;
                    // days arrives as text; non-numeric text makes Convert.ToInt32 throw into the
                    // catch, while null converts to 0.
                    int daysLeft = Convert.ToInt32(data.days);

                  

                    if (daysLeft >= 0)
                    {
                        isLicenceOk = true;

                        // A count of 0 through 7 triggers the renewal prompt; for example, 5 shows
                        // it, while 8 or more returns 1 silently.
                        if (daysLeft < 8)
                        {
                            string msg = "Twoja aktualna licencja kończy się za " + daysLeft.ToString() + " dni." + "\n" +
                            "Zapraszamy do wykupienia nowej licencnji." + "\n\n" +
                            "Czy chcesz teraz zakupić nową licencję?";

                            if (!Lang) msg = "Your license will be active for " + daysLeft.ToString() +
                                                     " days." + "\n" +
                                                     "You can upgrade and get your personal license." + "\n\n" +
                                                     "Do you want to extend your license now?";



                            // With showInfo false the near-expiry prompt is skipped and the call
                            // returns 1.
                            if (showInfo)
                            {
                                DialogResult dialog = MessageBox.Show(msg, title, MessageBoxButtons.YesNo);

                                if (dialog == DialogResult.Yes)
                                {
                                    openWebPage(url);
                                    isLicenceOk = false;
                                    return -1;
                                }
                            }




                        }
                        return 1;
                    }
                    else
                    {

                        // The expiry prompt is shown whatever showInfo says, and every answer ends
                        // with the flag cleared and -1 returned.
                        string msg = "Twoja licencja wygasła." + "\n" +
                            "Aby dalej używać programu zapraszamy do zakupu." + "\n\n\n" +
                            "Czy chcesz teraz zakupić nową licencję?";

                        if (!Lang) msg = "Sorry, but your license just expired." + "\n" + "If you still want to use th product, please purchase your license.\n\n\n" + "Do you want your license now?";

                        DialogResult dialog = MessageBox.Show(msg, title, MessageBoxButtons.YesNo);

                        if (dialog == DialogResult.Yes)
                        {
                            openWebPage(url);
                            isLicenceOk = false;
                            return -1;
                        }

                        if (dialog == DialogResult.No)
                        {
                            isLicenceOk = false;
                            return -1;

                        }

                        isLicenceOk = false;
                        return -1;
                    }


                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem with checking license. Please check your internet connection. In case of further problem please contact with us." + "\n\n" + ex.ToString());
            }

            return -1;

        }

        /// <summary>
        /// Selector 5 returns H, 6 returns L, 1 through 4 and 7 return C, and any other value,
        /// including 8, returns 0; O is never returned.
        /// </summary>
        [DllExport("getValue", CallingConvention = CallingConvention.Winapi)]
        public static double getValue(int lp, double H, double L, double O, double C)
        {
            if (!getStatus()) return 0;
            else if (lp == 1) return C;
            else if (lp == 2) return C;
            else if (lp == 3) return C;
            else if (lp == 4) return C;
            else if (lp == 5) return H;
            else if (lp == 6) return L;
            else if (lp == 7) return C;
            else if (lp == 8) return 0;
            else return 0;
        }

        private static void openWebPage(string url)
        {
            Uri uri;
            // Only absolute http or https addresses are handed to the default handler; anything
            // else is ignored without notice.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Builds the result one character at a time, dropping each character char.IsWhiteSpace
        /// accepts, so "a b\tc" becomes "abc"; a null input throws.
        /// </summary>
        public static string RemoveWhitespace(string input)
        {
            char[] arr = input.ToCharArray();

            string s = "";

            foreach (var item in arr)
            {
                if (!Char.IsWhiteSpace(item))
                {
                    s += item;
                }
            }

            return s;

        }



        /// <summary>
        /// Queries WMI for Win32_PhysicalMedia instances and returns the SerialNumber of the first
        /// instance whose value can be read. If none can be read or the query fails, it returns an
        /// empty string.
        /// </summary>
        private static string getHwId()
        {

            const string key = "Win32_PhysicalMedia";
            const string prop = "SerialNumber";
            string hw_id = "";

            try
            {
                ManagementClass mc = new ManagementClass(key);
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if (hw_id == "")
                    {

                        try
                        {
                            // A null property makes ToString throw; the empty inner catch then
                            // moves on to the next instance.
                            hw_id = mo[prop].ToString();
                            break;
                        }
                        catch
                        {


                        }





                    }
                }


            }
            catch (Exception)
            {
            }


            return hw_id;
        }


        /// <summary>
        /// Shape of the server reply; License reads days as the remaining count and url as the
        /// purchase page.
        /// </summary>
        public class ResponseJSON
        {
            public string days { get; set; }
            public string url { get; set; }
            public string trial { get; set; }
        }
    }
}
