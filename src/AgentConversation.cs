/*
 * Queues pairs of speaker and line, then plays them in order on a coroutine, sending each line
 * prefixed with the speaker's name to one text outputter shared by all conversations. After each
 * line it waits for a time based on the line's length. The outputter must be set through
 * SetConversationTextOutputProvider before AddChatter or StartConversation, or those calls throw.
 * A conversation runs once: after its last line it returns its pooled lists, marks itself finished
 * and raises OnConversationEnd, and a later start only logs an error.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AgentConversation
{
    const float baseDelay = 13.5f;

    /// <summary>
    /// Distinct speakers; AddChatter fills it and nothing in this class reads it.
    /// </summary>
    HashSet<DeadnautAgentGameEntity> involvedDeadnauts = new HashSet<DeadnautAgentGameEntity>();

    /// <summary>
    /// Parallel lists filled only by AddChatter, so deadnauts[i] always speaks chatterLines[i];
    /// both come from the pool here and go back in EndConversation.
    /// </summary>
    PooledList<DeadnautAgentGameEntity> deadnauts = PooledList<DeadnautAgentGameEntity>.GetFreeCollection();
    PooledList<string> chatterLines = PooledList<string>.GetFreeCollection();


    /// <summary>
    /// The first speaker ever added.
    /// </summary>
    DeadnautAgentGameEntity hostDeadnaut;
    static IConversationTextOutputter chatOutputter;
    /// <summary>
    /// One builder reused by every Say call on every instance, so formatting a line does not
    /// allocate a new builder.
    /// </summary>
    static StringBuilder chatBuilder = new StringBuilder(128);
    /// <summary>
    /// Static, so setting ConversationDelayModifier on any instance changes the pacing of every
    /// conversation.
    /// </summary>
    static float delayModifier = 1f;

    bool isRunning;
    bool hasFinished;
    public delegate void OnConversationEndDelegate();
    public event OnConversationEndDelegate OnConversationEnd;

    public float ConversationDelayModifier
    {
        get
        {
            return delayModifier;
        }
        set
        {
            // Clamped so pacing can only slow down: for example, 0.5 is stored as 1.
            delayModifier = Mathf.Max(1f, value);
        }
    }

    public static IConversationTextOutputter ConversationTextOutputProvider
    {
        get
        {
            return chatOutputter;
        }
    }

    /// <summary>
    /// The provider must not be null, because Clear is called on it at once so the new output
    /// starts empty.
    /// </summary>
    public static void SetConversationTextOutputProvider(IConversationTextOutputter provider)
    {
        chatOutputter = provider;
        chatOutputter.Clear();
    }

    public static void ClearChat()
    {
        if (chatOutputter != null)
            chatOutputter.Clear();
    }

    public bool IsRunning { get { return isRunning; } }
    public bool HasFinished { get { return hasFinished; } }

    /// <summary>
    /// Builds a one-line conversation and starts it at once; its pooled lists are returned when
    /// that line finishes.
    /// </summary>
    public static void DoImmediateChatter(DeadnautAgentGameEntity speaker, string chatter)
    {
        AgentConversation conv = new AgentConversation();
        conv.AddChatter(speaker, chatter);
        conv.StartConversation();
    }

    public void AddChatter(DeadnautAgentGameEntity speaker, string chatter)
    {
        // Throws before any state changes, so a failed call leaves the conversation as it was.
        if (ConversationTextOutputProvider == null)
            throw new System.Exception("No chat provider assigned!");

        if (hostDeadnaut == null)
            hostDeadnaut = speaker;

        if (!involvedDeadnauts.Contains(speaker))
            involvedDeadnauts.Add(speaker);

        deadnauts.Add(speaker);
        chatterLines.Add(chatter);
    }

    /// <summary>
    /// A call while the conversation is running does nothing, so lines are never played twice at
    /// once.
    /// </summary>
    public void StartConversation()
    {
        if (ConversationTextOutputProvider == null)
            throw new System.Exception("No chat provider assigned!");

        if (hasFinished)
        {
            Debug.LogError("Conversation has already finished. Start a new one!");
            return;
        }

        if (!isRunning)
        {
            isRunning = true;
            UnityEvents.StartAsCoroutine(RunConversation());
        }
    }

    IEnumerator RunConversation()
    {
        for (int i = 0; i < deadnauts.Count; i++)
        {
            DeadnautAgentGameEntity dn = deadnauts[i];
            // Checked when the line comes up, not when it was added, so a speaker who dies
            // mid-conversation loses the rest of their lines.
            if (CanTalk(dn))
            {
                string chatter = chatterLines[i];
                Say(dn, chatter);
                // The delay is the text length divided by 13.5, multiplied by the modifier, with a floor of
                // 1 second. A 54-character line at modifier 1 waits 4 seconds.
                float delay = Mathf.Max(1, chatter.Length / baseDelay * delayModifier);
                yield return new WaitForSeconds(delay);
            }
            else yield return null;
        }

        EndConversation();
    }

    private bool CanTalk(DeadnautAgentGameEntity deadnaut)
    {
        if (!EntityManager.DoesEntityExist(deadnaut)) return false;
        if (deadnaut.IsDead) return false;

        return true;
    }

    private void Say(DeadnautAgentGameEntity agent, string chatter)
    {
        // Clearing the length reuses the builder's buffer.
        chatBuilder.Length = 0;
        chatBuilder.Append("<b><#ffd700>");
        chatBuilder.Append(agent.FullName);
        chatBuilder.Append(":</color></b> ");
        chatBuilder.Append(chatter);
        string text = chatBuilder.ToString();

        if(ConversationTextOutputProvider != null)
        {
            ConversationTextOutputProvider.OutputText(text);
        }
    }

    private void EndConversation()
    {
        // The lists go back to the pool here; hasFinished then stops StartConversation from
        // running over lists that were returned.
        deadnauts.Dispose();
        chatterLines.Dispose();
        hasFinished = true;
        isRunning = false;
        if (OnConversationEnd != null)
        {
            OnConversationEnd();
        }
    }

    public interface IConversationTextOutputter
    {
        void OutputText(string text);
        void Clear();
    }
}
