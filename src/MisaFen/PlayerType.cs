/*
 * Represents the two sides of a match with two cached instances. It converts implicitly to and
 * from int, and its ! operator flips a side. PlayerType defines no Equals or GetHashCode, so
 * comparisons and dictionary lookups go by reference.
 */
namespace MisaFen
{
    [System.Serializable]
    public class PlayerType
    {
        private static PlayerType user;
        private static PlayerType opponent;
        /// <summary>
        /// A public constructor creates an instance that is not the cached User or Opponent, so it
        /// won't match them as a dictionary key even with the same value.
        /// </summary>
        public PlayerType(int value)
        {
            iValue = value;
        }

        public static PlayerType User
        {
            get
            {
                // Created on first read and reused afterwards, so every read of User returns the
                // same instance.
                if (user == null)
                {
                    user = new PlayerType(0);
                }
                return user;
            }
        }

        public static PlayerType Opponent
        {
            get
            {
                if (opponent == null)
                {
                    opponent = new PlayerType(1);
                }
                return opponent;
            }
        }

        /// <summary>
        /// The first and second player: the same instances as User and Opponent.
        /// </summary>
        public static PlayerType PlayerOne { get { return User; } }
        public static PlayerType PlayerTwo { get { return Opponent; } }

        private int iValue;
        public int IntValue
        {
            get { return iValue; }
        }

        public static implicit operator int(PlayerType pt)
        {
            return pt.IntValue;
        }

        /// <summary>
        /// Only 0 maps to User; every other value maps to Opponent, so 5 or -1 gives Opponent.
        /// </summary>
        public static implicit operator PlayerType(int ivalue)
        {
            return (ivalue == 0) ? User : Opponent;
        }

        public static PlayerType operator ! (PlayerType pt)
        {
            // Flips on the stored int: a value of 0 gives Opponent, and any nonzero value gives
            // User.
            return (pt.IntValue == 0) ? Opponent : User;
        }
    }
}
