/*
 * Copies Unity log messages into a UI Text as a rolling buffer with a timestamp on each line. The
 * log callback is hooked either once in Awake, unhooked at destroy, or in OnEnable, where it is
 * unhooked again in OnDisable. Each message passes the ignore, focus and highlight filters before
 * it is stored, and Update joins the stored lines into the label every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugLogOnScreen : MonoBehaviour {
  public Text Target;
  public int MaxLineCount = 30;
  List<string> m_logText;
  float m_time;

  public string[] IgnoreFilter;
  public string[] FocusFilter;
  public string[] HiliteFilter;

  public bool AttachOnAwake;

  void Awake() {
    if (AttachOnAwake) {
      Attach();
    }
  }

  void OnEnable() {
    if (!AttachOnAwake) {
      Attach();
    }
  }

  void OnDisable() {
    if (!AttachOnAwake) {
      Detach();
    }
  }

  void Attach() {
    if (Target == null) {
      enabled = false;
      return;
    }
    m_logText = new List<string>();
    // The header counts toward MaxLineCount and is trimmed away first once the buffer fills.
    m_logText.Add("[DebugLogOnScreen]\n\r");
    Application.logMessageReceivedThreaded += HandleLog;
  }

  void Detach() {
    Application.logMessageReceivedThreaded -= HandleLog;
  }

  void OnDestroy() {
    Detach();
  }

  void HandleLog(string logString, string stackTrace, LogType type) {
    foreach (var ignore in IgnoreFilter) {
      if (logString.Contains(ignore)) {
        return;
      }
    }

    // Every focus word must appear in a message, otherwise the message is dropped.
    foreach (var focus in FocusFilter) {
      if (!logString.Contains(focus)) {
        logString = "IGNORED (" + logString + ")";
        return;
      }
    }

    foreach (var hilite in HiliteFilter) {
      if (logString.Contains(hilite)) {
        logString = "<color=yellow>" + logString;
      }
    }

    // Entries are trimmed to MaxLineCount minus one before the add, so the buffer never holds more
    // than MaxLineCount entries. With 30, the oldest of 30 is removed before the 31st is added.
    // Messages may come from other threads: the buffer is locked, and the time is the one Update last read.
    lock (m_logText) {
      while (m_logText.Count >= MaxLineCount) {
        m_logText.RemoveAt(0);
      }
      m_logText.Add("[" + m_time.ToString("00.00") + "] " + logString + "\n\r");
    }
  }

  void Update() {
    m_time = Time.time;
    string entireLog = string.Empty;
    lock (m_logText) {
      foreach (var line in m_logText) {
        entireLog += line;
      }
    }
    Target.text = entireLog;
  }
}
