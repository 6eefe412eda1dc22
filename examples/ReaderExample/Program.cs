using System;
using System.Text;
using Cydevik.RFID;

// Usage: ReaderExample DEVICE COMMAND [DATA-HEX]
// Opens the link on DEVICE and reader 1, sends COMMAND with the data and prints the reply in hex.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: ReaderExample DEVICE COMMAND [DATA-HEX]");
    return 2;
}

var reader = new BBRFReader();
if (reader.OpenComm(args[0], 0, new CommSettings { baudrate = 115200, protocol = 0 }) != 0)
{
    Console.Error.WriteLine($"cannot open the link on '{args[0]}'");
    return 1;
}
reader.OpenReader(1, 0);

var text = new Byte[64];
reader.GetReaderType(text);
Console.WriteLine(Encoding.ASCII.GetString(text, 0, Array.IndexOf(text, (Byte)0)));

var data = Convert.FromHexString(args.Length > 2 ? args[2] : "");
var reply = new Byte[256];
reader.SendCommandGetData(Encoding.ASCII.GetBytes(args[1] + "\0"), [(Byte)data.Length, .. data], reply);
Console.WriteLine(Convert.ToHexString(reply, 1, reply[0]));

reader.CloseReader();
reader.CloseComm();
return 0;
