using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Plugins;
using Xunit;

// Drives the plug-in as the host does: the Entry stand-in reads the profile and prints the host
// calls, the receiver stand-in reads one "keys mpg link rssi" line per poll.
public class PendantTests : IDisposable
{
    const string Machine = "[Checkbox]\n1=True\n10=True\n19=True\n[Field]\n8=1000\n23=1000\n38=1000\n[LED]\n149=True\n";

    TextWriter console = Console.Out;
    StringWriter output = new StringWriter();
    UCCNCplugin plugin;

    // Loads and starts the plug-in on Machine plus the given profile lines, polls one packet with
    // the link up, and returns what that printed.
    string Start(string profile)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, Machine + profile);
        Console.SetOut(output);
        plugin = new UCCNCplugin();
        plugin.Init_event(new Plugininterface.Entry(file, plugin));
        plugin.Startup_event();
        return Poll("0 0 1 60");
    }

    // Polls once per packet and returns the host calls printed meanwhile.
    string Poll(params string[] packets)
    {
        output.GetStringBuilder().Clear();
        Console.SetIn(new StringReader(string.Join("\n", packets)));
        foreach (string packet in packets) plugin.Loop_event();
        return output.ToString();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        if (plugin != null) plugin.Shutdown_event();
    }

    [Fact]
    public void StartShowsWindowSendsChannelAndFiresHeldMacroOnce()
    {
        Assert.Equal("channel 3\n", Start("[Pendant]\nRFCH=3\nF1Macro=10001\n"));
        Assert.True(plugin.myform.Visible);
        Assert.Equal("Callbutton 10001\n", Poll("1 0 1 60", "1 0 1 60", "1 0 1 60"));
    }

    [Fact]
    public void WindowShowsLinkAndSignal()
    {
        Start("");
        Thread.Sleep(150);
        Application.DoEvents();
        Assert.Equal(552, plugin.myform.RFBar.Value);
        Assert.Equal("Link: up", plugin.myform.RFLabel.Text);
        Assert.Equal("MPG: Normal   Axis: X", plugin.myform.MPGLabel.Text);
        Poll("0 0 0 60", "0 0 0 60", "0 0 0 60", "0 0 0 60", "0 0 0 60", "0 0 0 60");
        Thread.Sleep(150);
        Application.DoEvents();
        Assert.Equal("Link: down", plugin.myform.RFLabel.Text);
    }

    [Fact]
    public void HeldButtonFiresOnceWhileAnotherIsPressedAndReleased()
    {
        Start("[Pendant]\nF1Macro=7\n");
        Assert.Equal("Callbutton 7\nCallbutton 523\n", Poll("1 0 1 60", "21 0 1 60", "1 0 1 60", "1 0 1 60"));
    }
}
