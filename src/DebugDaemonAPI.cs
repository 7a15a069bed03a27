/*
 * Exposes static helpers that register debug UI elements (text lines, buttons and toggles) with
 * the DebugDaemonPlugin singleton under a group and id. Every helper first checks pluginPermitted
 * and does nothing, or returns the default, when the plugin instance is missing or USB debugging
 * is off. The Q-prefixed helpers use the fixed "Quick debug" group. Calls to the
 * [Conditional("DEBUGDAEMON")] methods are dropped unless that symbol is defined. QToggle is not
 * conditional because it returns a value.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

class DebugDaemonAPI
{
    /// <summary>
    /// True only when the plugin singleton exists and has UsbDebuggingEnabled set; each helper
    /// below checks this first.
    /// </summary>
    public static bool pluginPermitted { get { return Singleton<DebugDaemonPlugin>.Instance && Singleton<DebugDaemonPlugin>.Instance.UsbDebuggingEnabled; } }

    [Conditional("DEBUGDAEMON")]
    public static void QText(string id, params object[] values)
    {
        if (!pluginPermitted) return;
        Text(QUICK_DEBUG_GROUP, id, values);
    }

    [Conditional("DEBUGDAEMON")]
    public static void QButton(string id, Action<string[]> action, int paramsCount = 0)
    {
        if (!pluginPermitted) return;

        // Builds paramsCount placeholder arguments named "arg 0", "arg 1" and so on, each with an
        // empty default value.
        DebugDaemonButtonArg[] ddbas = Enumerable.Range(0, paramsCount).Select((i) => { return new DebugDaemonButtonArg("arg " + i); }).ToArray();
        Button(QUICK_DEBUG_GROUP, id, action, ddbas);
    }

    /// <summary>
    /// Not marked Conditional because it returns a value; when the plugin is unavailable it returns
    /// defaultValue, so callers still get a usable bool.
    /// </summary>
    public static bool QToggle(string id, bool defaultValue = false)
    {
        return pluginPermitted ? Singleton<DebugDaemonPlugin>.Instance.FastToggle(QUICK_DEBUG_GROUP, id, defaultValue) : defaultValue;
    }

    private const string QUICK_DEBUG_GROUP = "Quick debug";

    [Conditional("DEBUGDAEMON")]
    public static void Button(string group, string id, Action<string[]> action, params string[] values)
    {
        if (!pluginPermitted) return;

        // values holds name/default pairs, for example ("count","5","label","x") becomes two args;
        // an odd trailing value is ignored by the integer division.
        DebugDaemonButtonArg[] ddbas = new DebugDaemonButtonArg[values.Length / 2];
        for (int i = 0; i < values.Length / 2; i++)
        {
            ddbas[i] = new DebugDaemonButtonArg(values[2 * i], values[2 * i + 1]);
        }
        Button(group, id, action, ddbas);
    }

    [Conditional("DEBUGDAEMON")]
    public static void Text(string group, string id, params object[] values)
    {
        if (!pluginPermitted) return;

        Singleton<DebugDaemonPlugin>.Instance.RegisterElement(group, id, new DebugDaemonElementText(values));
    }

    [Conditional("DEBUGDAEMON")]
    public static void Button(string group, string id, Action<string[]> action, DebugDaemonButtonArg[] argDescriptions)
    {
        if (!pluginPermitted) return;

        Singleton<DebugDaemonPlugin>.Instance.RegisterElement(group, id, new DebugDaemonElementButton(action, argDescriptions));
    }


    [Conditional("DEBUGDAEMON")]
    public static void Toggle(string group, string id, Func<bool> valueGetter, Action<bool> valueSetter)
    {
        if (!pluginPermitted) return;

        Singleton<DebugDaemonPlugin>.Instance.RegisterElement(group, id, new DebugDaemonElementToggle(valueGetter, valueSetter));
    }

    [Conditional("DEBUGDAEMON")]
    public static void ToggleUpdateValue(string group, string id)
    {
        if (!pluginPermitted) return;

        // The key is group and id joined by "$", for example "Quick debug$myToggle".
        Singleton<DebugDaemonPlugin>.Instance.UpdateToggle(group + "$" + id);
    }
}
