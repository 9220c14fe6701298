/*
 * Placeholder loadable record whose Populate ignores the dictionary it receives.
 */
using System.Collections.Generic;

public class DummyData : LoadableData
{
    public DummyData()
    {
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        
    }
}
