using System;
using System.Security.Cryptography;
using System.Text;

namespace DG.Utils
{
    /// <summary>
    /// Turns a card's vault token into the value kept in ARChargeAccounts.BnCdNumber: the upper-case hex SHA-256 of its
    /// UTF-8 bytes. One-way and repeatable, so the same card is found again by its processed value.
    /// </summary>
    public class CoProcess
    {
        public string process(string value)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
