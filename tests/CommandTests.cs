/*
 * Runs the player's command handling directly against the test server, with no screen. Device 5's
 * four open commands are fetched and handled twice. The test then reads the server's commands.json
 * to see which commands were deleted, which got an answer and which were left alone.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Players.Shared;
using Players.Shared.Api;
using Xunit;

namespace Tests
{
    public class CommandTests
    {
        [Fact]
        public async System.Threading.Tasks.Task CommandsRunOnceQueriesAreAnsweredTheRestRemoved()
        {
            using var server = new Server();
            Environment.SetEnvironmentVariable("ZENRATIX_API_URL", server.Api);
            server.Write("commands.json", @"[
                {""id"": 1, ""deviceId"": 5, ""command"": ""deny blue"", ""isQuery"": false},
                {""id"": 2, ""deviceId"": 5, ""command"": ""cache"", ""isQuery"": true},
                {""id"": 3, ""deviceId"": 5, ""command"": ""reboot now"", ""isQuery"": false},
                {""id"": 4, ""deviceId"": 5, ""command"": ""frobnicate"", ""isQuery"": true},
                {""id"": 5, ""deviceId"": 6, ""command"": ""deny red"", ""isQuery"": false}]");
            // Only img/x.png, three bytes of "abc", holds data, so the cache query answers
            // "img/x.png - 3B"; the empty Lantetec and video folders add nothing to it.
            Directory.CreateDirectory(Path.Combine(CacheService.CachePath, "Lantetec"));
            Directory.CreateDirectory(Path.Combine(CacheService.CachePath, "img"));
            Directory.CreateDirectory(Path.Combine(CacheService.CachePath, "video"));
            File.WriteAllText(Path.Combine(CacheService.CachePath, "img", "x.png"), "abc");
            // Settings.Default is shared by the whole test process, and RuleTests writes to it
            // too, so the last handled id is reset to 0 here; it must end at 4, the highest id
            // among device 5's commands.
            Settings.Default.LastCommandId = 0;
            await DataProvider.LoginAsync(DataProvider.DemoUsername, DataProvider.DemoPassword);

            var info = await DataProvider.GetDeviceInfo(5, 1);
            Assert.Equal(4, info.Commands.Count);
            await Commands.HandleCommands(info.Commands);
            await Commands.HandleCommands(info.Commands);

            var left = JArray.Parse(server.File("commands.json"));
            // The plain commands 1 and 3 are gone, the queries 2 and 4 stay with their answers,
            // and device 6's command 5 stays unanswered.
            Assert.Equal(new[] { 2, 4, 5 }, left.Select(c => (int)c["id"]));
            Assert.Equal("img/x.png - 3B", (string)left[0]["answer"]);
            Assert.Equal("unknown", (string)left[1]["answer"]);
            Assert.Null(left[2]["answer"]);
            Assert.Equal(new[] { "blue" }, Denylist.Items);
            Assert.Equal(4, Settings.Default.LastCommandId);
            // Answered queries no longer count as open, so nothing is left for device 5.
            Assert.Empty((await DataProvider.GetDeviceInfo(5, 1)).Commands);
        }
    }
}
