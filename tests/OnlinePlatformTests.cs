/*
 * Runs the online platform client against a separate server process that is shared by every test
 * of the class. The fixture picks a free loopback port, starts the server assembly built next to
 * the tests, waits for its first output line to say it is listening, and gives the tests an http
 * url. Dispose tells the server to quit and kills it if it is still running after five seconds.
 * Each test builds its own Federation on that url and opens anonymous sessions with fresh random
 * ids, so data left by other tests on the same server stays out of its results. The chat test
 * skips the server and feeds raw lines to a chat room through reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the online backend stand-in (stubs/OnlineServer) on a free loopback port; the tests
    /// reach it only through the environment-switcher url given to Federation.
    /// </summary>
    public sealed class OnlineServerFixture : IDisposable
    {
        /// <summary>
        /// The server process. Its standard input takes the quit command in Dispose, and its
        /// standard output is read once to check it is ready, then drained.
        /// </summary>
        readonly Process process;

        /// <summary>
        /// xUnit builds class fixtures through this public constructor, which starts the server
        /// with no extra options.
        /// </summary>
        public OnlineServerFixture() : this("")
        {
        }

        /// <summary>A loopback port that nothing listens on now.</summary>
        internal static int FreePort()
        {
            // Port 0 asks the OS for any unused port. LocalEndpoint gives the number once the
            // listener has started, and Stop frees the port so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <param name="options">The stand-in's options after its port ("--game-server host:port").</param>
        internal OnlineServerFixture(string options)
        {
            int port = FreePort();

            // tests/bin/<Configuration>/net10.0/ -> stubs/OnlineServer/bin/<Configuration>/net10.0/
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // The configuration is the folder above the framework folder: for
            // tests/bin/Debug/net10.0 it is Debug, and the server is looked up under that same
            // configuration.
            string configuration = output.Parent.Name;
            var root = output;
            // Walks up from the output folder to the first ancestor that holds a stubs directory.
            // If there is none, Parent eventually returns null and the loop throws a
            // NullReferenceException.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            {
                root = root.Parent;
            }
            string server = Path.Combine(root.FullName, "stubs", "OnlineServer", "bin", configuration, "net10.0", "OnlineServer.dll");

            // When DOTNET_HOST_PATH is set it names the dotnet host to run; otherwise dotnet is
            // looked up on the PATH.
            string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
            // The arguments are the quoted server dll, then the port, then any options.
            // UseShellExecute must be false for the redirected streams, and input is redirected so
            // Dispose can send quit.
            process = Process.Start(new ProcessStartInfo(dotnet, $"\"{server}\" {port} {options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // Blocks until the server writes its first line. A null line, meaning the process
            // ended without output, becomes "(no output)" so the assertion fails with a readable
            // message.
            string line = process.StandardOutput.ReadLine();
            Assert.Contains("listening", line ?? "(no output)");
            // Keeps draining the request log so the server never blocks on a full pipe.
            process.StandardOutput.ReadToEndAsync();
            EnvironmentSwitcher = $"http://127.0.0.1:{port}";
        }

        public string EnvironmentSwitcher { get; }

        /// <summary>
        /// Sends quit, gives the server five seconds to exit on its own, and kills it after that.
        /// </summary>
        public void Dispose()
        {
            process.StandardInput.WriteLine("quit");
            if (!process.WaitForExit(5000))
            {
                process.Kill();
            }
            process.Dispose();
        }
    }

    public class OnlinePlatformTests : IClassFixture<OnlineServerFixture>
    {
        readonly OnlineServerFixture server;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own sixty-second
        /// limit, counted from construction and shared by all of that test's calls.
        /// </summary>
        readonly CancellationToken ct = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;

        public OnlinePlatformTests(OnlineServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each call logs in with a new anonymous credential (a 32-digit hex guid), the given
        /// password and a fixed device name, so every call gives a different player.
        /// </summary>
        Task<Session> Anonymous(Federation federation, string password = "secret")
            => federation.OpenSession(new Credential(CredentialType.anonymous, Guid.NewGuid().ToString("N")), password, "device-1", ct: ct);

        [Fact]
        public async Task AnonymousSession_ProfileFieldsAreWrittenAndReadBack()
        {
            using (var federation = new Federation("garronia-test", server.EnvironmentSwitcher))
            {
                var session = await Anonymous(federation);
                Assert.True(session.IsOpen);
                // The open session identifies the player by a fed_id credential, not by the
                // anonymous one used to log in.
                Assert.Equal(CredentialType.fed_id, session.FedId.CredentialType);

                var storage = session.GetService<StorageService>();
                // Values are JSON text. The dotted path then writes only the nested field, so
                // {"coins":5} turns into {"coins":12}.
                await storage.SetProfileField("inventory", "{\"coins\":5}", ct);
                await storage.SetProfileField("inventory.coins", "12", ct);
                Assert.Equal("{\"coins\":12}", await storage.GetProfileField("inventory", ct));

                // The cached standard profile follows later writes of top-level fields.
                var profile = await storage.GetProfile().GetStandardProfile(ct);
                // A JSON string, so it is quoted here; the profile read earlier reports it
                // unquoted as fr.
                await storage.SetProfileField("language", "\"fr\"", ct);
                Assert.Equal("fr", profile.Language);
            }
        }

        [Fact]
        public async Task Leaderboard_ScoresOfTwoPlayersComeBackRanked()
        {
            using (var federation = new Federation("garronia-test", server.EnvironmentSwitcher))
            {
                // A new board name per run keeps scores left on the shared server out of the
                // ranking.
                string board = "stage_" + Guid.NewGuid().ToString("N");
                var alice = await Anonymous(federation);
                var bob = await Anonymous(federation);
                await alice.GetService<LeaderboardService>().GetLeaderboard(board).PostScore(120, "Alice", ct: ct);
                await bob.GetService<LeaderboardService>().GetLeaderboard(board).PostScore(300, "Bob", ct: ct);

                var top = await alice.GetService<LeaderboardService>().GetLeaderboard(board).Top(size: 10, ct: ct);
                // Bob's 300 ranks above Alice's 120 in the default sort, ranks come back as the
                // strings "1" and "2", and myEntry is the entry of the player who asked.
                Assert.Equal(new[] { "Bob", "Alice" }, top.entries.Select(e => e.Name));
                Assert.Equal(new[] { "1", "2" }, top.entries.Select(e => e.Rank));
                Assert.Equal(alice.FedId, top.myEntry.Credential);

                // The same board name asked with ascending sort gives Bob no self entry, even
                // though he posted a score under the default sort.
                var ascending = await bob.GetService<LeaderboardService>().GetLeaderboard(board, Leaderboard.LeaderboardSort.Ascending).SelfEntry(ct);
                Assert.Null(ascending);
            }
        }

        [Fact]
        public async Task Clan_CreatedClanIsFoundBySearchWithItsOwner()
        {
            using (var federation = new Federation("garronia-test", server.EnvironmentSwitcher))
            {
                // An eight-character hex word unique to this run, so a keyword search matches only
                // this clan.
                string word = "crew" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var owner = await Anonymous(federation);
                var clan = await owner.GetService<ClanService>().CreateClan(ct, "Night " + word, clanDescription: "we dance");
                Assert.True(clan.IsOwner(owner.FedId));

                var other = await Anonymous(federation);
                var found = await other.GetService<ClanService>().SearchClanByKeywords("Clan", word, ct: ct);
                Assert.Equal(clan.Id, Assert.Single(found).Id);

                // A clan found by its own member's search knows who is asking.
                var mine = Assert.Single(await owner.GetService<ClanService>().SearchClanByKeywords("Clan", word, ct: ct));
                // Members are loaded first; after that Me resolves to the owner who made the
                // search.
                await mine.GetAllMembers(ct);
                Assert.Equal(owner.FedId, mine.Me?.FedId);

                var shown = await other.GetService<ClanService>().GetClan(ct, clan.Id, false);
                Assert.Equal(owner.FedId, Assert.Single(shown.Members).FedId);

                // Two separate updates: the second sets only the description and must leave the
                // score of 120 from the first.
                await clan.UpdateClan(ct, score: 120);
                await clan.UpdateClan(ct, description: "we dance all night");
                Assert.Equal(120, (await other.GetService<ClanService>().GetClan(ct, clan.Id, false)).Score);
            }
        }

        [Fact]
        public void Chat_DistinctMessagesSentAtTheSameTimeAreBothKeptAndARepeatIsNot()
        {
            // Builds the room through its non-public constructor with no connection, and calls its
            // private ParseLine directly with each raw JSON line and the token.
            var room = (ChatRoom)Activator.CreateInstance(typeof(ChatRoom), true);
            var parseLine = typeof(ChatRoom).GetMethod("ParseLine", BindingFlags.Instance | BindingFlags.NonPublic);
            string alice = "{\"type\":\"message\",\"id\":\"m1\",\"text\":\"hi\",\"user\":{\"nickname\":\"Alice\"},\"date\":\"2024-05-01T10:00:00Z\"}";
            string bob = "{\"type\":\"message\",\"id\":\"m2\",\"text\":\"yo\",\"user\":{\"nickname\":\"Bob\"},\"date\":\"2024-05-01T10:00:00Z\"}";
            // Both messages carry the same date but different ids. The third line repeats id m1
            // and is dropped, which leaves the texts hi and yo.
            foreach (string line in new[] { alice, bob, alice })
            {
                parseLine.Invoke(room, new object[] { line, ct });
            }
            Assert.Equal(new[] { "hi", "yo" }, room.ChatMessages.Select(m => m.Text));
        }

        [Fact]
        public async Task Unauthorized_WrongPasswordAndMissingTokenFailTheRequest()
        {
            using (var federation = new Federation("garronia-test", server.EnvironmentSwitcher))
            {
                var credential = new Credential(CredentialType.anonymous, Guid.NewGuid().ToString("N"));
                // The first login registers "right" as the password of this new credential, so the
                // next login with "wrong" gets a 401, raised as OnlineRequestFailedException with
                // the response attached.
                await federation.OpenSession(credential, "right", "device-1", ct: ct);

                var wrong = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => federation.OpenSession(credential, "wrong", "device-1", ct: ct));
                Assert.Equal(HttpStatusCode.Unauthorized, wrong.Response.StatusCode);

                // A request made without session carries no token: the 401 is not retried.
                using (var request = new FedRequestMessage(OnlineService.Storage, "profiles/me/myprofile"))
                {
                    // Sent through the federation, not a session, so it has no token, and the
                    // failure message names the access token.
                    var missing = await Assert.ThrowsAsync<OnlineRequestFailedException>(() => federation.SendRequest(request, ct));
                    Assert.Contains("access token", missing.Message);
                }
            }
        }
    }
}
