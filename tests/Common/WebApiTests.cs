/*
 * Answers AppSettings and EventLog calls from an HttpListener on a free loopback port and records
 * each request as "METHOD path body". The test registers a WebApi named "WebApi" with that base
 * URL and drives the settings and event calls through it. After the server stops, it checks which
 * verb, route and body each call used. Only three paths get special replies; every other request
 * gets a 200 with an empty body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// AppSettings and EventLog records go through the "WEBAPI" connection to a local HttpListener.
    /// </summary>
    public class WebApiTests
    {
        [Fact]
        public void settingsAndEventsUseTheirRoutesAndVerbs()
        {
            // Finds a free port by binding port 0, then releases it so HttpListener can take that
            // port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            // Shared with the server thread, so both sides lock it.
            List<string> seen = new List<string>();
            using (HttpListener http = new HttpListener())
            {
                http.Prefixes.Add(url);
                http.Start();
                Thread t = new Thread(() =>
                {
                    try
                    {
                        // The loop ends when http.Stop makes GetContext throw; the catch below
                        // swallows that.
                        while (true)
                        {
                            HttpListenerContext ctx = http.GetContext();
                            string path = ctx.Request.Url.AbsolutePath, reply = "";
                            lock (seen)
                                seen.Add(ctx.Request.HttpMethod + " " + path + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd());
                            // The list route returns one setting whose Value is JSON holding baud
                            // 9600. The single-setting route returns Value "COM3", which holds no
                            // parameters. Event 9 gets a 404.
                            if (path == "/api/AppSettings/dw/bob")
                                reply = "{\"result\":\"ok\",\"data\":[{\"AppSettingID\":4,\"Setting\":\"port\",\"Value\":\"{\\\"baud\\\":\\\"9600\\\"}\"}]}";
                            else if (path == "/api/AppSettings/dw/bob/port")
                                reply = "{\"AppSettingID\":4,\"Setting\":\"port\",\"Value\":\"COM3\"}";
                            else if (path == "/api/EventLogs/9")
                                ctx.Response.StatusCode = 404;
                            byte[] b = Encoding.UTF8.GetBytes(reply);
                            ctx.Response.OutputStream.Write(b, 0, b.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                t.Start();
                // Points the calls at the local server.
                WebApis.add("WebApi", new WebApi { _apiBaseUrl = url });

                List<AppSettings> list = AppSettings.GetAppSettings("dw", "bob");
                Assert.Equal("port", Assert.Single(list).Setting);
                list[0].DeserializeParameters();
                Assert.Equal("9600", list[0].Parameters["baud"]);

                AppSettings one = AppSettings.GetAppSetting("dw", "bob", "port");
                Assert.Equal(4, one.AppSettingID);
                one.DeserializeParameters();
                // "COM3" gives an empty Parameters set.
                Assert.Empty(one.Parameters);
                one.Parameters["baud"] = "19200";
                one.SerializeParameters();
                // The setting with AppSettingID 4 returns "Record Inserted" and is sent as a POST;
                // the new setting without an ID returns "Record Saved" and is sent as a PUT.
                Assert.Equal("Record Inserted", one.SaveAppSetting());
                Assert.Equal("Record Saved", new AppSettings { AppName = "dw" }.SaveAppSetting());
                Assert.Equal("Record Deleted", one.DeleteSetting());

                EventLog ev = new EventLog { EventType = "Cal", Content = "done" };
                // An event without an ID goes out as a POST. Once EventID is 7 it goes out as a
                // PUT, and Delete goes to /api/EventLogs/7.
                Assert.True(ev.Update());
                ev.EventID = 7;
                Assert.True(ev.Update());
                Assert.True(ev.Delete());
                ev.EventID = 9;
                // The 404 for event 9 makes Delete return false.
                Assert.False(ev.Delete());
                // Stop comes before Join because stopping the listener is what ends the server
                // loop.
                http.Stop();
                t.Join();
            }
            // The space after the path makes the match exact, so a longer route such as
            // /api/AppSettings/4 does not match.
            Assert.Contains(seen, s => s.StartsWith("POST /api/AppSettings/ ") && s.Contains("19200"));
            Assert.Contains(seen, s => s.StartsWith("PUT /api/AppSettings/ ") && s.Contains("\"dw\""));
            // A DELETE has an empty body, so its recorded entry ends with the space.
            Assert.Contains("DELETE /api/AppSettings/4 ", seen);
            Assert.Contains(seen, s => s.StartsWith("POST /api/EventLogs ") && s.Contains("\"done\""));
            Assert.Contains(seen, s => s.StartsWith("PUT /api/EventLogs ") && s.Contains("\"EventID\": 7"));
            Assert.Contains("DELETE /api/EventLogs/7 ", seen);
        }
    }
}
