using System;
using System.Text;
using System.Security.Cryptography;
namespace Wave.Preboot
{
    /// <summary>
    /// Key and passphrase helpers. A generated value is redrawn until the 16-byte key derived from
    /// it holds no zero byte.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// The key is the first 16 of SHA-1's 20 output bytes, hashed over the UTF-16 text, so "ab"
        /// hashes 4 bytes.
        /// </summary>
        public static byte[] CreateKeyByte_16(string passphrase)
        {
            SHA1 SHA1CSP = new SHA1CryptoServiceProvider();
            byte[] hash = SHA1CSP.ComputeHash(Encoding.Unicode.GetBytes(passphrase));
            SHA1CSP.Clear();
            byte[] key = new byte[16];
            for (int i = 0; i < 16; ++i)
                key[i] = hash[i];

            return key;
        }

        /// <summary>
        /// Check that a string doesnt have null vaues
        /// </summary>
        public static bool CheckNoNullVals(string passphrase)
        {
            // This tests the key derived from the string, not the characters of the string.
            byte[] key = Utils.CreateKeyByte_16(passphrase);
            foreach (byte b in key)
            {
                if (b == 0)
                    return false;
            }
            return true;
        }

        public static bool CheckNoNullVals(byte[] passphrase)
        {
            foreach (byte b in passphrase)
            {
                if (b == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Fixes the issue of failing passphrase generationg 
        /// because of nulls in the generated password
        /// </summary>
        public static byte[] GenPPhraseKeyByte_16()
        {
            SHA1 SHA1CSP = new SHA1CryptoServiceProvider();
            
            RandomNumberGenerator rng = new RNGCryptoServiceProvider();
            byte[] pPhrase = new byte[16];
            byte[] temp1 = new byte[32];
            byte[] temp = null;
            int i;
            // Each try passes with a chance of (255/256)^16, about 94%, so a retry is rare.
            do
            {
                rng.GetBytes(temp1);
                temp = SHA1CSP.ComputeHash(temp1);
                for (i = 0; i < 16; ++i)
                    pPhrase[i] = temp[i];
            }
            while (!CheckNoNullVals(pPhrase));
            SHA1CSP.Clear();
            rng.Dispose();
            return pPhrase;
        }

        /// <summary>
        /// Generates random string and checks for nulls in passphrase
        /// to handle the case where passphrase can be verified as complete 
        /// by checking but converting it to a Byte array might create nulls
        /// which will be handled in te CheckNoNullValues function called 
        /// within.
        /// </summary>
        public static string GenPPhraseString()
        {

            string passphrase = null;
            do
            {
                // The string is 20 letters, each from A to Z.
                passphrase = RandomString(20);
            
            } while(!CheckNoNullVals(passphrase));

            return passphrase;
        }
        private static string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            RandomNumberGenerator rng = new RNGCryptoServiceProvider();
            byte[] one = new byte[1];
            char ch;
            for (int i = 0; i < size; i++)
            {
                // Bytes of 234 and up are drawn again. Since 234 is 9 × 26, each letter gets an
                // equal share of 0–233.
                do
                {
                    rng.GetBytes(one);
                }
                while (one[0] >= 234);
                ch = Convert.ToChar(65 + one[0] % 26);
                builder.Append(ch);
            }
            rng.Dispose();
            return builder.ToString();
        }

		/// <summary>
		/// This Function takes the ProgID of a COM object and instantiates it
		/// The return type is NULL if unsuccessful otherwise the return value has to be
		/// cast to the COM interface pointer type required
		/// </summary>
		/// <param name="sProgID"></param>
		public static object COMCreateObject(String sProgID)
		{
			// Get the type definition using the COM Object ProgID
			System.Type objectType = System.Type.GetTypeFromProgID (sProgID);
			// GetTypeFromProgID returns null for an unregistered ProgID, but a failure inside
			// CreateInstance still throws.
			if(objectType != null)
				// Create and return an object referenced by the passed in ProgID
				return Activator.CreateInstance(objectType);

			return null;
		}



    }
}
