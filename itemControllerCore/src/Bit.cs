/*
 * Helpers that test, set or clear one bit at a 0-based index in an int or uint. An index outside 0
 * to 31 is ignored: IsSet returns false, and Set or Unset return the value unchanged.
 */
namespace item.ControllerCore
{
    public static class Bit
    {
        public static bool IsSet(int value, int bit)
        {
            if (bit < 0 || bit > 31)
                return false;
            return ((value & (1 << bit)) != 0);
        }

        public static int Set(int value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;
            return value | (1 << bit);
        }

        public static int Unset(int value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;
            // Example: Unset(14, 2) masks 0b1110 with ~0b0100 and returns 0b1010, which is 10.
            return value & ~(1 << bit);
        }

        public static bool IsSet(uint value, int bit)
        {
            if (bit < 0 || bit > 31)
                return false;
            return ((value & (1 << bit)) != 0);
        }

        public static uint Set(uint value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;
            return value | (uint)(1 << bit);
        }

        public static uint Unset(uint value, int bit)
        {
            if (bit < 0 || bit > 31)
                return value;
            return value & ~(uint)(1 << bit);
        }
    }
}
