// Stand-in for ZGLib's ZBiDictionary: a one-to-one map looked up from either side, with only the
// members that FastFotoWin calls, written from those callers.
using System.Collections.Generic;

namespace ZGLib.Legacy
{
    public class ZBiDictionary<TLeft, TRight>
    {
        private readonly Dictionary<TLeft, TRight> _leftToRight = new Dictionary<TLeft, TRight>();
        private readonly Dictionary<TRight, TLeft> _rightToLeft = new Dictionary<TRight, TLeft>();

        /// <summary>
        /// A pair whose left or right side is already there replaces the old pair.
        /// </summary>
        public void Add(TLeft left, TRight right)
        {
            TRight oldRight;
            TLeft oldLeft;
            if (_leftToRight.TryGetValue(left, out oldRight))
                _rightToLeft.Remove(oldRight);
            if (_rightToLeft.TryGetValue(right, out oldLeft))
                _leftToRight.Remove(oldLeft);
            _leftToRight[left] = right;
            _rightToLeft[right] = left;
        }

        public bool ContainsRight(TRight right)
        {
            return _rightToLeft.ContainsKey(right);
        }

        public bool TryGetLeft(TRight right, out TLeft left)
        {
            return _rightToLeft.TryGetValue(right, out left);
        }

        public IEnumerable<TRight> GetRights()
        {
            return _rightToLeft.Keys;
        }
    }
}
