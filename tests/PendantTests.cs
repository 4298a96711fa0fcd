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
    /// <summary>
    /// Lines appended after this text override it, because Entry stores each key by assignment and
    /// so keeps the last value it reads.
    /// </summary>
    const string Machine = "[Checkbox]\n1=True\n10=True\n19=True\n[Field]\n8=1000\n23=1000\n38=1000\n[LED]\n149=True\n";

    /// <summary>
    /// Kept so Dispose can put the real console back after the test has swapped in the writer.
    /// </summary>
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
        // The Entry gets the plug-in itself so that each Callbutton is reported back through
        // Buttonpress_event, as the host does.
        plugin.Init_event(new Plugininterface.Entry(file, plugin));
        plugin.Startup_event();
        // Its output holds the channel written by DisplaySetting, which is why tests compare
        // Start's result with "channel N".
        return Poll("0 0 1 60");
    }

    // Polls once per packet and returns the host calls printed meanwhile.
    string Poll(params string[] packets)
    {
        output.GetStringBuilder().Clear();
        // Each Loop_event reads one line, so the packet count and the poll count must match; once
        // the input is exhausted, further reads fail.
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
        // Region is left at its default, so RFCH=3 goes out unchanged. F1 held for three polls
        // calls its macro only once.
        Assert.Equal("channel 3\n", Start("[Pendant]\nRFCH=3\nF1Macro=10001\n"));
        Assert.True(plugin.myform.Visible);
        Assert.Equal("Callbutton 10001\n", Poll("1 0 1 60", "1 0 1 60", "1 0 1 60"));
    }

    [Fact]
    public void ChannelIsSentOnceWithOffsetOutsideRegionZero()
    {
        // Region 1 moves channel 3 to 11, an offset of 8, and the next poll writes nothing.
        Assert.Equal("channel 11\n", Start("[Pendant]\nRFCH=3\nRegion=1\n"));
        Assert.Equal("", Poll("0 0 1 60"));
    }

    [Fact]
    public void SignalIsScaledAndLinkIsLostAfterMoreThanFivePolls()
    {
        Start("");
        // Raw signal 60 reads as 552, 80 as 1000 and 30 as 0.
        Assert.Equal(552, plugin.Display.RFant);
        Poll("0 0 1 80");
        Assert.Equal(1000, plugin.Display.RFant);
        Poll("0 0 1 30");
        Assert.Equal(0, plugin.Display.RFant);

        // Spindle override (axis 6) shows each wheel move as a button.
        Poll("200 0 1 60", "0 0 0 60", "0 0 0 60", "0 0 0 60", "0 0 0 60", "0 0 0 60");
        // Five polls without the link still leave it up; the sixth takes it down.
        Assert.True(plugin.Display.RFconnect);
        Poll("0 0 0 60");
        Assert.False(plugin.Display.RFconnect);
        // The wheel turned while the link was lost is not applied when it returns.
        Assert.Equal("", Poll("0 40 0 60", "0 40 1 60"));
        // Counting resumes from the 40 seen while the link was down, so only the 4 counts to 44
        // become one spindle-override press.
        Assert.Equal("Callbutton 132\n", Poll("0 44 1 60"));
    }

    [Fact]
    public void KeysNeedTheLinkAndAFailedReadChangesNothing()
    {
        Start("[Pendant]\nF1Macro=7\n");
        Poll("0 0 0 40", "0 0 0 40", "0 0 0 40", "0 0 0 40", "0 0 0 40");
        Console.SetIn(new StringReader(""));
        plugin.Loop_event();
        plugin.Loop_event();
        // The two failed reads leave the state of the last good packet: five link-down polls keep
        // the link up, and signal 40 reads as 92.
        Assert.True(plugin.Display.RFconnect);
        Assert.Equal(92, plugin.Display.RFant);
        // These two polls bring the link down, after which even F1 calls nothing. The F1 packet
        // that follows with the link up calls macro 7.
        Assert.Equal("", Poll("0 0 0 40", "1 0 0 40"));
        Assert.Equal("Callbutton 7\n", Poll("1 0 1 40"));
    }

    // F1 (macro 7) needs the safety bits unless the action is 0; the wheel on the spindle
    // override (button 132) needs them unless the action is 1.
    [Theory]
    [InlineData(1, 1, "0", "0", "")]
    [InlineData(1, 1, "40000", "0", "Callbutton 7\nCallbutton 132\n")]
    [InlineData(2, 1, "40000", "0", "")]
    [InlineData(2, 1, "20000", "0", "Callbutton 7\nCallbutton 132\n")]
    [InlineData(3, 1, "40000", "0", "")]
    [InlineData(3, 1, "60000", "0", "Callbutton 7\nCallbutton 132\n")]
    [InlineData(0, 2, "0", "0", "Callbutton 7\nCallbutton 132\n")]
    [InlineData(1, 0, "0", "0", "Callbutton 7\n")]
    [InlineData(1, 0, "0", "40000", "Callbutton 7\nCallbutton 132\n")]
    public void SafetyButtonsGuardKeysOrWheel(int mode, int action, string keybits, string wheelbits, string calls)
    {
        Start("[Pendant]\nF1Macro=7\nSafetyButtonMode=" + mode + "\nSafetyButtonAction=" + action + "\n");
        long safety = Convert.ToInt64(keybits, 16);
        // The first packet picks the spindle override (key 200) and the second presses F1, both
        // with the safety bits held. The third turns the wheel 4 counts, one detent, with only
        // wheelbits held.
        Assert.Equal(calls, Poll((safety | 0x200).ToString("x") + " 0 1 60", (safety | 1).ToString("x") + " 0 1 60", wheelbits + " 4 1 60"));
    }

    [Fact]
    public void WheelJogsWithFilteredSpeedAndStopsWhenTheLinkDrops()
    {
        Start("[Pendant]\nMPGFilter=4\n");
        // Key 400 is the MPG mode button; here it switches the wheel to continuous jogging, which
        // the following polls report as JogOnSpeed.
        Poll("400 0 1 60");
        // The last four deltas 4, 4, 0, 0 give a wheel speed of 2, times the multiplier 5.
        Assert.EndsWith("JogOnSpeed 0 False 10\n", Poll("0 4 1 60", "0 8 1 60", "0 8 1 60", "0 8 1 60"));
        // A jump of -400 counts reverses the direction, and the speed asked for is 100.
        Assert.Equal("JogOnSpeed 0 True 100\n", Poll("0 -392 1 60"));
        // 10 % after the speed button.
        Assert.Equal("JogOnSpeed 0 True 50\n", Poll("800 -392 1 60"));
        // While the link goes down over six polls, the last call asks axis 0 for speed 0.
        Assert.EndsWith("JogOnSpeed 0 False 0\n", Poll("0 -388 0 60", "0 -384 0 60", "0 -380 0 60", "0 -376 0 60", "0 -372 0 60", "0 -368 0 60"));
    }

    [Fact]
    public void WheelStepsWrapAndRoundToDetents()
    {
        Start("[Pendant]\nMPGButtonMode=2\n");
        // In this mode the mode button gives button 228, the stepping mode that the next two polls
        // check.
        Assert.Equal("Callbutton 228\n", Poll("0 32764 1 60", "400 32764 1 60"));
        // 32764 to -32768 is +4 counts, one detent of 0.01 at 1000 steps per unit.
        Assert.Equal("AddLinearMoveRel 0 0.001 10 100 False\n", Poll("0 -32768 1 60"));
        // 6 counts round to 8, two detents.
        Assert.Equal("AddLinearMoveRel 0 0.001 20 100 False\n", Poll("0 -32762 1 60"));
    }

    [Fact]
    public void WheelOnSpindleAndFeedOverrides()
    {
        Start("");
        // Each press of key 200 moves the wheel to the next override. Turning up 4 counts and back
        // gives 132 and 133 for the spindle, then 134 and 135 for the feed.
        Assert.Equal("Callbutton 132\nCallbutton 133\n", Poll("200 0 1 60", "0 4 1 60", "0 0 1 60"));
        Assert.Equal("Callbutton 134\nCallbutton 135\n", Poll("200 0 1 60", "0 4 1 60", "0 0 1 60"));
    }

    [Fact]
    public void AxisButtonSkipsDisabledAndSlaveAxesAndHeldLetsTheWheelChoose()
    {
        const string profile = "[Checkbox]\n10=False\n28=True\n[Pendant]\nSlaveA=True\nMPGButtonMode=2\n";
        Start(profile);
        // Two presses of the axis key lead from axis 0 to axis 6, with no axis in between to stop
        // on under this profile.
        Poll("400 0 1 60", "200 0 1 60", "0 0 1 60", "200 0 1 60");
        Assert.Equal(6, plugin.Display.EncJogAxis);

        Start(profile + "AxisButtonMode=1\n");
        Poll("400 0 1 60", "200 0 1 60");
        // With AxisButtonMode=1 the first press selects axis 2 and the next one axis 0.
        Assert.Equal(2, plugin.Display.EncJogAxis);
        Poll("0 0 1 60", "200 0 1 60");
        Assert.Equal(0, plugin.Display.EncJogAxis);
        Poll("0 0 1 60", "200 0 1 60", "200 0 1 60", "200 0 1 60", "200 0 1 60", "200 0 1 60");
        // Held over six polls, the axis key counts as pressed, and the wheel then chooses the
        // axis: -4 counts give button 220, and a further -4 reach axis 2.
        Assert.True(plugin.Display.AxisButtonPressed);
        Assert.EndsWith("Callbutton 220\n", Poll("200 -4 1 60"));
        Poll("200 -8 1 60");
        Assert.Equal(2, plugin.Display.EncJogAxis);
    }

    [Fact]
    public void CycleButtons()
    {
        Start("[LED]\n217=True\n");
        Assert.Equal("Callbutton 113\nCallbutton 131\nCallbutton 114\nCallbutton 523\nCallbutton 524\nCallbutton 130\n",
            Poll("2000 0 1 60", "10000 0 1 60", "100 0 1 60", "20 0 1 60", "0 0 1 60", "20 0 1 60", "40 0 1 60"));
        // Key 2000 is expected to call nothing on this second press.
        Assert.Equal("", Poll("2000 0 1 60"));

        Start("[LED]\n18=True\n[Pendant]\nEnableStopRewind=True\n");
        // With LED 18 and EnableStopRewind set, keys 20 and 40 give 128 and 127.
        Assert.Equal("Callbutton 128\nCallbutton 127\n", Poll("20 0 1 60", "40 0 1 60"));
    }

    [Fact]
    public void MPGOnWhileHeldAndOffOnReleaseWithLED25()
    {
        Start("");
        // Holding key 80000 gives 512 on the press and again on the release.
        Assert.Equal("Callbutton 512\nCallbutton 512\n", Poll("80000 0 1 60", "80000 0 1 60", "0 0 1 60", "2000 0 1 60"));

        Start("[LED]\n25=True\n[Pendant]\nF1Macro=7\n");
        // With LED 25 on, the press gives 513 and the release gives 130.
        Assert.Equal("Callbutton 513\nCallbutton 130\nCallbutton 113\n", Poll("80000 0 1 60", "0 0 1 60", "2000 0 1 60"));
        // F1 held through an MPG switch press and release fires once.
        Assert.Equal("Callbutton 7\nCallbutton 513\nCallbutton 130\n", Poll("1 0 1 60", "80001 0 1 60", "1 0 1 60", "1 0 1 60"));
    }

    [Theory]
    [InlineData("MPGButtonMode=0", "226 228 161 226")]
    [InlineData("MPGButtonMode=1", "226 161 226 161")]
    [InlineData("MPGButtonMode=2", "228 161 228 161")]
    [InlineData("THCEmulation=True", "226 228 161")]
    public void MPGModeButtonSequences(string setting, string buttons)
    {
        Start("[Pendant]\n" + setting + "\n");
        string calls = Poll("400 0 1 60", "0 0 1 60", "400 0 1 60", "0 0 1 60", "400 0 1 60", "0 0 1 60", "400 0 1 60");
        // Each call line is cut to its button number after the 11 characters of "Callbutton ".
        // With THCEmulation, four presses give only three calls.
        Assert.Equal(buttons, string.Join(" ", calls.Split('\n').Where(l => l.StartsWith("Callbutton")).Select(l => l.Substring(11))));
    }

    [Fact]
    public void SpeedButtonStepsTheStepSizeInStepMode()
    {
        Start("[Pendant]\nMPGButtonMode=2\n");
        // In stepping mode, key 800 gives button 165.
        Assert.Equal("Callbutton 228\nCallbutton 165\n", Poll("400 0 1 60", "0 0 1 60", "800 0 1 60"));
    }

    [Fact]
    public void FunctionButtonsCallTheirMacros()
    {
        Start("[Pendant]\nF2Macro=2\nF3Macro=3\nF4Macro=4\nF5Macro=5\n");
        // Five packets give four calls: keys 2, 4, 8 and 10 give macros 2 to 5, and key 1 adds no
        // call because F1Macro is not set.
        Assert.Equal("Callbutton 2\nCallbutton 3\nCallbutton 4\nCallbutton 5\n", Poll("1 0 1 60", "2 0 1 60", "4 0 1 60", "8 0 1 60", "10 0 1 60"));
    }

    [Fact]
    public void JogSpindleAndToolLengthButtons()
    {
        Start("[LED]\n155=True\n[Pendant]\nProbeBUttonMode=1\nMPGButtonMode=2\n");
        Poll("400 0 1 60", "0 0 1 60", "0 0 1 60", "0 0 1 60");
        // After the mode button and three idle polls, keys 80, 1000, 4000 and 8000 give buttons
        // 216, 197, 100 and 821.
        Assert.Equal("Callbutton 216\nCallbutton 197\nCallbutton 100\nCallbutton 821\n", Poll("80 0 1 60", "1000 0 1 60", "4000 0 1 60", "8000 0 1 60"));
    }

    [Fact]
    public void ModeAndAxisButtonsRestartJogOffAndDropTheStepResidue()
    {
        Start("[LED]\n149=False\n[Field]\n2027=0.0007\n[Pendant]\nMPGButtonMode=2\n");
        Assert.Equal("Callbutton 228\n", Poll("400 0 1 60", "0 4 1 60"));
        // Key 200 stops axis 0 with speed 0 before calling 221. Buttonpress_event then sets
        // KeyTime to 3 and clears the step residue.
        Assert.Equal("JogOnSpeed 0 False 0\nCallbutton 221\n", Poll("200 4 1 60"));
        // 0.0007 a detent: the one before the axis button is dropped, the rest of a step is carried.
        Assert.Equal("AddLinearMoveRel 1 0.001 1 100 False\n", Poll("0 8 1 60", "0 12 1 60"));
        // At 1000 steps per unit, a detent of 0.0007 is 0.7 steps. The detents at 8 and 12 make
        // 1.4, so one step moves and 0.4 is kept. At 16 the total reaches 1.1 for another step,
        // and it is also the third poll after 221, so axis 0 gets MPGJogOff.
        Assert.Equal("MPGJogOff 0\nAddLinearMoveRel 1 0.001 1 100 False\n", Poll("0 16 1 60"));
    }

    [Fact]
    public void WindowShowsLinkAndSignal()
    {
        Start("");
        Thread.Sleep(150);
        // The window refreshes every 100 ms from its own timer, so the test waits past one
        // interval and pumps messages to let the Tick run.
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
        // Key 20 pressed and released while F1 stays held gives 523 once, and F1's macro is not
        // called again.
        Assert.Equal("Callbutton 7\nCallbutton 523\n", Poll("1 0 1 60", "21 0 1 60", "1 0 1 60", "1 0 1 60"));
    }
}
