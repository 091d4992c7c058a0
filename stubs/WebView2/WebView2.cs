// Stand-in for the Edge WebView2 runtime and its WinForms control, which run on Windows only.
// It renders no HTML: Navigate resolves an https://HOST/PATH address through the host-to-folder
// mapping to a file, and the control shows the page's title and the file's path, or that nothing
// was found there. Only the members the game's host calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core {

public enum CoreWebView2HostResourceAccessKind { Allow = 1 }

public class CoreWebView2EnvironmentOptions { }

public class CoreWebView2Environment {
    public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder,
        string userDataFolder, CoreWebView2EnvironmentOptions options) {
        return Task.FromResult(new CoreWebView2Environment());
    }
}

public class CoreWebView2Settings {
    public bool AreDevToolsEnabled { get; set; }
    public bool AreDefaultContextMenusEnabled { get; set; }
    public bool IsZoomControlEnabled { get; set; }
    public bool IsStatusBarEnabled { get; set; }
}

public class CoreWebView2 {
    readonly Control view;
    readonly Dictionary<string, string> folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public CoreWebView2(Control view) { this.view = view; }

    public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

    public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath,
        CoreWebView2HostResourceAccessKind accessKind) {
        folders[hostName] = folderPath;
    }

    public void Navigate(string uri) {
        Uri u = new Uri(uri);
        string folder;
        string file = folders.TryGetValue(u.Host, out folder)
            ? Path.Combine(folder, Uri.UnescapeDataString(u.AbsolutePath).TrimStart('/')) : null;
        if (file == null || !File.Exists(file)) {
            view.Text = "Nothing found at " + uri;
        } else {
            Match title = Regex.Match(File.ReadAllText(file), "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            view.Text = title.Groups[1].Value.Trim() + " - " + uri + " - " + file;
        }
        view.Invalidate();
    }
}

}

namespace Microsoft.Web.WebView2.WinForms {

using Microsoft.Web.WebView2.Core;

public class WebView2 : Control {
    public CoreWebView2 CoreWebView2 { get; private set; }

    public Task EnsureCoreWebView2Async(CoreWebView2Environment environment) {
        if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(this);
        return Task.FromResult(0);
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
    }
}

}
