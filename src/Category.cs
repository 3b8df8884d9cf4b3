using System.Collections.Generic;

/// <summary>
/// One atlas category of a planet: its name and the indexes of the features filed under it.
/// </summary>
public class Category
{
    public string name;
    public List<int> fdIndexes = new List<int>();
}
