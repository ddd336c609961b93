/*
 * Identifies a model object by pairing a basic identifier with an object type, packed into one
 * 64-bit number that drives equality and the debug text.
 */
using System.Diagnostics;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ID : IID
    {
        public IBasicID BasicID { get; }
        public ObjectType ObjectType { get; }

        public ID(IBasicID basicID, ObjectType objectType)
        {
            BasicID = basicID;
            ObjectType = objectType;
        }

        public long AsNumber()
        {
            // The type fills the upper 32 bits; casting the basic number to uint stops a negative
            // value from overwriting them. For example, type 3 and basic 5 give 0x300000005.
            return ((long)ObjectType << 32) | (uint)BasicID.AsNumber();
        }

        public override bool Equals(object obj)
        {
            // Any IID with the same packed number counts as equal, whatever its class.
            return obj is IID && ((IID)obj).AsNumber() == AsNumber();
        }

        public static bool operator ==(ID id1, ID id2)
        {
            // Two nulls are equal; a null on either side alone is not.
            return (ReferenceEquals(id1, null) && ReferenceEquals(id2, null)) || (!ReferenceEquals(id1, null) && id1.Equals(id2));
        }

        public static bool operator !=(ID id1, ID id2)
        {
            return !(id1 == id2);
        }

        public override int GetHashCode()
        {
            return (BasicID.GetHashCode() ^ ObjectType.GetHashCode()) * 31;
        }

        public override string ToString()
        {
            return DebuggerDisplay;
        }

        public string DebuggerDisplay => $"[ID: {ObjectType}, {BasicID} ({AsNumber():x})]";
    }
}
