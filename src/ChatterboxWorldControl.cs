/*
 * Keeps a rolling text log of conversation lines in a scrolling text view and plays a sound each
 * time a conversation outputs a line. The scene instance is found lazily on first use of Instance.
 * The static AppendLine and the conversation output both rebuild the whole displayed text from the
 * stored lines, while Clear and start-up empty both the list and the view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ChatterboxWorldControl : WorldControl, AgentConversation.IConversationTextOutputter
{
    private static ChatterboxWorldControl instance;
    public static ChatterboxWorldControl Instance
    {
        get 
        {
            if (instance == null)
                instance = FindObjectOfType<ChatterboxWorldControl>();
            return instance;
        }
    }

    [SerializeField]
    private ScrollingTextViewControl scrollingTextControl;
    private StringBuilder chatSB = new StringBuilder(ChatterboxWorldControl.maxChatLines * 64);
    private List<string> currentChatLines = new List<string>(ChatterboxWorldControl.maxChatLines);
    /// <summary>
    /// Base volume read from the AudioSource on first output; -1 means it has not been read yet.
    /// </summary>
    private float volume = -1.0f;

    private const int maxChatLines = 64;
    protected override void OnWorldControlStart()
    {
        currentChatLines.Clear();
        scrollingTextControl.Text = "";
        scrollingTextControl.ResetTextMesh();
    }

    /// <summary>
    /// Stores the trimmed line and drops the oldest once the count reaches 64, so the log keeps at
    /// most 63 lines. It then rebuilds the text as newline-joined lines.
    /// </summary>
    public static void AppendLine(string text)
    {
        ChatterboxWorldControl wc = Instance;
        wc.currentChatLines.Add(text.Trim());
        if (wc.currentChatLines.Count >= ChatterboxWorldControl.maxChatLines)
            wc.currentChatLines.RemoveAt(0);
        wc.chatSB.Length = 0;
        for (int i = 0; i < wc.currentChatLines.Count; ++i)
            wc.chatSB.AppendFormat("{0}\n", wc.currentChatLines[i]);
        wc.scrollingTextControl.Text = wc.chatSB.ToString().Trim();
    }

    void AgentConversation.IConversationTextOutputter.OutputText(string text)
    {
        AppendLine(text);

        AudioSource source = GetComponent<AudioSource>();
        // The base volume is captured once and scaled fresh on each call, so repeated outputs do
        // not compound the audio settings multipliers.
        if(volume < 0.0f)
            volume = source.volume;
        source.volume = volume * OptionsMenuGameState.AudioSettings.MasterVolume * OptionsMenuGameState.AudioSettings.SoundEffectVolume;        
        source.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
        source.Play();
    }

    void AgentConversation.IConversationTextOutputter.Clear()
    {
        currentChatLines.Clear();
        scrollingTextControl.Text = "";
        scrollingTextControl.ResetTextMesh();
    }
}
