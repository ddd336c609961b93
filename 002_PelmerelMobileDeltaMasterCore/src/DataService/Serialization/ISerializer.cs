/*
 * Converts an IBundle to and from text through a writer and a reader that the caller supplies.
 */
using System.IO;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public interface ISerializer
    {
        void Serialize(IBundle value, TextWriter textWriter);
        IBundle Deserialize(TextReader textReader);
    }
}
