/*
 * Prepares employee data for the device side. SetAuthentication turns the card, PIN and
 * fingerprint choices on an employee model into one authentication mode, and LongToIPAddress turns
 * a numeric address into dotted text.
 */
using System;
using System.Linq;
using WorkingHours.ViewModels;

namespace WorkingHours.Services
{
    public static class CommunicationService
    {        
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("CommunicationService"));

        /// <summary>
        /// Every branch compares with == true or == false, so each combination of the three choices
        /// picks one mode. A combination that matches no branch, such as all three off, falls back
        /// to Card and leaves the card parts untouched.
        /// </summary>
        public static void SetAuthentication(EmployeeViewModel model)
        {
            int? noCardPart = 0;
            if (model.UseCard == true && model.UsePin == false && model.UseFingerprint == false)
            {
                model.Authentication = AuthenticationByte.Card;
            }
            else if (model.UseCard == false && model.UsePin == true && model.UseFingerprint == false)
            {
                // When no card is used, both card number parts are reset to 0 so stale card data
                // is not kept.
                model.Card1Part = model.Card2Part = noCardPart;
                model.Authentication = AuthenticationByte.Pin;
            }
            else if (model.UseCard == false && model.UsePin == false && model.UseFingerprint == true)
            {
                model.Card1Part = model.Card2Part = noCardPart;
                model.Authentication = AuthenticationByte.Fingerprint;
            }
            else if (model.UseCard == true && model.UsePin == true && model.UseFingerprint == false)
            {
                // CardWithPin matters only when both card and PIN are chosen: it decides between
                // requiring both and accepting either one.
                if (model.CardWithPin == true)
                {
                    model.Authentication = AuthenticationByte.CardAndPin;
                }
                else
                {
                    model.Authentication = AuthenticationByte.CardOrPin;
                }
            }
            else if (model.UseCard == true && model.UsePin == false && model.UseFingerprint == true)
            {
                model.Authentication = AuthenticationByte.CardFingerprint;
            }
            else if (model.UseCard == false && model.UsePin == true && model.UseFingerprint == true)
            {
                model.Card1Part = model.Card2Part = noCardPart;
                model.Authentication = AuthenticationByte.PinFingerprint;
            }
            else if (model.UseCard == true && model.UsePin == true && model.UseFingerprint == true)
            {
                if (model.CardWithPin == true)
                {
                    model.Authentication = AuthenticationByte.CardAndPinFingerprint;
                }
                else
                {
                    model.Authentication = AuthenticationByte.CardOrPinFingerprint;
                }
            }
            else
            {
                model.Authentication = AuthenticationByte.Card;
            }
        }
        public static string LongToIPAddress(long longIP)
        {
            try
            {
                /*Calculate IP*/
                string[] parts = new string[4];

                for (int i = 0; i < 4; i++)
                {
                    // Bytes are taken from the most significant down, and the reversal on return
                    // puts the lowest byte first. For example, 16885952 (0x0101A8C0) gives parts
                    // 1, 1, 168, 192 and returns 192.168.1.1.
                    int part = (int)(longIP / Math.Pow(256, 3 - i));
                    longIP -= (long)(part * Math.Pow(256, 3 - i));
                    parts[i] = part.ToString();
                }

                return string.Join(".", parts.Reverse());
            }
            catch (Exception ex)
            {
                log.Error("LongToIPAddress", UserService.username, "Ip:" + longIP, "", ex);
                throw ex;
            }
        }
    }
}
