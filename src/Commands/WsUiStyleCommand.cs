/*
 * Writes a sample of the inventory GUI's visuals to the log: up to 40 Image components with sprite
 * name and RGBA color, and up to 40 components whose type name contains "Text", with font and at
 * most 40 characters of text. It also logs the first non-null Button. Each entry is labeled with a
 * hierarchy path from PathOf, and any exception ends the dump with a warning.
 */
using System;
using System.Linq;
using System.Reflection;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace WanderersShelter.Commands
{
    // Dev: inspect vanilla UI visuals to replicate panel style.
    internal class WsUiStyleCommand : ConsoleCommand
    {
        public override string Name => "ws_uistyle";
        public override string Help => "Dump vanilla UI visuals for panel styling.";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            try
            {
                var gui = InventoryGui.instance;
                if (gui == null) { Jotunn.Logger.LogWarning("[WS] uistyle: no InventoryGui instance."); return; }
                int n = 0;
                foreach (var img in gui.GetComponentsInChildren<Image>(true))
                {
                    // The counter caps output at 40 images; a null entry also ends the loop
                    // instead of being skipped.
                    if (img == null || n >= 40) break;
                    var s = img.sprite != null ? img.sprite.name : "(no sprite)";
                    var c = img.color;
                    Jotunn.Logger.LogInfo($"[WS] uiimg: {PathOf(img.transform)} sprite={s} color=({c.r:F2},{c.g:F2},{c.b:F2},{c.a:F2})");
                    n++;
                }
                n = 0;
                // Matches text components by type name and reads text and font through reflection,
                // so any component whose full type name contains "Text" is covered. n counts only
                // the matched components.
                foreach (var comp in gui.GetComponentsInChildren<Component>(true))
                {
                    if (comp == null || n >= 40) break;
                    string t = comp.GetType().FullName;
                    if (t.Contains("Text"))
                    {
                        var prop = comp.GetType().GetProperty("text");
                        var fprop = comp.GetType().GetProperty("font");
                        string txt = "";
                        string font = "?";
                        // A failure while reading the properties is swallowed so one component
                        // cannot end the dump. Values read before the failure are kept, and
                        // otherwise txt and font stay "" and "?". A font that is a Unity object is
                        // logged by its name.
                        try
                        {
                            var val = prop != null ? prop.GetValue(comp, null) : null;
                            txt = val != null ? val.ToString() : "";
                            if (txt.Length > 40) txt = txt.Substring(0, 40);
                            var fval = fprop != null ? fprop.GetValue(comp, null) : null;
                            if (fval != null) font = fval as UnityEngine.Object != null ? (fval as UnityEngine.Object).name : fval.ToString();
                        }
                        catch { }
                        Jotunn.Logger.LogInfo($"[WS] uitext: {PathOf(comp.transform)} type={t} font={font} text='{txt}'");
                        n++;
                    }
                }
                // Logs only the first non-null button, then breaks.
                foreach (var b in gui.GetComponentsInChildren<Button>(true))
                {
                    if (b == null) continue;
                    Jotunn.Logger.LogInfo($"[WS] uibtn: {PathOf(b.transform)} interactable={b.interactable}");
                    break;
                }
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning("[WS] uistyle failed: " + e.Message);
            }
        }

        /// <summary>
        /// Builds a slash-separated path from the transform's name upward through at most six
        /// ancestors. For a transform nested eight levels deep, only its nearest six parents
        /// appear, as in "A/B/C/D/E/F/name".
        /// </summary>
        private static string PathOf(Transform t)
        {
            string p = t.name;
            Transform cur = t.parent;
            int depth = 0;
            while (cur != null && depth < 6) { p = cur.name + "/" + p; cur = cur.parent; depth++; }
            return p;
        }
    }
}
