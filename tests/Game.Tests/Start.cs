/*
 * Signs in from the start as a person does: the MainMenu scene, then the seed account's sign-in,
 * which loads the lobby. Also sends a request to the server stand-in and waits for its answer,
 * and reads the seed account's items back from the server.
 */
using System;
using System.Collections.Generic;
using Player;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    internal static class Start
    {
        internal static void SignIn(Host host)
        {
            AxieSessionHelper.RemoveAccessToken();
            host.Execute("scene MainMenu");
            host.Execute("click LoginController.SignIn tester tester-pass");
            Assert.NotNull(Object.FindObjectOfType<AxieLobbyController>());
        }

        internal static void Call(Host host, Action<Action> request)
        {
            bool answered = false;
            request(() => answered = true);
            host.Settle();
            Assert.True(answered);
        }

        internal static List<AccountItemObj> ServerItems(Host host)
        {
            Call(host, done => APIHelper.GetAccountItems("wallet-1", done));
            return APIHelper.instance.getAccountItemsResponseWrapper.response.data.listAccountItems.items;
        }

        internal static AccountItemObj ServerItem(Host host, string itemId)
        {
            return ServerItems(host).Find(item => item.id == itemId);
        }
    }
}
