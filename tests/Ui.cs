using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LordeZa;
using Xunit;

// The tests open windows and share GameSuite's static state: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Reaches the forms' own handlers and fields, as their events do, and waits while the
    /// window's messages are pumped.
    /// </summary>
    internal static class Ui
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static object Get(object o, string field)
        {
            return o.GetType().GetField(field, All).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, All).Invoke(o, args);
        }

        public static string Status(Form game)
        {
            return game.Controls["lblStatus"].Text;
        }

        public static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        public static string Receive(Connection c)
        {
            Assert.True(Until(() => c.Pending));
            return c.GetData();
        }

        /// <summary>
        /// A loopback port where nothing listens.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Two LordeZa Clients joined on loopback; neither sends a greeting.
        /// </summary>
        public static Client[] Pair()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Client near = new Client(new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            Client far = new Client(listener.AcceptTcpClient());
            listener.Stop();
            return new Client[] { near, far };
        }

        /// <summary>
        /// Runs an action that shows message boxes, closing each as it opens.
        /// </summary>
        public static void Dismissing(Action action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Modal)
                    {
                        f.Close();
                        break;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
        }
    }
}
