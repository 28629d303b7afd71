/*
 * Keeps the collection of light timers and works out which one is active. ActiveChanged fires only
 * when the active timer or its color differs from the last one seen, and only while the running
 * flag is set. ActivateByTime collects all changes made during one pass and raises at most one
 * event at the end. The list also builds the time choices for the editors and saves timers to
 * plugin settings, or adds them back from settings, under indexed keys.
 */
using System;
using System.Collections.Generic;
using QuaveBex.PluginContracts;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace PluginTimer
{
    public class TimersList : ObservableCollection<LightTimer>
    {
        public event EventHandler ActiveChanged;

        /// <summary>
        /// Offers times in 10-minute steps. For a start time, the list covers 00:00 to 23:50 and
        /// skips ranges held by other timers. For an end time, it runs from the target's own start
        /// to the next other timer's start, inclusive, or to 24:00.
        /// </summary>
        public List<string> GenerateTimeSelection(LightTimer targetItem, bool IsSelectingStartTime)
        {
            List<string> Result = new List<string>();
            int step = 10;
            int StartH = 0;
            int StartM = 0;
            int EndH;
            if (!IsSelectingStartTime)
            {
                // End choices begin at the target's own start. A start of 07:05 offers 07:05,
                // 07:15 and so on, off the 10-minute grid.
                StartH = targetItem.StartTimeH;
                StartM = targetItem.StartTimeM;
            }
            bool EndTimeFound = false;
            if (IsSelectingStartTime)
            {
                EndH = 23;
            }
            else
            {
                EndH = 24;
            }
            while ((StartH <= EndH) && !EndTimeFound)
            {
                // 24:00 is allowed only as an exact end value, so an end may cover the last minute
                // of the day.
                while ((((StartH < 24) && (StartM < 60)) || ((StartH == 24) && (StartM == 0) && !IsSelectingStartTime)) && !EndTimeFound)
                {
                    Result.Add(StartH.ToString("D2") + ":" + StartM.ToString("D2"));
                    foreach (LightTimer item in this)
                    {
                        // Only another timer starting exactly on the current candidate is seen. A
                        // timer starting between two grid points is not detected.
                        if ((item != targetItem && (item.StartTimeH == StartH && item.StartTimeM == StartM)))
                        {
                            if ((item.EndTimeM != StartM) || (item.EndTimeH != StartH))
                            {
                                StartH = item.EndTimeH;
                                StartM = item.EndTimeM;
                                // Jumping to the other timer's end minus one step means the
                                // increment below lands exactly on that end. With another timer
                                // 08:00–09:30, start choices go 07:50, 08:00, 09:30, 09:40.
                                StartM -= step;
                                if (!IsSelectingStartTime)
                                {
                                    // For end choices, the other timer's start has already been
                                    // added and ends the list. With a target start of 07:00 and
                                    // another timer at 08:00, the choices are 07:00 through 08:00.
                                    EndTimeFound = true;
                                    break;
                                }
                            }

                        }
                    }
                    StartM += step;
                }
                // A jump can move StartH to a later hour. The outer loop then continues from that
                // hour.
                StartM = 0;
                StartH += 1;
            }

            return Result;
        }

        /// <summary>
        /// Snapshot of the last reported active timer and its color, compared by
        /// CheckActiveItemChanged.
        /// </summary>
        private LightTimer PreviouslyActive;
        private Color PreviousColor;
        private bool IsDelayedActiveChangedChecking;
        private bool MustRaiseActiveChangeAfterDelay;
        private bool Running;

        public void ActivateByTime(int h, int m)
        {
            // While delayed, each item's IsActive change only marks that an event is due, so a
            // full pass raises at most one event.
            StartDelayActiveChangedChecking();
            try
            {
                foreach (LightTimer item in this)
                {
                    bool isactive = false;
                    // Equal start and end means a zero-length window, which is never active.
                    if (item.StartTimeH != item.EndTimeH | item.StartTimeM != item.EndTimeM)
                    {
                        // Both ends are inclusive, in minutes since midnight. At 09:30 (570), a
                        // timer 08:00–09:30 (480–570) is active, and an end of 24:00 (1440) still
                        // covers 23:59 (1439).
                        if (h * 60 + m >= item.StartTimeH * 60 + item.StartTimeM)
                        {
                            if (h * 60 + m <= item.EndTimeH * 60 + item.EndTimeM)
                            {
                                isactive = true;
                            }
                        }
                    }
                    // Every timer is assigned, so timers whose window has passed are switched off
                    // in the same pass.
                    item.IsActive = isactive;
                }
            }
            finally
            {
                // In a finally block, so the delay flag is cleared and any due event raised even
                // if an assignment throws.
                EndDelayActiveChangedChecking();
            }
        }

        public LightTimer GetActiveItem()
        {
            foreach (LightTimer item in this)
            {
                // The first active timer in list order wins when windows overlap.
                if (item.IsActive)
                {
                    return item;
                }
            }
            return null;
        }

        public void CheckActiveItemChanged()
        {
            LightTimer activeTimer = GetActiveItem();
            Color Col = Color.FromRgb(0, 0, 0);
            if (activeTimer != null)
            {
                Col = activeTimer.Light;
            }
            // The snapshot is updated even when the event is not raised, for example while
            // stopped. A later start therefore compares against the current state.
            if ((activeTimer != PreviouslyActive) || (Col != PreviousColor))
            {
                PreviouslyActive = activeTimer;
                PreviousColor = Col;
                if (!(IsDelayedActiveChangedChecking))
                {
                    RaiseActiveChanged(true);
                }
                else
                {
                    MustRaiseActiveChangeAfterDelay = true;
                }

            }
        }

        public void SaveToSettings(PluginSettings settings)
        {
            int i = 0;
            foreach (LightTimer item in this)
            {
                // Keys are numbered from 0. StartTime and EndTime are stored as "HH:MM" strings.
                settings.Add("StartTime" + i.ToString(), item.StartTime);
                settings.Add("EndTime" + i.ToString(), item.EndTime);
                // A WPF Color's ToString gives a hex string that ColorConverter parses back on
                // load.
                settings.Add("Light" + i.ToString(), item.LightBrush.Color.ToString());
                i += 1;
            }
            settings.Add("TimersCount", i);
        }

        public void LoadFromSettings(PluginSettings settings)
        {
            // Loaded timers are appended to whatever the list already holds.
            if (settings.TryGetValue("TimersCount", out var timersCount))
            {
                for (int i = 0; i < (int)timersCount; i++)
                {
                    if (settings.TryGetValue("StartTime" + i.ToString(), out var objStart))
                    {
                        if (settings.TryGetValue("EndTime" + i.ToString(), out var objEnd))
                        {
                            if (settings.TryGetValue("Light" + i.ToString(), out var objLight))
                            {
                                // An entry with a missing key or a non-string value is skipped
                                // without stopping the remaining entries.
                                if ((objStart is string) && (objEnd is string) && (objLight is string))
                                {
                                    try
                                    {
                                        Color Col = (Color)ColorConverter.ConvertFromString(objLight.ToString());
                                        // StartTime is applied first and pulls the default 00:00
                                        // end up to it, then EndTime sets the real end. "08:00" to
                                        // "09:30" loads unchanged.
                                        Add(new LightTimer(this) { StartTime = (string)objStart, EndTime = (string)objEnd, Light = Col });
                                    }
                                    catch
                                    {
                                        // ignore (ignore empty settings)
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RaiseActiveChanged(bool OnlyIfRunning)
        {
            // With OnlyIfRunning set, nothing is raised while stopped.
            if ((OnlyIfRunning & !Running))
            {
                return;
            }
            if ((ActiveChanged != null))
            {
                ActiveChanged(this, EventArgs.Empty);
            }
        }

        private void StartDelayActiveChangedChecking()
        {
            IsDelayedActiveChangedChecking = true;
            MustRaiseActiveChangeAfterDelay = false;
        }

        private void EndDelayActiveChangedChecking()
        {
            IsDelayedActiveChangedChecking = false;
            if (MustRaiseActiveChangeAfterDelay)
            {
                RaiseActiveChanged(true);
            }
        }

        public bool IsRunning
        {
            get
            {
                return Running;
            }
            set
            {
                // Assigned before deactivating, so each IsActive change below finds the list not
                // running and raises nothing.
                Running = value;
                if (!(Running))
                {
                    foreach (LightTimer item in this)
                    {
                        item.IsActive = false;
                    }
                    // Bypasses the running check once, so listeners get the final no-active-timer
                    // state after the stop.
                    RaiseActiveChanged(false);
                }

            }
        }
    }



}
