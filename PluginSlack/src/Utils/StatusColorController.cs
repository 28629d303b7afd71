/*
 * Chooses the light colour for the current Slack status and requests it through the messenger. It
 * tracks saved statuses with their colours, the status the user currently has, and the list of
 * recent statuses, all reloaded from StatusCache or reset on auth changes. The current status gets
 * its saved colour when it is among the recent statuses, yellow when it is recent but unsaved, and
 * black when it is empty or not recent. Writes to the saved map and the current status go through
 * the UI dispatcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics;
using PluginSlack.Generated;
using PluginSlack.Messages;
using PluginSlack.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace PluginSlack.Utils;

public class StatusColorController : ObservableRecipient,
    IRecipient<SlackStatusAdded>,
    IRecipient<RequestStatusRemoval>,
    IRecipient<SlackStatusColorUpdated>,
    IRecipient<IncomingStatusChange>,
    IRecipient<SlackAuthStateChanged>,
    IRecipient<IncomingRecentNotifications>
{
    /// <summary>
    /// Captured at construction, so an application with a dispatcher must exist when the controller
    /// is created.
    /// </summary>
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;
    private readonly StatusCache _statusCache = StatusCache.Instance;

    // Status and saved colour
    private readonly Dictionary<SlackStatus, Color> _savedStatuses = new();
    private SlackStatus _currentStatus = SlackStatus.Empty();
    private List<SlackStatus> _recentStatuses = new();

    public StatusColorController()
    {
        IsActive = true;
    }

    /// <summary>
    /// Rebuilds the saved map from the cache's stored text, emoji and colour hex.
    /// </summary>
    private void InitializeStatuses()
    {
        _savedStatuses.Clear();
        foreach (var cacheStatus in _statusCache.GetStatuses())
        {
            _savedStatuses.Add(SlackStatus.FromUnicode(cacheStatus.Text, cacheStatus.EmojiUnicode), Color.FromArgb(cacheStatus.ColorHex));
        }
    }

    /// <summary>
    /// Records the new saved status and, if it is the current one, applies its colour at once.
    /// </summary>
    public void Receive(SlackStatusAdded message)
    {
        var status = SlackStatus.FromUnicode(message.Text, message.EmojiUnicode);
        var color = Color.FromArgb(message.ColorHex);

        _dispatcher.Invoke(() =>
        {
            _savedStatuses.Add(status, color);
        });

        if (!status.Equals(_currentStatus))
        {
            return;
        }
        
        Messenger.Send(new RequestColorChange(color));
    }

    public void Receive(RequestStatusRemoval message)
    {
        var status = SlackStatus.FromUnicode(message.Text, message.EmojiUnicode);
        _dispatcher.Invoke(() =>
        {
            _savedStatuses.Remove(status);
        });

        if (!status.Equals(_currentStatus))
        {
            return;
        }
        
        // Without its saved colour a recent status falls back to yellow.
        Messenger.Send(new RequestColorChange(_recentStatuses.Contains(status) ? Colors.Yellow : Colors.Black));
    }

    /// <summary>
    /// Colour updates for statuses this controller has not saved are ignored.
    /// </summary>
    public void Receive(SlackStatusColorUpdated message)
    {
        var status = SlackStatus.FromUnicode(message.Text, message.EmojiUnicode);
        if (!_savedStatuses.ContainsKey(status))
        {
            return;
        }

        var color = Color.FromArgb(message.ColorHex);
        _dispatcher.Invoke(() =>
        {
            _savedStatuses[status] = color;
        });
        
        if (!status.Equals(_currentStatus))
        {
            return;
        }
        
        Messenger.Send(new RequestColorChange(color));
    }

    public void Receive(IncomingStatusChange message)
    {
        var status = SlackStatus.FromUnicode(message.Text, message.EmojiUnicode);
        
        _dispatcher.Invoke(() =>
        {
            _currentStatus = status;
        });

        // Empty statuses and statuses missing from the recent list turn the light black. That
        // includes a status that arrives before any recent list has been received.
        if (status.Equals(SlackStatus.Empty()) || !_recentStatuses.Contains(status))
        {
            Messenger.Send(new RequestColorChange(Colors.Black));
            return;
        }

        // A saved recent status uses its colour. An unsaved one gets null from TryGetValue and
        // falls back to yellow.
        _savedStatuses.TryGetValue(_currentStatus, out var color);
        color ??= Colors.Yellow;
        
        Messenger.Send(new RequestColorChange(color));
    }

    public void Receive(IncomingRecentNotifications message)
    {
        // Replaces the recent list and re-checks the current status against it, using the same
        // rules as an incoming status change.
        _recentStatuses = message.Notifications
            .Select(notification => SlackStatus.FromUnicode(notification.Text, notification.CodepointEmoji))
            .ToList();
        
        if (!_recentStatuses.Contains(_currentStatus))
        {
            Messenger.Send(new RequestColorChange(Colors.Black));
            return;
        }
        
        _savedStatuses.TryGetValue(_currentStatus, out var color);
        color ??= Colors.Yellow;
        
        Messenger.Send(new RequestColorChange(color));
    }

    public void Receive(SlackAuthStateChanged message)
    {
        // Signing in reloads saved statuses from the cache; signing out clears the saved map, the
        // current status and the recent list.
        _dispatcher.Invoke(() =>
        {
            if (message.Authenticated)
            {
                InitializeStatuses();
            }
            else
            {
                _savedStatuses.Clear();
                _currentStatus = SlackStatus.Empty();
                _recentStatuses.Clear();
            }
        });
    }
}
