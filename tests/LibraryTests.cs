/*
 * Exercises the LordeZa library on its own: colour-key bitmap-to-region conversion, the string
 * serializer, a Client talking over loopback, and a TLS Client against a throwaway self-signed
 * certificate. The network tests pair a Client that dials a listener on a system-chosen port with
 * one that wraps the accepted socket. They then poll with Ui.Until and Ui.Receive for data or for
 * the other side closing. The TLS test makes its certificate with the openssl tool through OpenSsl
 * and serves it from a background thread in SecureHello, trusting it only for the second attempt.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using LordeZa;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Payload for the serializer round trip; the attribute marks the type for runtime
    /// serialization.
    /// </summary>
    [Serializable]
    public class Score
    {
        public string Player;
        public int Points;
    }

    public class LibraryTests
    {
        [Fact]
        public void ConvertKeepsNonKeyPixelsOrOnlyKeyPixels()
        {
            // A 6×3 blue field with three magenta key pixels, two adjacent on the top row and one
            // alone at (4,2), so both a run of keys and a single key are covered.
            Bitmap bmp = new Bitmap(6, 3);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.Blue);
            bmp.SetPixel(1, 0, Color.Magenta);
            bmp.SetPixel(2, 0, Color.Magenta);
            bmp.SetPixel(4, 2, Color.Magenta);
            Region kept = BitmapToRegion.BitmapToRegion.Convert(bmp, Color.Magenta, BitmapToRegion.TransparencyMode.ColorKeyTransparent);
            Region keys = BitmapToRegion.BitmapToRegion.Convert(bmp, Color.Magenta, BitmapToRegion.TransparencyMode.ColorKeyOpaque);
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 6; x++)
                {
                    // Colours are compared by ToArgb because Color equality also weighs whether a
                    // colour is named, and GetPixel returns an unnamed one.
                    bool key = bmp.GetPixel(x, y).ToArgb() == Color.Magenta.ToArgb();
                    Assert.Equal(!key, kept.IsVisible(x, y));
                    Assert.Equal(key, keys.IsVisible(x, y));
                }
            // The first column past the 6-pixel width: the region must not reach beyond the
            // bitmap.
            Assert.False(kept.IsVisible(6, 1));
            Assert.Throws<ArgumentNullException>(() => BitmapToRegion.BitmapToRegion.Convert(null, Color.Magenta, BitmapToRegion.TransparencyMode.ColorKeyTransparent));
        }

        [Fact]
        public void SerializerRoundTripsAndRejectsBadText()
        {
            Score s = new Score();
            s.Player = "Black";
            s.Points = 5;
            Score back = (Score)iGame.Serializer.Deserialize(iGame.Serializer.Serialize(s));
            Assert.Equal("Black", back.Player);
            Assert.Equal(5, back.Points);
            // Text that is not Base64 yields null rather than an exception, and so does valid
            // Base64 whose bytes hold no serialized object.
            Assert.Null(iGame.Serializer.Deserialize("not base64!"));
            Assert.Null(iGame.Serializer.Deserialize(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
        }
    
        [Fact]
        public void ClientTalksOnLoopbackAndSeesTheOtherSideClose()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The connect completes against the listener's backlog, so this returns before
            // AcceptTcpClient runs.
            Client near = new Client("localhost", ((IPEndPoint)listener.LocalEndpoint).Port, "near", false);
            Assert.True(near.Connected);
            Client far = new Client(listener.AcceptTcpClient());
            listener.Stop();
            // The dialling constructor greets with hello; a Client wrapping an accepted TcpClient
            // sends nothing.
            Assert.Equal("hello", Ui.Receive(far));
            near.Send("pente 3,4");
            Assert.Equal("pente 3,4", Ui.Receive(far));
            far.Send("pente 5,6");
            Assert.Equal("pente 5,6", Ui.Receive(near));
            // Two lines that wait together keep the break between them.
            near.Send("pente 1,1\n");
            Assert.True(Ui.Until(() => far.Pending));
            near.Send("pente 2,2\n");
            // The pause lets the second line arrive before reading; GetData hands back both with
            // the inner break but without the trailing one.
            Thread.Sleep(300);
            Assert.Equal("pente 1,1\npente 2,2", far.GetData());
            far.Close();
            // Closing one end must show as Alive turning false on the other within Until's limit
            // of 500 rounds of 20 ms, about ten seconds.
            Assert.True(Ui.Until(() => !near.Alive));
        }

        [Fact]
        public void SecureClientConnectsOnlyToATrustedCertificateForItsHost()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // A one-day self-signed certificate for localhost, with the name also in
            // subjectAltName and an unencrypted key.
            OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -days 1 -keyout key.pem -out cert.pem -subj /CN=localhost -addext subjectAltName=DNS:localhost");
            // Bundles key and certificate into a PFX protected by the password test, using SHA1
            // and 3DES, so the server side holds the private key.
            OpenSsl(dir, "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            X509Certificate2 cert = new X509Certificate2(Path.Combine(dir, "cert.pfx"), "test");
            // While untrusted, the self-signed certificate must make the secure Client fail.
            Assert.False(SecureHello(cert));
            // Mono's TLS trusts the PEM files of this folder, named by their subject hash.
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            // openssl prints the subject hash, and the copy is named in the hash.0 form.
            string trusted = Path.Combine(trust, OpenSsl(dir, "x509 -hash -noout -in cert.pem").Trim() + ".0");
            File.Copy(Path.Combine(dir, "cert.pem"), trusted, true);
            try
            {
                Assert.True(SecureHello(cert));
            }
            finally
            {
                // Removed even when the assertion fails, so the certificate is not left trusted.
                File.Delete(trusted);
            }
        }

        /// <summary>
        /// Serves TLS with the certificate on a loopback port; true when a secure Client connected
        /// and its greeting arrived.
        /// </summary>
        private static bool SecureHello(X509Certificate2 cert)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Stays null if the handshake or read fails, since the thread swallows every
            // exception.
            string heard = null;
            Thread server = new Thread(delegate ()
            {
                try
                {
                    SslStream ssl = new SslStream(listener.AcceptTcpClient().GetStream());
                    ssl.AuthenticateAsServer(cert);
                    byte[] buffer = new byte[64];
                    // One read of at most 64 bytes is enough for the short greeting.
                    heard = System.Text.Encoding.ASCII.GetString(buffer, 0, ssl.Read(buffer, 0, buffer.Length));
                }
                catch (Exception)
                {
                }
            });
            // The server's thread may wait on a refused handshake; it must not keep the run alive.
            server.IsBackground = true;
            server.Start();
            Client c = new Client("localhost", ((IPEndPoint)listener.LocalEndpoint).Port, "near", true);
            // The && chain waits on the server only when the client connected, and the Join also
            // makes the thread's write to heard visible here.
            bool crossed = c.Connected && server.Join(10000) && heard == "hello";
            listener.Stop();
            return crossed;
        }

        private static string OpenSsl(string dir, string args)
        {
            ProcessStartInfo start = new ProcessStartInfo("openssl", args);
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            Process p = Process.Start(start);
            // Standard output is read to its end before WaitForExit, so a full output pipe cannot
            // block the process; a nonzero exit code fails the test.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }
    }
}
