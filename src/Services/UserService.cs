/*
 * Keeps the logged-in user's name, id, level and claims in static fields, and hashes and checks
 * passwords. A stored hash is 16 random salt bytes followed by a 32-byte PBKDF2-SHA256 digest of
 * the UTF-8 password at 100000 iterations, 48 bytes in all. CheckPassword finds the user by the
 * static userId, so that field must be set first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WorkingHours.DAL;
using WorkingHours.Models;

namespace WorkingHours.Services
{
    public static class UserService
    {
        public static string username;
        public static int userId;
        public static UserLevel? level;
        /// <summary>
        /// Starts empty rather than null, so it can be enumerated before any claims are set.
        /// </summary>
        public static IEnumerable<UserClaimType> Claims = Enumerable.Empty<UserClaimType>();

        public static byte[] GenerateSaltedHash(string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return GenerateSaltedHash(password, salt);
        }

        // The stored value is the salt followed by the PBKDF2 hash of the password
        private static byte[] GenerateSaltedHash(string password, byte[] salt)
        {
            using (Rfc2898DeriveBytes algorithm = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, 100000, HashAlgorithmName.SHA256))
            {
                return salt.Concat(algorithm.GetBytes(32)).ToArray();
            }
        }

        public static bool VerifyPassword(string password, byte[] storedHash)
        {
            // The first 16 bytes are taken as the salt and the salt plus digest is rebuilt. It is
            // then compared with the whole stored array, so an array of any other length fails.
            return storedHash != null && CompareByteArrays(storedHash, GenerateSaltedHash(password, storedHash.Take(16).ToArray()));
        }

        public static bool CompareByteArrays(byte[] array1, byte[] array2)
        {
            return array1 != null && array2 != null && array1.SequenceEqual(array2);
        }

        public static PasswordCheckResult CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordCheckResult.Empty;
            }
            using (WorkingHoursDBContext db = new WorkingHoursDBContext())
            {
                User user = db.Users.Find(userId);
                if (user == null)
                {
                    return PasswordCheckResult.NotExist;
                }
                return VerifyPassword(password, user.Password) ? PasswordCheckResult.Correct : PasswordCheckResult.Incorrect;
            }
        }

        public static string GetUserName()
        {
            return username;
        }
    }
}
