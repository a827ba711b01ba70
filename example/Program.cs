// Plays the Decal host's part: starts the plugin, hands it one event per line of standard input
// and prints its HUD after each.
using System;
using Decal.Adapter;
using TimeAndExperience;

Plugin plugin = new Plugin();
plugin.Start();
Show();
string line;
while ((line = Console.ReadLine()) != null) {
    if (line.StartsWith("/")) {
        ChatParserInterceptEventArgs command = new ChatParserInterceptEventArgs { Text = line };
        plugin.Raise("CommandLineText", command);
        if (!command.Eat) {
            Console.WriteLine(line + " passed on");
        }
    } else if (line == "graphics") {
        plugin.Raise("GraphicsReset", EventArgs.Empty);
    } else {
        // A server message: its type in hex, then name=value fields.
        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Message message = new Message { Type = Convert.ToInt32(parts[0], 16) };
        foreach (string field in parts[1..]) {
            string[] pair = field.Split('=', 2);
            message.Fields[pair[0]] = pair[1];
        }
        plugin.Raise("ServerDispatch", new NetworkMessageEventArgs { Message = message });
    }
    Show();
}
plugin.Stop();

void Show() { Console.WriteLine(plugin.Host.Render.Huds[^1].Text); }
