/*
 * Captures Unity log messages through Application.logMessageReceived and shows them in a draggable
 * IMGUI window opened by the toggle key or an on-screen button. HandleLog turns each message into
 * an entry with a category taken from bracketed text, registers that category as a filter, drops
 * consecutive repeats and trims old info and warning entries. ConsoleWindow redraws the list each
 * GUI pass, hiding entries by type buttons, category buttons and the collapse toggle, and shows
 * the stack trace of the last entry whose STACK button was pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Console : MonoBehaviour
{
    public KeyCode toggleKey = KeyCode.BackQuote;
    readonly static public Version version = new Version(1, 0);

    /// <summary>
    /// The category is the first bracketed text in the message without its brackets, used when the
    /// match is shorter than 30 characters, else "default". Example: "[Net] timeout" gives Net.
    /// </summary>
    struct ConsoleMessage
    {
        public ConsoleMessage(string message, string stackTrace, LogType type)
        {
            this.message = message;
            this.stackTrace = stackTrace;
            this.type = type;

            var match = System.Text.RegularExpressions.Regex.Match(message, pattern);
            if (match.Length > 0 && match.Length < 30)
            {
                category = match.Value;
                category = category.Replace("]", string.Empty);
                category = category.Replace("[", string.Empty);
            }
            else
                category = "default";
        }

        public readonly string message;
        public readonly string stackTrace;
        public readonly LogType type;
        public readonly string category;
    }

    List<ConsoleMessage> entries = new List<ConsoleMessage>();
    Vector2 scrollPos;
    /// <summary>
    /// HandleLog adds each new category as shown before adding its entry, so the lookup in
    /// ConsoleWindow finds its key.
    /// </summary>
    Dictionary<string, bool> categoriesFilter = new Dictionary<string, bool>();
    bool warningEnabled = true;
    bool errorEnabled = true;
    Vector2 stackScrollPos;
    bool show = false;
    bool collapse = false;

    bool bgSolid = false;

    string stackTrace = "Press STACK button to show item stack trace.";
    /// <summary>
    /// Sized from the screen at creation time, less a 20-pixel margin on each side.
    /// </summary>
    Rect windowRect = new Rect(margin, margin, Screen.width - (margin * 2), Screen.height - (margin * 2));
    const string pattern = @"\[.+?\]";


    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey))
            show = !show;
    }

    void ToggleConsole()
    {
        show = !show;
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 350, 50, 50), "CONSOLE"))
            show = !show;

        if (!show)
            return;

        if (bgSolid)
            GUI.backgroundColor = Color.black;
        else
            GUI.backgroundColor = Color.gray;

        windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, "Console");
    }

    void SetEnabledColor(bool enabled)
    {
        GUI.contentColor = enabled ? Color.white : Color.gray;
    }

    void ConsoleWindow(int windowID)
    {
        GUILayout.BeginHorizontal(GUILayout.MaxWidth(800));

        // Each filter button is drawn white while its type is shown and gray while hidden.
        SetEnabledColor(logEnabled);
        if (GUILayout.Button("Info", GUILayout.Width(40)))
            logEnabled = !logEnabled;

        SetEnabledColor(warningEnabled);
        if (GUILayout.Button("Warn", GUILayout.Width(40)))
            warningEnabled = !warningEnabled;

        SetEnabledColor(errorEnabled);
        if (GUILayout.Button("Error", GUILayout.Width(40)))
            errorEnabled = !errorEnabled;

        // Copying the keys first lets the loop write categoriesFilter[key] without enumerating the
        // dictionary it changes.
        var keys = new List<string>();
        foreach (var key in categoriesFilter.Keys)
            keys.Add(key);

        foreach (var key in keys)
        {
            SetEnabledColor(categoriesFilter[key]);
            if (GUILayout.Button(key))
                categoriesFilter[key] = !categoriesFilter[key];
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        // Scroll view
        scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Width(700));

        for (int i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            // Compares with the previous list entry even when a filter hides that entry.
            if (collapse && i > 0 && entry.message == entries[i - 1].message)
                continue;

            // True means hidden; the default case covers Log and Assert types, both governed by
            // the Info button.
            var log = false;
            switch (entry.type)
            {
                case LogType.Error:
                case LogType.Exception:
                    GUI.contentColor = new Color(1f, 0.25f, 0f);
                    if (!errorEnabled)
                        log = true;
                    break;
                case LogType.Warning:
                    GUI.contentColor = Color.yellow;
                    if (!warningEnabled)
                        log = true;
                    break;
                default:
                    GUI.contentColor = Color.white;
                    if (!logEnabled)
                        log = true;
                    break;
            }

            if (!categoriesFilter[entry.category])
                log = true;

            if (log)
                continue;           

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("STACK", GUILayout.Width(70)))
                stackTrace = entry.stackTrace;

            GUILayout.Label(entry.message);

            GUILayout.EndHorizontal();
        }

        GUI.contentColor = Color.white;

        GUILayout.EndScrollView();
        // Buttons

        GUILayout.BeginVertical();

        if (GUILayout.Button("UP"))
            scrollPos.y -= 300;

        if (GUILayout.Button("DOWN"))
            scrollPos.y += 300;

        if (GUILayout.Button("BG"))
            bgSolid = !bgSolid;

        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        stackScrollPos = GUILayout.BeginScrollView(stackScrollPos, GUILayout.Height(120));
        GUILayout.Label(stackTrace);
        GUILayout.EndScrollView();
        
        // Clear button
        GUILayout.BeginHorizontal();
        
        if (GUILayout.Button (clearLabel))
        {
            entries.Clear ();
            infoCount = 0;
            warningCount = 0;
        }
        
        collapse = GUILayout.Toggle (collapse, collapseLabel, GUILayout.ExpandWidth (false));
        
        GUILayout.EndHorizontal ();

        // Make the window draggable
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
    }

    private GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");
    private GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");
    /// <summary>
    /// False by default, so Info-type entries stay hidden until the Info button is pressed.
    /// </summary>
    private bool logEnabled;
    private int infoCount = 0;
    private int warningCount = 0;
    private const int margin = 20;

    void HandleLog(string message, string stackTrace, LogType type)
    {
        var entry = new ConsoleMessage(message, stackTrace, type);
        // Registered before the duplicate check, so a dropped message still adds its category
        // button.
        if(!categoriesFilter.ContainsKey(entry.category))
            categoriesFilter.Add(entry.category, true);

        // A repeat of the last stored message is dropped before counting, so it never counts
        // toward the cap.
        if (entries.Count > 0 && message == entries[entries.Count - 1].message)
            return;

        entries.Add(entry);

        // Logs and warnings are each capped at 150 entries by dropping the oldest of the same
        // type. Errors are never trimmed. After Clear, the counters are reset, so counting
        // starts again from zero.
        bool removeEntry = false;
        // Trim excessive logs
        switch (type)
        {
            case LogType.Log:
                {
                    infoCount++;
                    if (infoCount > 150)
                        removeEntry = true;
                    break;
                }

            case LogType.Warning:
                {
                    warningCount++;
                    if (warningCount > 150)
                        removeEntry = true;
                    break;
                }
        }

        if (removeEntry)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].type == type)
                {
                    // Decrementing with the removal holds the count at the cap: the 151st log
                    // raises infoCount to 151, then the oldest log goes and it is 150 again.
                    entries.RemoveAt(i);
                    if (type == LogType.Log)
                        infoCount--;
                    else if (type == LogType.Warning)
                        warningCount--;
                    break;
                }
            }
        }
    }
}
