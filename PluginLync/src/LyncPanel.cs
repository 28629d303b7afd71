/*
 * Shows a row of selectable lights and keeps a presence color in step with the local Lync client.
 * A DispatcherTimer polls GetLyncStatus through UpdateStatus, which turns the client's activity
 * and availability into a color and raises LyncStateChanged with it. During a call it also raises
 * LyncCallPattern, at most once every three seconds. Picking a light by hand publishes the
 * matching availability through SetLyncStatus and pauses polling for three seconds. Conversation
 * events from the client set a shared incoming-call flag that makes polls report red until that
 * conversation is removed or the activity shows the call; polling does nothing until IsRunning is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Lync.Model;

namespace PluginLync
{
    /// <summary>
    /// Interaction logic for LyncPanel.xaml
    /// </summary>
    public partial class LyncPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Orange used by the yellow light and by a manually chosen yellow, in place of the
        /// (255,255,0) that GetLyncStatus produces for the yellow availability range.
        /// </summary>
        private static System.Windows.Media.Color YellowAdjusted = System.Windows.Media.Color.FromRgb(255, 150, 0);

        /// <summary>
        /// Holds the currently selected light; it is compared by reference against ellipseAuto,
        /// ellipseRed, ellipseYellow and ellipseGreen, and ellipseAuto means the color follows
        /// Lync.
        /// </summary>
        private object FActiveColorEllipse;
        public event EventHandler<System.Windows.Media.Color> LyncStateChanged;
        public event EventHandler LyncCallPattern;
        /// <summary>
        /// Public so the plugin can stop it on unload; it is also stopped during each tick and by
        /// DelayTimer.
        /// </summary>
        public DispatcherTimer dispatcherTimer;
        private bool usingSlowTimer = false;
        /// <summary>
        /// Time the call pattern was last raised; it starts at DateTime.MinValue, so the first poll
        /// during a call raises it at once.
        /// </summary>
        private DateTime lastCheck;
        private bool isMonitoringIncomingCalls = false;
        /// <summary>
        /// Set when an audio or video conversation is added; while true, GetLyncStatus reports red
        /// without asking the client.
        /// </summary>
        private bool incomingCallDetected = false;
        private string incomingCallerId;
        private Microsoft.Lync.Model.Conversation.Conversation incomingCallConversation;
        private Microsoft.Lync.Model.LyncClient lyncClient;

        public bool IsRunning { get; set; }

        public LyncPanel()
        {
            InitializeComponent();

            ellipseYellow.SendBrush = new SolidColorBrush(YellowAdjusted);

            // Starts in automatic mode, so polled colors are passed on.
            ShowSelectedLight(ellipseAuto);

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            // The timer runs from construction, but ticks do nothing until IsRunning is true.
            dispatcherTimer.IsEnabled = true;
        }

        /// <summary>
        /// Polls once, raises the events, and drops a manual selection that no longer matches what
        /// Lync reports.
        /// </summary>
        public void UpdateStatus()
        {
            if (!IsRunning) return;
            Color col = GetLyncStatus(out bool inCall);
            // lastCheck must be at least three seconds old, so with one-second ticks a call raises
            // the pattern on about every third poll.
            if (inCall &&  lastCheck <= DateTime.Now.AddSeconds(-3))
            {
                lastCheck = DateTime.Now;
                RaiseLyncCallPattern();
            }

            // Black means no usable status; it is passed on only in automatic mode, so a manual
            // selection keeps its color when Lync gives nothing.
            if (this.FActiveColorEllipse == ellipseAuto || col != System.Windows.Media.Color.FromRgb(0,0,0))
            {
                RaiseLyncStateChanged(col);
            }

            // A manual light reverts to automatic once Lync reports a different non-black color;
            // for example, red chosen by hand and Lync later reporting (0,255,0) switches back to
            // auto, and that green was already raised above.
            if (FActiveColorEllipse == ellipseRed && col != System.Windows.Media.Color.FromRgb(255, 0, 0) && col != System.Windows.Media.Color.FromRgb(0, 0, 0))
            {
                ShowSelectedLight(ellipseAuto);
            }
            else if (FActiveColorEllipse == ellipseYellow && col != System.Windows.Media.Color.FromRgb(255, 255, 0) && col != System.Windows.Media.Color.FromRgb(0, 0, 0) )
            {
                ShowSelectedLight(ellipseAuto);
            }
            else if (FActiveColorEllipse == ellipseGreen && col != System.Windows.Media.Color.FromRgb(0, 255, 0) && col != System.Windows.Media.Color.FromRgb(0, 0, 0))
            {
                ShowSelectedLight(ellipseAuto);
            }
        }
        
        /// <summary>
        /// Stops the timer for the length of the poll so ticks cannot pile up, and restarts it in
        /// finally so a throwing poll does not end polling.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            try
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                UpdateStatus();
                watch.Stop();
                var elapsedMs = watch.ElapsedMilliseconds;
                // A poll over 200 ms, for example 350 ms, moves the interval to three seconds; the
                // next poll at or under 200 ms returns it to one second. The flag keeps Interval
                // from being reset on every tick.
                if (elapsedMs > 200)
                {
                    if (!usingSlowTimer)
                    {
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
                        usingSlowTimer = true;
                    }
                }
                else
                {
                    if (usingSlowTimer)
                    {
                        dispatcherTimer.Interval = new TimeSpan(0, 0,1);
                        usingSlowTimer = false;
                    }
                }
            }
            finally
            {
                dispatcherTimer.Start();
            }
        }

        private void RaiseLyncStateChanged(System.Windows.Media.Color col)
        {
            if (LyncStateChanged != null)
            {
                LyncStateChanged(this, col);
            }
        }

        private void RaiseLyncCallPattern()
        {
            if (LyncCallPattern != null)
            {
                LyncCallPattern(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only green, yellow and red publish a presence and raise a color; choosing auto just
        /// changes the selection and leaves the color to the next poll.
        /// </summary>
        private void SelectableLight_WasSelected(object sender, EventArgs e)
        {
            ShowSelectedLight(sender);

            if (FActiveColorEllipse == ellipseGreen)
            {
                SetLyncStatus("green");
                RaiseLyncStateChanged(System.Windows.Media.Color.FromRgb(0, 255, 0));
                // Pauses polling so the asynchronous publish has time to take effect before
                // UpdateStatus compares Lync's color with the selection and possibly reverts to
                // auto.
                DelayTimer();
            }
            if (FActiveColorEllipse ==  ellipseYellow)
            {
                SetLyncStatus("yellow");
                // Yellow is raised as the orange YellowAdjusted, not as the (255,255,0) that
                // polling yields.
                RaiseLyncStateChanged(YellowAdjusted);
                DelayTimer();
            }
            if (this.FActiveColorEllipse == ellipseRed)
            {
                SetLyncStatus("red");
                RaiseLyncStateChanged(System.Windows.Media.Color.FromRgb(255, 0, 0));
                DelayTimer();
            }
        }

        /// <summary>
        /// Selects the given light if it differs from the current one and returns its SendBrush
        /// color, falling back to FillBrush when no SendBrush is set; the casts require a
        /// SelectableLight with SolidColorBrush brushes.
        /// </summary>
        public System.Windows.Media.Color ShowSelectedLight(object sender)
        {
            try
            {
                if (sender != FActiveColorEllipse)
                {
                    SetSelectedSelectableLight((QuaveBex.SelectableLight)sender);
                }
                System.Windows.Media.SolidColorBrush sendBrush = (System.Windows.Media.SolidColorBrush)((QuaveBex.SelectableLight)(this.FActiveColorEllipse)).SendBrush;
                System.Windows.Media.SolidColorBrush fillBrush = (System.Windows.Media.SolidColorBrush)((QuaveBex.SelectableLight)(this.FActiveColorEllipse)).FillBrush;
                if (sendBrush != null)
                {
                    return sendBrush.Color;
                }
                else
                {
                    return fillBrush.Color;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Each call stops polling and creates its own three-second one-shot timer that restarts
        /// it, so several quick selections each schedule a restart.
        /// </summary>
        void DelayTimer()
        {
            dispatcherTimer.Stop();
            DispatcherTimer tempTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };
            tempTimer.Tick += (object sender, EventArgs args) =>
            {
                tempTimer.Stop();
                dispatcherTimer.Start();
            };
            tempTimer.Start();
        }

        /// <summary>
        /// Clears Selected on the previous light before setting it on the new one; reselecting the
        /// current light does nothing.
        /// </summary>
        private void SetSelectedSelectableLight(QuaveBex.SelectableLight newSelection)
        {
            if (FActiveColorEllipse ==  newSelection)
                return;
           

            if (FActiveColorEllipse != null)
                ((QuaveBex.SelectableLight)(this.FActiveColorEllipse)).Selected = false;

            FActiveColorEllipse = newSelection;
            ((QuaveBex.SelectableLight)(this.FActiveColorEllipse)).Selected = true;
        }

        /// <summary>
        /// Get the Status from Lync.
        /// </summary>
        Color GetLyncStatus(out bool inCall)

        {
            inCall = false;
                // Black is the result when there is no client, the client is not signed in,
                // availability is unparsable or out of range, or a failure is caught.
                Color col = System.Windows.Media.Color.FromRgb(0, 0, 0);
            // Because the label is cleared on every poll, an error message stays visible only
            // while the failure repeats.
            lbError.Text = "";

            // An AV conversation recorded by ConversationAdded forces red and inCall without
            // touching the client.
            if (incomingCallDetected)
            {
                col =  System.Windows.Media.Colors.Red;
                inCall = true;
                return col;
            }
            try
            {
                if (lyncClient == null)
                {
                    lyncClient = Microsoft.Lync.Model.LyncClient.GetClient();
                }


                if (lyncClient == null)
                {
                    inCall = false;
                    return col;
                }


                if (lyncClient.State == ClientState.SignedIn)
                {
                    // The conversation handlers are attached once per client. The flag is reset
                    // when lyncClient is cleared, so a new client instance gets them too.
                    if (!isMonitoringIncomingCalls)
                    {
                        isMonitoringIncomingCalls = true;
                        lyncClient.ConversationManager.ConversationAdded += ConversationManager_ConversationAdded;
                        lyncClient.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;
                    }
                    try
                    {

                    // Activity is checked first; any of the four listed values gives red and
                    // in-call and clears the incoming flag, since the activity now shows the call.
                    // A failure reading activity is ignored and falls through to availability.
                    object currState = lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Activity);
                    string activity = currState.ToString();
                    if (activity == "in-a-call" || activity == "on-the-phone" || activity =="in-a-conference" || activity == "in-a-meeting")
                    {
                        incomingCallDetected = false;
                        col = System.Windows.Media.Colors.Red;
                        inCall = true;
                        return col;
                    }
                    }
                    catch (Exception)
                    {

                    }


                    object availability = lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability);

                    // A non-numeric availability becomes -1, which matches no range below and
                    // leaves black.
                    if (!long.TryParse(availability.ToString(), out long iVal))
                    {
                        iVal = -1;
                    }

                    // The ranges map availability to colors; for example, 7000 lies in 6500 to
                    // 12499 and gives red, 15000 gives yellow, and 20000 gives black.
                    if (iVal >= 0 && iVal < 6500)
                    {
                        col = System.Windows.Media.Color.FromRgb(0, 255, 0);
                    }
                    else if (iVal >= 6500 && iVal < 12500)
                    {
                        col = System.Windows.Media.Color.FromRgb(255, 0, 0);
                    }
                    else if (iVal >= 12500 && iVal < 18500)
                    {
                        col = System.Windows.Media.Color.FromRgb(255, 255, 0);
                    }
                    else if (iVal >= 18500)
                    {
                        col = System.Windows.Media.Color.FromRgb(0, 0, 0);
                    }
                }
            }
            catch (ClientNotFoundException ex)
            {
                // A missing client shows its message and yields black; the next poll tries
                // GetClient again.
                lyncClient = null;
                isMonitoringIncomingCalls = false;
                lbError.Text = ex.Message;
            }
            catch (System.NullReferenceException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure drops the client the same way, while a NullReferenceException
                // above keeps the current client and sets no message.
                lyncClient = null;
                isMonitoringIncomingCalls = false;
                lbError.Text = ex.Message;
            }

            return col;
        }

        /// <summary>
        /// Clears the incoming flag only for the conversation that set it; other removed
        /// conversations leave it unchanged.
        /// </summary>
        private void ConversationManager_ConversationRemoved(object sender, Microsoft.Lync.Model.Conversation.ConversationManagerEventArgs e)
        {
            if (e.Conversation == incomingCallConversation)
            {
                incomingCallDetected = false;
            }
        }
        /// <summary>
        /// True when the conversation has an audio/video modality whose state value is nonzero.
        /// </summary>
        private bool ContainsAVCall(Microsoft.Lync.Model.Conversation.Conversation c) // AV call = audio or video call
        {
            return c.Modalities.ContainsKey(Microsoft.Lync.Model.Conversation.ModalityTypes.AudioVideo)
                && ((int)c.Modalities[Microsoft.Lync.Model.Conversation.ModalityTypes.AudioVideo].State != 0);
        }
        /// <summary>
        /// Records the newest AV conversation, replacing any earlier one, and polls straight away.
        /// </summary>
        private void ConversationManager_ConversationAdded(object sender, Microsoft.Lync.Model.Conversation.ConversationManagerEventArgs e)
        {

            if (ContainsAVCall(e.Conversation))
            {
                incomingCallDetected = true;
                incomingCallConversation = e.Conversation;
                incomingCallerId = e.Conversation.Properties[Microsoft.Lync.Model.Conversation.ConversationProperty.CallerDisplayName].ToString();

                // Invoke runs the poll synchronously on the panel's dispatcher thread, where
                // lbError and the lights may be used, and blocks the event's thread until it
                // finishes.
                this.Dispatcher.Invoke(() =>
                {
                    UpdateStatus();
                });
            }
        }

        /// <summary>
        /// Maps a light name to an availability and publishes it, swallowing every failure; an
        /// unknown name publishes Free.
        /// </summary>
        private void SetLyncStatus(string status)
        {
            try
            {
                if (lyncClient == null)
                {
                    // A client obtained here gets its conversation handlers only on the next
                    // signed-in poll, since only GetLyncStatus attaches them.
                    lyncClient = Microsoft.Lync.Model.LyncClient.GetClient();
                }




                if (lyncClient == null)
                    return;
                ContactAvailability newAvail= ContactAvailability.None;


                switch (status)
                {
                    case "green":
                        newAvail = ContactAvailability.Free;
                        break;
                    case "yellow":
                        newAvail =  ContactAvailability.Away;
                        break;
                    case "red":
                        newAvail =  ContactAvailability.Busy;
                        break;
                    default:
                        newAvail = ContactAvailability.Free;
                        break;
                }

                // Publishing happens only while signed in, and BeginPublishContactInformation is
                // started with no callback, so its outcome is not observed here.
                if (lyncClient.State == ClientState.SignedIn)
                {
                    Dictionary<PublishableContactInformationType, object> dictInfo = new Dictionary<PublishableContactInformationType, object>();

                    //Set presence state
                    dictInfo.Add(PublishableContactInformationType.Availability, newAvail);

                    //Publish contact information to source contact to notify the others who have subscribed to source contact +
                    //This will show the selected presence state in the local contact card.
                    lyncClient.Self.BeginPublishContactInformation(dictInfo, null, null);


                }


            }
            catch
            {

            }

        }


    }

}
