namespace Solar.Models;

/// <summary>
/// Represents a single cell within a <see cref="Grid"/>.
/// 
/// Each cell is uniquely identified by its grid-plane coordinates (<see cref="Index"/>)
/// and stores an associated height value that defines location along the Z axis.
/// 
/// The cell carries a lock flag that marks its height as finalized.
/// </summary>
public sealed class Cell
{
    /// <summary>
    /// The grid-based index of this cell, defining its position within the
    /// sampling grid in plane coordinates (X = I, Y = J).
    ///
    /// The <see cref="GridIndex"/> serves as the unique identifier of the cell
    /// and is used both for dictionary storage and geometric reconstruction
    /// via <see cref="Grid.GetPoint"/>.
    /// </summary>
    public GridIndex Index { get; internal init; }

    /// <summary>
    /// The vertical height of this cell along the Z axis.
    ///
    /// Defaults to 0.
    /// </summary>
    public double Height { get; set; } = 0d;

    /// <summary>
    /// Indicates whether the cell has been finalized and should be treated as immutable.
    /// </summary>
    public bool Locked { get; set; } = false;
}
