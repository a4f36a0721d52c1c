namespace RenbeTo.Beltetix.Misc
{
    public static class BitShifting
    {
        /// <summary>
        /// Shifts right by a positive count and left by a negative one. A count of 64 or more
        /// either way shifts every bit out and gives 0.
        /// </summary>
        public static ulong Shift(ulong value, sbyte count)
        {
            if (count >= 64 || count <= -64)
            {
                return 0;
            }
            return count >= 0 ? value >> count : value << -count;
        }
    }
}
