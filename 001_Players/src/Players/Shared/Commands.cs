/*
 * Runs the server's device commands in ascending id order, skipping any whose id is not above the
 * stored LastCommandId, so a command already run is not run again. Each command may change
 * Settings, the denylist or the cache report. A rename also posts a DeviceRenamedMessage on the UI
 * thread. The id is saved before the server is told, so a failing server call still leaves the
 * command marked as done on this device.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Players.Shared.Api;
using Players.Shared.Api.Models;
using Players.Shared.Messages;

namespace Players.Shared
{
    /// <summary>
    /// Runs the commands the server holds for this device, each once: a command word, then its
    /// argument. Queries are answered; other commands are removed after they ran.
    /// </summary>
    public static class Commands
    {
        public static async Task HandleCommands(List<DeviceCommandResponse> commands)
        {
            if (commands == null)
                return;

            foreach (var command in commands.Where(x => x.Id > Settings.Default.LastCommandId).OrderBy(x => x.Id))
            {
                Serilog.Log.Information("Device command {Command}", command.Command);
                // Only the first space splits the text. For example, "rename Lobby screen" gives
                // the word "rename" and the argument "Lobby screen". A bare word leaves the
                // argument null, and rename, deny and allow pass that null on unchanged.
                var parts = (command.Command ?? "").Trim().Split(' ', 2);
                var argument = parts.Length > 1 ? parts[1].Trim() : null;
                // A query for any command other than cache is answered with this text.
                var answer = "unknown";

                switch (parts[0].ToLowerInvariant())
                {
                    case "rename":
                        Settings.Default.DeviceName = argument;
                        Settings.Default.Save();
                        Helpers.RunOnUIThread(() => Messenger.Default.Send(new DeviceRenamedMessage(argument)));
                        break;
                    case "deny":
                        Denylist.AddItem(argument);
                        break;
                    case "allow":
                        Denylist.RemoveItem(argument);
                        break;
                    case "cache":
                        var info = CacheService.GetCacheInfo();
                        // Lists image entries first, then video entries, one per line.
                        answer = string.Join("\n", info.Images.Concat(info.Videos));
                        break;
                    default:
                        Serilog.Log.Warning("Unknown command {Command}", command.Command);
                        break;
                }

                // Stored before the answer or removal, so a throw from that call does not make the
                // command run again.
                Settings.Default.LastCommandId = command.Id;
                Settings.Default.Save();

                if (command.IsQuery)
                    await DataProvider.DeviceQueryAnswer(command.DeviceId, command.Id, answer);
                else
                    await DataProvider.RemoveDeviceCommand(command.DeviceId, command.Id);
            }
        }
    }
}
