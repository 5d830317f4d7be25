/*
 * Wraps one RSA public key given as a Base64 string. PublicKeyDecrypt passes the key and input
 * text to a native routine and decodes its output buffer as UTF-8. Verify rebuilds the key's
 * modulus and exponent from fixed byte offsets and checks a Base64 SHA-1 RSA signature. Each
 * method turns any exception into an empty string or false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ClassLibrary
{
    public class CRSA
    {
        /// <summary>
        /// Receives the native routine's output: a fixed 1024-byte buffer and the count of bytes in
        /// it that hold the result.
        /// </summary>
        public struct ReturnValue
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] m_Value;
            public UInt32 m_Length;
        }

        [DllImport("PPPayRSA.dll", EntryPoint = "PublicKeyDecrypt")]
        private static extern void PublicKeyDecrypt(char[] key, char[] content, ref ReturnValue returnValue);

        private string m_PublicKey = string.Empty;

        public CRSA(string publickey)
        {
            m_PublicKey = publickey;
        }

        public string PublicKeyDecrypt(string content)
        {
            try
            {
                ReturnValue returnValue = new ReturnValue();
                PublicKeyDecrypt(m_PublicKey.ToCharArray(), content.ToCharArray(), ref returnValue);
                // Only the first m_Length bytes are decoded; a length above the 1024-byte buffer
                // makes GetString throw, which ends in the empty-string return.
                return Encoding.UTF8.GetString(returnValue.m_Value, 0, Convert.ToInt32(returnValue.m_Length));
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        public bool Verify(string content, string signedString)
        {
            bool bResult = false;

            try
            {
                byte[] toSign = Encoding.UTF8.GetBytes(content);
                byte[] signed = Convert.FromBase64String(signedString);
                RSAParameters paraPub = ConvertFromPublicKey(m_PublicKey);
                RSACryptoServiceProvider rsaPub = new RSACryptoServiceProvider();
                rsaPub.ImportParameters(paraPub);

                SHA1 sh = new SHA1CryptoServiceProvider();
                bResult = rsaPub.VerifyData(toSign, sh, signed);
                return bResult;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a 1024-bit key by position: 128 modulus bytes from offset 29 through 156 and 3
        /// exponent bytes from offset 159 through 161, so 162 bytes is the least input the copies
        /// need.
        /// </summary>
        private RSAParameters ConvertFromPublicKey(string pemFileConent)
        {
            byte[] keyData = Convert.FromBase64String(pemFileConent);
            if (keyData.Length < 162)
            {
                throw new ArgumentException("pem file content is incorrect.");
            }
            byte[] pemModulus = new byte[128];
            byte[] pemPublicExponent = new byte[3];
            Array.Copy(keyData, 29, pemModulus, 0, 128);
            Array.Copy(keyData, 159, pemPublicExponent, 0, 3);

            RSAParameters para = new RSAParameters();
            para.Modulus = pemModulus;
            para.Exponent = pemPublicExponent;
            return para;
        }
    }
}
