/*
 * Produces hardware-derived user IDs, checks a Base64 license string against a public key embedded
 * in the assembly, and decrypts passphrase-protected text. The static feature flags start at fixed
 * defaults and are overwritten by AppLicense.DoExtraValidation. That method compares the license
 * UID with both ID generators from this class, so other code should read the flags only after a
 * license has been processed. Every public method logs a failure with the current user name and
 * rethrows the exception.
 */
using QLicense;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace WorkingHours.Services
{
    public static class AppLicenceService
    {      
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("AppLicenceService"));

        public static string GenerateAppUserID()
        {
            try
            {
                // The "WH" seed gives the current ID format. The older format below uses a
                // different seed, and a license is accepted if its UID matches either one.
                return HardwareInfo.GenerateUID("WH");
            }
            catch (Exception ex)
            {
                log.Error("GenerateAppUserID", UserService.username, null, "", ex);
                throw ex;
            }
        }
        public static string GenerateAppUserID_Old()
        {
            try
            {
                return HardwareInfo.GenerateUID_Old("WorkingHours");
            }
            catch (Exception ex)
            {
                log.Error("GenerateAppUserID", UserService.username, null, "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Whole days left on a trial license. It is not written for full licenses, so it keeps 0
        /// or an earlier value.
        /// </summary>
        public static int trialRemainingDays = 0;
        /// <summary>
        /// Defaults to server until a license says otherwise.
        /// </summary>
        public static bool isServer = true;
        public static bool isProfessionalVersion = false;
        public static bool showProfessionalMark = false;
        public static bool hasMonthlyReport = false;
        public static bool hasOffsetEntrancePartlyFlexible = false;
        public static bool hasFlexibleBreakPartlyFlexible = false;
        public static bool hasSchedulerForDeletingOldEvents = false;
        public static bool hasAdditionalBreaksMinusTotal = false;

        public static LicenseStatus ValidateLicense(string licence)
        {
            try
            {
                // Null, empty or whitespace-only input is rejected before the certificate is
                // loaded or any parsing is tried.
                if (string.IsNullOrWhiteSpace(licence))
                {
                    log.Info("ValidateLicense", UserService.username, "License:" + licence, "Invalid");

                    return LicenseStatus.Invalid;
                }
                //Get public key
                Assembly ass = Assembly.GetExecutingAssembly();
                byte[] pubK;
                LicenseStatus licenseStatus = LicenseStatus.Unknown;
                string validationMsg = string.Empty;
                using (MemoryStream ms = new MemoryStream())
                {
                    // The embedded certificate's bytes become the public key that the license
                    // signature is checked against. If no resource has exactly this name, the
                    // stream is null and CopyTo throws, which ends in the catch block.
                    ass.GetManifestResourceStream("WorkingHours.Resources.LicenseVerify.cer").CopyTo(ms);
                    pubK = ms.ToArray();
                }
                // Surrounding whitespace is trimmed before decoding, and only the resulting status
                // is returned; the parsed license object is not kept here.
                LicenseHandler.ParseLicenseFromBASE64String(typeof(AppLicense), licence.Trim(), pubK, out licenseStatus, out validationMsg);
                log.Info("ValidateLicense", UserService.username, $"Status:{licenseStatus}", "Success");

                return licenseStatus;
            }
            catch (Exception ex)
            {
                log.Error("ValidateLicense", UserService.username, "License:" + licence, "", ex);

                throw ex;
            }
        }
        public static string Decrypt(string cipherText, string passPhrase)
        {
            try
            {
                // Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
                // so that the same Salt and IV values can be used when decrypting.  
                var saltStringBytes = Convert.FromBase64String(cipherText);
                // The whole Base64 string is decoded three times, and each copy is sliced
                // differently below.
                var ivStringBytes = Convert.FromBase64String(cipherText);
                var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);

                var derivationIterations = 1000;
                var keysize = 256;

                // With keysize 256 each slice is 32 bytes. For a 128-byte decoded input, bytes 0
                // to 31 are the salt, 32 to 63 the IV and the remaining 64 the ciphertext.
                var saltStringBytes1 = saltStringBytes.Take(keysize / 8).ToArray();
                var ivStringBytes1 = ivStringBytes.Skip(keysize / 8).Take(keysize / 8).ToArray();
                var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((keysize / 8) * 2)).ToArray();
                // PBKDF2 with 1000 iterations turns the passphrase and salt into a 32-byte key.
                // The same passphrase, salt and count must have been used when encrypting.
                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes1, derivationIterations))
                {
                    var keyBytes = password.GetBytes(keysize / 8);
                    using (var symmetricKey = new RijndaelManaged())
                    {
                        // The block size must stay at 256 bits to match the 32-byte IV slice; with
                        // another block size CreateDecryptor would reject that IV.
                        symmetricKey.BlockSize = 256;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes1))
                        {
                            using (var memoryStream = new MemoryStream(cipherTextBytes))
                            {
                                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                                {
                                    // Plaintext is never longer than its ciphertext, so a buffer
                                    // of that length is enough. decryptedByteCount leaves out the
                                    // PKCS7 padding that was removed.
                                    var plainTextBytes = new byte[cipherTextBytes.Length];
                                    var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                    memoryStream.Close();
                                    cryptoStream.Close();

                                    log.Info("Decrypt", UserService.username, null, "Success");

                                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Decrypt", UserService.username, "Text:" + cipherText, "", ex);

                throw ex;
            }
        }
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            try
            {
                // Fills 32 bytes from the cryptographic random generator, the same length as the
                // salt and IV slices that Decrypt reads.
                var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
                using (var rngCsp = new RNGCryptoServiceProvider())
                {
                    // Fill the array with cryptographically secure random bytes.
                    rngCsp.GetBytes(randomBytes);
                }

                log.Info("Generate256BitsOfRandomEntropy", UserService.username, "Bytes:" + BitConverter.ToString(randomBytes ?? Encoding.ASCII.GetBytes("null")), "Success");
                return randomBytes;
            }
            catch (Exception ex)
            {
                log.Error("Generate256BitsOfRandomEntropy", UserService.username, null, "", ex);
                throw ex;
            }


        }
    }
}
