/*
 * Keeps the last numLines log messages in a ring buffer and shows them oldest first in the Text on
 * this object; with UnityLog set it receives Unity's log messages from enable to disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogWindow : MonoBehaviour {
    public int numLines;
    int lastLineAdded;
    public string[] lines;
    public string output = string.Empty;
    public string stack = string.Empty;
    public bool UnityLog = true;
    
    void OnEnable(){
        lines = new string[numLines];
        // Starting at numLines-1 puts the first message in slot 0.
        lastLineAdded = numLines - 1;
        if (UnityLog) Application.RegisterLogCallback(HandleLog);            
    }

    void OnDisable(){
        if (UnityLog) Application.RegisterLogCallback(null);
    }

    void HandleLog(string logString, string stackTrace, LogType type) {
        Customlog(logString);
    }

    public void Customlog (string logString) {
        lastLineAdded = (lastLineAdded + 1) % numLines;
        lines[lastLineAdded] = logString;
        string outputString = string.Empty;
        // Reading from the slot after the newest goes oldest to newest: with three slots and a
        // fourth message in slot 0, slots 1, 2, 0 are read. Empty slots are skipped until the
        // buffer fills.
        for (int i = 0; i < numLines; i++) {
            string displayLine = lines[(lastLineAdded + 1 + i) % numLines];
            if (displayLine != null) outputString = outputString + displayLine + "\n";
        }

        GetComponent<Text>().text = outputString;
    }
}
