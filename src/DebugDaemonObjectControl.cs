/*
 * Holds per-object debug settings and builds a slash-separated hierarchy path for a GameObject.
 */
using UnityEngine;

class DebugDaemonObjectControl : MonoBehaviour
{
    public string group = string.Empty;
    public string debugDaemonId = string.Empty;

    public float updateIntervalSec = 5;

    public static string GetGameObjectPath(GameObject obj)
    {
        // Walks up through parents, prefixing each name; for example, "Gun" under "Player" under
        // root "World" gives "/World/Player/Gun".
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }
}
