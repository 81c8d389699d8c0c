/*
 * Accumulates every message in a StringBuilder and rewrites the whole text each time; Clear
 * empties both the buffer and the label.
 */
using System.Text;
using TMPro;
using UnityEngine;

public class LogConsole : MonoBehaviour
{
    [SerializeField]
    private TMP_Text consoleText;
    private StringBuilder m_Log = new();

    public void UpdateConsoleLog(string message)
    {
        m_Log.AppendLine(message);
        consoleText.text = m_Log.ToString();
    }

    public void Clear()
    {
        m_Log.Clear();
        consoleText.SetText(string.Empty);
    }
}
