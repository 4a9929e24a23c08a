/*
 * Tests three helpers. One maps an employee's chosen sign-in methods to an authentication byte.
 * One turns an IPAddress long back into dotted text. One appends two checksum bytes to a frame.
 */
using System.Net;
using WorkingHours.Controllers;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using Xunit;

namespace WorkingHours.Tests
{
    public class CommunicationServiceTests
    {
        /// <summary>
        /// In the last row nothing is chosen, yet Card is expected and the card kept. CardWithPin
        /// only decides between CardAndPin and CardOrPin when card and PIN are both used.
        /// </summary>
        [Theory]
        [InlineData(true, false, false, false, AuthenticationByte.Card, true)]
        [InlineData(false, true, false, false, AuthenticationByte.Pin, false)]
        [InlineData(false, false, true, false, AuthenticationByte.Fingerprint, false)]
        [InlineData(true, true, false, true, AuthenticationByte.CardAndPin, true)]
        [InlineData(true, true, false, false, AuthenticationByte.CardOrPin, true)]
        [InlineData(true, false, true, false, AuthenticationByte.CardFingerprint, true)]
        [InlineData(false, true, true, false, AuthenticationByte.PinFingerprint, false)]
        [InlineData(true, true, true, true, AuthenticationByte.CardAndPinFingerprint, true)]
        [InlineData(true, true, true, false, AuthenticationByte.CardOrPinFingerprint, true)]
        [InlineData(false, false, false, false, AuthenticationByte.Card, true)]
        public void SetAuthentication_ByCardPinAndFingerprint(bool useCard, bool usePin, bool useFingerprint, bool cardWithPin, AuthenticationByte expected, bool cardKept)
        {
            // Card parts are set beforehand so the test can see whether the card is cleared; rows
            // that do not use the card expect both parts to be 0.
            var model = new EmployeeViewModel { UseCard = useCard, UsePin = usePin, UseFingerprint = useFingerprint, CardWithPin = cardWithPin, Card1Part = 12, Card2Part = 345 };

            CommunicationService.SetAuthentication(model);

            Assert.Equal(expected, model.Authentication);
            Assert.Equal(cardKept ? 12 : 0, model.Card1Part);
            Assert.Equal(cardKept ? 345 : 0, model.Card2Part);
        }

        [Fact]
        public void LongToIPAddress_GivesTheDottedAddress()
        {
            // IPAddress.Address keeps the first octet in the lowest byte of the long, so this
            // round trip checks the byte order.
            Assert.Equal("192.168.1.200", CommunicationService.LongToIPAddress(IPAddress.Parse("192.168.1.200").Address));
        }

        [Fact]
        public void AddXORandSUM_ChecksumsFromTheGivenStart()
        {
            // The input is expected back unchanged with two bytes added at its end; 3 is the start
            // argument.
            Assert.Equal(new byte[] { 0x7E, 0x04, 0x01, 0x02, 0x03, 0xFE, 0x03 }, ControllerCommon.AddXORandSUM(new byte[] { 0x7E, 0x04, 0x01, 0x02, 0x03 }, 3));
        }
    }
}
