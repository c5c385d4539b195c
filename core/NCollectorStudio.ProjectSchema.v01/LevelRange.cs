using System;
using System.Collections.Generic;
using System.Globalization;

namespace NCollectorStudio.ProjectSchema.v01
{
    /// <summary>
    /// A set of crawl levels written as the user typed it, for instance "1-2", "3" or "2,4-5". An
    /// empty expression means every level.
    /// </summary>
    public class LevelRange
    {
        private readonly List<Tuple<int, int>> _ranges = new List<Tuple<int, int>>();

        private LevelRange(string originalInput)
        {
            OriginalInput = originalInput ?? string.Empty;
        }

        /// <summary>
        /// The expression as it was given; empty for every level.
        /// </summary>
        public string OriginalInput { get; private set; }

        /// <summary>
        /// Parses a level expression of numbers and ranges separated by commas. Throws
        /// FormatException for any other text.
        /// </summary>
        public static LevelRange Parse(string expression)
        {
            var range = new LevelRange(expression == null ? string.Empty : expression.Trim());
            foreach (var part in range.OriginalInput.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var bounds = part.Split('-');
                if (bounds.Length > 2)
                {
                    throw new FormatException(string.Format("\"{0}\" is not a level range.", part));
                }
                var from = int.Parse(bounds[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture);
                var to = bounds.Length == 2 ? int.Parse(bounds[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture) : from;
                range._ranges.Add(Tuple.Create(Math.Min(from, to), Math.Max(from, to)));
            }
            return range;
        }

        /// <summary>
        /// True when the level lies inside one of the ranges, or when the expression is empty.
        /// </summary>
        public bool Contains(int level)
        {
            if (_ranges.Count == 0)
            {
                return true;
            }
            foreach (var range in _ranges)
            {
                if (level >= range.Item1 && level <= range.Item2)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
