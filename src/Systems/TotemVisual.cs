/*
 * Turns a totem object into a passive visual. It removes ward components and every other Hoverable
 * or Interactable except TentTotem, logs the component names it saw, and sets the scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WanderersShelter.Systems
{
    // Strips ward logic from the totem visual and scales it up.
    internal static class TotemVisual
    {
        public const float TotemScale = 1.25f;

        internal static void Apply(GameObject go)
        {
            if (go == null) return;
            List<string> names = new List<string>();
            List<Component> strip = new List<Component>();
            foreach (Component comp in go.GetComponents<Component>())
            {
                if (comp == null || comp is Transform || comp is TentTotem || comp is Piece) continue;
                string name = comp.GetType().Name;
                names.Add(name);
                bool ward = name.IndexOf("GuardStone", StringComparison.OrdinalIgnoreCase) >= 0 || name == "Ward";
                bool interactive = comp is Hoverable || comp is Interactable;
                // Removal happens after the loop, from this list, which also supplies the count
                // logged below.
                if (ward || interactive) strip.Add(comp);
            }
            Jotunn.Logger.LogInfo("[WS] Totem components: " + string.Join(", ", names.ToArray()));
            foreach (Component comp in strip)
                UnityEngine.Object.Destroy(comp);
            if (strip.Count > 0)
                Jotunn.Logger.LogInfo("[WS] Totem ward logic stripped (" + strip.Count + ").");
            // This replaces the existing local scale rather than multiplying it.
            go.transform.localScale = Vector3.one * TotemScale;
        }
    }
}
