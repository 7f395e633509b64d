// Does the host's part for the plug-in, through the stand-ins of stubs/: loads the plug-in as the
// loader would, starts a world as a server with one local player, then plays the lines of the
// standard input as the player's input and prints what the player would see after each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Frame prints every Debug message collected here since the last frame and then empties the list,
// so each message is printed once.
var log = new List<string>();
Debug.Logged += log.Add;

Game.StartWorld(server: true);
Player player = Game.SpawnPlayer(1001L, Vector3.zero, local: true);
// Adding the component loads the plug-in once the world and the local player exist; GetType with
// true throws if the type or its assembly is missing, which ends the run before any input is read.
new GameObject("BepInEx_Manager").AddComponent(Type.GetType("WanderersShelter.Plugin, WanderersShelter", true));
Jotunn.Managers.PrefabManager.RaiseVanillaPrefabsAvailable();
Frame();

string line;
while ((line = System.Console.ReadLine()) != null)
{
    // Runs of spaces count as one, and blank lines and lines starting with # are skipped without a
    // frame.
    string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith("#")) continue;
    System.Console.WriteLine("> " + line.Trim());
    // For "click   Build  forge" rest is "Build forge"; it is empty for a one-word line.
    string rest = w.Length > 1 ? string.Join(" ", w.Skip(1)) : "";
    switch (w[0])
    {
        case "key": Input.Press(Enum.Parse<KeyCode>(rest, true)); break;
        case "use":
        case "altuse":
            // The nearest TentTotem by type name wins, and its hover text is printed before
            // Interact, so it shows the state before the action.
            Interactable totem = Object.FindObjectsOfType<MonoBehaviour>().Where(m => m.GetType().Name == "TentTotem")
                .OrderBy(m => Vector3.Distance(m.transform.position, player.transform.position)).Cast<Interactable>().FirstOrDefault();
            if (totem == null) { System.Console.WriteLine("no camp totem here"); break; }
            System.Console.WriteLine(Localization.instance.Localize(((Hoverable)totem).GetHoverText()));
            totem.Interact(player, false, w[0] == "altuse");
            break;
        case "click":
            // A button matches by object name or by label text, ignoring case; with no WS_TentMenu
            // object the ?. makes button null.
            Button button = GameObject.Find("WS_TentMenu")?.GetComponentsInChildren<Button>()
                .FirstOrDefault(b => string.Equals(b.name, rest, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(b.GetComponentInChildren<Text>().text, rest, StringComparison.OrdinalIgnoreCase));
            if (button == null) System.Console.WriteLine("no button '" + rest + "' in an open camp menu");
            else button.onClick.Invoke();
            break;
        case "consume":
            ItemDrop.ItemData item = player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab != null && i.m_dropPrefab.name == rest);
            if (item == null) System.Console.WriteLine("no " + rest + " in the inventory");
            else player.ConsumeItem(player.GetInventory(), item);
            break;
        case "add":
            // The count defaults to 1; an unknown item name gives a null prefab, which the
            // inventory refuses without any message.
            player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(w[1]), w.Length > 2 ? int.Parse(w[2]) : 1);
            break;
        case "inv":
            System.Console.WriteLine(string.Join(", ", player.GetInventory().GetAllItems().Select(i => (i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name) + " x" + i.m_stack)));
            break;
        case "move":
            // Fewer than three numbers makes p[2] throw.
            float[] p = w.Skip(1).Select(float.Parse).ToArray();
            player.transform.position = new Vector3(p[0], p[1], p[2]);
            break;
        case "lang": Localization.instance.SetLanguage(rest); break;
        default: global::Console.instance.TryRunCommand(line); break;
    }
    // Every line that was not skipped, known command or not, is followed by exactly one frame.
    Frame();
}

void Frame()
{
    Engine.RunFrame();
    foreach (string m in MessageHud.instance.TakeMessages()) System.Console.WriteLine("HUD: " + m);
    foreach (string l in log) System.Console.WriteLine("LOG: " + l);
    log.Clear();
    GameObject menu = GameObject.Find("WS_TentMenu");
    if (menu == null) return;
    System.Console.WriteLine("MENU:");
    // Buttons print as [label] (click name), which gives the name a click line can use; other
    // children print as plain text lines.
    foreach (Transform child in menu.transform)
        System.Console.WriteLine(child.GetComponent<Button>() != null
            ? "  [" + child.GetComponentInChildren<Text>().text + "] (click " + child.name + ")"
            : "  " + child.GetComponent<Text>().text);
}
