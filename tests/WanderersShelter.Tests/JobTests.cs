// One short test for each job of the plug-in, through its own classes as Plugin joins them.
using UnityEngine;
using UnityEngine.UI;
using WanderersShelter.Config;
using WanderersShelter.L10n;
using WanderersShelter.Systems;
using Xunit;
using Object = UnityEngine.Object;

namespace WanderersShelter.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, so the constructor's Host.Reset runs before every test and
    /// clears the camp, the inventory and the log that earlier tests left behind.
    /// </summary>
    public class JobTests
    {
        public JobTests() => Host.Reset();

        /// <summary>
        /// Single throws unless exactly one totem exists, so any test that calls this also checks
        /// that the deploy raised one totem and no duplicate.
        /// </summary>
        private static TentTotem Totem() => Object.FindObjectsOfType<TentTotem>().Single();

        /// <summary>
        /// GameObject.Find returns null when the menu is closed, so this helper only works while
        /// the tent menu is open; Single also fails if no button or several share the name.
        /// </summary>
        private static Button MenuButton(string name) =>
            GameObject.Find("WS_TentMenu").GetComponentsInChildren<Button>().Single(b => b.name == name);

        /// <summary>
        /// Adds n of each of the seven materials, so any build or upgrade in these tests has enough
        /// to pay from.
        /// </summary>
        private static void GiveAll(int n)
        {
            foreach (string item in new[] { "Wood", "Stone", "Coal", "BronzeNails", "DeerHide", "Tin", "Resin" })
                Host.Add(item, n);
        }

        [Fact]
        public void Start_RegistersCommandsKitRecipeTextsAndRpc()
        {
            // Each of the eight console commands must be in the terminal's table; the command name
            // is passed as the assertion message so a failure names the missing one.
            foreach (string cmd in new[] { "ws_tent", "ws_info", "ws_layout", "ws_skin", "ws_prefabs", "ws_probe", "ws_fire", "ws_uistyle" })
                Assert.True(Terminal.commands.ContainsKey(cmd), cmd);
            GameObject kit = ObjectDB.instance.GetItemPrefab("WS_TentKit");
            Assert.NotNull(kit);
            // Finding the kit prefab is not enough: a recipe must also produce it.
            Assert.Contains(ObjectDB.instance.m_recipes, r => r.m_item != null && r.m_item.gameObject == kit);
            Assert.Equal("Camp", WsLoc.T("$ws_m_camp"));
            Assert.NotNull(TentRPC.Rpc);
        }

        [Fact]
        public void Give_PutsOneKitInTheInventory()
        {
            Host.Run("ws_tent give");
            Assert.Equal(1, Host.Count("WS_TentKit"));
        }

        [Fact]
        public void Deploy_ByCommand_RaisesTheCampWithFloorTotemAndFire()
        {
            // Both log lines and the totem come from the single deploy command.
            Host.Run("ws_tent deploy");
            Assert.True(TentRegistry.HasActive(Host.Me.GetPlayerID()));
            Assert.True(Host.Logged("Floor laid"));
            Assert.True(Host.Logged("Starter fire lit"));
            Assert.NotNull(Totem());
        }

        [Fact]
        public void Deploy_ByConsumingTheKit_UsesItUp()
        {
            Host.Run("ws_tent give");
            ItemDrop.ItemData kit = Host.Me.GetInventory().GetAllItems().Single();
            // Using the kit item, not the command, deploys the camp; the frame that follows lets
            // the deploy finish before the registry is checked.
            Host.Me.ConsumeItem(Host.Me.GetInventory(), kit);
            Host.Frame();
            Assert.True(TentRegistry.HasActive(Host.Me.GetPlayerID()));
            Assert.Equal(0, Host.Count("WS_TentKit"));
        }

        [Fact]
        public void Pack_ByCommand_ReturnsTheKitAndTheNextDeployRestoresTheBlueprint()
        {
            Host.Run("ws_tent deploy");
            GiveAll(50);
            Host.Run("ws_tent build workbench");
            Host.Run("ws_tent build storage");
            Object.FindObjectOfType<Container>().GetInventory().AddItem("Stone", 3, 1, 0).m_customData["k=|"] = "a~b;c\\p";
            Host.Run("ws_tent upgrade");
            List<string> hud = Host.Run("ws_tent pack");
            Assert.Contains("Shelter packed. The kit is back in your pack.", hud);
            Assert.False(TentRegistry.HasActive(Host.Me.GetPlayerID()));
            // GiveAll leftovers are still in the inventory, so the kit is picked out by its drop
            // prefab name rather than by Single over all items.
            ItemDrop.ItemData kit = Host.Me.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "WS_TentKit");

            Host.Me.ConsumeItem(Host.Me.GetInventory(), kit);
            Host.Frame();
            TentRecord camp = Host.Camp();
            Assert.Equal(2, camp.TentLevel);
            Assert.Equal(1, camp.WorkbenchLevel);
            ItemDrop.ItemData stone = Object.FindObjectOfType<Container>().GetInventory().GetAllItems().Single();
            Assert.Equal(3, stone.m_stack);
            Assert.Equal("a~b;c\\p", stone.m_customData["k=|"]);
            Assert.True(Host.Logged("Blueprint applied"));
        }

        [Fact]
        public void Pack_ByThePackKey()
        {
            Host.Run("ws_tent deploy");
            // 32 × 50 = 1600 stone is added, and the pack key press is then refused with the
            // unsafe message while the camp stays up.
            Host.Add("Stone", 32 * 50);
            Input.Press(TentConfig.PackKey.Value.MainKey);
            Assert.Contains(Localization.instance.Localize("$msg_ws_pack_unsafe"), Host.Frame());
            Assert.True(TentRegistry.HasActive(Host.Me.GetPlayerID()));

            // Once the inventory is emptied, the same key press packs the camp, and exactly one
            // kit is returned.
            Host.Me.GetInventory().GetAllItems().Clear();
            Input.Press(TentConfig.PackKey.Value.MainKey);
            Host.Frame();
            Assert.False(TentRegistry.HasActive(Host.Me.GetPlayerID()));
            Assert.Equal(1, Host.Count("WS_TentKit"));
        }

        [Fact]
        public void Claim_TakesOverAnotherPlayersCampNearby()
        {
            // A non-local player with id 2002 places a camp at the origin, where the local player
            // 1001 also stands, so the claim finds it nearby; the log shows the owner change
            // 2002->1001.
            Player guest = Game.SpawnPlayer(2002L, Vector3.zero, local: false);
            Assert.True(TentPlacer.Place(guest));
            Host.Run("ws_tent claim");
            Assert.True(Host.Logged("owner 2002->1001"));
            Assert.True(TentRegistry.HasActive(Host.Me.GetPlayerID()));
        }

        [Fact]
        public void Clear_RemovesEveryPieceOfThePlayer()
        {
            Host.Run("ws_tent deploy");
            Host.Run("ws_tent clear");
            Assert.True(Host.Logged("ClearAll: destroyed"));
            // After clear, the registry counts no live pieces for the player.
            Assert.Equal(0, TentRegistry.LivePieceCount(Host.Me.GetPlayerID()));
        }

        /// <summary>
        /// A null in the data skips that step: cook has no upgrade, and workbench and forge are not
        /// unbuilt here.
        /// </summary>
        [Theory]
        [InlineData("workbench", "wbup", null)]
        [InlineData("forge", "forgeup", null)]
        [InlineData("storage", "storup", "stor")]
        [InlineData("bed", "bedup", "bed")]
        [InlineData("cook", null, "cook")]
        [InlineData("cauldron", "caldup", "cauldron")]
        public void BuildUpgradeAndUnbuild_EachStation(string build, string upgrade, string unbuild)
        {
            Host.Run("ws_tent deploy");
            GiveAll(100);
            // The piece count before the build is the baseline; after the unbuild it must return
            // to exactly this number, even when an upgrade came in between.
            int pieces = TentRegistry.LivePieceCount(Host.Me.GetPlayerID());
            Assert.Contains("Built for the shelter.", Host.Run("ws_tent build " + build));
            Assert.True(TentRegistry.LivePieceCount(Host.Me.GetPlayerID()) > pieces);
            if (upgrade != null) Assert.Contains("Built for the shelter.", Host.Run("ws_tent build " + upgrade));
            if (unbuild == null) return;
            Host.Run("ws_tent unbuild " + unbuild);
            Assert.True(Host.Logged("removed from tent"));
            Assert.Equal(pieces, TentRegistry.LivePieceCount(Host.Me.GetPlayerID()));
        }

        [Fact]
        public void BuildAndUnbuild_BlackforgeAndDecor()
        {
            Host.Run("ws_tent deploy");
            GiveAll(100);
            // The blackforge needs materials that GiveAll does not supply, so 10 of each are
            // added.
            foreach (string item in new[] { "BlackMarble", "YggdrasilWood", "BlackCore" }) Host.Add(item, 10);
            Host.Run("ws_tent build blackforge");
            Assert.Equal(1, Host.Camp().BlackforgeLevel);
            // The tent is upgraded before the decor table is built; RuleTests shows decor can be
            // refused at tent level 1.
            Host.Run("ws_tent upgrade");
            Host.Run("ws_tent build decor table");
            Assert.Contains("table", Host.Camp().DecorKinds);
            Host.Run("ws_tent unbuild decor table");
            Assert.DoesNotContain("table", Host.Camp().DecorKinds);
        }

        [Fact]
        public void Upgrade_RaisesTheLevelUpToItsCap()
        {
            Host.Run("ws_tent deploy");
            // 60 wood pays for two upgrades, 1→2→3, and 20 is left. The third call is refused at
            // the cap and takes nothing, so the 20 stays.
            Host.Add("Wood", 60);
            Host.Run("ws_tent upgrade");
            Host.Run("ws_tent upgrade");
            Assert.Equal(3, Host.Camp().TentLevel);
            Assert.Contains("Shelter is already at max level.", Host.Run("ws_tent upgrade"));
            Assert.Equal(3, Host.Camp().TentLevel);
            Assert.Equal(20, Host.Count("Wood"));
        }

        [Fact]
        public void Menu_OpensFromTheTotemInstallsAModuleAndHoldsBackTheCraftingPanel()
        {
            Host.Run("ws_tent deploy");
            GiveAll(20);
            Totem().Interact(Host.Me, false, false);
            Host.Frame();
            Assert.True(TentMenu.IsOpen);
            Text[] texts = GameObject.Find("WS_TentMenu").GetComponentsInChildren<Text>();
            Assert.Contains(texts, t => t.text == "Camp: level 1/3");
            // The crafting panel's update counter is recorded while the menu is open; one more
            // frame must leave it unchanged.
            int panel = InventoryGui.instance.m_craftingPanelUpdates;
            Host.Frame();
            Assert.Equal(panel, InventoryGui.instance.m_craftingPanelUpdates);

            // The button's listener is invoked directly, with no click simulated. Afterwards the
            // menu's buttons no longer include build_workbench, because the station is built.
            MenuButton("build_workbench").onClick.Invoke();
            Assert.Equal(1, Host.Camp().WorkbenchLevel);
            Assert.DoesNotContain(GameObject.Find("WS_TentMenu").GetComponentsInChildren<Button>(), b => b.name == "build_workbench");

            // A second interaction with the totem closes the menu, and on the next frame the
            // crafting panel updates again.
            Totem().Interact(Host.Me, false, false);
            Assert.False(TentMenu.IsOpen);
            Host.Frame();
            Assert.True(InventoryGui.instance.m_craftingPanelUpdates > panel);
        }

        [Fact]
        public void Access_AnotherPlayerIsRefusedTheChestUntilTheOwnerOpensIt()
        {
            Host.Run("ws_tent deploy");
            GiveAll(20);
            Host.Run("ws_tent build storage");
            // The camp's chest is found by the ws_tent string on its ZDO matching the camp's
            // TentId.
            Container chest = Object.FindObjectsOfType<Container>()
                .Single(c => c.GetComponent<ZNetView>().GetZDO().GetString("ws_tent", "") == Host.Camp().TentId);
            Player guest = Game.SpawnPlayer(2002L, Vector3.zero, local: false);
            Assert.False(chest.Interact(guest, false, false));
            Assert.True(Host.Logged("storage of tent"));

            Totem().Interact(Host.Me, false, false);
            // The owner switches the open menu to the access tab and invokes the storage access
            // button; after that the guest's interaction with the chest succeeds.
            MenuButton("tab:access").onClick.Invoke();
            MenuButton("acc_set:storage=1").onClick.Invoke();
            Assert.True(chest.Interact(guest, false, false));
        }

        [Fact]
        public void DestroyedPieces_AreReportedAndFollowedByTheRegistry()
        {
            Host.Run("ws_tent deploy");
            // The tripwire flag is turned on, and the vanish suppression time is moved into the
            // past so vanish reports are logged at once; the finally block turns the tripwire off
            // again.
            TentConfig.DebugTripwire.Value = true;
            TentRegistry.SuppressVanishUntil = DateTime.MinValue;
            try
            {
                TentRecord camp = Host.Camp();
                int before = TentRegistry.LivePieceCount(Host.Me.GetPlayerID());
                // Three of the camp's pieces are destroyed through ZNetScene. ToList copies them
                // first, so the loop does not walk the Pieces collection while it changes.
                foreach (GameObject piece in camp.Pieces.Take(3).ToList()) ZNetScene.instance.Destroy(piece);
                Assert.True(Host.Logged("TRIPWIRE Destroy"));
                TentRegistry.Rebuild();
                // After Rebuild the live count is exactly three lower.
                Assert.Equal(before - 3, TentRegistry.LivePieceCount(Host.Me.GetPlayerID()));
                Assert.True(Host.Logged("VANISH: owner 1001"));
            }
            finally { TentConfig.DebugTripwire.Value = false; }
        }

        [Fact]
        public void Rpc_ClientRequestIsAppliedByTheServerAndRepeatsAreRefused()
        {
            Host.Run("ws_tent deploy");
            Host.Add("Stone", 32 * 50);
            // The host switches to client mode: it is no longer the server, the RPC instance is
            // built with 2 and 1, and the player's ZDO owner is set to 2. From here, commands go
            // out as requests.
            ZNet.instance.m_isServer = false;
            ZRoutedRpc.instance = new ZRoutedRpc(2L, 1L);
            Host.Me.GetComponent<ZNetView>().GetZDO().SetOwner(2L);
            // With 1600 stone in the inventory, the client's pack request is refused as unsafe and
            // the camp stays.
            Assert.Contains(Localization.instance.Localize("$msg_ws_pack_unsafe"), Host.Run("ws_tent pack"));
            Assert.True(TentRegistry.HasActive(Host.Me.GetPlayerID()));
            Host.Me.GetInventory().GetAllItems().Clear();
            Host.Add("Wood", 10);

            Host.Run("ws_tent build cook");
            Assert.Equal(1, Host.Camp().CookCount);
            Assert.True(Host.Logged("RPC applied: build_cook"));
            Assert.True(Host.Logged("RPC ok: build_cook"));
            // The spit is paid for from the 10 wood, leaving 8, so one spit costs 2 wood.
            Assert.Equal(8, Host.Count("Wood"));

            // The same request repeated at once is refused with the cooldown message, and the spit
            // count stays at 1.
            Assert.Contains(Localization.instance.Localize("$msg_ws_tent_cooldown"), Host.Run("ws_tent build cook"));
            Assert.Equal(1, Host.Camp().CookCount);

            string sent = Host.Log.First(l => l.Contains("RPC sent: build_cook"));
            // The request key is cut from the logged "RPC sent" line, from after "key=" to the
            // end, with the trailing full stop removed.
            string key = sent.Substring(sent.IndexOf("key=") + 4).TrimEnd('.');
            var pkg = new ZPackage();
            // The package replays the first request exactly: key, action, tent id, player id and
            // an empty last field. Sent to 1, it is logged as a duplicate and not applied again.
            pkg.Write(key); pkg.Write("build_cook"); pkg.Write(Host.Camp().TentId); pkg.Write(Host.Me.GetPlayerID()); pkg.Write("");
            TentRPC.Rpc.SendPackage(1L, pkg);
            Assert.True(Host.Logged("RPC dup build_cook"));
            Assert.Equal(1, Host.Camp().CookCount);
        }

        [Theory]
        [InlineData("English", "Camp")]
        [InlineData("Ukrainian", "Табір")]
        [InlineData("German", "Lager")]
        public void Languages_GiveTheMenuTextsInEach(string language, string camp)
        {
            // The language is set before each lookup; Host.Reset restores English for the next
            // test.
            Localization.instance.SetLanguage(language);
            Assert.Equal(camp, WsLoc.T("$ws_m_camp"));
        }

        [Theory]
        [InlineData("ws_info", "WanderersShelter v")]
        [InlineData("ws_layout", "ws_layout found")]
        [InlineData("ws_skin", "Rugs:")]
        [InlineData("ws_prefabs", "Prefabs matching")]
        [InlineData("ws_probe", "probe: root pos")]
        [InlineData("ws_fire", "ws_fire: fire at")]
        [InlineData("ws_uistyle", "uitext:")]
        public void Diagnostics_PrintTheirResults(string command, string printed)
        {
            // A camp is deployed first so each diagnostic has something to report. The assertion
            // message dumps the whole log, so a failure shows what was printed instead.
            Host.Run("ws_tent deploy");
            Host.Run(command);
            Assert.True(Host.Logged(printed), string.Join("\n", Host.Log));
        }
    }
}
