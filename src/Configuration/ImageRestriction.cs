using System.Collections.Generic;
using System.Drawing;

namespace NCollector.Configuration
{
    /// <summary>
    /// A named pair of image dimension limits offered in the extensions wizard. X is the width and
    /// Y the height; 0 means no limit.
    /// </summary>
    public class ImageRestriction
    {
        private static readonly IList<ImageRestriction> _predefinedRestrictions = new[]
        {
            new ImageRestriction("No size restriction", new Point(0, 0), new Point(0, 0)),
            new ImageRestriction("Small images (up to 150 x 150)", new Point(0, 0), new Point(150, 150)),
            new ImageRestriction("Medium images (at least 300 x 300)", new Point(300, 300), new Point(0, 0)),
            new ImageRestriction("Large images (at least 800 x 600)", new Point(800, 600), new Point(0, 0)),
            new ImageRestriction("Wallpapers (at least 1280 x 720)", new Point(1280, 720), new Point(0, 0))
        };

        private ImageRestriction(string name, Point minimumDimension, Point maximumDimension)
        {
            Name = name;
            MinimumDimension = minimumDimension;
            MaximumDimension = maximumDimension;
        }

        /// <summary>
        /// The restrictions the user can choose from.
        /// </summary>
        public static IEnumerable<ImageRestriction> PredefinedRestrictions
        {
            get { return _predefinedRestrictions; }
        }

        /// <summary>
        /// The name shown in the list.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The smallest width (X) and height (Y) kept.
        /// </summary>
        public Point MinimumDimension { get; private set; }

        /// <summary>
        /// The largest width (X) and height (Y) kept.
        /// </summary>
        public Point MaximumDimension { get; private set; }

        /// <summary>
        /// The name, so that a list of restrictions shows it.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
