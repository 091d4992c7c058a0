using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Runs a built program as a user does: under Mono, with HOME and TMPDIR in a scratch folder of
// the test's own and stubs/ first on PATH. The runner's display (xvfb-run) is handed on.
public abstract class ScratchRun : IDisposable {
    protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "rivetrun-test-" + Guid.NewGuid().ToString("N"));
    protected string Home => Path.Combine(Root, "home");
    protected string Tmp => Path.Combine(Root, "tmp");
    // LocalApplicationData/DaldeLia/Rivet Run: the host's data folder and the uninstaller's save folder.
    protected string AppData => Path.Combine(Home, ".local", "share", "DaldeLia", "Rivet Run");

    protected Process Start(string exe, string args, string workDir) {
        Directory.CreateDirectory(Tmp);
        Directory.CreateDirectory(workDir);
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) {
            UseShellExecute = false, WorkingDirectory = workDir };
        psi.EnvironmentVariables["HOME"] = Home;
        psi.EnvironmentVariables["TMPDIR"] = Tmp;
        psi.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(Bin, "../../../../stubs")) + ":" + psi.EnvironmentVariables["PATH"];
        return Process.Start(psi);
    }

    protected static void WaitFor(Func<bool> done, string what) {
        for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(100);
        Assert.True(done(), "timed out waiting for " + what);
    }

    protected static string X(string args) {
        using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) {
            UseShellExecute = false, RedirectStandardOutput = true })) {
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return o.Trim();
        }
    }

    // The first X window whose name is exactly this text, once it appears.
    protected static string Window(string name) {
        string w = "";
        WaitFor(() => (w = X("search --name \"^" + name + "$\"")) != "", "window " + name);
        return w.Split('\n')[0];
    }

    public void Dispose() {
        try { Directory.Delete(Root, true); } catch { }
    }
}
