// The host's part: loads the back end, prints each event it raises and calls it one command a line.
using System;
using System.Linq;
using HeadSets.Fenlanix;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            // Subscribing before Initialize lets any event raised from Initialize on, such as
            // InitializedSucceeded, reach the console.
            var headSet = new BellaTra();
            headSet.HeadSetEventOccurred += (sender, headSetEvent) => Console.WriteLine(headSetEvent);
            // Each host call returns an int, printed as is; the tests expect 0 when a request is
            // made and -1 when it is refused.
            Console.WriteLine(headSet.Initialize());

            string line;
            // ReadLine returns null at the end of input, which ends the loop; Complete is called
            // only by the quit command.
            while ((line = Console.ReadLine()) != null)
            {
                // Empty entries are dropped, so a blank or all-space line gives no words,
                // FirstOrDefault gives null and the null case skips it.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "device":
                        // A missing id becomes an empty string: "device 1395" passes ("1395", ""),
                        // for which the tests expect -1 and nothing sent.
                        Console.WriteLine(headSet.DeviceChanged(words.ElementAtOrDefault(1) ?? string.Empty, words.ElementAtOrDefault(2) ?? string.Empty));
                        break;
                    case "outgoing":
                        Console.WriteLine(headSet.OutgoingCall());
                        break;
                    case "acceptoutgoing":
                        Console.WriteLine(headSet.AcceptOutgoingCall());
                        break;
                    case "incoming":
                        Console.WriteLine(headSet.IncomingCall());
                        break;
                    case "acceptincoming":
                        Console.WriteLine(headSet.AcceptIncomingCall());
                        break;
                    case "end":
                        Console.WriteLine(headSet.EndCall());
                        break;
                    case "mute":
                        Console.WriteLine(headSet.MuteOn());
                        break;
                    case "unmute":
                        Console.WriteLine(headSet.MuteOff());
                        break;
                    case "vids":
                        Console.WriteLine(string.Join(" ", headSet.HeadSetVids));
                        break;
                    case "quit":
                        // Complete's result is printed before the return ends Main and the
                        // program.
                        Console.WriteLine(headSet.Complete());
                        return;
                    case null:
                        break;
                    default:
                        Console.WriteLine("commands: device VID PID, outgoing, acceptoutgoing, incoming, acceptincoming, end, mute, unmute, vids, quit");
                        break;
                }
            }
        }
    }
}
