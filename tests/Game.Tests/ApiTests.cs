/*
 * Talking to the game server: APIHelper's requests reach the server stand-in, whose replies fill
 * the fields their callers read.
 */
using System;
using System.IO;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// IClassFixture hands every test here the same ServerProcess, while xUnit builds a new
    /// ApiTests for each test, so each test signs in again against a server whose state carries
    /// over between tests.
    /// </summary>
    public class ApiTests : IClassFixture<ServerProcess>
    {
        private readonly Host host = new Host(TextWriter.Null);

        public ApiTests(ServerProcess server)
        {
            // Set before the sign-in so the request reaches this class's server; the last test
            // relies on the address being read again for each request.
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            Start.Call(host, done => APIHelper.Login("tester", "tester-pass", done));
        }

        [Fact]
        public void UsingAConsumableLowersItsQuantityOnTheServer()
        {
            string walletId = "wallet-1";

            // The use goes first and the listing is fetched after it, so the quantity asserted
            // below is the server's count once the use has been applied.
            Start.Call(host, done => APIHelper.UseItem(walletId, "item-1", 1, done));
            Start.Call(host, done => APIHelper.GetAccountItems(walletId, done));

            Assert.Equal("0", APIHelper.instance.useItemResponse.resultCode);
            Assert.Equal(20, APIHelper.instance.useItemResponse.data.energyObtained);
            AccountItemObj energyPack = APIHelper.instance.getAccountItemsResponseWrapper.response.data.listAccountItems.items.Find(i => i.id == "item-1");
            Assert.Equal(4, energyPack.quantity);
        }

        [Fact]
        public void ARefusedRequestCallsBackWithItsCodeAndMessage()
        {
            Start.Call(host, done => APIHelper.UseItem("wallet-1", "no-such-item", 1, done));

            // Any code other than "0" counts as a refusal, and the message has to name the item id
            // that was asked for.
            Assert.NotEqual("0", APIHelper.instance.useItemResponse.resultCode);
            Assert.Contains("no-such-item", APIHelper.instance.useItemResponse.resultMessage);
        }

        [Fact]
        public void WithNoServerTheCallbackStillRunsWithNoReply()
        {
            // The address moves to a port from FreePort, where the test expects nothing to listen,
            // so the call cannot reach a server.
            Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ServerProcess.FreePort() + "/");

            Start.Call(host, done => APIHelper.SessionCheck(done));

            // This passes only if no reply was stored, so the callback ran without one.
            Assert.Null(APIHelper.instance.sessionCheckResponse);
        }
    }
}
