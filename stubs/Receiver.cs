// Stand-in of the pendant's USB radio receiver (a device). Creating it opens it. Each status read
// takes one line of standard input, "keys mpg link rssi": keys a hexadecimal bit mask, mpg the
// wheel's running 16-bit count, link 1 or 0, rssi the raw signal. At the end of input a read
// fails, as an unplugged receiver does. Writing the radio channel prints "channel N".
using System;
using System.Globalization;

public class Receiver
{
    public bool Read(ref long keys, ref short mpg, ref bool link, ref int rssi)
    {
        string line = Console.In.ReadLine();
        if (line == null) return false;
        string[] part = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        keys = long.Parse(part[0], NumberStyles.HexNumber);
        mpg = short.Parse(part[1]);
        link = part[2] == "1";
        rssi = int.Parse(part[3]);
        return true;
    }

    public void Write(byte channel)
    {
        Console.WriteLine("channel " + channel);
    }
}
