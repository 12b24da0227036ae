/*
 * Tests two AppUpdate members. getHTML is pointed at a one-shot HttpListener on a loopback port
 * and must return the served body. ShowVersionInAbout must return a fixed version string.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ruast;
using Xunit;

namespace Ruast.Tests
{
    public class AppUpdateTests
    {
        [Fact]
        public async Task GetHTML_ReturnsTheWholeBodyFromALoopbackServer()
        {
            // A TcpListener bound to port 0 gets a free port from the OS, then stops so
            // HttpListener can claim that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    // Any other path returns a different body, so the assertion also checks that
                    // getHTML requested the exact path.
                    byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/lastversion.txt" ? "2.1.0" : "wrong path");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                Assert.Equal("2.1.0", AppUpdate.getHTML("http://127.0.0.1:" + port + "/lastversion.txt"));
                // Awaiting the server task makes an exception thrown while serving fail the test.
                await serve;
            }
        }

        [Fact]
        public void ShowVersionInAbout_ReturnsTheProjectVersion()
        {
            Assert.Equal("1.0.0", AppUpdate.ShowVersionInAbout());
        }
    }
}
