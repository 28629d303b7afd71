/*
 * Keeps the user's saved Slack statuses in memory and in a TOML file under local application data.
 * Each status is a text and emoji pair with a colour. The constructor loads the file, drops
 * duplicate entries and requests a save; saves are throttled through a subject and written only
 * while the user is signed in. Add, Remove and ChangeStatusColor edit the list in place and
 * announce each change through the messenger. Signing out clears the list and deletes the file.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.utils;
using Alvonix.Security.Messages;
using PluginSlack.Messages;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Tomlyn;
using Tomlyn.Model;

namespace PluginSlack.Utils;

public class StatusCache : ObservableRecipient, IRecipient<AuthStateChangedMessage>
{
    private static readonly ILogger Log = Serilog.Log.ForContext("Tag", "PluginSlack:StatusCache");
    /// <summary>
    /// Lazy creation uses the public parameterless constructor, so Instance builds one shared cache
    /// on first use.
    /// </summary>
    private static readonly Lazy<StatusCache> LazyInstance = new();

    private static readonly string ApplicationDataPath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ralvinix\\Alvonix\\Slack");
    private static readonly string CachePath = Path.Combine(ApplicationDataPath, "status-cache.toml");
    
    /// <summary>
    /// Unknown keys in the file are ignored when it is read, instead of failing the load.
    /// </summary>
    private static readonly TomlModelOptions TomlOptions = new()
    {
        IgnoreMissingProperties = true
    };

    public static StatusCache Instance => LazyInstance.Value;

    private CacheModel CacheModel { get; }
    private List<StatusModel> Statuses => CacheModel.Statuses;

    private readonly Subject<Unit> _saveRequestSubject = new();
    /// <summary>
    /// Allows only one file write at a time.
    /// </summary>
    private readonly SemaphoreSlim _saveQueueSemaphore = new(1);
    /// <summary>
    /// Starts false, so saves that fire before the first signed-in message are dropped.
    /// </summary>
    private bool _signedIn;

    public StatusCache()
    {
        // Throttle waits for one second with no new request. Requests at 0, 0.4 and 0.8 s produce
        // a single save at about 1.8 s.
        _saveRequestSubject
            .Throttle(TimeSpan.FromSeconds(1))
            .Subscribe(_ => Save());

        CacheModel = InitializeCache();
        RemoveDuplicates();
        IsActive = true;
    }

    private void RemoveDuplicates()
    {
        // Distinct uses StatusModel equality on text and emoji only and keeps the first
        // occurrence. Of two entries that differ only in colour, the earlier colour survives.
        CacheModel.Statuses = Statuses.Distinct().ToList();
        RequestSave();
    }

    public ReadOnlyCollection<StatusModel> GetStatuses()
    {
        // The read-only wrapper sits over the live list, so later edits show through it.
        return Statuses.AsReadOnly();
    }

    /// <summary>
    /// Returns false and changes nothing when the text and emoji pair is already stored; ColorHex
    /// plays no part in the match.
    /// </summary>
    public bool Add(string text, string emojiUnicode, string colorHex)
    {
        if (Has(text, emojiUnicode))
        {
            return false;
        }
        
        Statuses.Add(new StatusModel
        {
            Text = text,
            EmojiUnicode = emojiUnicode,
            ColorHex = colorHex
        });
                
        Messenger.Send(new SlackStatusAdded(text, emojiUnicode, colorHex));

        return true;
    }
    
    public bool Has(string text, string emojiUnicode)
    {
        return Statuses.Any(x => x.Text == text && x.EmojiUnicode == emojiUnicode);
    }

    public bool Remove(string text, string emojiUnicode)
    {
        var status = Statuses.FirstOrDefault(x => x.Text == text && x.EmojiUnicode == emojiUnicode);
        if (status == null)
        {
            return false;
        }
        
        Statuses.Remove(status);

        Messenger.Send(new SlackStatusRemoved(text, emojiUnicode));
        
        return true;
    }

    /// <summary>
    /// Only existing entries are updated; returns false when the pair is not stored.
    /// </summary>
    public bool ChangeStatusColor(string text, string emojiUnicode, string colorHex)
    {
        var status = Statuses.FirstOrDefault(x => x.Text == text && x.EmojiUnicode == emojiUnicode);
        if (status == null)
        {
            return false;
        }
        
        status.ColorHex = colorHex;

        Messenger.Send(new SlackStatusColorUpdated(text, emojiUnicode, colorHex));

        return true;
    }

    /// <summary>
    /// Changes the colour of a stored pair or adds a new one. For example, a stored pair with
    /// "#FF0000" only changes its colour and sends SlackStatusColorUpdated.
    /// </summary>
    public bool CreateOrChange(string text, string emojiUnicode, string colorHex)
    {
        return Has(text, emojiUnicode) ? ChangeStatusColor(text, emojiUnicode, colorHex) : Add(text, emojiUnicode, colorHex);
    }

    /// <summary>
    /// A missing file gives an empty model. So does a parse failure, which is logged with its
    /// diagnostics, and any exception while reading.
    /// </summary>
    private static CacheModel InitializeCache()
    {
        if (!File.Exists(CachePath))
        {
            return new CacheModel();
        }

        CacheModel? cacheModel;
        try
        {
            if (!Toml.TryToModel(File.ReadAllText(CachePath), out cacheModel, out var diagnostics, options: TomlOptions)
                || cacheModel is null)
            {
                Log.Debug("Failed to load cache: {@D}", diagnostics);
                cacheModel = new CacheModel();
            }

        }
        catch
        {
            return new CacheModel();
        }
        
        // After a load the model is written straight back. The file then holds exactly what was
        // loaded, or an empty model when parsing failed.
        File.WriteAllText(CachePath, Toml.FromModel(cacheModel, TomlOptions));
        
        return cacheModel;
    }

    public void RequestSave()
    {
        Log.Debug("Requesting save");
        _saveRequestSubject.OnNext(Unit.Default);
    }

    private void Save()
    {
        // Nothing is written while signed out.
        if (!_signedIn)
        {
            return;
        }

        _saveQueueSemaphore.Wait();
        try
        {
            Log.Debug("Saving");
            
            // The folder is created on the first save.
            if (!Directory.Exists(ApplicationDataPath))
            {
                Directory.CreateDirectory(ApplicationDataPath);
            }
            
            File.WriteAllText(CachePath, Toml.FromModel(CacheModel, TomlOptions));
            
            Log.Debug("Saved");
        }
        catch (Exception e)
        {
            // A failed write keeps the throttled subscription alive, so later requests still save.
            Log.Warning(e, "Failed to save");
        }
        finally
        {
            _saveQueueSemaphore.Release();
        }
    }
    
    public void Receive(AuthStateChangedMessage message)
    {
        // Signing in only enables saving; signing out clears the list in memory and removes the
        // file.
        _signedIn = message.SignedIn;
        if (_signedIn)
        {
            return;
        }
        
        Log.Debug("Clearing - user signed out");
        Statuses.Clear();
        if (File.Exists(CachePath))
        {
            File.Delete(CachePath);
        }
    }
}

public class CacheModel : ITomlMetadataProvider
{
    TomlPropertiesMetadata? ITomlMetadataProvider.PropertiesMetadata { get; set; }
    public List<StatusModel> Statuses { get; set; } = new();
}

/// <summary>
/// Equality and hash use only text and emoji, matching Has and Remove. Two entries that differ only
/// in colour count as the same status.
/// </summary>
public class StatusModel : ITomlMetadataProvider, IEquatable<StatusModel>
{
    TomlPropertiesMetadata? ITomlMetadataProvider.PropertiesMetadata { get; set; }
    
    /// <summary>
    /// Default colour for a status created or loaded without one.
    /// </summary>
    public string ColorHex { get; set; } = "#FFFF00";

    public string Text { get; init; } = null!;
    public string EmojiUnicode { get; init; } = null!;

    public bool Equals(StatusModel? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Text == other.Text && EmojiUnicode == other.EmojiUnicode;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj.GetType() == GetType() && Equals((StatusModel)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Text, EmojiUnicode);
    }
}
