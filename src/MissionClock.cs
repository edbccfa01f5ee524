/*
 * Shows mission time as separate text digits, one component per digit, all fed from one static
 * millisecond counter. The first clock to start owns the counter and runs a coroutine that adds
 * elapsed TimeManager milliseconds every 0.05 s while unpaused. Each clock runs its own display
 * coroutine that picks its unit and digit from the shared total. When the owner is disabled, it
 * hands the counter to another active clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Utility component to update a TMP clock that measures mission time; add to some text that will serve as one digit of the mission clock
/// </summary>
public class MissionClock : MonoBehaviourBase {

    /// <summary>
    /// Each clock registers here when it starts; the set is used to refresh all displays on reset
    /// and to find a new owner.
    /// </summary>
    private static HashSet<MissionClock> missionClocks = new HashSet<MissionClock>();

    /// <summary>
    /// Elapsed mission time in milliseconds, summed from TimeManager.TimeInMilliseconds.
    /// </summary>
    private static float timePassed = 0;
    private static bool paused = true;

    private static bool timeInitialised = false;

    private static MissionClock timeOwner;
    private Coroutine timeCoroutine;
    private Coroutine displayCoroutine;

    public static void ResetMissionClock() {
        MissionClock.timePassed = 0;
        foreach(MissionClock otherClock in missionClocks) {
            otherClock.DoTimeUpdate();
        }
    }

    public static void PauseMissionClock() {
        MissionClock.paused = true;
    }

    public static void StartMissionClock() {
        MissionClock.paused = false;
    }

    /// <summary>
    /// This only sets the counter, so displays show the new value on their next unpaused tick,
    /// whereas ResetMissionClock refreshes them at once.
    /// </summary>
    public static void SetMissionClock(float time) {
        MissionClock.timePassed = time;
    }

    [SerializeField]
    public TimeTypes timeType;

    public enum TimeTypes {
        Seconds,
        Minutes,
        Hours,
        Days
    }

    [SerializeField]
    public int digitOrder = 0;

    private void Start() {
        // Only one clock at a time runs the accumulator, otherwise time would advance once
        // per clock.
        if (!timeInitialised) {
            TakeOverTime();
        }
        missionClocks.Add(this);
        displayCoroutine = StartCoroutine(ChangeTime());
        timeInitialised = true;
    }

    private void TakeOverTime() {
        timeOwner = this;
        timeCoroutine = StartCoroutine(UpdateTime());
        timeInitialised = true;
    }

    private void OnEnable() {
        if (!timeInitialised && missionClocks.Contains(this)) {
            TakeOverTime();
        }
        if (displayCoroutine == null && missionClocks.Contains(this)) {
            displayCoroutine = StartCoroutine(ChangeTime());
        }
    }

    private void OnDisable() {
        if (displayCoroutine != null) {
            StopCoroutine(displayCoroutine);
            displayCoroutine = null;
        }
        // Only the owner hands over the counter; other clocks just stop their display. Null or
        // inactive clocks in the set are skipped when choosing the next owner.
        if (timeOwner != this) {
            return;
        }
        if (timeCoroutine != null) {
            StopCoroutine(timeCoroutine);
            timeCoroutine = null;
        }
        timeOwner = null;
        timeInitialised = false;
        foreach (MissionClock otherClock in missionClocks) {
            if (otherClock != null && otherClock != this && otherClock.isActiveAndEnabled) {
                otherClock.TakeOverTime();
                break;
            }
        }
    }

    IEnumerator ChangeTime() {

        var wfs = new WaitForSeconds(0.05f);
        TMPro.TextMeshPro textMesh = GetComponent<TMPro.TextMeshPro>();

        while (true) {

            if (!paused) {
                DoTimeUpdate(textMesh);
            }

            yield return wfs;

        }

    }

    private static StringBuilder timeStringBuilder = new StringBuilder(2);

    private void DoTimeUpdate(TMPro.TextMeshPro textMesh = null) {

        if (textMesh == null) {
            textMesh = GetComponent<TMPro.TextMeshPro>();
        }
        // The total becomes a TimeSpan so that each unit wraps: 125000 ms gives 2 minutes and 5
        // seconds, so a Seconds clock shows 5 and a Minutes clock shows 2.
        TimeSpan timeSpan = new TimeSpan(0,0,0,0, (int)timePassed);
        int number = 0;
        switch (timeType) {
            case TimeTypes.Seconds:
                number = timeSpan.Seconds;
                break;
            case TimeTypes.Minutes:
                number = timeSpan.Minutes;
                break;
            case TimeTypes.Hours:
                number = timeSpan.Hours;
                break;
            case TimeTypes.Days:
                number = timeSpan.Days;
                break;
        }
        number = Mathf.Min(99, number);
        timeStringBuilder.Length = 0;
        timeStringBuilder.AppendFormat("{0:00}", number);
        // The clamp and the 00 format give two characters for values 0 to 99, so digitOrder 0
        // picks the tens digit and 1 the units: 5 becomes "05".
        textMesh.text = timeStringBuilder.ToString(digitOrder,1);
        
    }

    IEnumerator UpdateTime() {

        var wfs = new WaitForSeconds(0.05f);

        float previousTime = -1;

        while (true) {

            float currentTime = TimeManager.TimeInMilliseconds;

            // previousTime starts at -1, so the first sample only sets a baseline. It still
            // updates while paused, so a paused span is not added on resume.
            if (!MissionClock.paused && previousTime > 0) {
                MissionClock.timePassed += currentTime - previousTime;
            }

            previousTime = currentTime;

            yield return wfs;

        }

    }

}
