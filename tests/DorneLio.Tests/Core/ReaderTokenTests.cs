using System;
using System.Linq;
using System.Security.Cryptography;
using DorneLio.Core.Interactor;
using Xunit;

namespace DorneLio.Tests.Core
{
    public class ReaderTokenTests
    {
        [Fact]
        public void TokenHoldsVersionUserBytesAndHmac()
        {
            var credential = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
            var rAndA = new byte[] { 0x10, 0x20, 0x30, 0x40 };

            var token = new BleTokenInteractor().BuildReaderToken(2, credential, rAndA);

            // The GUID in network byte order is the hex digits of its text, in order.
            var guidBytes = Convert.FromHexString(credential.ToString("N"));
            var user = guidBytes.Take(6).ToArray();
            var hmac = new HMACSHA256(guidBytes.Skip(6).ToArray()).ComputeHash(user.Concat(rAndA).ToArray());
            var expected = new byte[] { 2 }.Concat(user).Concat(hmac.Take(10)).ToArray();
            Assert.Equal(expected, token);
        }
    }
}
