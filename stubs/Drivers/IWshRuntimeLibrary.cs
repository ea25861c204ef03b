// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which has no COM host here.
// CreateShortcut/Save write a plain text file naming the target in place of a Windows .lnk file.
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) { return new Shortcut { FullName = pathLink }; }

        private class Shortcut : IWshShortcut
        {
            public string FullName;
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }
            public string IconLocation { get; set; }
            public void Save() { System.IO.File.WriteAllText(FullName, TargetPath + "\n"); }
        }
    }
}
