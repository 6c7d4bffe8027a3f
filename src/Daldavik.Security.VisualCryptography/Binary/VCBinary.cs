/*
 * Splits a byte into several shares and joins them back: XORing all shares gives the byte masked
 * with a key byte or with the seed passed to the constructor. The single-byte CreateShares
 * overloads split bit by bit. The array overloads call them for each position and store share c of
 * byte x at shares[c][x]. The JoinShares overloads XOR all shares at one position and then remove
 * the mask. Data split with the seed must be joined with a seed overload, and data split with a
 * key array must be joined with an overload taking that key array.
 */
using System.Security.Cryptography;
namespace Daldavik.Security.VisualCryptography
{
    public class VCBinary
    {      
        
        /// <summary>
        /// Mask XORed into the data by the overloads that take no key, so splitting and joining
        /// must use the same seed.
        /// </summary>
        private byte _seed;
        /// <summary>
        /// One generator shared by all calls; each random share bit comes only from the parity of
        /// one freshly drawn byte.
        /// </summary>
        private RandomNumberGenerator ran = RandomNumberGenerator.Create();
        public VCBinary(byte seed)
        {
            this._seed = seed;
        }


        /// <summary>
        /// Masks dat with key, then for each of the 8 bits draws random bits for the first
        /// noOfShares-1 shares and sets the last share's bit so the XOR of all shares equals the
        /// masked bit. With noOfShares 1 the inner loop is skipped and the only share is the masked
        /// byte. With 0 the write to shares[0] throws IndexOutOfRangeException.
        /// </summary>
        public byte[] CreateShares(byte dat, int noOfShares, byte key)
        {
            byte[] shares = new byte[noOfShares];

            bool isSet = true;
            byte[] arr = new byte[noOfShares];

            dat = (byte)(dat ^ key);
            for (int x = 0; x < 8; x++)
            {
                // check whether bit 'x' is zero or one
                if ((dat & (1 << x)) == 0)
                {
                    isSet = false;
                }
                else
                {
                    isSet = true;
                }

                int i;
                int count = 0;
                // When this loop ends, i is noOfShares-1, the index of the last share, which the
                // parity step below writes.
                for (i = 0; i < noOfShares - 1; i++)
                {
                    // The whole buffer is refilled on every pass, but only arr[i] is read.
                    ran.GetBytes(arr);

                    // generate a random byte
                    if (arr[i] % 2 == 0)  // if it is even number
                    {
                        // set bit 'x' to 0

                        shares[i] = (byte)(shares[i] & ((byte)~(1 << x)));
                    }
                    else
                    {
                        // set bit 'x' to 1
                        shares[i] = (byte)(shares[i] | ((byte)(1 << x)));
                        count++;
                    }

                }

                // count is the number of ones drawn, and the last bit fixes the parity. Example
                // with three shares and drawn bits 1 and 0, so count is 1: for a set bit the last
                // bit stays 0 and 1^0^0 = 1; for a clear bit it becomes 1 and 1^0^1 = 0.
                if (count % 2 == 0)
                {
                    if (isSet == true)
                    {
                        // set bit 'x' to 1
                        shares[i] = (byte)(shares[i] | (byte)(1 << x));
                    }


                }
                else
                {
                    //only if isSet==false
                    if (isSet == false)
                    {
                        shares[i] = (byte)(shares[i] | (byte)(1 << x));
                    }
                }
            }

            return shares;
        }

        /// <summary>
        /// Same bitwise split as the keyed overload, but the mask is the constructor seed.
        /// </summary>
        public byte[] CreateShares(byte dat, int noOfShares)
        {
            byte[] shares = new byte[noOfShares];

            bool isSet = true;
            byte[] arr = new byte[noOfShares];

            dat = (byte)(dat ^ _seed);
            for (int x = 0; x < 8; x++)
            {
                // check whether bit 'x' is zero or one
                if ((dat & (1 << x)) == 0)
                {
                    isSet = false;
                }
                else
                {
                    isSet = true;
                }

                int i;
                int count = 0;
                for (i = 0; i < noOfShares - 1; i++)
                {
                    ran.GetBytes(arr);

                    // generate a random byte
                    if (arr[i] % 2 == 0)  // if it is even number
                    {
                        // set bit 'x' to 0

                        shares[i] = (byte)(shares[i] & ((byte)~(1 << x)));
                    }
                    else
                    {
                        // set bit 'x' to 1
                        shares[i] = (byte)(shares[i] | ((byte)(1 << x)));
                        count++;
                    }

                }

                if (count % 2 == 0)
                {
                    if (isSet == true)
                    {
                        // set bit 'x' to 1
                        shares[i] = (byte)(shares[i] | (byte)(1 << x));
                    }


                }
                else
                {
                    //only if isSet==false
                    if (isSet == false)
                    {
                        shares[i] = (byte)(shares[i] | (byte)(1 << x));
                    }
                }
            }

            return shares;
        }

        /// <summary>
        /// Splits each byte with the next key byte, cycling through key, so a 3-byte key masks
        /// positions 0, 1, 2, 0 and so on. An empty key throws on first use.
        /// </summary>
        public byte[][] CreateShares(byte[] data, int noOfShares, byte[] key)
        {
            int ii = 0;


            byte[][] shares = new byte[noOfShares][];
            for (int i = 0; i < noOfShares; i++)
            {
                shares[i] = new byte[data.Length];
            }
            for (int x = 0; x < data.Length; x++)
            {
                if (ii == key.Length)
                {
                    ii = 0;
                }
                byte[] dat = CreateShares(data[x], noOfShares, key[ii++]);
                for (int c = 0; c < noOfShares; c++)
                {
                    shares[c][x] = dat[c];
                }
            }
            return shares;
        }

        /// <summary>
        /// Every byte is masked with the same seed; rows are indexed by share and columns by data
        /// position.
        /// </summary>
        public byte[][] CreateShares(byte[] data, int noOfShares)
        {
            byte[][] shares = new byte[noOfShares][];
            for (int i = 0; i < noOfShares; i++)
            {
                shares[i] = new byte[data.Length];
            }
            for (int x = 0; x < data.Length; x++)
            {

                byte[] dat = CreateShares(data[x], noOfShares);
                for (int c = 0; c < noOfShares; c++)
                {
                    shares[c][x] = dat[c];
                }
            }
            return shares;
        }
        /// <summary>
        /// XORs every share and then removes the seed, undoing the seed-based split of one byte. An
        /// empty array throws at shares[0].
        /// </summary>
        public byte JoinShares(byte[] shares)
        {
            int noOfShares = shares.Length;
            byte key = shares[0];
            for (int i = 1; i < noOfShares; i++)
            {

                key = (byte)(key ^ shares[i]);
            }

            key = (byte)(key ^ _seed);
            return key;
        }

        public byte[] JoinShares(byte[][] shares)
        {
            int noOfShares = shares.Length;

            // The output length comes from the first share row, so every other row must be at
            // least that long.
            byte[] reconstructedData = new byte[shares[0].Length];
            for (int i = 0; i < reconstructedData.Length; i++)
            {
                reconstructedData[i] = 0;

                for (int x = 0; x < noOfShares; x++)
                {
                    reconstructedData[i] = (byte)(reconstructedData[i] ^ shares[x][i]);

                }
                reconstructedData[i] = (byte)(reconstructedData[i] ^ _seed);
            }
            return reconstructedData;
        }

        /// <summary>
        /// XORs every share and then unmasks with key[0], because ii starts at 0 on each call. An
        /// empty key throws.
        /// </summary>
        public byte JoinShares(byte[] shares, byte[] key)
        {
            int ii = 0;
            int noOfShares = shares.Length;
            byte k = shares[0];
            for (int i = 1; i < noOfShares; i++)
            {

                k = (byte)(k ^ shares[i]);
            }
            if (ii == key.Length)
            {
                ii = 0;
            }
            k = (byte)(k ^ key[ii++]);
            return k;
        }

        /// <summary>
        /// Unmasks position i with key[i mod key.Length], matching the key cycling of the array
        /// CreateShares.
        /// </summary>
        public byte[] JoinShares(byte[][] shares, byte[] key)
        {
            int ii = 0;
            int noOfShares = shares.Length;

            byte[] reconstructedData = new byte[shares[0].Length];
            for (int i = 0; i < reconstructedData.Length; i++)
            {
                reconstructedData[i] = 0;

                for (int x = 0; x < noOfShares; x++)
                {
                    reconstructedData[i] = (byte)(reconstructedData[i] ^ shares[x][i]);

                }
                if (ii == key.Length)
                {
                    ii = 0;
                }
                reconstructedData[i] = (byte)(reconstructedData[i] ^ key[ii++]);
            }
            return reconstructedData;
        }
    }
}
