/*
 * View model for one recent status card, with send and remove commands and a colour kept in the
 * shared status cache. Each card follows the shared countdown to show the whole seconds left.
 * Sending turns the card's send command off until CanSend is set again. Removing turns the remove
 * command off for good and asks the list, through the messenger, to drop the card.
 */
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.analytics;
using QuaveBex.utils;
using PluginSlack.Messages;
using PluginSlack.Models;
using PluginSlack.Utils;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace PluginSlack.ViewModels
{
    public partial class StatusCard : ObservableRecipient
    {
        public SlackStatus Status { get; }
        
        private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;
        private readonly CountdownService _countdownService;
        private readonly StatusCache _statusCache = StatusCache.Instance;

        /// <summary>
        /// The attribute re-evaluates SendStatusCommand whenever CanSend changes, so the command's
        /// availability follows the flag.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SendStatusCommand))]
        private bool _canSend = true;
        
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(RemoveStatusCommand))]
        private bool _removing;

        [ObservableProperty]
        private Color _associatedColor;
        
        /// <summary>
        /// Shows "5" until the first tick arrives.
        /// </summary>
        [ObservableProperty]
        private string _timeLeft = "5";
        
        [ObservableProperty]
        private bool _isCurrent;

        public StatusCard(SlackStatus status, Color associatedColor, CountdownService countdownService)
        {
            Status = status;
            _associatedColor = associatedColor;
            _countdownService = countdownService;
            // Every card subscribes to the shared countdown, so all cards show the same time left.
            // The handler is removed when the card is removed.
            _countdownService.CountdownTick += OnCountdownTick;
        }
        
        private void OnCountdownTick(object sender, TimeSpan timeRemaining)
        {
            // Seconds round up: 4.2 s left shows "5", 0.3 s shows "1", and the final zero tick
            // shows "0".
            _dispatcher.Invoke(() => 
                TimeLeft = Convert.ToInt32(Math.Ceiling(timeRemaining.TotalMilliseconds / 1000)).ToString());
        }
        
        private bool CanRemoveStatus() => !Removing;
        
        [RelayCommand(CanExecute = nameof(CanRemoveStatus))]
        private void RemoveStatus()
        {
            Removing = true;
            _countdownService.CountdownTick -= OnCountdownTick;
            Messenger.Send(new RequestStatusRemoval(Status.Text, Status.EmojiUnicode));
            
            // The list drops the card whatever the cache holds; saving and the analytics event
            // follow only when the cache's Remove returns true.
            if (!_statusCache.Remove(Status.Text, Status.EmojiUnicode))
            {
                return;
            }
            
            _statusCache.RequestSave();
            AnalyticsClient.Instance.SendEvent("/", "slack-remove-status-click").Forget();
        }
        
        private bool CanSendStatus() => CanSend;

        [RelayCommand(CanExecute = nameof(CanSendStatus))]
        private void SendStatus()
        {
            // Cleared before sending, so the command cannot run again until CanSend is set back,
            // as the list does when the countdown finishes.
            CanSend = false;
            Messenger.Send(new RequestSendStatus(Status.Text, Status.EmojiUnicode));
            
            AnalyticsClient.Instance.SendEvent("/", "slack-send-status-click").Forget();
        }

        /// <summary>
        /// The constructor assigns the backing field directly, so this runs only for later colour
        /// changes and creating a card writes nothing to the cache.
        /// </summary>
        partial void OnAssociatedColorChanged(Color value)
        {
            if (!_statusCache.CreateOrChange(Status.Text, Status.EmojiUnicode, value.ToHex()))
            {
                return;
            }

            _statusCache.RequestSave();
            AnalyticsClient.Instance.SendEvent("/", "slack-status-color-changed").Forget();
        }
    }
    
    public class DesignStatusCard : StatusCard
    {
        public DesignStatusCard() : base(SlackStatus.FromEmoji("Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Aenean commodo ligula eget dolor. Aenean m", "🚦"), Colors.Red, new CountdownService(TimeSpan.FromSeconds(5)))
        {
        }
    }
}
