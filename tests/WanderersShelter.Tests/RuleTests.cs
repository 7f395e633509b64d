// The rules, branches and error paths the jobs rest on, as the plug-in's code has them.
using System.Collections;
using System.Reflection;
using UnityEngine;
using WanderersShelter.Systems;
using Xunit;
using Object = UnityEngine.Object;

namespace WanderersShelter.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// The constructor runs Host.Reset, so every rule test starts with no camp and an empty
        /// inventory.
        /// </summary>
        public RuleTests() => Host.Reset();

        private static string Text(string key) => Localization.instance.Localize(key);

        [Fact]
        public void Deploy_IsRefusedWhileACampStands_AndARecentDeployIsOnCooldown()
        {
            Host.Run("ws_tent deploy");
            string id = Host.Camp().TentId;
            // A second deploy while the camp stands is refused, and the camp keeps its TentId.
            Assert.Contains(Text("$msg_ws_tent_active"), Host.Run("ws_tent deploy"));
            Assert.Equal(id, Host.Camp().TentId);

            // Player 3003 is only given a deploy start: the cooldown left is between 9 and 10,
            // while 4004, which never deployed, has none. The finally block clears 3003, because
            // Host.Reset only clears the local player.
            TentRegistry.StartDeploy(3003L);
            try
            {
                Assert.True(TentRegistry.IsOnCooldown(3003L, out double left));
                Assert.InRange(left, 9.0, 10.0);
                Assert.False(TentRegistry.IsOnCooldown(4004L, out _));
            }
            finally { TentRegistry.Clear(3003L); }
        }

        [Fact]
        public void Costs_AreTakenWhole_OrRefusedWithNothingTaken()
        {
            Host.Run("ws_tent deploy");
            Host.Add("Wood", 9);
            Host.Add("Stone", 4);
            // With 9 of the 10 wood, the build is refused and names the shortfall as "wood 9/10".
            // Neither the wood nor the 4 stone is taken.
            Assert.Contains(Text("$msg_ws_mod_missing") + ": wood 9/10", Host.Run("ws_tent build workbench"));
            Assert.Equal(0, Host.Camp().WorkbenchLevel);
            Assert.Equal(9, Host.Count("Wood"));
            Assert.Equal(4, Host.Count("Stone"));

            // The tenth wood makes the cost complete, and the build takes all 10 wood and all 4
            // stone.
            Host.Add("Wood", 1);
            Host.Run("ws_tent build workbench");
            Assert.Equal(1, Host.Camp().WorkbenchLevel);
            Assert.Equal(0, Host.Count("Wood"));
            Assert.Equal(0, Host.Count("Stone"));
        }

        [Fact]
        public void RemovedStation_IsRebuiltFreeBecauseItStaysOwned()
        {
            Host.Run("ws_tent deploy");
            Host.Add("Wood", 8);
            Host.Add("DeerHide", 4);
            Host.Run("ws_tent build bed");
            // After unbuild the bed level reads 0, yet the second build succeeds although the
            // first build spent the 8 wood and 4 hide it was given.
            Host.Run("ws_tent unbuild bed");
            Assert.Equal(0, Host.Camp().BedLevel);
            Host.Run("ws_tent build bed");
            Assert.Equal(1, Host.Camp().BedLevel);
        }

        [Fact]
        public void StorageUpgrade_CarriesTheContents_OrKeepsThemAllWhenTheyDoNotFit()
        {
            Host.Run("ws_tent deploy");
            Host.Add("Wood", 500);
            Host.Add("BronzeNails", 100);
            Host.Run("ws_tent build storage");
            // The storage build gives level 1 and two storup builds give level 3, before the chest
            // is loaded.
            Host.Run("ws_tent build storup");
            Host.Run("ws_tent build storup");
            Inventory Chest() => Object.FindObjectsOfType<Container>()
                .Single(c => c.GetComponent<ZNetView>().GetZDO().GetString("ws_tent", "") == Host.Camp().TentId).GetInventory();
            // 24 × 50 = 1200 stone goes into the chest, and the upgrade to level 4 keeps all of
            // it.
            Chest().AddItem(ObjectDB.instance.GetItemPrefab("Stone"), 24 * 50);
            Host.Run("ws_tent build storup");
            Assert.Equal(4, Host.Camp().StorageLevel);
            Assert.Equal(24 * 50, ModuleSystem.CountAny(Chest(), "Stone"));

            // With 400 more, 1600 in all, the next storup is refused as unsafe. The level stays 4
            // and none of the 1600 stone is lost.
            Chest().AddItem(ObjectDB.instance.GetItemPrefab("Stone"), 8 * 50);
            Assert.Contains(Text("$msg_ws_pack_unsafe"), Host.Run("ws_tent build storup"));
            Assert.Equal(4, Host.Camp().StorageLevel);
            Assert.Equal(32 * 50, ModuleSystem.CountAny(Chest(), "Stone"));
        }

        [Fact]
        public void Decor_PerKindLimitComesBeforeTheLevelCap()
        {
            Host.Run("ws_tent deploy");
            Host.Add("Wood", 40);
            Host.Add("Resin", 5);
            // At tent level 1 the deer is denied with the log "cap 2/2", and the 5 resin are not
            // touched.
            Host.Run("ws_tent build decor deer");
            Assert.True(Host.Logged("Decor denied: cap 2/2 at tent level 1"));
            Assert.Equal(5, Host.Count("Resin"));

            Host.Run("ws_tent upgrade");
            Host.Run("ws_tent build decor table");
            // A second table is refused with the exists message, even after the upgrade, and only
            // one table is in DecorKinds.
            Assert.Contains(Text("$msg_ws_mod_exists"), Host.Run("ws_tent build decor table"));
            Assert.Equal(1, Host.Camp().DecorKinds.Count(k => k == "table"));

            // An unknown decor kind makes the command log the catalog.
            Host.Run("ws_tent build decor foo");
            Assert.True(Host.Logged("Decor catalog:"));
        }

        [Fact]
        public void SpitsAndCauldron_ShareTheFireSpot_AndSpitsStopAtTwo()
        {
            Host.Run("ws_tent deploy");
            Host.Add("Wood", 10);
            Host.Add("Tin", 10);
            Host.Run("ws_tent build cook");
            Assert.Contains(Text("$msg_ws_slot_busy_cauldron"), Host.Run("ws_tent build cauldron"));
            Assert.Contains("spits", Text("$msg_ws_slot_busy_cauldron"));
            Host.Run("ws_tent build cook");
            // The third spit is refused and the count stops at 2.
            Assert.Contains(Text("$msg_ws_cook_max"), Host.Run("ws_tent build cook"));
            Assert.Equal(2, Host.Camp().CookCount);

            // Both spits must be unbuilt before the cauldron fits, and then the cauldron blocks
            // new spits.
            Host.Run("ws_tent unbuild cook");
            Host.Run("ws_tent unbuild cook");
            Host.Run("ws_tent build cauldron");
            Assert.Equal(1, Host.Camp().CauldronLevel);
            Assert.Contains(Text("$msg_ws_slot_busy_cook"), Host.Run("ws_tent build cook"));
        }

        [Fact]
        public void Rpc_APackReplyAfterTheTimeout_StillGivesTheKit()
        {
            Player guest = Game.SpawnPlayer(2002L, Vector3.zero, local: false);
            TentPlacer.Place(guest);
            Player.m_localPlayer = guest;
            ZNet.instance.m_isServer = false;
            ZRoutedRpc.instance = new ZRoutedRpc(2L, 1L);
            guest.GetComponent<ZNetView>().GetZDO().SetOwner(2L);
            // The server is slow: the client's timeout passes while it applies the pack.
            var pending = (IDictionary)typeof(TentRPC).GetField("Pending", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // When the server logs "RPC applied", this handler sets every pending request's
            // ExpireUtc to the minimum value and runs Tick, so the client times out before the
            // reply arrives.
            Action<string> lag = line =>
            {
                if (!line.Contains("RPC applied")) return;
                foreach (object op in pending.Values) op.GetType().GetField("ExpireUtc").SetValue(op, DateTime.MinValue);
                TentRPC.Tick();
            };
            // The handler is removed in finally, so it cannot reach later tests.
            Debug.Logged += lag;
            try { Host.Run("ws_tent pack"); }
            finally { Debug.Logged -= lag; }
            Assert.True(Host.Logged("RPC timeout: pack"));
            // The timeout is logged, yet the late reply still puts exactly one kit in the guest's
            // inventory.
            Assert.Equal(1, ModuleSystem.CountAny(guest.GetInventory(), "WS_TentKit"));
        }

        [Fact]
        public void Commands_UnknownTargetMissingArgumentAndNoCamp()
        {
            // An unknown target and a missing one each log their own line, and pack with no camp
            // gives the nothing message.
            Host.Run("ws_tent build foo");
            Assert.True(Host.Logged("ws_tent build: unknown 'foo'"));
            Host.Run("ws_tent build");
            Assert.True(Host.Logged("ws_tent build: workbench | storage | bed | decor <kind>."));
            Assert.Contains(Text("$msg_ws_tent_nothing"), Host.Run("ws_tent pack"));
        }

        [Fact]
        public void Commands_WarnWithoutALocalPlayer()
        {
            // With no local player, give only logs a warning; Host.Count reads the host player's
            // inventory, which gets no kit.
            Player.m_localPlayer = null;
            Host.Run("ws_tent give");
            Assert.True(Host.Logged("ws_tent: no local player."));
            Assert.Equal(0, Host.Count("WS_TentKit"));
        }
    }
}
