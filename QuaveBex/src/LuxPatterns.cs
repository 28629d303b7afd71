/*
 * Lists the built-in patterns, and their IDs choose the branch in LuxLight.PlayPattern. IDs below
 * 100 are sequences, 101–107 are colored blinks, and 201–203 are waves. The list is not in ID
 * order: Police (ID 5) comes first.
 */
using System.Collections.Generic;

namespace QuaveBex;

public class LuxPatterns : List<LuxPattern>
{
    public LuxPatterns()
    {
        Add(new LuxPattern
        {
            ID = 5,
            Title = "Police",
            PlayTimes = 4
        });
        // ID 1 has no case of its own in PlayPattern and plays through that method's TrafficLights
        // default.
        Add(new LuxPattern
        {
            ID = 1,
            Title = "Traffic lights",
            PlayTimes = 1
        });
        Add(new LuxPattern
        {
            ID = 2,
            Title = "Random 1",
            PlayTimes = 1
        });
        Add(new LuxPattern
        {
            ID = 3,
            Title = "Random 2",
            PlayTimes = 1
        });
        Add(new LuxPattern
        {
            ID = 4,
            Title = "Random 3",
            PlayTimes = 1
        });
        Add(new LuxPattern
        {
            ID = 6,
            Title = "Random 4",
            PlayTimes = 1
        });
        Add(new LuxPattern
        {
            ID = 7,
            Title = "Random 5",
            PlayTimes = 1
        });
        Add(new LuxPattern
        {
            ID = 8,
            Title = "Rainbow",
            PlayTimes = 1
        });
        // The blink IDs each map to one color in PlayPattern; their default of 3 repeats is used
        // whenever a caller passes times = 0.
        Add(new LuxPattern
        {
            ID = 101,
            Title = "Red flashes",
            PlayTimes = 3
        });
        Add(new LuxPattern
        {
            ID = 102,
            Title = "Green flashes",
            PlayTimes = 3
        });
        Add(new LuxPattern
        {
            ID = 103,
            Title = "Blue flashes",
            PlayTimes = 3
        });
        Add(new LuxPattern
        {
            ID = 104,
            Title = "White flashes",
            PlayTimes = 3
        });
        Add(new LuxPattern
        {
            ID = 105,
            Title = "Yellow flashes",
            PlayTimes = 3
        });
        Add(new LuxPattern
        {
            ID = 106,
            Title = "Magenta flashes",
            PlayTimes = 3
        });
        Add(new LuxPattern
        {
            ID = 107,
            Title = "Cyan flashes",
            PlayTimes = 3
        });
        // IDs of 200 and above play as waves. ID 201 gets the sine default, while ID 203 switches
        // to a triangle wave.
        Add(new LuxPattern
        {
            ID = 201,
            Title = "Sea",
            PlayTimes = 5
        });
        Add(new LuxPattern
        {
            ID = 202,
            Title = "White wave",
            PlayTimes = 5
        });
        Add(new LuxPattern
        {
            ID = 203,
            Title = "Synthetic",
            PlayTimes = 5
        });
    }

    /// <summary>
    /// A linear search that returns the first pattern with a matching ID, or null. ID 1001 has no
    /// entry in this list, so it returns null.
    /// </summary>
    public LuxPattern? GetPatternById(int id)
    {
        foreach(LuxPattern pattern in this)
        {
            if (pattern.ID == id) return pattern;
        }
        return null;
    }

}
