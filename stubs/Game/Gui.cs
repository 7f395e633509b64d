// Stand-in for the game's HUD, console, chat, inventory screen and localization (MessageHud,
// Terminal, Console, Chat, InventoryGui, Localization). Nothing is drawn: the HUD keeps the
// messages shown until the host takes them, the console runs registered commands by name, and
// Localization replaces $keys with the translations the plug-ins added for the chosen language,
// falling back to English.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance { get; private set; }
    private readonly List<string> _shown = new List<string>();

    private void Awake() { instance = this; }

    public void ShowMessage(MessageType type, string text) =>
        _shown.Add(Localization.instance != null ? Localization.instance.Localize(text) : text);

    /// <summary>Host side: the messages shown since the last call.</summary>
    public List<string> TakeMessages() { var m = new List<string>(_shown); _shown.Clear(); return m; }
}

public class Terminal : MonoBehaviour
{
    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
    }

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleCommand
    {
        public string Command, Description;
        public bool IsCheat;
        private readonly ConsoleEvent _action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command; Description = description; _action = action; IsCheat = isCheat;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args) => _action(args);
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    /// <summary>Runs a typed line: the first word names the command, the rest are its arguments.</summary>
    public bool TryRunCommand(string text)
    {
        string[] args = text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0 || !commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand cmd))
        {
            Debug.Log("Unknown command: " + text);
            return false;
        }
        cmd.RunAction(new ConsoleEventArgs { Args = args, FullLine = text });
        return true;
    }
}

public class Console : Terminal
{
    public static Console instance { get; private set; }
    public bool m_visible;
    private void Awake() { instance = this; }
    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class Chat : Terminal
{
    public static Chat instance { get; private set; }
    public bool m_hasFocus;
    private void Awake() { instance = this; }
    public bool HasFocus() => m_hasFocus;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance { get; private set; }
    public Container m_currentContainer;
    /// <summary>How often the crafting panel has been redrawn.</summary>
    public int m_craftingPanelUpdates;

    private void Awake() { instance = this; }
    private void Update() => UpdateCraftingPanel(false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCraftingPanel(bool focusView = false)
    {
        m_craftingPanelUpdates++;
        Text title = GetComponentInChildren<Text>();
        if (title != null) title.text = "$inventory_crafting";
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    private string _language = "English";
    private static readonly Regex Key = new Regex(@"\$[A-Za-z0-9_]+");

    public string GetSelectedLanguage() => _language;
    public void SetLanguage(string language) => _language = language;

    public string Localize(string text)
    {
        if (text == null) return null;
        return Key.Replace(text, m =>
            Jotunn.Managers.LocalizationManager.TryTranslate(_language, m.Value, out string t)
            || Jotunn.Managers.LocalizationManager.TryTranslate("English", m.Value, out t) ? t : m.Value);
    }
}
