using System.Collections.Generic;

namespace MHBridge
{
    /// <summary>
    /// A decoded ARKit take: per-frame float rows.
    /// </summary>
    /// <remarks>
    /// Rows are parallel to <see cref="columnNames"/>; <see cref="times"/> carries one timestamp per row (seconds), and
    /// <see cref="timesFromTimecode"/> records whether the clip supplied them itself.
    /// </remarks>
    public sealed class ArkitTake
    {
        /// <summary>Display name of the take, normally the imported file's name.</summary>
        public string name = "ARKit Take";

        /// <summary>The parsed column names, in file order.</summary>
        public string[] columnNames = new string[0];

        /// <summary>One float row per frame, parallel to <see cref="times"/> and <see cref="columnNames"/>.</summary>
        public readonly List<float[]> rows = new List<float[]>();

        /// <summary>One timestamp (seconds) per row, parallel to <see cref="rows"/>.</summary>
        public readonly List<float> times = new List<float>();

        /// <summary>The authored sample rate.</summary>
        public float fps = 60f;

        /// <summary>False when source drove the timeline at a nominal rate, in which case <see cref="times"/> are synthetic.</summary>
        public bool timesFromTimecode;

        /// <summary>Number of parsed frames.</summary>
        public int FrameCount => rows.Count;

        /// <summary>Number of columns in the take.</summary>
        public int ColumnCount => columnNames == null ? 0 : columnNames.Length;

        /// <summary>Duration of the take: the last frame's timestamp, in seconds. Zero for an empty take.</summary>
        public float Duration => times.Count <= 0 ? 0f : times[times.Count - 1];

        /// <summary>Locates a column by name, using the same key normalization as the ARKit mapping.</summary>
        /// <param name="columnName">The column to find.</param>
        /// <returns>The column index, or -1 when absent.</returns>
        public int IndexOfColumn(string columnName)
        {
            // A missing column list or an empty name is reported as absent rather than throwing.
            if (columnNames == null || string.IsNullOrEmpty(columnName))
            {
                return -1;
            }

            var key = MHArkitDefaultMapping.Key(columnName);
            for (var i = 0; i < columnNames.Length; i++)
            {
                // The first column that normalizes to the key is returned. Later columns with an
                // equivalent name can never be found.
                if (MHArkitDefaultMapping.Key(columnNames[i]) == key)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>Reads one cell's raw value, or 0 for any out-of-range frame or column.</summary>
        /// <param name="frame">Zero-based frame index.</param>
        /// <param name="column">Zero-based column index.</param>
        /// <returns>The raw float value, which may be nonfinite or negative.</returns>
        public float Value(int frame, int column)
        {
            // Out-of-range frames read as 0 instead of throwing, so callers can sample past either
            // end of the take.
            if (frame < 0 || frame >= rows.Count)
            {
                return 0f;
            }

            var row = rows[frame];
            // The column bound is checked against this row's own length, not ColumnCount. A short
            // row reads its missing trailing cells as 0.
            return column < 0 || column >= row.Length ? 0f : row[column];
        }
    }
}
