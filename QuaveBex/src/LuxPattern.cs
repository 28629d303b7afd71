/*
 * Describes one playable pattern by numeric ID, title and default repeat count. PlayCommand,
 * created on first access, sends an analytics event and starts LuxLight.PlayPattern without
 * awaiting it.
 */
using System.Windows.Input;
using QuaveBex.analytics;

namespace QuaveBex;

public class LuxPattern
{
    private ICommand? _playCommand;

    public ICommand PlayCommand
    {
        get
        {
            _playCommand ??= new RelayCommand(param =>
            {
                Play();
            });
            return _playCommand;
        }
    }

    private void Play()
    {
        AnalyticsClient.Instance.FireAndForgetSendEvent("/general", "pattern-played", new PatternPlayedDto() {PatternName = Title});

        LuxLight.PlayPattern(this).ConfigureAwait(false);
    }

    public int ID
    {
        get; set;
    }

    public string? Title
    {
        get; set;
    }

    public int PlayTimes
    {
        get; set;
    }
}
