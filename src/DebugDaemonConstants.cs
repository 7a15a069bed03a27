/*
 * Holds shared network ports, the communication buffer size and the string prefixes that tag each
 * kind of daemon message, plus a small record for a debug command.
 */
using System;
using System.Linq;
using System.Reflection;

public class DebugDaemonConstants
{
    public static int hostPort = 8889;
    public static int clientPort = 8887;
    public static int deviceHostPort = 8891;
    public static int COMMUNICATION_BUFFER_SIZE = 10000;

    public static string string_sendElements = "SENDELEMENTS:";
    public static string string_invokeAction = "INVOKEACTION:";
    public static string string_invokeActionSuccess = "INVOKEACTIONSUCCESS:";
    public static string string_invokeActionFailure = "INVOKEACTIONFAILURE:";
    public static string string_testResult = "TESTRESULT:";
    public static string string_testStatus = "TESTSTATUS:";

    /// <summary>
    /// A debug command that can be executed from debug daemon UI
    /// </summary>
    public class DebugCommand
    {
        /// <summary>
        /// Display name, reflected method and delegate for one command; the shown code does not
        /// fill these fields.
        /// </summary>
        public string name;
        public MethodInfo mi;
        public Action action;
    }
}
