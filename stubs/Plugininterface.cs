// Stand-in of the host CNC control program's API object, which the host hands to the plug-in.
// Only the members the plug-in calls. One profile file in INI form gives the settings and the
// machine state: sections [LED], [Checkbox] and [Field], keyed by number. The calls that move
// the machine print one line each with their arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Plugininterface
{
    public class Entry
    {
        private Dictionary<string, string> profile = new Dictionary<string, string>();
        private object plugin;

        public Entry(string profilefile, object plugin)
        {
            this.plugin = plugin;
            string section = "";
            foreach (string line in File.ReadAllLines(profilefile))
            {
                string l = line.Trim();
                if (l.StartsWith("[")) section = l.Trim('[', ']');
                else if (l.Contains("=")) profile[section + "/" + l.Substring(0, l.IndexOf('=')).Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            }
        }

        public class Pluginproperties
        {
            public string author;
            public string pluginname;
            public string pluginversion;
        }

        public string Readkey(string section, string key, string defaultvalue)
        {
            string value;
            if (profile.TryGetValue(section + "/" + key, out value)) return value;
            return defaultvalue;
        }

        public bool GetLED(int number)
        {
            return bool.Parse(Readkey("LED", number.ToString(), "False"));
        }

        public bool Getcheckboxstate(bool _, int number)
        {
            return bool.Parse(Readkey("Checkbox", number.ToString(), "False"));
        }

        public double Getfielddouble(bool _, int number)
        {
            return double.Parse(Readkey("Field", number.ToString(), "0"), CultureInfo.InvariantCulture);
        }

        // Like the host, every button call is reported back to the plug-in.
        public void Callbutton(int number)
        {
            Console.WriteLine("Callbutton " + number);
            Host.Call(plugin, "Buttonpress_event", number, false);
        }

        public void JogOnSpeed(int axis, bool dir, double speed)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "JogOnSpeed {0} {1} {2}", axis, dir, speed));
        }

        public void AddLinearMoveRel(int axis, double steplength, int steps, double speed, bool dir)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "AddLinearMoveRel {0} {1} {2} {3} {4}", axis, steplength, steps, speed, dir));
        }

        public void MPGJogOff(int axis)
        {
            Console.WriteLine("MPGJogOff " + axis);
        }
    }
}
