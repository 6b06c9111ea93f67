namespace Scanner.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using Dralaren.Acquisition;

/// <summary>
/// Wrap a set of tiles stored as two-dimensional 2-d arrays indexed by color.
/// </summary>
/// <typeparam name="T">The type of the data in the image tile.</typeparam>
public class TilesTable<T>
{
    /// <summary>
    /// A dictionary keyed by the color of the elements in the provided rows.
    /// </summary>
    private Dictionary<ColorWheelColor, List<ImageTile<T[]>[]>> table;

    /// <summary>
    /// Initializes a new instance of the <see cref="TilesTable{T}"/> class.
    /// </summary>
    public TilesTable()
    {
        this.table = new Dictionary<ColorWheelColor, List<ImageTile<T[]>[]>>();
    }

    /// <summary>
    /// Adds a sample row of colored tiles to the table.
    /// </summary>
    /// <param name="c">The color to associate with the row.</param>
    /// <param name="row">The row of tiles to associate with the color.</param>
    public void AddRow(ColorWheelColor c, IEnumerable<ImageTile<T[]>> row)
    {
        if (!this.table.ContainsKey(c))
        {
            this.table[c] = new List<ImageTile<T[]>[]>();
        }

        // The row is copied to an array, so later changes to the source sequence do not affect it.
        this.table[c].Add(row.ToArray());
    }

    /// <summary>
    /// Returns one row of RGB values each tagged by the given color.
    /// </summary>
    /// <param name="index">The row index to find.</param>
    /// <exception cref="ArgumentException">If the colors have data remaining, then they should have equal amounts remaining.</exception>
    /// <returns>An array of image tiles corresponding to a single row of the acquisition process.</returns>
    public RgbTilesRow<T> GetRgbRow(int index)
    {
        var exceptionString = StringLocalizer.Get("TilesTable_GetRgbRow_ColorDataException");

        // Every bright-field color must exist and have the requested row before a row is built,
        // giving one clear error instead of a KeyNotFoundException.
        foreach (var color in DataUtilitiesBase.BrightFieldColors)
        {
            if (!this.table.ContainsKey(color))
            {
                throw new ArgumentException(string.Format(exceptionString, color));
            }

            if (this.table[color].Count <= index)
            {
                throw new ArgumentException(string.Format(StringLocalizer.Get("TilesTable_GetRgbRow_ColorRangeException"),
                                                          index,
                                                          this.table[color].Count,
                                                          color));
            }
        }

        // Red, green and blue are read directly, which assumes BrightFieldColors covers those
        // three; a negative index still throws from the list.
        return new RgbTilesRow<T>(this.table[ColorWheelColor.Red][index],
                                  this.table[ColorWheelColor.Green][index],
                                  this.table[ColorWheelColor.Blue][index]);
    }
}
