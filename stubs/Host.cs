// Stand-in of the host CNC control program. "Host.exe PLUGIN.dll PROFILE.ini" creates the API
// object from the profile, loads the plug-in class by reflection and calls its events by name:
// Getproperties_event (prints the name), Init_event, Startup_event, then Loop_event every 40 ms on
// a Windows Forms timer. When the plug-in's window is closed it calls Shutdown_event and ends.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Plugininterface
{
    public static class Host
    {
        [STAThread]
        public static void Main(string[] args)
        {
            object plugin = Assembly.LoadFrom(args[0]).CreateInstance("Plugins.UCCNCplugin");
            Entry UC = new Entry(args[1], plugin);
            Entry.Pluginproperties properties = (Entry.Pluginproperties)Call(plugin, "Getproperties_event", new Entry.Pluginproperties());
            Console.WriteLine(properties.pluginname + " " + properties.pluginversion);
            Call(plugin, "Init_event", UC);
            Call(plugin, "Startup_event");
            Timer timer = new Timer();
            timer.Interval = 40;
            timer.Tick += delegate { Call(plugin, "Loop_event"); };
            timer.Start();
            Application.Run((Form)plugin.GetType().GetField("myform").GetValue(plugin));
            timer.Stop();
            Call(plugin, "Shutdown_event");
        }

        public static object Call(object plugin, string name, params object[] args)
        {
            return plugin.GetType().GetMethod(name).Invoke(plugin, args);
        }
    }
}
