using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using NLog;

namespace DorneLio.Core.Interactor
{
    public class BleTokenInteractor
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		const int TokenSize = 0x11;
		const int UserFragmentSize = 6;
		const int UserFragmentOffset = 1;
		const int HashFragmentSize = 10;
		const int HashFragmentOffset = 7;
		const int GuidSize = 16;
		const int FirstPivotedGroupSize = 4;
		const int SecondPivotedGroupSize = 2;
		const int SecondPivotedGroupOffset = 6;
		const int ThirdPivotedGroupSize = 2;
		const int RemainingSizeAndOffset = 8;
        
		/// <summary>
		/// Calculates the SHA256 HMAC using the input byte array using the SHA256 algorithm
		/// with the key from the provided GUID.
		/// </summary>
		/// <returns>A SHA256 HMAC based on the provided GUID using the provided input.</returns>
		/// <param name="input">The input bytes to use in the calculation.</param>
		/// <param name="key">The Key to use for the HMAC calculation.</param>
		public byte[] CalculateSha256Hmac(byte [] input, byte [] key)
		{
			using (var hasher = new HMACSHA256(key))
			{
				using (var stream = new MemoryStream(input))
				{
					return hasher.ComputeHash(stream);
				}
			}
		}

		/// <summary>
		/// Converts a hex string in to an array of bytes
		/// </summary>
		/// <returns>The hex string as an array of bytes.</returns>
		/// <param name="hexText">The hex string.</param>
		public byte[] ConvertHexStringToByteArray(string hexText)
		{
			return Enumerable.Range(0, hexText.Length)
                     .Where(cIdx => cIdx % 2 == 0)
                     .Select(cIdx => Convert.ToByte(hexText.Substring(cIdx, 2), 0x10))
                     .ToArray();
		}

        /// <summary>
        /// Converts a byte array in to a string of concatonated hexadecimal numbers (i.e. no dashes, spaces etc)
        /// Example: byte array0x30 0x41 0x55 0x08 would be "30415508"
        /// </summary>
        /// <returns>The byte array as a string.</returns>
        /// <param name="source">The byte array to convert.</param>
        public string ConvertByteArrayToHexString(byte[] source)
        {
            return string.Join("", source.Select(b => string.Format("{0:x2}", b))).ToUpper();
        }
        
		/// <summary>
		/// Reverses the pivots on a byte array containing a GUID. This only reverses the
		/// position of the bytes on the pivots to provide the GUID in the correct format. Set for Network Order/Big Endian.
		/// </summary>
		/// <returns>An array of bytes that was on input was a GUID. The bytes are reversed on
		/// the group boundaries, such as 0 <-> 3; 4 <-> 5; 6 <-> 7; the remaining eight bytes
		/// are copied unchanged, to give the bytes in the correct order.</returns>
		/// <param name="sourceId">Source identifier.</param>
		public byte[] ConvertGuidToByteArray(Guid sourceId)
		{
			byte[] source = sourceId.ToByteArray();
			var sourceGuidSize = source.Length;
			if (GuidSize != sourceGuidSize)
			{
                _logger.Error($"Unexpected size for GUID byte array. Length was: {sourceGuidSize}");
			    return source;
			}

            byte[] destBytes = new byte[sourceGuidSize];

            Array.Copy(source.Take(FirstPivotedGroupSize).Reverse().ToArray(), destBytes, FirstPivotedGroupSize);
            Array.Copy(source.Skip(FirstPivotedGroupSize).Take(SecondPivotedGroupSize).Reverse().ToArray(), 0, destBytes, FirstPivotedGroupSize, SecondPivotedGroupSize);
            Array.Copy(source.Skip(SecondPivotedGroupOffset).Take(ThirdPivotedGroupSize).Reverse().ToArray(), 0, destBytes, SecondPivotedGroupOffset, ThirdPivotedGroupSize);
			Array.Copy(source, RemainingSizeAndOffset, destBytes, RemainingSizeAndOffset, RemainingSizeAndOffset);
			
			return destBytes;
		}

        public byte [] BuildReaderToken(byte version, Guid credential, byte [] readerRAndA)
        {
            /// The token is comprised of
            /// A One Byte Version
            /// The first six bytes of the GUID
            /// The first ten bytes of the Hash, calculated on (The first six bytes of the GUID, the reader's R-AND-A).
            /// Reader R-AND-A is 4 Bytes in the low energy scenario.
            byte[] token = new byte[TokenSize];
            var bytesFromGuid = ConvertGuidToByteArray(credential);
            var initialBytesFromGuid = bytesFromGuid.Take(UserFragmentSize).ToArray();
            var buildHashMessage = initialBytesFromGuid.Concat(readerRAndA).ToArray();
            var hashKey = bytesFromGuid.Skip(UserFragmentSize).ToArray();

            //RAND has to be included in the message that is hashed.
            var hmac = CalculateSha256Hmac(buildHashMessage, hashKey);
            var hmacSize = hmac.Length;

            if (hmacSize < HashFragmentSize)
            {
                _logger.Error($"Unusable token size : {hmacSize} - Credential was : {credential}");
                return token;
            }
            token[0] = version;

            //These two array copies assemble the characteristic and
            //populate the bytes of the token.
            Array.Copy(initialBytesFromGuid, 0, token, UserFragmentOffset, UserFragmentSize);
            Array.Copy(hmac, 0, token, HashFragmentOffset, HashFragmentSize);
            return token;
        }


    }
}
