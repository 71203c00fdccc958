/*
 * Builds and runs the HUD's top-left dock: Create lays out a message log, a hidden chat field and
 * a hidden score text under the HUD. AddEntry reaches the dock through MainUI.mainUI.HUDdock and
 * falls back to Debug.Log while that is null. Each frame, Update shows due lines, drops expired or
 * excess ones and shows the chat and scores only in a networked game. Submitting chat goes through
 * SendChat, which broadcasts the message and echoes it back into the log through AddEntry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// The HUD's dock at the top left: the message lines (AddEntry), the in-game chat field (Enter
/// opens it while networked) and the score table of the players in this area.
/// </summary>
public class HDock : MonoBehaviour
{
    /// <summary>
    /// A log line together with the Time.time window in which it may be shown.
    /// </summary>
    class Entry
    {
        public Text text;
        public float showAt;
        public float hideAt;
    }

    /// <summary>
    /// The most due lines Update keeps on screen; older due lines beyond this count are destroyed.
    /// </summary>
    const int maxLines = 6;
    const float defaultLifetime = 10f;

    public RectTransform log;
    public InputField chatInputField;
    public Text scores;
    List<Entry> entries = new List<Entry>();

    /// <summary>
    /// The dock is a 512x256 rect pinned 16 units in from the top-left corner. The chat field and
    /// scores start hidden, and Update turns them on.
    /// </summary>
    public static HDock Create()
    {
        MainUI ui = MainUI.mainUI;
        RectTransform root = MainUI.CreateEmptyRect(ui.HUD.transform);
        root.gameObject.name = "HUD dock";
        root.anchorMin = new Vector2(0, 1);
        root.anchorMax = new Vector2(0, 1);
        root.pivot = new Vector2(0, 1);
        MainUI.SetRectSize(root, 512, 256);
        root.anchoredPosition = new Vector2(16, -16);
        MainUI.VerticalList_ControlSizeExpand(root.gameObject, false, false, false, false);
        HDock dock = root.gameObject.AddComponent<HDock>();

        dock.log = MainUI.CreateEmptyRect(root);
        dock.log.gameObject.name = "Log";
        MainUI.VerticalList_ControlSizeExpand(dock.log.gameObject, false, false, false, false);

        dock.chatInputField = MainUI.CreateInputField(ui.stdYellowFont, root);
        dock.chatInputField.gameObject.name = "Chat";
        MainUI.SetRectSize(dock.chatInputField.transform as RectTransform, 512, 24);
        // A submit runs SendChat, which also clears the field and takes focus away from it.
        dock.chatInputField.onSubmit.AddListener(dock.SendChat);
        dock.chatInputField.gameObject.SetActive(false);

        dock.scores = MainUI.CreateTextRect(ui.stdGreenFont, root);
        dock.scores.gameObject.name = "Scores";
        dock.scores.text = "";
        dock.scores.verticalOverflow = VerticalWrapMode.Overflow;
        dock.scores.raycastTarget = false;
        dock.scores.gameObject.SetActive(false);
        return dock;
    }

    /// <summary>
    /// Adds a message line that shows after delay seconds and stays lifetime seconds (infinity:
    /// until newer lines push it out). Without a dock (no UI) the message goes to the log.
    /// </summary>
    public static void AddEntry(string message, float delay, float lifetime = defaultLifetime)
    {
        MainUI ui = MainUI.mainUI;
        if (ui == null || ui.HUDdock == null)
        {
            Debug.Log(message);
            return;
        }
        HDock dock = ui.HUDdock;
        Text t = MainUI.CreateTextRect(ui.stdGreenFont, dock.log);
        t.text = message;
        t.raycastTarget = false;
        MainUI.SetRectSize(t.rectTransform, t.preferredWidth, t.preferredHeight);
        // A delayed line is created hidden and Update activates it once due; delay 2 and lifetime
        // 10 at time 5 shows it from 7 and removes it at 17.
        t.gameObject.SetActive(delay <= 0);
        dock.entries.Add(new Entry { text = t, showAt = Time.time + delay, hideAt = Time.time + delay + lifetime });
    }

    void Update()
    {
        float now = Time.time;
        int shown = 0;
        // Newest first: the newest maxLines lines that are due show, older ones are dropped.
        for (int i = entries.Count - 1; i >= 0; i--)
        {
            Entry e = entries[i];
            // Lines not yet due are skipped and do not count toward maxLines.
            if (now < e.showAt)
                continue;
            // With an infinite lifetime hideAt stays infinite, so such a line leaves only once six
            // newer due lines are shown.
            if (now >= e.hideAt || shown >= maxLines)
            {
                Destroy(e.text.gameObject);
                entries.RemoveAt(i);
                continue;
            }
            e.text.gameObject.SetActive(true);
            shown++;
        }

        bool inGame = MainUI.mainUI.stage == MainUI.Stage.InGame && Main.reader.networked;
        // This acts only when the state changes, so scores are rebuilt once on entering a
        // networked game; otherwise they change only when UpdateScores is called.
        if (chatInputField.gameObject.activeSelf != inGame)
        {
            chatInputField.gameObject.SetActive(inGame);
            scores.gameObject.SetActive(inGame);
            if (inGame)
                UpdateScores();
        }
        // Enter focuses chat only while it is unfocused and the console is closed, so typing
        // elsewhere is not captured.
        if (inGame && !chatInputField.isFocused && !MainUI.mainUI.console)
        {
            if (Keyboard.current[Key.Enter].wasPressedThisFrame || Keyboard.current[Key.NumpadEnter].wasPressedThisFrame)
                chatInputField.ActivateInputField();
        }
    }

    void SendChat(string message)
    {
        // An empty message sends nothing, but the field is still cleared and deactivated.
        if (message.Length > 0 && Main.reader.networked)
        {
            Main.reader.netBenchWrapper.SendChatAll(message);
            AddEntry(Main.reader.quickSettings.playerName + " to all > " + message, 0f, float.PositiveInfinity);
        }
        chatInputField.SetTextWithoutNotify("");
        chatInputField.DeactivateInputField();
    }

    /// <summary>
    /// Refills the score table with the players of this area channel, best score first: name,
    /// frags, defeats and score.
    /// </summary>
    public void UpdateScores()
    {
        if (!Main.reader.networked)
        {
            scores.text = "";
            return;
        }
        NetBench network = Main.reader.network;
        List<NetBenchClient> players = new List<NetBenchClient>();
        foreach (NetBenchClient c in network.clients.Values)
        {
            if (c.shardChannel == network.myShardChannel)
                players.Add(c);
        }
        // This sorts by customInt5 (the score column) from highest to lowest; scores 10, 30 and 20
        // list as 30, 20, 10.
        players.Sort((a, b) => b.customInt5.CompareTo(a.customInt5));
        string table = "Warrior\tFrags\tDefeats\tScore";
        foreach (NetBenchClient c in players)
        {
            // The local player's row shows the name from the quick settings instead of the
            // clientName.
            string name = c.id == network.myClientID ? Main.reader.quickSettings.playerName : c.clientName;
            table += "\n" + name + "\t" + c.customInt1 + "\t" + c.customInt2 + "\t" + c.customInt5;
        }
        scores.text = table;
    }
}
