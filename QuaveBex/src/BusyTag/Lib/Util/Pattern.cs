/*
 * Holds LED pattern steps that map to snake_case JSON keys, and groups a named list of those
 * steps.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BusyTag.Lib.Util {
    /// <example>{"led_bits":1,"color":"#ff0000","speed":0,"delay":0}</example>
    public class PatternLine {
        /// <summary>
        /// Sets every field at once, in the same order as the JSON keys shown in the example.
        /// </summary>
        public PatternLine(int ledBits, string color, int speed, int delay) {
            this.ledBits = ledBits;
            this.color = color;
            this.speed = speed;
            this.delay = delay;
        }

        [JsonPropertyName("led_bits")]
        public int ledBits { get; set; }
        [JsonPropertyName("color")]
        public string color { get; set; }
        [JsonPropertyName("speed")]
        public int speed { get; set; }
        [JsonPropertyName("delay")]
        public int delay { get; set; }
    
    }

    /// <summary>
    /// Pairs a pattern name with its ordered lines; both properties are set only through this
    /// constructor.
    /// </summary>
    public class PatternListItem {
        public PatternListItem(string name, List<PatternLine> patternLines) {
            Name = name;
            PatternLines = patternLines;
        }
        
        public string Name { get; private set; }
        /// <summary>
        /// Keeps the same list reference that was passed in, so later changes to that list show
        /// through here.
        /// </summary>
        public List<PatternLine> PatternLines { get; private set; }
    }
}
