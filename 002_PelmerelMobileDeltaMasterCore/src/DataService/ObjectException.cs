using System;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    /// <summary>
    /// The object with this ID could not be loaded; InnerException tells why.
    /// </summary>
    public class ObjectException : Exception
    {
        public ID ID { get; }

        public ObjectException(ID id) : this(null, id)
        {
        }

        public ObjectException(Exception inner, ID id) : base("Object " + id + " could not be loaded", inner)
        {
            ID = id;
        }
    }
}
