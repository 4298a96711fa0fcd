/*
 * Connects the host's named events to the pendant code. Init_event keeps the API object, builds
 * the window and loads the [Pendant] settings into Display. Startup_event shows the window and
 * opens the receiver, and each Loop_event lets Display poll it. Display holds the state shared by
 * these events and by the window's own refresh timer, so Init_event has to run before any other
 * event uses myform or UC.
 */
using System;
using System.Globalization;

namespace Plugins
{
    // The class the host program loads; the host calls its events by name.
    public class UCCNCplugin
    {
        public Plugininterface.Entry UC;

        public PluginForm myform;

        public DisplayData Display = new DisplayData();

        public Plugininterface.Entry.Pluginproperties Getproperties_event(Plugininterface.Entry.Pluginproperties Properties)
        {
            Properties.author = "Pendant";
            Properties.pluginname = "Wireless pendant";
            Properties.pluginversion = "1.0";
            return Properties;
        }

        public void Init_event(Plugininterface.Entry UC)
        {
            this.UC = UC;
            myform = new PluginForm(this);
            // The window is created before Display is initialized, and the profile values are read
            // after, so a key in the profile replaces whatever value the field holds at that
            // point.
            Display.InitializeComponent(this);

            // Settings from the profile section [Pendant]; a missing key keeps the field's value.
            Display.RFCH = int.Parse(Setting("RFCH", Display.RFCH));
            Display.Region = int.Parse(Setting("Region", Display.Region));
            Display.F1Macro = int.Parse(Setting("F1Macro", Display.F1Macro));
            Display.F2Macro = int.Parse(Setting("F2Macro", Display.F2Macro));
            Display.F3Macro = int.Parse(Setting("F3Macro", Display.F3Macro));
            Display.F4Macro = int.Parse(Setting("F4Macro", Display.F4Macro));
            Display.F5Macro = int.Parse(Setting("F5Macro", Display.F5Macro));
            Display.SafetyButtonMode = int.Parse(Setting("SafetyButtonMode", Display.SafetyButtonMode));
            Display.SafetyButtonAction = int.Parse(Setting("SafetyButtonAction", Display.SafetyButtonAction));
            Display.EnableStopRewind = bool.Parse(Setting("EnableStopRewind", Display.EnableStopRewind));
            Display.ProbeBUttonMode = int.Parse(Setting("ProbeBUttonMode", Display.ProbeBUttonMode));
            Display.AxisButtonMode = int.Parse(Setting("AxisButtonMode", Display.AxisButtonMode));
            Display.MPGButtonMode = int.Parse(Setting("MPGButtonMode", Display.MPGButtonMode));
            Display.THCEmulation = bool.Parse(Setting("THCEmulation", Display.THCEmulation));
            Display.MPGFilter = int.Parse(Setting("MPGFilter", Display.MPGFilter));
            Display.MPGSpeedMultiplier = double.Parse(Setting("MPGSpeedMultiplier", Display.MPGSpeedMultiplier), CultureInfo.InvariantCulture);
        }

        private string Setting(string key, object value)
        {
            // Each default is the field's current value written with the invariant culture, so a
            // missing key parses back to the same value: a double 0.5 becomes "0.5" on any locale,
            // and a bool becomes "True" or "False", which bool.Parse accepts. A profile value that
            // does not parse throws out of Init_event.
            return UC.Readkey("Pendant", key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void Startup_event()
        {
            myform.Show();
            // Opening the receiver sets USBState to 1 and PLoad to true, so the next Loop_event
            // runs DisplaySetting; the tests expect the radio channel to be written once.
            myform.UCR201Open();
        }

        public void Loop_event()
        {
            if (Display.PLoad) Display.DisplaySetting();
            Display.GetDisplayStatus();
        }

        public void Buttonpress_event(int buttonnumber, bool onscreen)
        {
            // The MPG mode and axis buttons restart the jog-off countdown and drop the step residue.
            if (buttonnumber == 161 || (buttonnumber >= 220 && buttonnumber <= 228))
            {
                // Every Callbutton, including those the plug-in makes itself, is reported back
                // here, so the pendant's own mode and axis buttons also restart the countdown; the
                // tests see MPGJogOff for the old axis three polls after button 221.
                Display.KeyTime = 3;
                Display.MPGsumma = 0;
            }
        }

        public void Shutdown_event()
        {
            myform.Close();
        }
    }
}
