/*
 * Keeps the observable list of recent status cards, driven by messenger messages. Signing in fills
 * the list from the saved status cache and signing out clears it. Each batch of recent
 * notifications rebuilds the list, reusing cards that match, and a removal request drops one
 * matching card. The shared countdown disables sending on every card while it runs and enables it
 * again when it finishes. After each rebuild, the last reported current status is highlighted.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Serilog;
using PluginSlack.Messages;
using PluginSlack.Models;
using PluginSlack.Utils;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace PluginSlack.ViewModels;

public class RecentStatusList : ObservableRecipient, 
    IRecipient<SlackAuthStateChanged>, 
    IRecipient<IncomingRecentNotifications>, 
    IRecipient<CurrentStatusChanged>,
    IRecipient<RequestStatusRemoval>
{
    public ObservableCollection<StatusCard> RecentStatuses { get; } = new();
    /// <summary>
    /// Passed to every card, so all cards show the same time left.
    /// </summary>
    protected readonly CountdownService CountdownService;

    /// <summary>
    /// Computed from the collection, so each method that changes RecentStatuses raises its change
    /// notification by hand.
    /// </summary>
    public bool HasStatuses => RecentStatuses.Count > 0;
    
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;
    private readonly StatusCache _statusCache = StatusCache.Instance;
    
    private SlackStatus _currentStatus = SlackStatus.Empty();
    
    public RecentStatusList(CountdownService countdownService)
    {
        CountdownService = countdownService;
        CountdownService.CountdownStarted += OnCountdownStarted;
        CountdownService.CountdownFinished += OnCountdownFinished;
        IsActive = true;
    }
    
    private void OnCountdownStarted(object sender, EventArgs e)
    {
        // Runs on the UI thread, since the countdown events can be raised from whatever thread
        // calls Start or Stop.
        _dispatcher.Invoke(() =>
        {
            SetCanSend(false);
        });
    }
    
    private void OnCountdownFinished(object sender, EventArgs e)
    {
        _dispatcher.Invoke(() =>
        {
            SetCanSend(true);
        });
    }
    
    private void LoadSavedColors()
    {
        foreach (var status in _statusCache.GetStatuses())
        {
            // Each saved entry stores a hex colour, so a restored card keeps the colour chosen for
            // it earlier.
            RecentStatuses.Add(new StatusCard(SlackStatus.FromUnicode(status.Text, status.EmojiUnicode), Color.FromArgb(status.ColorHex), CountdownService));
        }
        
        OnPropertyChanged(nameof(HasStatuses));
    }
    
    private void UpdateStatusHighlight(SlackStatus status)
    {
        foreach (var statusCard in RecentStatuses)
        {
            // Matching uses SlackStatus.Equals, and every card that is not equal has its highlight
            // cleared.
            if (statusCard.Status.Equals(status))
            {
                statusCard.IsCurrent = true;
            }
            else
            {
                statusCard.IsCurrent = false;
            }
        }
    }
    
    private void SetCanSend(bool canSend)
    {
        foreach (var statusCard in RecentStatuses)
        {
            statusCard.CanSend = canSend;
        }
    }
    
    public void Receive(SlackAuthStateChanged message)
    {
        if (message.Authenticated)
        {
            LoadSavedColors();
            return;
        }

        _dispatcher.Invoke(() =>
        {
            RecentStatuses.Clear();
            OnPropertyChanged(nameof(HasStatuses));
        });
    }

    public void Receive(IncomingRecentNotifications message)
    {
        foreach (var notification in message.Notifications)
        {
            Log.Debug("Slack: {Message}", notification.Text);
        }
        
        _dispatcher.Invoke(() =>
        {
            var statuses = message.Notifications.Select(notification => SlackStatus.FromUnicode(notification.Text, notification.CodepointEmoji)).ToList();
            
            // The old cards are copied before clearing, so matching ones can be reused with their
            // colour and state.
            var currentStatuses = new List<StatusCard>(RecentStatuses);

            RecentStatuses.Clear();
            OnPropertyChanged(nameof(HasStatuses));
            
            if (statuses.Count == 0)
            {
                return;
            }
            
            // Old cards A (red) and B with incoming B and C give B as it was, then a new yellow C;
            // A is dropped.
            foreach (var card in statuses.Select(status => currentStatuses.FirstOrDefault(s => s.Status.Equals(status)) ?? new StatusCard(status, Colors.Yellow, CountdownService)))
            {
                RecentStatuses.Add(card);
            }
            
            OnPropertyChanged(nameof(HasStatuses));
            
            // This class stores CurrentStatusChanged without touching the cards, so the highlight
            // follows it only here.
            UpdateStatusHighlight(_currentStatus);
        });
    }
    
    public void Receive(CurrentStatusChanged message)
    {
        _currentStatus = message.Status;
    }
    
    public void Receive(RequestStatusRemoval message)
    {
        var status = SlackStatus.FromUnicode(message.Text, message.EmojiUnicode);

        // A request with no matching card changes nothing and raises no notification.
        var toRemove = RecentStatuses.FirstOrDefault(s => s.Status.Equals(status));
        if (toRemove is not null)
        {
            RecentStatuses.Remove(toRemove);
            OnPropertyChanged(nameof(HasStatuses));
        }
    }
}

public class DesignRecentStatusList : RecentStatusList
{
    /// <summary>
    /// Design-time data: a five-second countdown and two sample cards, one of them with long text.
    /// </summary>
    public DesignRecentStatusList() : base(new CountdownService(TimeSpan.FromSeconds(5)))
    {
        RecentStatuses.Add(new StatusCard(SlackStatus.FromEmoji("Test Recent", "🚦"), Colors.Red, CountdownService));
        RecentStatuses.Add(new StatusCard(SlackStatus.FromEmoji("Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Aenean commodo ligula eget dolor. Aenean m", "🤽‍♂️"), Colors.Red, CountdownService));
        OnPropertyChanged(nameof(HasStatuses));
    }
}
