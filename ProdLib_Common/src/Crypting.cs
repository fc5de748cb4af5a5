using System;
using System.Security.Cryptography;
using System.Text;

namespace ProdLib_Common
{
    /// <summary>
    /// The cipher of the activation codes: Triple DES (ECB, PKCS7) under the MD5 of the pass phrase
    /// given to the constructor, codes as Base64. A code that does not decrypt gives "".
    /// </summary>
    public class Crypting
    {
        private readonly string _passPhrase;

        public Crypting(string passPhrase)
        {
            _passPhrase = passPhrase ?? "";
        }

        public string Decrypt(string cipherText)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                using (MD5 md5 = MD5.Create())
                using (TripleDES tripleDes = TripleDES.Create())
                {
                    tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(_passPhrase));
                    tripleDes.Mode = CipherMode.ECB;
                    tripleDes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform transform = tripleDes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
