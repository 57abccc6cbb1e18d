/*
 * Signs in from the start as a person does: the MainMenu scene, then the seed account's sign-in,
 * which loads the lobby.
 */
using Player;
using UnityEngine;
using Xunit;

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
    }
}
