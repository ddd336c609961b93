using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    /// <summary>
    /// An ID read back as the number ID.AsNumber wrote: the type in the upper 32 bits, the basic
    /// number in the lower 32.
    /// </summary>
    public class NumericID : IID
    {
        private readonly long _number;

        public NumericID(long number)
        {
            _number = number;
        }

        public ObjectType ObjectType => (ObjectType)(_number >> 32);

        public IBasicID BasicID => new NumericBasicID((int)_number);

        public long AsNumber() => _number;

        public override bool Equals(object obj) => obj is IID && ((IID)obj).AsNumber() == _number;

        public override int GetHashCode() => _number.GetHashCode();

        public override string ToString() => $"[NumericID: {_number:x}]";

        private class NumericBasicID : IBasicID
        {
            private readonly int _number;

            public NumericBasicID(int number)
            {
                _number = number;
            }

            public int AsNumber() => _number;
        }
    }
}
