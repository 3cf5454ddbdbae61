using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using TalveLia;
using Xunit;

namespace Tests
{
    public class MainDllTests
    {
        [Fact]
        public void RemoveWhitespaceDropsSpacesTabsAndLineBreaks()
        {
            Assert.Equal("a1b,c;", MainDll.RemoveWhitespace(" a1\tb ,\r\nc;\n"));
        }

        [Fact]
        public void InitekServesNewtonsoftJsonFromTheEmbeddedCopy()
        {
            // With no copy beside the tests, the load below can only succeed through the
            // resolution initek sets up.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Newtonsoft.Json.dll")));
            Assert.True(MainDll.initek());

            Assembly json = Assembly.Load("Newtonsoft.Json, Version=13.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed");
            Assert.Equal("Newtonsoft.Json", json.GetName().Name);
            // Names with no embedded copy must still fail.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("NoSuchAssembly"));
        }

        [Fact]
        public void StandInRefusesThroughTheExpiredDialogAndGetValueStaysBehindTheLicence()
        {
            string prefix = "http://127.0.0.1:" + FreePort();
            ProcessStartInfo start = new ProcessStartInfo("mono", "LicenceServer.exe " + prefix + "/");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            List<string> captions = new List<string>();

            using (Process server = Process.Start(start))
            {
                try
                {
                    // Waits for the server's "Listening on" line so License does not call it
                    // before the listener has started.
                    server.StandardOutput.ReadLine();
                    Assert.Equal(-1, CallLicense(prefix, captions));
                }
                finally
                {
                    // The server loops forever, so it has to be killed.
                    server.Kill();
                }
            }

            Assert.Equal(new[] { "Expired title" }, captions);
            // After the refusal, getValue gives 0.0 for these bar values.
            Assert.Equal(0.0, Example.Program.Export("getValue").Invoke(null, new object[] { 1, 4.0, 1.0, 2.0, 3.0 }));
        }

        [Fact]
        public void ClosedPortShowsTheProblemDialog()
        {
            List<string> captions = new List<string>();

            Assert.Equal(-1, CallLicense("http://127.0.0.1:" + FreePort(), captions));
            // An unreachable server gives one dialog whose caption is empty, not the title passed
            // in.
            Assert.Equal(new[] { "" }, captions);
        }

        // Calls License as the terminal does; a timer answers each dialog No and notes its caption.
        static int CallLicense(string baseURL, List<string> captions)
        {
            Assert.True(MainDll.initek());
            // A Windows Forms timer ticks on this thread while the modal dialog's message loop
            // runs inside the Invoke below.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    captions.Add(form.Text);
                    form.DialogResult = DialogResult.No;
                }
            };
            timer.Start();
            try
            {
                return (int)Example.Program.Export("License").Invoke(null, new object[] { "acc", "prod", baseURL, "Expired title", true });
            }
            finally
            {
                timer.Dispose();
            }
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
