using System;
using System.Security.Cryptography;

namespace BrariTro.Episode1.Controller.AI
{
	/// <summary>
	/// A pseudo-random number generator that returns evenly distributed numbers.
	/// </summary>
	public class PseudoRandom
	{
		/// <summary>
		/// The RNG that actually does the generating for us.
		/// </summary>
		private RandomNumberGenerator generator;

		/// <summary>
		/// Constructs a new pseudo random number generator.
		/// </summary>
		public PseudoRandom()
		{
			// set up our generator and data
            generator = new RNGCryptoServiceProvider();
			// The 0x104 (260) byte buffer leaves room for any offset taken from data[1]: the
			// largest offset is 255, and 255 + 4 bytes ends at index 258, so ToInt32 always stays
			// in range.
			data = new byte[0x104];
		}

		/// <summary>
		/// An array of bytes that we'll use for our data.
		/// </summary>
		private byte[] data;

		/// <summary>
		/// Gets the next 32-bit value.
		/// </summary>
		/// <returns>A random 32-bit signed integer.</returns>
		public int GetInt32()
		{
			// generate random data
			generator.GetBytes(data);

			// return the data as an int
            return BitConverter.ToInt32(data, data[1]);
		}

        /// <summary>
        /// Gets the next 32-bit value.
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>random 32-bit signed integer, between min and max</returns>
        public int GetInt32(int min, int max)
        {
            // The range is inclusive at both ends. For example, min 3 and max 5 ask GetInt32(3)
            // for a value from 0 to 2, and adding 3 gives 3, 4 or 5.
            int res = GetInt32(max - min + 1) + min;

            return res;
        }

        /// <summary>
        /// Gets the next 32-bit value.
        /// </summary>
        /// <param name="max">The maximum value of the random number.</param>
        /// <returns>A random 32-bit signed integer.</returns>
        public int GetInt32(int max)
        {
            // A max of 0 throws DivideByZeroException. The remainder takes the sign of the
            // dividend and its size is always below |max|, so negating it cannot overflow. The
            // result runs from 0 to |max| - 1.
            int res = GetInt32() % max;

            return ((res < 0) ? -res : res) ;
        }
	}
}
