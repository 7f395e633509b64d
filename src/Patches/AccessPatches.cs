/*
 * Restricts chests, beds and crafting stations to players a tent allows, by patching vanilla
 * methods through reflection at runtime. Apply puts prefixes on Container.Interact and
 * Bed.Interact that skip the original on denial, and a postfix on Player.GetCurrentCraftingStation
 * that hides a denied station. Each patch step logs and returns on its own failure, so a missing
 * method leaves only that object type unrestricted while the other patches still go in. Every
 * check defers to TentAccess.Allows with the player and the object's GameObject.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using WanderersShelter.Systems;

namespace WanderersShelter.Patches
{
    // Tent access: containers, beds and station crafting are private to
    // players the tent allows.
    internal static class AccessPatches
    {
        public static void Apply(Harmony harmony)
        {
            if (harmony == null) return;
            // The prefix names must match the private static methods below, since they are looked
            // up by string.
            TryPatchInteract(harmony, typeof(Container), "ContainerInteractPrefix");
            TryPatchInteract(harmony, typeof(Bed), "BedInteractPrefix");
            TryPatchStation(harmony);
        }

        private static void TryPatchInteract(Harmony harmony, Type type, string prefixName)
        {
            try
            {
                // When several Interact overloads exist, the one with the most parameters is
                // picked; with a single overload it is simply that one.
                MethodInfo target = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(m => m.Name == "Interact")
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (target == null)
                {
                    Jotunn.Logger.LogWarning("[WS] Access: " + type.Name + ".Interact not found, skipped.");
                    return;
                }
                MethodInfo prefix = typeof(AccessPatches).GetMethod(prefixName,
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, prefix: new HarmonyMethod(prefix));
                // Logging the parameter type names records which overload was chosen.
                ParameterInfo[] parms = target.GetParameters();
                Jotunn.Logger.LogInfo("[WS] Access: " + type.Name + ".Interact(" +
                    string.Join(", ", parms.Select(p => p.ParameterType.Name).ToArray()) + ") patched.");
            }
            catch (Exception ex)
            {
                // On failure Interact stays unpatched, so that object type stays open to every
                // player.
                Jotunn.Logger.LogWarning("[WS] Access: " + type.Name + ".Interact patch failed (open): " + ex.Message);
            }
        }

        private static void TryPatchStation(Harmony harmony)
        {
            try
            {
                // Only the parameterless overload is patched.
                MethodInfo target = typeof(Player).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(m => m.Name == "GetCurrentCraftingStation" && m.GetParameters().Length == 0)
                    .FirstOrDefault();
                if (target == null)
                {
                    Jotunn.Logger.LogWarning("[WS] Access: station lookup not found, stations stay public.");
                    return;
                }
                MethodInfo postfix = typeof(AccessPatches).GetMethod("StationPostfix",
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, postfix: new HarmonyMethod(postfix));
                Jotunn.Logger.LogInfo("[WS] Access: Player.GetCurrentCraftingStation patched.");
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] Access: station patch failed (open): " + ex.Message);
            }
        }

        // Returns false (vanilla method skipped) for deniers: no chest open, no sleep.
        private static bool ContainerInteractPrefix(Container __instance, Humanoid character)
        {
            try
            {
                // Harmony fills character by matching the original's parameter name, so this name
                // has to match the vanilla Interact signature; a humanoid that is not a Player
                // passes through.
                Player p = character as Player;
                if (p != null && __instance != null && !TentAccess.Allows(p, __instance.gameObject))
                {
                    ModuleSystem.Say(p, MessageHud.MessageType.Center, "$msg_ws_acc_denied");
                    return false;
                }
            }
            catch { }
            // Any exception in the check also ends here, letting the vanilla Interact run.
            return true;
        }

        private static bool BedInteractPrefix(Bed __instance, Humanoid human)
        {
            try
            {
                Player p = human as Player;
                if (p != null && __instance != null && !TentAccess.Allows(p, __instance.gameObject))
                {
                    ModuleSystem.Say(p, MessageHud.MessageType.Center, "$msg_ws_acc_denied");
                    return false;
                }
            }
            catch { }
            return true;
        }

        // No station in range for players without access.
        private static void StationPostfix(Player __instance, ref CraftingStation __result)
        {
            try
            {
                // A null result passes through unchanged; a denied station becomes null, so the
                // player crafts as if no station were in range.
                if (__instance != null && __result != null && !TentAccess.Allows(__instance, __result.gameObject))
                    __result = null;
            }
            catch { }
        }
    }
}
