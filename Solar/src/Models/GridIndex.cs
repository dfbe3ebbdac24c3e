/*
 * Immutable (I,J) cell coordinate with value equality, used as a dictionary key and printed as
 * I_J.
 */
using System.Diagnostics;

namespace Solar.Models
{
  [DebuggerDisplay("{I},{J}")]
  public readonly record struct GridIndex(int I, int J)
  {
    public override string ToString() => $"{I}_{J}";
    public GridIndex Add(int dI, int dJ) => new GridIndex(I + dI, J + dJ);
  }
}
