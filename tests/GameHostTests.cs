/*
 * Starts the built game host in the scratch setup and checks it through its startup log, its data
 * folder and the X windows it opens. Each test first waits for a log marker, and the tests that
 * leave the game running kill it in a finally block so it cannot outlive the test.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class GameHostTests : ScratchRun {
    string Page => Path.Combine(AppData, "www", "rivet-run.html");
    string Marker => Path.Combine(AppData, "crash.marker");
    string LogFile => Path.Combine(AppData, "startup.log");
    string Log => File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

    Process StartGame() => Start(Path.Combine(Bin, "RivetRun.exe"), "", Root);

    [Fact]
    public void StartShowsTheEmbeddedPageInAFullScreenWindow() {
        using (Process p = StartGame()) {
            try {
                WaitFor(() => Log.Contains("init-navigated"), "init-navigated");
                // Substring(13) skips the first 13 characters of the log, so the first entry
                // written must be main-enter.
                Assert.StartsWith("main-enter", Log.Substring(13));
                Assert.Contains("<title>Rivet Run</title>", File.ReadAllText(Page));
                Assert.True(File.Exists(Marker));
                string w = Window("Rivet Run - Obberio Studios");
                // xdotool prints the display size as two numbers split by a space; swapping the
                // space for x gives the WIDTHxHEIGHT form that getwindowgeometry prints, so the
                // window must cover the whole display.
                Assert.Contains("Geometry: " + X("getdisplaygeometry").Replace(' ', 'x'), X("getwindowgeometry " + w));
                // The WebView2 stand-in names its window after the page it loaded.
                Window("Rivet Run - https://rivetrun.app/rivet-run.html - " + Page);
            } finally { p.Kill(); }
        }
    }

    [Fact]
    public void EscClosesCleanly() {
        using (Process p = StartGame()) {
            WaitFor(() => Log.Contains("init-navigated"), "init-navigated");
            X("key --window " + Window("Rivet Run - Obberio Studios") + " Escape");
            Assert.True(p.WaitForExit(20000));
        }
        // The clean-exit entry must be the last line, and the marker that exists while the game
        // runs must be gone.
        Assert.EndsWith("after-run-clean-exit\r\n", Log);
        Assert.False(File.Exists(Marker));
    }

    [Fact]
    public void FailedStartShowsTheReasonAndLogsIt() {
        Directory.CreateDirectory(AppData);
        // A plain file named www takes the place of the page's folder, which makes startup fail.
        File.WriteAllText(Path.Combine(AppData, "www"), "");
        using (Process p = StartGame()) {
            try {
                WaitFor(() => Log.Contains("init-FAILED"), "init-FAILED");
                Window("Rivet Run");
            } finally { p.Kill(); }
        }
    }
}
