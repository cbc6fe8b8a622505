/*
 * Orders database objects: SortItem sorts by cost, highest first, and SortItemComparer chooses
 * name, cost, cost-per-size or size order from sortMode.
 */
using System;
using System.Collections.Generic;

using SqlCodeGuard.Core.Database;

internal sealed class SortItem: IComparable
{
  internal DatabaseObject Target;
  internal double Cost;
  internal int Size;

  public int CompareTo(object obj)
  {
    // The cast throws for null or for any other type.
    var other = (SortItem)obj;
    if (this.Cost == other.Cost) return 0;
    // Descending order: cost 5 against cost 3 returns -1, so 5 sorts first.
    return this.Cost > other.Cost ? -1 : 1;
  }
}

internal sealed class SortItemComparer: IComparer<SortItem>
{
  public int Compare(SortItem x, SortItem y)
  {
    switch (this.sortMode)
    {
      case 0: return this.CompareByName(x, y);
      case 1: return this.CompareByCost(x, y);
      case 2: return this.CompareByCostULoad(x, y);
      case 3: return this.CompareBySize(x, y);
      // Any other mode treats all items as equal.
      default: return 0;
    }
  }

  public SortItemComparer()
  {
    sortMode = 0; 
  }

  private int CompareByName(SortItem x, SortItem y)
  {
    return x.Target.Name.ThreePartName.CompareTo(y.Target.Name.ThreePartName);
  }

  private int CompareByCost(SortItem x, SortItem y)
  {
    if (x.Cost == y.Cost) 
      return 0;

    if (x.Cost > y.Cost)
      return -1;

    return 1;
  }

  private int CompareByCostULoad(SortItem x, SortItem y)
  {
    // A size of zero gives a ratio of 0 instead of dividing. Cost 9 with size 3 gives 3.0, which
    // ranks above cost 10 with size 4 at 2.5.
    var xRatio = x.Size == 0 ? 0.0 : x.Cost * 1.0 / x.Size;
    var yRatio = y.Size == 0 ? 0.0 : y.Cost * 1.0 / y.Size; 
    
    if (xRatio == yRatio)
      return 0;

    if (xRatio > yRatio)
      return -1;

    return 1;
  }

  private int CompareBySize(SortItem x, SortItem y)
  {
    if (x.Size == y.Size) 
      return 0;

    if (x.Size > y.Size)
      return -1;

    return 1;
  }

  internal int sortMode;
}
