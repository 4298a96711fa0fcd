using System;
using System.Windows.Forms;

namespace Plugins
{
    // The plug-in's window and its link to the USB radio receiver.
    public class PluginForm : Form
    {
        private UCCNCplugin Pluginmain;

        private Receiver receiver;

        public int MPGmode;

        public Label USBLabel = new Label();
        public Label RFLabel = new Label();
        public ProgressBar RFBar = new ProgressBar();
        public Label MPGLabel = new Label();

        private Timer timer = new Timer();

        private string[] ModeNames = { "Normal", "Jog", "2xMPG", "THC" };
        private string[] AxisNames = { "X", "Y", "Z", "A", "B", "C", "Spindle", "Feed" };

        public PluginForm(UCCNCplugin Pluginmain)
        {
            this.Pluginmain = Pluginmain;
            Text = "Wireless pendant";
            USBLabel.SetBounds(10, 10, 200, 20);
            RFLabel.SetBounds(10, 35, 200, 20);
            RFBar.SetBounds(10, 60, 200, 20);
            RFBar.Maximum = 1000;
            MPGLabel.SetBounds(10, 85, 200, 20);
            Controls.AddRange(new Control[] { USBLabel, RFLabel, RFBar, MPGLabel });
            ClientSize = new System.Drawing.Size(220, 115);

            // The host may poll from another thread, so the window refreshes itself on its own.
            timer.Interval = 100;
            timer.Tick += delegate { ShowStatus(); };
            timer.Start();
        }

        private void ShowStatus()
        {
            DisplayData Display = Pluginmain.Display;
            if (Display.USBState == 1) USBLabel.Text = "Receiver: open"; else USBLabel.Text = "Receiver: not open";
            if (Display.RFconnect) RFLabel.Text = "Link: up"; else RFLabel.Text = "Link: down";
            RFBar.Value = Display.RFant;

            // While the wheel chooses the axis, the axis blinks. -1 means no axis is chosen.
            string axis = "";
            if (Display.EncJogAxis >= 0 && !(Display.AxisButtonPressed && Display.Blink)) axis = AxisNames[Display.EncJogAxis];
            MPGLabel.Text = "MPG: " + ModeNames[MPGmode] + "   Axis: " + axis;
        }

        public void UCR201Open()
        {
            receiver = new Receiver();
            Pluginmain.Display.USBState = 1;
            Pluginmain.Display.PLoad = true;
        }

        // 0 with the receiver's status, above 0 when the receiver is not open or the read fails.
        public int UCR201Status(ref long key, ref short mpg, ref bool connect, ref int rssi)
        {
            if (receiver == null || !receiver.Read(ref key, ref mpg, ref connect, ref rssi)) return 1;
            return 0;
        }

        public void UCR201Settings(byte channel)
        {
            receiver.Write(channel);
        }

        // Axes 3, 4 and 5 are slaves when the profile's SlaveA, SlaveB or SlaveC is True.
        public bool CheckSlave(int axis)
        {
            if (axis < 3 || axis > 5) return false;
            return bool.Parse(Pluginmain.UC.Readkey("Pendant", "Slave" + "ABC"[axis - 3], "False"));
        }
    }
}
