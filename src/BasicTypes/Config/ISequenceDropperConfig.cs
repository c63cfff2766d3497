/*
 * Names the sequence drop config file and exposes the list of sequence names to drop.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Config
{
    public interface ISequenceDropperConfig : IConfig
    {
        string SequenceDropConfigFile { get; }

        IList<string> SequenceDropList { get; }
    }
}
