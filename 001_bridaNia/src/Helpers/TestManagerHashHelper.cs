using System;
using System.Security.Cryptography;
using System.Text;

namespace bridaNia.Helpers
{
    public class TestManagerHashHelper
    {
        public static string ComputeHash(DateTime? dateOfBirth, string email, string secret)
        {

            var algorithm = SHA256.Create();

            Console.WriteLine($"{dateOfBirth:yyyy-MM-dd}");

            Console.WriteLine(email);

            var text = email.Trim().ToLowerInvariant() + "|" + secret;

            byte[] bytes = Encoding.UTF8.GetBytes(text);

            return Convert.ToBase64String(algorithm.ComputeHash(bytes));
        }

    }
}
