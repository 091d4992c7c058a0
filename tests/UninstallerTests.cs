/*
 * Runs the built uninstaller against an install faked in the scratch home: registry keys as Mono's
 * key folders, plus a Start-menu folder, the save folder and an install folder, each holding one
 * file. Most tests run it with /silent, check exit code 0 and use AssertRemoved to confirm that
 * all of these and their vendor and Games parents are gone. Others check that shared parents stay,
 * that a run from inside the install hands off to a copy in TMPDIR, and the Cancel and Uninstall
 * buttons of its window.
 */
using System.Diagnostics;
using System.IO;
using System.Security;
using Xunit;

public class UninstallerTests : ScratchRun {
    string Work => Path.Combine(Root, "work");
    // Environment.SpecialFolder.Programs is empty under Mono, so the Start-menu folder is relative
    // to the working folder.
    string StartMenu => Path.Combine(Work, "DaldeLia", "Rivet Run");
    string Save => AppData;
    string Install => Path.Combine(Root, "Games", "Rivet Run");
    // Mono keeps each registry key as a folder under $HOME/.mono/registry.
    string Keys => Path.Combine(Home, ".mono", "registry", "CurrentUser", "software");
    string GameKey => Path.Combine(Keys, "daldelia", "rivet run");
    string UninstallKey => Path.Combine(Keys, "microsoft", "windows", "currentversion", "uninstall", "rivetrunls");

    // An installed game; installDir null leaves out the InstallDir value.
    void Seed(string installDir) {
        Directory.CreateDirectory(UninstallKey);
        Directory.CreateDirectory(GameKey);
        // SecurityElement.Escape keeps characters such as & or < in the path from breaking the XML
        // values file that Mono reads as the key.
        if (installDir != null)
            File.WriteAllText(Path.Combine(GameKey, "values.xml"), "<values><value name=\"InstallDir\" type=\"string\">"
                + SecurityElement.Escape(installDir) + "</value></values>");
        // With installDir null the third entry is Save again, so only the Start-menu and save
        // folders get content.
        foreach (string d in new[] { StartMenu, Save, installDir ?? Save }) {
            Directory.CreateDirectory(d);
            File.WriteAllText(Path.Combine(d, "file"), "");
        }
    }

    string CopyExe(string dir) {
        Directory.CreateDirectory(dir);
        string exe = Path.Combine(dir, "DaldeLiaRivetRunSetup.exe");
        File.Copy(Path.Combine(Bin, "DaldeLiaRivetRunSetup.exe"), exe);
        return exe;
    }

    int Run(string exe, string args) {
        using (Process p = Start(exe, args, Work)) {
            Assert.True(p.WaitForExit(30000));
            return p.ExitCode;
        }
    }

    void AssertRemoved() {
        // The parents of StartMenu and Install must be gone too, which can only hold because
        // nothing else was put in them.
        foreach (string d in new[] { GameKey, UninstallKey, StartMenu, Path.GetDirectoryName(StartMenu), Save, Install, Path.GetDirectoryName(Install) })
            Assert.False(Directory.Exists(d), d);
    }

    [Fact]
    public void SilentRunRemovesEverythingAndKeepsItsOwnExe() {
        Seed(Install);
        string exe = CopyExe(Path.Combine(Root, "bin"));
        Assert.Equal(0, Run(exe, "/silent"));
        AssertRemoved();
        // The exe lies outside the install folder, so it has to survive the run.
        Assert.True(File.Exists(exe));
    }

    [Fact]
    public void WithoutInstallDirTheDefaultFolderAndItsEmptyParentGo() {
        Seed(null);
        Assert.Equal(0, Run(CopyExe(Path.Combine(Root, "bin")), "/silent"));
        // The save folder's own parent, the vendor folder under .local/share, must go as well once
        // it is empty.
        Assert.False(Directory.Exists(Path.GetDirectoryName(Save)));
        AssertRemoved();
    }

    [Fact]
    public void VendorAndInstallParentFoldersStayWhileOtherProductsAreInThem() {
        // Other products' folders inside the same vendor and Games parents must keep those
        // parents, so AssertRemoved does not fit here.
        Seed(Install);
        string otherShortcuts = Path.Combine(Work, "DaldeLia", "Other Game");
        string otherInstall = Path.Combine(Root, "Games", "Other Game");
        Directory.CreateDirectory(otherShortcuts);
        Directory.CreateDirectory(otherInstall);
        Assert.Equal(0, Run(CopyExe(Path.Combine(Root, "bin")), "/silent"));
        Assert.False(Directory.Exists(StartMenu));
        Assert.False(Directory.Exists(Install));
        Assert.True(Directory.Exists(otherShortcuts));
        Assert.True(Directory.Exists(otherInstall));
    }

    [Fact]
    public void RunFromTheInstallHandsOverToATempCopyThatDeletesItself() {
        Seed(Install);
        string copy = Path.Combine(Tmp, "RivetRunUninstall.exe");
        Assert.Equal(0, Run(CopyExe(Install), "/silent"));
        // The first process has exited while its copy still exists; that copy then finishes the
        // uninstall and deletes itself, which the wait below gives time for.
        Assert.True(File.Exists(copy));
        WaitFor(() => !File.Exists(copy) && !Directory.Exists(Install), "the copy's uninstall and self-delete");
        AssertRemoved();
    }

    [Fact]
    public void WindowCancelRemovesNothingAndUninstallRemovesEverything() {
        Seed(Install);
        string exe = CopyExe(Path.Combine(Root, "bin"));
        using (Process p = Start(exe, "", Work)) {
            Window("Rivet Run Uninstall");
            // WinForms buttons show up as child X windows named after their text, and the click at
            // 5,5 lands inside the Cancel button.
            X("mousemove --window " + Window("Cancel") + " 5 5 click 1");
            Assert.True(p.WaitForExit(20000));
        }
        Assert.True(Directory.Exists(GameKey) && Directory.Exists(StartMenu) && Directory.Exists(Install));
        using (Process p = Start(exe, "", Work)) {
            X("mousemove --window " + Window("Uninstall") + " 5 5 click 1");
            // After Uninstall a window named Rivet Run appears, and its OK button ends the run.
            Window("Rivet Run");
            X("mousemove --window " + Window("OK") + " 5 5 click 1");
            Assert.True(p.WaitForExit(20000));
        }
        AssertRemoved();
    }
}
