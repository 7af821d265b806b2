// Stand-in for the phone used as a remote gamepad (a device program that cannot be had here). Through the game's
// own CyviTia.Phone.Net client it joins a group under a name with "gamepad" in it and, as the phone does, sends
// the controller state of the buttons held: a ControllerState packet (state byte at 6, sequence at 7) every 50 ms.
//   dotnet PhoneGamepad.dll [--group 224.64.32.8] [--name "Phone gamepad"] [buttons...]
// Buttons: up down left right attack defence. Each line read from stdin replaces the buttons held (an empty line
// releases them); "quit" or the end of the input leaves the group. The interface is BRARITRO_NET_INTERFACE's.
using System;
using System.Threading;
using BrariTro.Episode1.Controller;
using ExternalClasses;
using CyviTia.Phone.Net;

namespace PhoneGamepad
{
    public static class Program
    {
        static byte state;

        public static int Main(string[] args)
        {
            string address = "224.64.32.8";
            string name = "Phone gamepad";
            string buttons = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--group")
                    address = args[++i];
                else if (args[i] == "--name")
                    name = args[++i];
                else
                    buttons += " " + args[i];
            }

            MulticastClient client = new MulticastClient(null) { ClientName = name };
            bool failed = false;
            client.InitializationFailed += ex => { Console.Error.WriteLine(ex.Message); failed = true; };
            client.JoinGroup(address, 56982);
            for (int i = 0; i < 100 && !client.InClub && !failed; i++)
                Thread.Sleep(50);
            if (!client.InClub)
                return 1;
            Console.WriteLine("{0} joined {1} as {2}", name, address, client.MyID);

            state = Parse(buttons);
            RawPacket packet = new RawPacket(PacketType.ControllerState, client.MyID, RawPacket.HeaderLength + 5);
            int sequence = 1;
            Timer timer = new Timer(_ =>
            {
                packet.Data[(int)GamepadPacketOffset.Data] = state;
                packet.SetInt32(sequence++, (int)GamepadPacketOffset.Sequence);
                client.Send(packet);
            }, null, 0, 50);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                state = Parse(line);
                Console.WriteLine("buttons: {0}", line.Trim());
            }

            timer.Dispose();
            client.LeaveGroup();
            return 0;
        }

        static byte Parse(string buttons)
        {
            VirtualGamepadState pad = VirtualGamepadState.Default;
            foreach (string button in buttons.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (button.ToLowerInvariant())
                {
                    case "up": pad[ControllerState.UP] = true; break;
                    case "down": pad[ControllerState.DOWN] = true; break;
                    case "left": pad[ControllerState.LEFT] = true; break;
                    case "right": pad[ControllerState.RIGHT] = true; break;
                    case "attack": pad[ControllerState.ATTACK] = true; break;
                    case "defence": pad[ControllerState.DEFENCE] = true; break;
                    default: Console.Error.WriteLine("unknown button {0}", button); break;
                }
            }
            return pad.ConvertToByte();
        }
    }
}
