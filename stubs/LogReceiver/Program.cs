// Stand-in for the receiver of uploaded logs (the maker's side, outside the game, which cannot be had here). Through
// the game's own CyviTia.Phone.Net client it joins a group and puts together the File packets of each sender as
// MulticastClient.UploadFile cuts them (name length, name, int32 offset, bytes; an empty chunk ends a file), then
// writes each file as "<sender id> <sender name> <file name>" in the folder (a number added to a name already there)
// and prints a line for it.
//   dotnet LogReceiver.dll [--group 224.64.32.8] [--name "Log receiver"] [--folder .]
// "quit" or the end of the input leaves the group. The interface is BRARITRO_NET_INTERFACE's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyviTia.Phone.Net;

namespace LogReceiver
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "224.64.32.8";
            string name = "Log receiver";
            string folder = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--group")
                    address = args[i + 1];
                else if (args[i] == "--name")
                    name = args[i + 1];
                else if (args[i] == "--folder")
                    folder = args[i + 1];
            }

            MulticastClient client = new MulticastClient(null) { ClientName = name };
            Dictionary<byte, MemoryStream> files = new Dictionary<byte, MemoryStream>();
            client.AddPacketProcessor(packet =>
            {
                if (packet.Type != PacketType.File)
                    return false;
                int nameLength = packet.Data[RawPacket.HeaderLength];
                int offsetAt = RawPacket.HeaderLength + 1 + nameLength;
                int count = RawPacket.HeaderLength + packet.ContentSize - offsetAt - 4;
                MemoryStream file;
                if (!files.TryGetValue(packet.SenderID, out file))
                    files[packet.SenderID] = file = new MemoryStream();
                if (count > 0)
                {
                    file.Position = packet.GetInt32(offsetAt);
                    file.Write(packet.Data, offsetAt + 4, count);
                    return true;
                }

                files.Remove(packet.SenderID);
                string fileName = packet.GetText(RawPacket.HeaderLength + 1, nameLength);
                string stem = string.Format("{0} {1} ", packet.SenderID, client.GetSender(packet).Name);
                string path = Path.Combine(folder, stem + fileName);
                for (int n = 2; File.Exists(path); n++)
                    path = Path.Combine(folder, stem + n + " " + fileName);
                File.WriteAllBytes(path, file.ToArray());
                Console.WriteLine("received {0} bytes: {1}", file.Length, path);
                return true;
            });

            bool failed = false;
            client.InitializationFailed += ex => { Console.Error.WriteLine(ex.Message); failed = true; };
            client.JoinGroup(address, 56982);
            for (int i = 0; i < 100 && !client.InClub && !failed; i++)
                Thread.Sleep(50);
            if (!client.InClub)
                return 1;
            Console.WriteLine("{0} joined {1} as {2}", name, address, client.MyID);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
            }

            client.LeaveGroup();
            return 0;
        }
    }
}
