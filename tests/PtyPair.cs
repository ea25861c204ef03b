using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A pty pair made by socat, each end linked at the given path; both go when disposed.
    /// </summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        private readonly string a, b;

        public PtyPair(string a, string b)
        {
            this.a = a;
            this.b = b;
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", a, b)) { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(a) && File.Exists(b)); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            try { socat.Kill(); } catch (Exception) { }
            File.Delete(a);
            File.Delete(b);
        }
    }
}
