using System;
using System.Windows.Forms;

namespace Mango.Widgets {
/// <summary>
/// Keys for performing mouse actions (2004-09-25).
/// </summary>
public static class MouseKeys {
    /// <summary>
    /// The simulated modifier keys.
    /// </summary>
    private static Keys? m_SimulatedModifierKeys;

    /// <summary>
    /// Gets the simulated modifier keys.
    /// </summary>
    internal static Keys? GetOverride() {
        // Null means no simulation is active and the real keyboard state is used.
        return m_SimulatedModifierKeys;
    }
    /// <summary>
    /// Sets the simulated modifier keys.
    /// </summary>
    internal static void SetOverride(Keys? value) {
        m_SimulatedModifierKeys = value;
    }

    /// <summary>
    /// Determines whether the simulated modifiers are active.
    /// </summary>
    /// <param name="modifiers">
    /// The modifiers to compare.
    /// </param>
    /// <returns>
    /// <c>true</c> if the simulated modifiers contain the
    /// specified modifiers; otherwise, <c>false</c>.
    /// </returns>
    public static bool Include(Keys modifiers) {
        // This state is static, so one simulation affects every caller in the process.
        if (GetOverride() == null) {
            // Control.ModifierKeys reads the modifiers actually held right now.
            return Include(modifiers, Control.ModifierKeys);
        }
        return Include(modifiers, GetOverride().Value);
    }
    /// <summary>
    /// Determines whether a set of keys is included in another set of keys.
    /// </summary>
    /// <param name="modifiers">
    /// The keys to find.
    /// </param>
    /// <param name="control">
    /// The keys to search.
    /// </param>
    /// <returns>
    /// <c>true</c> if the keys are included; otherwise <c>false</c>.
    /// </returns>
    private static bool Include(Keys modifiers, Keys control) {
        // Subset test: with Ctrl|Shift held, Include(Ctrl) is true, and Include(Keys.None) is
        // always true.
        return ((control & modifiers) == modifiers);
    }
    /// <summary>
    /// Determines whether the simulated modifiers match.
    /// </summary>
    /// <param name="modifiers">
    /// The modifiers to compare.
    /// </param>
    /// <returns>
    /// <c>true</c> if the simulated modifiers match the specified
    /// modifiers; otherwise, <c>false</c>.
    /// </returns>
    public static bool Match(Keys modifiers) {
        if (GetOverride() == null) {
            return Match(modifiers, Control.ModifierKeys);
        }
        return Match(modifiers, GetOverride().Value);
    }
    /// <summary>
    /// Determines whether two sets of keys match.
    /// </summary>
    /// <param name="modifiers">
    /// The keys to find.
    /// </param>
    /// <param name="control">
    /// The keys to search.
    /// </param>
    /// <returns>
    /// <c>true</c> if the keys match; otherwise <c>false</c>.
    /// </returns>
    private static bool Match(Keys modifiers, Keys control) {
        // Exact test: with Ctrl|Shift held, Match(Ctrl) is false and only Match(Ctrl|Shift) is
        // true.
        return (control == modifiers);
    }
}

/// <summary>
/// Simulates keyboard modifiers for the mouse (2004-09-25).
/// </summary>
public class MouseKeysSimulator: IDisposable {
    /// <summary>
    /// The old modifier keys.
    /// </summary>
    private Keys? m_OldModifierKeys;

    /// <summary>
    /// Initializes a new instance of the <see cref="MouseKeysSimulator"/> class.
    /// </summary>
    /// <param name="newValue">
    /// The new keys to simulate.
    /// </param>
    public MouseKeysSimulator(Keys newValue) {
        // Saving the previous override, which may be null, lets nested simulators in using blocks
        // unwind in reverse order.
        m_OldModifierKeys = MouseKeys.GetOverride();
        MouseKeys.SetOverride(newValue);
    }
    /// <summary>
    /// Restores the previously simulated modifier keys.
    /// </summary>
    public void Dispose() {
        // Restores the saved state, so calling Dispose twice sets the same value again.
        MouseKeys.SetOverride(m_OldModifierKeys);
    }
}

}
