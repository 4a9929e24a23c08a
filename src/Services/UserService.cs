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
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("WorkingHours.UserService");

        public static string username;
        public static int userId;
        public static UserLevel? level;
        public static IEnumerable<UserClaimType> Claims = Enumerable.Empty<UserClaimType>();

        public static byte[] GenerateSaltedHash(string password)
        {
            using (SHA256 algorithm = SHA256.Create())
            {
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(password).Concat(salt).ToArray());
            }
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
                return CompareByteArrays(user.Password, GenerateSaltedHash(password)) ? PasswordCheckResult.Correct : PasswordCheckResult.Incorrect;
            }
        }

        public static string GetUserName()
        {
            return username;
        }
    }
}
